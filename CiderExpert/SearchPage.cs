/*
 * Builds a cider search page that swaps between a name-search view and a taste-search view inside
 * one stack layout. A static async factory first confirms that the cider list, the cidery list and
 * the taste metadata are available, and returns null if any check fails. One boolean flag records
 * which view is showing, and appearing, disappearing, refresh, focus and the DONE button all
 * branch on it to reach the active view. The DONE toolbar item comes and goes with the keyboard,
 * the refresh item exists only in name mode, and opening a cider's details runs only while the
 * page holds its tap lock.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Infrastructure;
using CalleVo.Views;
using CalleVo.Pages.NewVersion;

namespace CalleVo
{
	/// <summary>
	/// Search page where the user searches ciders by name or by taste properties and opens the detail page of a cider.
	/// </summary>
	public class SearchPage : ContentPageBase, ITapLock
	{
		/// <summary>
		/// True while the name view is the shown child, false for the taste view; it starts true
		/// because the constructor places the name view in the layout.
		/// </summary>
		bool _searchByNameContentIsVisible;

		SearchPageTopView _topLayout;
		SearchPageContentView _searchByNameContent;
		SearchByTastePropView _searchByTasteContent;
		StackLayout _mainContent;
        private DebugTraceFileLogger _debugLog;

        private ToolbarItem _doneButton;
        private ToolbarItem _toolbarRefreshBtn;

        TapLock ITapLock.TapLockVars { get; set; }

        SearchPage(IEnumerable<CiderTasteSearchMetadata> searchData, IDataRepository repo, DebugTraceFileLogger debugLog) : base("SearchPage", repo)
		{
            this._debugLog = debugLog;
            _searchByNameContentIsVisible = true;
            _searchByNameContent = SearchPageContentView.CreatePage(repo, this, _debugLog);
            _searchByTasteContent = new SearchByTastePropView(repo, searchData, this);

            _toolbarRefreshBtn = new ToolbarItem
            {
                IconImageSource = "toolBarrefresh57.png",
                Text = "Refresh"
            };
            // The refresh item stays in the toolbar only in name mode, because TastePropTap
            // removes it and NameSearchTap adds it back.
            _toolbarRefreshBtn.Clicked += async(sender, args) =>
            {
                await RefreshPage();
            };
            this.ToolbarItems.Add(_toolbarRefreshBtn);


            _doneButton = new ToolbarItem
            {
                Text = "DONE"
            };
            // DONE is created here but added to the toolbar only when a view raises
            // OnKeyboardShown or a tap handler gets focus into a query box.
            _doneButton.Clicked += ToolbarSearchDoneBtn_Clicked;

            _searchByNameContent.OnKeyboardShown += DisplayDoneButton;
            _searchByTasteContent.OnKeyboardShown += DisplayDoneButton;

			_topLayout = new SearchPageTopView(this);

			_mainContent = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["MediumGray"],
				Children =
				{
                    _topLayout,
					_searchByNameContent
				}
			};

			SetContentWithActivityIndicator(_mainContent, false);

			// "TabSwitch" is handled for any sending NavigationPage; SetFocusToQueryBox then
			// ignores it unless that page's current page is this one.
			MessagingCenter.Subscribe<NavigationPage>(this, "TabSwitch", (sender) =>
				{
                    SetFocusToQueryBox(sender);
				});

            // Reuses the top view's taste tap handler with null event args, so the switch follows
            // the same path as a user tap.
            MessagingCenter.Subscribe<CiderHomePage>(this,"NavigateToSearchTasteProp", (sender) =>
                {
                    _topLayout.TastePropSearch_Tapped(sender, null);
                });
        }

        /// <summary>
        /// Each Contains check makes a repeated call harmless. DONE is added only if the name view
        /// reports that it took focus, and refresh is restored after taste mode removed it.
        /// </summary>
        public void NameSearchTap()
        {
            _searchByTasteContent.DismissKeyboard();
            _searchByNameContentIsVisible = true;
            if (_mainContent.Children.Contains(_searchByTasteContent))
                _mainContent.Children.Remove(_searchByTasteContent);

            if (!_mainContent.Children.Contains(_searchByNameContent))
                _mainContent.Children.Add(_searchByNameContent);
            if (_searchByNameContent.SetFocusToQueryBox())
            {
                if (!ToolbarItems.Contains(_doneButton))
                    this.ToolbarItems.Add(_doneButton);
            }
            if (!this.ToolbarItems.Contains(_toolbarRefreshBtn))
                this.ToolbarItems.Add(_toolbarRefreshBtn);
        }

        /// <summary>
        /// Mirrors NameSearchTap for the taste view, but removes the refresh item, since
        /// RefreshPage does nothing in taste mode.
        /// </summary>
        public void TastePropTap()
        {
            _searchByNameContent.DismissKeyboard();
            _searchByNameContentIsVisible = false;
            if (_mainContent.Children.Contains(_searchByNameContent))
                _mainContent.Children.Remove(_searchByNameContent);

            if (!_mainContent.Children.Contains(_searchByTasteContent))
                _mainContent.Children.Add(_searchByTasteContent);
            if (_searchByTasteContent.SetFocusToQueryBox())
            {
                if (!ToolbarItems.Contains(_doneButton))
                    this.ToolbarItems.Add(_doneButton);
            }
            if (this.ToolbarItems.Contains(_toolbarRefreshBtn))
                this.ToolbarItems.Remove(_toolbarRefreshBtn);
        }

        /// <summary>
        /// Only the view matching the visibility flag gets focus; the other view's query box is
        /// left alone.
        /// </summary>
        private void SetFocusToQueryBox(NavigationPage page)
        {
            if (page.CurrentPage == this)
            {
                if (_searchByNameContentIsVisible)
                    _searchByNameContent.SetFocusToQueryBox();
                else
                    _searchByTasteContent.SetFocusToQueryBox();
            }
        }

        public void DisplayDoneButton()
        {
            if (!ToolbarItems.Contains(_doneButton))
                this.ToolbarItems.Add(_doneButton);
        }

        /// <summary>
        /// Dismisses the keyboard of the active view, then removes DONE until the keyboard is shown
        /// again.
        /// </summary>
        private void ToolbarSearchDoneBtn_Clicked(object sender, EventArgs e)
        {
            if (_searchByNameContentIsVisible)
                _searchByNameContent.DismissKeyboard();
            else
                _searchByTasteContent.DismissKeyboard();
            this.ToolbarItems.Remove(_doneButton);
        }

		/// <summary>
		/// The name view's OnAppearing is awaited, but the taste view's call is not, so any work it
		/// starts may finish after this method returns.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
            if (_searchByNameContentIsVisible)
                await _searchByNameContent.OnAppearing();
            else
                _searchByTasteContent.OnAppearing();
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_searchByNameContentIsVisible)
                _searchByNameContent.DismissKeyboard();
            else
                _searchByTasteContent.DismissKeyboard();

            // Analytics trace text gathered while the page was shown is cleared on leaving, but
            // only when it has non-whitespace content.
            string traceLogContent = _debugLog.GetTraceContent(TraceKind.Analytics);
            if (!string.IsNullOrWhiteSpace(traceLogContent))
            {
                _debugLog.ClearLogContent(TraceKind.Analytics);
            }
        }

        /// <summary>
        /// In taste mode this completes at once and reloads nothing.
        /// </summary>
        public async Task RefreshPage()
        {
            if (_searchByNameContentIsVisible)
                await _searchByNameContent.RefreshCiderandCideryList();
			
		}
		/// <summary>
		/// Returns null when the cider list, the cidery list or the taste metadata is unavailable,
		/// so callers must check for null before pushing the page. The checks run in order and stop
		/// at the first failure, and only the cidery and metadata failures write a trace entry.
		/// </summary>
		public static async Task<SearchPage> CreatePage(IDataRepository dataRepository)
		{
            DebugTraceFileLogger debugLog = CEServiceResolver.GetAnalyticsService<DebugTraceFileLogger>();

            //Load Cider list for search
			bool isCiderListAvailable = await dataRepository.IsCiderListAvailable(forceDownload:false);
            if (!isCiderListAvailable)
            {
                return null;
            }

            debugLog.LogTraceDetail(TraceKind.Analytics, "Cider list successfully loaded for search page");

            //Load cidery list for search
			bool isCideryListAvailable = await dataRepository.IsCideryListAvailable(forceDownload:false);
            if (!isCideryListAvailable)
            {
                debugLog.LogTraceDetail(TraceKind.Analytics, "Fail to load cidery list");
                return null;
            }

            debugLog.LogTraceDetail(TraceKind.Analytics, "Cidery list successfully loaded for search page");

         
            IEnumerable<CiderTasteSearchMetadata> searchData = await dataRepository.GetTasteSearchMetadata();
            if (searchData == null)
            {
                debugLog.LogTraceDetail(TraceKind.Analytics, "Failed to retrieve search metadata");
                return null;
            }

            return new SearchPage(searchData, dataRepository, debugLog);
        }

		/// <summary>
		/// If the tap lock cannot be acquired, the call does nothing. Otherwise errors are recorded
		/// in local strings and the alert is shown after finally, so the lock is already released
		/// while the alert waits for the user.
		/// </summary>
		public async Task ShowCiderDetailPage(Cider cider)
		{
			string errorTitle = null;
			string errorDescription = null;

			if (this.AcquireTapLock())
			{
				try
				{
					this.StartActivityIndicator();
					var detailsPage = await CiderPage.CreateCiderPage(_data, cider, "SearchPage", 0);
					this.StopActivityIndicator();
					await this.Navigation.PushAsync(detailsPage);
				}
				catch (TaskCanceledException ex)
				{
					errorTitle = "Network problem";
					errorDescription = "Unable to contact server, please try again";
					// A TaskCanceledException is treated as a network timeout and reported at
					// minor severity; any other exception falls to the general handler.
					ReportException("NetworkTimeout", ex, ErrorSeverity.Minor);
				}
				catch (Exception ex)
				{
					errorTitle = "Problem loading cider";
					errorDescription = "Please try again or restart the app";
					ReportException("FailedToLoadCider", ex);
				}
				finally
				{
					this.ReleaseTapLock();
				}

				if (errorTitle != null)
				{
					StopActivityIndicator();
					await this.DisplayAlert(errorTitle, errorDescription, "Ok");
				}
			}
		}
	}
}
