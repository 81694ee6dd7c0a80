/*
 * Shows a taste menu either as a web page, when the menu has an external URL, or as a cider list
 * under a green header with the menu name as the list's title. For this reason CreatePage returns
 * a plain Page. When a cider is selected, a click-through is registered for the matching menu
 * item. A DONE toolbar item is added when the list reports that the keyboard is shown, and it
 * removes itself after dismissing the keyboard. The explicit interface members forward the list's
 * alert, error and activity indicator requests to the base page.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;

namespace CalleVo.Pages
{
    public class TasteMenuDetailsPage : ContentPageBase, ICiderListContainerPage
    {
        CiderMenu _menu;
        CiderListView _menuContentList;
        ToolbarItem _doneButton;
        /// <summary>
        /// Kept so that selections can be matched back to menu items, which carry the item that
        /// RegisterClickThru needs.
        /// </summary>
        IObservableCollection<TasteMenuItem> _menuItems;

        public TasteMenuDetailsPage(CiderMenu tasteMenu, IObservableCollection<TasteMenuItem> ciders, IDataRepository data) : base("TasteMenuDetailsPage", data)
		{
            _menu = tasteMenu;
            _menuItems = ciders;

            var menuTitle = new StackLayout { Orientation = StackOrientation.Vertical, Children =
                {
                    new Label
                    {
                        Text = tasteMenu.Name,
                        FontSize = 24,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new BoxView { Color = (Color)Application.Current.Resources["Orange"], WidthRequest = 100, HeightRequest = 2 }
                }
            };

            // The title stack is handed to the list, which shows it as its header rather than it
            // being placed in the page layout.
            _menuContentList = CiderListView.CreateView(ciders, data, this, menuTitle, true);
            _menuContentList.VerticalOptions = LayoutOptions.FillAndExpand;
            _menuContentList.OnCiderSelect += HandleCiderSelect;

            _doneButton = new ToolbarItem()
            {
                Text = "DONE "
            };
            _doneButton.Clicked += _doneButton_Clicked;

            _menuContentList.OnKeyboardShown += _menuContentList_OnKeyboardShown;

            var menuHeaderLabel = new Label
            {
                Text = "CIDER MENU",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                FontSize = 17,
            };
            AbsoluteLayout.SetLayoutFlags(menuHeaderLabel, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position 0.5, 0.5 with auto size centres the label in the header in
            // both directions.
            AbsoluteLayout.SetLayoutBounds(menuHeaderLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            var menuHeader = new AbsoluteLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"],
                Padding = 5,
                Children =
                {
                    menuHeaderLabel
                }
            };

            var content = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["MediumGray"],
                Children =
                    {
                        menuHeader,
                        _menuContentList
                    }
            };
            SetContentWithActivityIndicator(content, false);
		}

        void _menuContentList_OnKeyboardShown()
        {
            // The keyboard event can fire more than once, so the check keeps a single DONE item in
            // the toolbar.
            if (!ToolbarItems.Contains(_doneButton))
                ToolbarItems.Add(_doneButton);
        }

        void _doneButton_Clicked(object sender, System.EventArgs e)
        {
            _menuContentList.DismissKeyboard();
            // Removing the item here, together with the Contains check above, lets it reappear the
            // next time the keyboard is shown.
            ToolbarItems.Remove(_doneButton);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _menuContentList.OnAppearing();
        }

        public static async Task<Page> CreatePage(CiderMenu tasteMenu, IDataRepository data)
        {
            var externalUrl = await tasteMenu.GetExternalUrl();
            // An external URL takes priority, and in that case the menu items are never loaded.
            if (externalUrl != null)
            {
                return new WebViewPage(externalUrl);
            }

            var ciders = await tasteMenu.GetMenuItemListAsync();
            return new TasteMenuDetailsPage(tasteMenu, ciders, data);
        }

        async Task ICiderListContainerPage.DisplayAlert(string title, string message, string cancel)
        {
            await DisplayAlert(title, message, cancel);
        }

        public async void HandleCiderSelect(Cider cider)
        {
            // Matching is by CiderId; if no menu item matches, nothing is registered.
            var menuItem = _menuItems.FirstOrDefault(mi => mi.Cider.CiderId == cider.CiderId);
            if (menuItem != null)
                await _menu.RegisterClickThru(menuItem.Item).ConfigureAwait(false);
        }

        void ICiderListContainerPage.ReportException(string name, System.Exception ex, ErrorSeverity severity)
        {
            ReportException(name, ex, severity);
        }

        void ICiderListContainerPage.StartActivityIndicator()
        {
            StartActivityIndicator();
        }

        void ICiderListContainerPage.StopActivityIndicator()
        {
            StopActivityIndicator();
        }
    }
}
