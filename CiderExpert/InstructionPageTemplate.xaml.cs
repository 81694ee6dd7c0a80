/*
 * Shows one instruction image per view, with a button that either moves on to the next image or,
 * on the last image, leaves the instructions. Each non-last button builds a new instruction page
 * for the following index and pushes it onto the containing page's navigation stack, so the pages
 * share the same image array and repository. On the last image, the button builds the main page,
 * stores the latest instruction version in local settings, and then either replaces the
 * application's main page or shows a network alert.
 */
using System;
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionPageTemplate : ContentView
    {
        public InstructionPageTemplate(IDataRepository data, string[] instructionImages, int pageNumber, InstructionPage containingPage)
        {
            InitializeComponent();
            // pageNumber indexes the image array directly, so it must lie between 0 and Length -
            // 1.
            Img.Source = ImageSource.FromFile(instructionImages[pageNumber]);

            if (Device.RuntimePlatform == Device.iOS)
            {
                Margin = new Thickness(0, 30, 0, 0);
                Img.HeightRequest = App.ScreenDim.Height - 30;
                ButtonNext.WidthRequest = 50;
            }

            // For example, with 3 images only pageNumber 2 is last.
            bool isLast = instructionImages.Length - 1 == pageNumber;
            if (isLast)
            {
                ButtonNext.Text = "Done";
                ButtonNext.Clicked += async (a, b) =>
                    {
                        containingPage.StartActivityIndicator();
                        var mainPage = await CalleVo.Pages.NewVersion.MainPage.CreateMainPage(data);
                        App.LocalSettings.AddSetting(InstructionPageFactory.InstructionVersionSettingKey, InstructionPageFactory.GetLatestVersion().ToString());

                        containingPage.StopActivityIndicator();
                        // A null main page is treated as a failed server call, so the user stays
                        // on the instructions.
                        if (mainPage != null)
                        {
                            Application.Current.MainPage = mainPage;
                        }
                        else
                        {
                            await containingPage.DisplayAlert("Network Error", "There was a problem communicating with the server. Please try again later.", "Ok");
                        }
                    };
            }
            else
            {
                ButtonNext.Clicked += (a, b) =>
                    {
                        // The handler captures pageNumber, so every tap builds a fresh page for
                        // the following index.
                        var nextPage = InstructionPage.CreatePage(data, instructionImages, pageNumber + 1);
                        NavigationPage.SetHasNavigationBar(nextPage, false);
                        containingPage.Navigation.PushAsync(nextPage);
                    };
            }
        }
    }
}
