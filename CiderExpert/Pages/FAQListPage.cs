/*
 * Builds the help screen, a green header with a centred HELP title above a list of FAQ entries.
 * CreatePage fetches the entries from the repository. It returns null when the fetch does not
 * succeed and otherwise constructs the page. Tapping a row pushes an FAQEntryDisplayPage for that
 * entry onto the navigation stack and then clears the list's selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;



using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Pages
{
    public class FAQListPage : ContentPage
    {
        /// <summary>
        /// This is kept as a field so that HandleTap can clear the selection after navigating.
        /// </summary>
        ListView _list;

        public FAQListPage(IDataRepository data, List<FAQEntryModel> faqList)
        {
            NavigationPage.SetTitleIconImageSource(this, "NAVLogo");

            _list = new ListView
            {
                RowHeight = 70,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, 8, 0),
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Black,
                Footer = new StackLayout(),
                ItemsSource = faqList,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row gets a FAQListEntryCell, whose label binds to that row item's Desc.
                    return new FAQListEntryCell(this);
                })
            };

            // Every tap is routed to HandleTap, which ignores taps that carry no item.
            _list.ItemTapped += async (sender, args) => await HandleTap(args);




            var headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"],
                Padding = 5,
            };
            var titleLabel = new Label
            {
                Text = "HELP",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                FontSize = 17,
            };

            // With All flags the bounds are proportional, so (0.5, 0.5) with auto size centres the
            // title inside the header.
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            headerLayout.Children.Add(titleLabel);

            var listViewLayout = new StackLayout
            {
               
                Spacing = 0,
            };
            listViewLayout.BackgroundColor = (Color)Application.Current.Resources["MediumGray"];
            listViewLayout.Children.Add(headerLayout);
            // The header is added first so it sits above the list, and the list fills the
            // remaining height.
            listViewLayout.Children.Add(_list);

            Content = listViewLayout;
        }

        public async Task HandleTap(ItemTappedEventArgs arg)
        {
            if (arg.Item != null)
            {
                await Navigation.PushAsync(FAQEntryDisplayPage.CreatePage((FAQEntryModel)arg.Item));

                // clear Selection (dont want to highlight for future reload)
                _list.SelectedItem = null;
            }
        }



        public static async Task<FAQListPage> CreatePage(IDataRepository repo )
        {
            // No page is created when the fetch fails, so callers must handle a null result.
            var result = await repo.GetFAQEntries ();

            if (result.Succeeded == false)
                return null;

            return new FAQListPage(repo, result.Result);
        }
    }
}
