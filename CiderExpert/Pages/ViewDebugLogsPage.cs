/*
 * Debug page that shows the general trace log from a file logger in a scrolling label. Its buttons
 * clear or email that log, reset the stored instruction progress, or open the cider page for one
 * fixed cider. When no logger is given, the label shows "<empty>", email does nothing and clear
 * only resets the label.
 */
using System;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.NewVersion;
using Xamarin.Forms;
namespace CalleVo.Pages
{
    public class ViewDebugLogsPage : ContentPage
    {
        Label _fileContent;
        DebugTraceFileLogger _logger;
        IDataRepository _data;

        public ViewDebugLogsPage(DebugTraceFileLogger logger, IDataRepository data)
        {
            _logger = logger;
            _data = data;

            string traceContent = "<empty>";
            if (logger != null)
                traceContent = logger.GetTraceContent(TraceKind.General);

            _fileContent = new Label { Text = traceContent };
            var scrollView = new ScrollView { Content = _fileContent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            var clearBtn = new Button { Text = "Clear log" };
            clearBtn.Clicked += ClearBtn_Clicked;

            var emailBtn = new Button { Text = "Email log" };
            emailBtn.Clicked += EmailBtn_Clicked;

            var buttonsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { clearBtn, emailBtn } };

            var resetInstructionsBtn = new Button { Text = "Reset Instruction Progress" };
            resetInstructionsBtn.Clicked += ResetInstructionsBtn_Clicked;
            
            var seeRedirectedCiderBtn = new Button { Text = "See Redirected Cider" };
            seeRedirectedCiderBtn.Clicked += SeeRedirectedCiderBtn_Clicked;

            // Build the page.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    scrollView,
                    buttonsLayout,
                    resetInstructionsBtn,
                    seeRedirectedCiderBtn
                }
            };
        }

        /// <summary>
        /// Builds a Cider from a hard-coded list entry, fetches its extra details, and then pushes
        /// the cider page created for it, passing this page's type name.
        /// </summary>
        async void SeeRedirectedCiderBtn_Clicked(object sender, EventArgs e)
        {
            var cider = new Cider(new CiderListEntryModel { Id = 6221, CideryId = 116, Name = "Farmstead Cider", CideryName = "Orchard Hollow Cidery"}, _data);
            var details = await _data.GetMoreCiderDetails(null, cider);
            var detailsPage = await CiderPage.CreateCiderPage(_data, cider, this.GetType().Name, reviewIdToScrollTo: 0);
            await this.Navigation.PushAsync(detailsPage);
        }

        void ClearBtn_Clicked(object sender, EventArgs e)
        {
            _logger?.ClearLogContent(TraceKind.General);
            // The label is reset directly rather than re-read from the logger, so it shows
            // "<empty>" even when there is no logger.
            _fileContent.Text = "<empty>";
        }

        void EmailBtn_Clicked(object sender, EventArgs e)
        {
            _logger?.SendFileToEmail(TraceKind.General);
        }

        void ResetInstructionsBtn_Clicked(object sender, EventArgs e)
        {
            // A static call, so it affects the instruction pages everywhere rather than only this
            // page.
            InstructionPageFactory.ClearCurrentInstructionVersion();
        }
    }
}
