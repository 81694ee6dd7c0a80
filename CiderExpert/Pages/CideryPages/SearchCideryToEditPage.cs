/*
 * Search screen used to pick a cidery whose shipping information will be edited. A green header
 * titled "EDIT SHIPPING INFORMATION" sits above a SearchPageContentView that receives the query,
 * the full online retailer list and this page. CreatePage checks the preconditions and loads the
 * retailer list, so the constructor only builds layout. Each appearance is forwarded to the
 * content view.
 */
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.Views.CideryViews;
using Xamarin.Forms;
using NavPage = Xamarin.Forms.NavigationPage;

namespace CalleVo.Pages.CideryPages
{
    public class SearchCideryToEditPage : ContentPageBase, ITapLock
    {
        

        SearchPageContentView _searchByNameContent;
        StackLayout _mainContent;
        /// <summary>
        /// Storage for the ITapLock state. The page passes itself to the content view, which
        /// presumably uses it to serialize taps.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        #region Constructor
        public SearchCideryToEditPage(IDataRepository dataRepository, string query, List<RetailerApiModel> fullOnlineRetailerList) : base("SearchCideryToEditPage", dataRepository)
        {
            _searchByNameContent = SearchPageContentView.CreatePage(dataRepository, query, fullOnlineRetailerList, this);
            AbsoluteLayout headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["BrightGreen"],
                Padding = 5
            };
            // TailTruncation keeps the long title on one line and cuts off its end instead of
            // wrapping.
            var titleLabel = new Label
            {
                Text = "EDIT SHIPPING INFORMATION",
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources
                    ["RalewayBold"],
                FontSize = 17
            };
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0.5, 0.5,
                AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            headerLayout.Children.Add(titleLabel);
            _mainContent = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["MediumGray"],
                Children = { headerLayout, _searchByNameContent }
            };
            SetContentWithActivityIndicator(_mainContent, false);
        }
        #endregion
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited inside an async void override, so the base call has already returned before
            // the content view finishes its own work.
            await _searchByNameContent.OnAppearing();
        }
        #region Create Page

        /// <summary>
        /// Returns null, and builds no page, when the cidery list is unavailable or the retailer
        /// request does not succeed. Callers must check for null before navigating.
        /// </summary>
        public static async Task<SearchCideryToEditPage> CreatePage(IDataRepository dataRepository, string query)
        {
            var isCideryListAvailable = await dataRepository.IsCideryListAvailable();

            if (!isCideryListAvailable) return null;

            var fullOnlineRetailListResult = await dataRepository.GetAllOnlineRetailers();
            if (!fullOnlineRetailListResult.Succeeded) return null;

            return new SearchCideryToEditPage(dataRepository, query, fullOnlineRetailListResult.Result);
        }


        #endregion
    }
}
