/*
 * Search screen used to choose a cidery to merge the given cidery with. A green "SEARCH CIDERY"
 * header sits above a SearchPageContentView that is given the cidery to merge and this page.
 * Creation goes through CreatePage, which gives up when the cidery list is unavailable.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using System;
using System.Threading.Tasks;
using CalleVo.Views.CideryViews;
using Xamarin.Forms;
using NavPage = Xamarin.Forms.NavigationPage;

namespace CalleVo.Pages.CideryPages
{
    public class SearchCideryToMergeWithPage : ContentPageBase, ITapLock
    {
        SearchPageContentView _searchByNameContent;
        StackLayout _mainContent;

        /// <summary>
        /// ITapLock state for this page. The page passes itself to the content view as the tap-lock
        /// holder.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        #region Constructor
        public SearchCideryToMergeWithPage(IDataRepository dataRepository, Cidery cideryToMerge) : base("SearchCideryToMergeWIthPage", dataRepository)
        {
            _searchByNameContent = SearchPageContentView.CreatePage(dataRepository, cideryToMerge, this);
            #region Header
            AbsoluteLayout headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["BrightGreen"],
                Padding = 5
            };
            var titleLabel = new Label
            {
                Text = "SEARCH CIDERY",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources
                    ["RalewayBold"],
                FontSize = 17
            };
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0.5, 0.5,
                AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            headerLayout.Children.Add(titleLabel);
            #endregion
            _mainContent = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["MediumGray"],
                Children = { headerLayout, _searchByNameContent }
            };
            // On iOS only, the content gets a 30-unit top margin. Other platforms keep no margin.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                _mainContent.Margin = new Thickness(0, 30, 0, 0);
            SetContentWithActivityIndicator(_mainContent, false);
        }
        #endregion

        /// <summary>
        /// Returns null when the cidery list is unavailable, so callers must check the result
        /// before pushing the page.
        /// </summary>
        public static async Task<SearchCideryToMergeWithPage> CreatePage(IDataRepository dataRepository, Cidery cideryToMerge)
        {
            var isCideryListAvailable = await dataRepository.IsCideryListAvailable();

            if (!isCideryListAvailable) return null;

            return new SearchCideryToMergeWithPage(dataRepository, cideryToMerge);
        }
    }
}
