/*
 * Lets the user pick a cider to merge with the given one, using a page whose stack layout holds a
 * top view over one of two swappable views. One is a name search view, which is always built. The
 * other is a list of the cidery's ciders, which is built and shown first only when the cidery has
 * more than one cider. The _searchByNameContentIsVisible flag records which view is showing, and
 * appearing, disappearing and focus calls go only to that view. Callers should use CreatePage,
 * which loads the cidery's cider list before the constructor counts it, and returns null when no
 * cider list is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;
using CalleVo.Views;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class SearchCiderToMergeWithPage : ContentPageBase, ITapLock, ICiderListContainerPage
    {
        /// <summary>
        /// True while the name search view is the one in _mainContent; the tap handlers keep it in
        /// step with the children.
        /// </summary>
        bool _searchByNameContentIsVisible;

        SearchCiderToMergeWithTopView _topLayout;
        CiderListView _searchCidersInCideryContent;
        SearchPageContentView _searchByNameContent;
        StackLayout _mainContent;

        TapLock ITapLock.TapLockVars { get; set; }

        public SearchCiderToMergeWithPage(IDataRepository repo, Cider ciderToMerge) : base("SearchCiderToMergeWithPage", repo)
        {
            // The count includes the cider being merged, so a cidery with just that one cider
            // gives 1 and the page opens on name search.
            bool ciderryHasMultipleCiders = ciderToMerge.Cidery.Ciders.Count() > 1;
            _searchByNameContentIsVisible = !ciderryHasMultipleCiders;

            // Starts from the name search view and replaces it below only when a cidery list is
            // built, so topPageContent is whichever view is shown first.
            View topPageContent = _searchByNameContent = SearchPageContentView.CreatePage(repo, ciderToMerge, this);

            if (ciderryHasMultipleCiders)
                topPageContent = _searchCidersInCideryContent = CiderListView.CreateViewForPickCider(ciderToMerge, repo, this, "CANCEL");

            _topLayout = new SearchCiderToMergeWithTopView(ciderToMerge.Cidery, this, ciderryHasMultipleCiders);

            _mainContent = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumGray"],
                Children = { _topLayout, topPageContent }
            };

            if (Device.RuntimePlatform == Device.iOS)
                _mainContent.Margin = new Thickness(0, 30, 0, 0);

            SetContentWithActivityIndicator(_mainContent, false);
        }

        /// <summary>
        /// Removes the cidery list and appends the name view after the top view; the Contains
        /// checks make repeated taps harmless and prevent a duplicate child.
        /// </summary>
        public void NameSearchTap()
        {
            _searchCidersInCideryContent?.DismissKeyboard();
            _searchByNameContentIsVisible = true;

            if (_searchCidersInCideryContent != null && _mainContent.Children.Contains(_searchCidersInCideryContent))
                _mainContent.Children.Remove(_searchCidersInCideryContent);

            if (!_mainContent.Children.Contains(_searchByNameContent))
                _mainContent.Children.Add(_searchByNameContent);
        }

        /// <summary>
        /// Mirror of NameSearchTap; the list view is added only if it was built in the constructor.
        /// </summary>
        public void SearchCidersInCideryTap()
        {
            _searchByNameContent.DismissKeyboard();
            _searchByNameContentIsVisible = false;

            if (_mainContent.Children.Contains(_searchByNameContent))
                _mainContent.Children.Remove(_searchByNameContent);

            if (_searchCidersInCideryContent != null && !_mainContent.Children.Contains(_searchCidersInCideryContent))
                _mainContent.Children.Add(_searchCidersInCideryContent);
        }

        /// <summary>
        /// Focus is set only when this page is the navigation page's current page, and only on the
        /// view the flag marks as visible.
        /// </summary>
        void SetFocusToQueryBox(NavigationPage page)
        {
            if (page.CurrentPage == this)
            {
                if (_searchByNameContentIsVisible)
                    _searchByNameContent.SetFocusToQueryBox();
                else
                    _searchCidersInCideryContent?.SetFocusToQueryBox();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_searchByNameContentIsVisible)
                await _searchByNameContent.OnAppearing();
            else
                _searchCidersInCideryContent?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_searchByNameContentIsVisible)
                _searchByNameContent.DismissKeyboard();
            else
                _searchCidersInCideryContent?.DismissKeyboard();
        }

        /// <summary>
        /// The cider list is fetched here because the constructor reads Cidery.Ciders
        /// synchronously.
        /// </summary>
        public static async Task<SearchCiderToMergeWithPage> CreatePage(IDataRepository dataRepository, Cider ciderToMerge)
        {
            bool isCiderListAvailable = await dataRepository.IsCiderListAvailable(false);
            if (!isCiderListAvailable)
                return null;

            await ciderToMerge.Cidery.GetCiderListAsync(true);
            return new SearchCiderToMergeWithPage(dataRepository, ciderToMerge);
        }

        /// <summary>
        /// Explicit interface member that forwards the list view's alert requests to the page's own
        /// DisplayAlert.
        /// </summary>
        Task ICiderListContainerPage.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);
    }
}
