/*
 * Shows a cidery's details, ciders and recent activity as one grouped Xamarin.Forms list, with an
 * optional search bar in the header that filters only the cider group. Search text changes go
 * through SetListView, which swaps ItemsSource between the unfiltered manager and a freshly built
 * filtered one. Tapping a cider opens its detail page under a tap lock and remembers that cider,
 * so OnAppearing can refresh its row if the user's rating changed. Pull-to-refresh replaces the
 * full cider list and then re-applies the current search.
 */
namespace CalleVo.Views.CideryViews
{
    using CalleVo.DataAccessLayer;
    using CalleVo.DataAccessLayer.Infrastructure;
    using CalleVo.DataAccessLayer.Interfaces;
    using CalleVo.DataAccessLayer.JsonModel;
    using CalleVo.DataAccessLayer.PublicModel;
    using CalleVo.Pages.CideryPages;
    using CalleVo.Pages.NewVersion;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class CideryPageListView : ListView, ITapLock
    {
        /// <summary>
        /// Count of one, taken with Wait(0), so a second pull-to-refresh during a running one is
        /// skipped rather than queued.
        /// </summary>
        private SemaphoreSlim _refreshLock = new SemaphoreSlim(1);

        IDataRepository _data;
        CideryDetailsPage _page;
        /// <summary>
        /// Manager shown whenever the search text is blank; rebuilt on refresh.
        /// </summary>
        CideryListsManager _fullList;
        ListGroup<IListGroup> _recentActivity;
        ListGroup<IListGroup> _fullCiderList;
        /// <summary>
        /// Cider group currently on screen, full or filtered; OnAppearing signals row changes on
        /// this group.
        /// </summary>
        ListGroup<IListGroup> _curDisplayedCiderList;
        /// <summary>
        /// Filter result from the last non-blank search, reused when the next query only extends
        /// it.
        /// </summary>
        IEnumerable<object> _previousFilteredList;
        string _previousSearch;
        SearchBar _searchBar;

        /// <summary>
        /// Rating flag captured at tap time, compared against the cider's current flag in
        /// OnAppearing.
        /// </summary>
        bool _lastTappedRatingWasUser;
        Cider _lastTappedCider;

        MoreCideryInfoObject _details;

        TapLock ITapLock.TapLockVars { get; set; }

        private CideryPageListView(MoreCideryInfoObject details, HeaderCideryPage header, Cidery cidery, ListGroup<IListGroup> ciders, ListGroup<IListGroup> recentActivity, IDataRepository dataRepository, CideryDetailsPage enclosingPage) : base(App.ListElementCaching)
        {
            _data = dataRepository;
            _page = enclosingPage;
            _fullCiderList = ciders;
            _recentActivity = recentActivity;
            _curDisplayedCiderList = ciders;
            _details = details;
            _fullList = new CideryListsManager(details, ciders, recentActivity);

            ItemsSource = _fullList;

            IsGroupingEnabled = true;
            GroupDisplayBinding = new Binding("Title");
            ItemTemplate = new ListViewDataTemplateSelector(_data, enclosingPage);
            GroupHeaderTemplate = new DataTemplate(() => new CideryPageListHeaderViewCell(enclosingPage, cidery, _data));
            HasUnevenRows = true;

            // The search bar is only created and added to the header when a cider group is
            // supplied; it goes in column 0 spanning to column 4, row 2.
            if (ciders != null)
            {
                _searchBar = new SearchBar
                {
                    Placeholder = "Search Ciders",
                    HeightRequest = 40,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 5),
                    TextColor = Color.Black
                };
                // Every keystroke re-runs the filter; SetListView's early return avoids work when
                // the text has not really changed.
                _searchBar.TextChanged += (sender, e) => SetListView();
                _searchBar.Focused += _searchBar_Focused;
                header.Children.Add(_searchBar, 0, 4, 2, 3);
            }
            Header = header;
            Footer = new StackLayout();

            ItemSelected += HandleListClick;
            BackgroundColor = Color.White;
        }

        async void HandleListClick(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem == null)
                return;

            // Exact type comparison, so subclasses of Cider or RecentActivity fall through and are
            // left selected.
            if (args.SelectedItem.GetType() == typeof(Cider))
            {
                Cider cider = (Cider)args.SelectedItem;
                if (cider == null) return;

                // Remember the cider and its rating state so a change made on the detail page can
                // be reflected on return.
                _lastTappedCider = cider;
                _lastTappedRatingWasUser = cider.IsRatedByUser;

                await ShowCiderDetailPage(cider, _data);
            }
            else if (args.SelectedItem.GetType() == typeof(RecentActivity))
            {
                (sender as ListView).SelectedItem = null;
            }
        }

        private void _searchBar_Focused(object sender, FocusEventArgs e)
        {
            OnKeyboardShown?.Invoke();
        }

        public event Action OnKeyboardShown;
        public void DismissKeyboard()
        {
            _searchBar.Unfocus();
        }

        public void SetPullToRefresh(Func<Task<IObservableCollection<Cider>>> refreshCommand)
        {
            IsPullToRefreshEnabled = true;
            RefreshCommand = new Command(async () => await HandleRefresh(refreshCommand));
        }

        private async Task HandleRefresh(Func<Task<IObservableCollection<Cider>>> refreshCommand)
        {
            // Wait(0) returns immediately; the whole refresh body only runs when no other refresh
            // holds the semaphore.
            if (_refreshLock.Wait(0))
            {
                try
                {
                    var refreshedList = await refreshCommand();

                    if (refreshedList != null)
                    {
                        var newList = new ListGroup<IListGroup>("Ciders", null, new BaseObservableCollection<IListGroup>(refreshedList));
                        // Clearing the previous search and ItemsSource defeats SetListView's early
                        // return, so the current search text is re-applied to the new list.
                        _previousSearch = null;
                        ItemsSource = null;
                        _fullCiderList = newList;
                        _fullList = new CideryListsManager(_details, newList, _recentActivity);
                        _curDisplayedCiderList = newList;
                        SetListView();
                    }
                }
                finally
                {
                    // Stops the spinner whether the refresh succeeded, returned null or threw.
                    EndRefresh();
                    _refreshLock.Release();
                }
            }
        }

        public void AddCiderToList(Cider cider)
        {
            // Duplicates are detected by CiderId; each element is cast to Cider, so the group must
            // hold only ciders.
            if (!_fullCiderList.Any(c => ((Cider)c).CiderId == cider.CiderId))
                _fullCiderList.Insert(cider);
        }
        
        public async Task ShowCiderDetailPage(Cider cider, IDataRepository dataRepository)
        {
            string errorTitle = null;
            string errorDescription = null;
            // When another tap already holds the lock this returns false and the method does
            // nothing.
            if (TapLockExtensions.AcquireTapLock(this))
            {
                try
                {
                    if (cider != null)
                    {
                        _page.StartActivityIndicator();
                        var detailsPage = await CiderPage.CreateCiderPage(dataRepository, cider, "CideryDetailsPage");
                        // Stopped before navigation; if creating the page throws, the indicator is
                        // stopped again in the error branch below.
                        _page.StopActivityIndicator();
                        await Navigation.PushAsync(detailsPage);
                    }
                }
                catch (TaskCanceledException e)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _page.ReportException("NetworkTimeout", e, ErrorSeverity.Info);
                }
                catch (Exception e)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _page.ReportException("FailedToLoadCider", e, ErrorSeverity.Error);
                }
                finally
                {
                    this.ReleaseTapLock();
                }
                // The alert is awaited after the tap lock is released, so the list is not blocked
                // while it is open.
                if (errorTitle != null)
                {
                    _page.StopActivityIndicator();
                    await _page.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
                // Clearing the selection lets the same cider be tapped again; the resulting null
                // selection is ignored by HandleListClick.
                if (cider != null)
                    SelectedItem = null;
            }
        }

        public void OnAppearing()
        {
            if (_lastTappedCider != null)
            {
                // The row is only re-rendered when the rating flag differs from the one captured
                // at tap time.
                if (_curDisplayedCiderList != null && (_lastTappedRatingWasUser != _lastTappedCider.IsRatedByUser))
                    _curDisplayedCiderList.SignalElementChanged(_lastTappedCider);
                _lastTappedCider = null;
            }
        }

        private void SetListView()
        {
            lock (this)
            {
                var searchText = _searchBar.Text;
                // Same text with a list already set means nothing to redo; a null ItemsSource
                // after refresh forces a rebuild.
                if (_previousSearch == searchText && ItemsSource != null)
                    return;

                if (string.IsNullOrWhiteSpace(searchText))
                {
                    ItemsSource = _fullList;
                    _curDisplayedCiderList = _fullCiderList;
                    _previousFilteredList = null;
                }
                else
                {
                    IEnumerable<object> curList = null;
                    // A query extending the last one narrows the previous results, e.g. "dr" then
                    // "dry" filters only the "dr" hits; a query containing a digit always starts
                    // from the full list.
                    if (!string.IsNullOrWhiteSpace(_previousSearch) && searchText.StartsWith(_previousSearch) && !SearchUtils.ContainsDigit(searchText))
                    {
                        curList = _previousFilteredList;
                    }
                    else
                    {
                        curList = _fullCiderList;
                    }

                    var castList = curList as IEnumerable<IListGroup>;
                    castList = SearchUtils.FilterCideryListGroup(searchText, castList);
                    curList = castList;

                    // The filtered items get a new "Ciders" group and a new manager, so details
                    // and recent activity stay visible while searching.
                    _curDisplayedCiderList = new ListGroup<IListGroup>("Ciders", null, new BaseObservableCollection<IListGroup>(castList));
                    ItemsSource = new CideryListsManager(_details, _curDisplayedCiderList, _recentActivity);
                    _previousFilteredList = curList;
                }
                _previousSearch = searchText;
            }
        }

        /// <summary>
        /// Public entry point for building the view; the constructor is private.
        /// </summary>
        public static CideryPageListView CreateViewWithHeaderAndFooter(MoreCideryInfoObject details, Cidery cidery, ListGroup<IListGroup> ciders, ListGroup<IListGroup> recentActivity, HeaderCideryPage header, IDataRepository data, CideryDetailsPage enclosingPage)
        {
            return new CideryPageListView(details, header, cidery, ciders, recentActivity, data, enclosingPage);
        }
    }
}
