/*
 * Hosts a search box and a result list that work in one of four modes: cider and cidery search,
 * picking a cider or a cidery to merge with, or finding a cidery or online retailer to edit. Each
 * private constructor, reached through the matching CreatePage overload, sets the mode, the list
 * templates and the empty-state text, and wires the search box's TextChanged to SetListView.
 * SetListView and ListTapped share listViewLock, so taps are ignored while a search is running.
 * Pages opened for adding items report back through MessagingCenter; OnAppearing then drops those
 * subscriptions, opens the new item's details and refreshes the results.
 */
using FFImageLoading.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages;
using CalleVo.Pages.CideryPages;
using CalleVo.Views;
using CalleVo.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPageContentView : ContentView, ITapLock
    {
        /// <summary>
        /// Shared by SetListView, which waits for it, and ListTapped, which gives up at once if it
        /// is taken, so a running search and a tap never overlap.
        /// </summary>
        private SemaphoreSlim listViewLock = new SemaphoreSlim(1);
        /// <summary>
        /// Held for the whole of RefreshCiderandCideryList so a second refresh started meanwhile
        /// returns at once.
        /// </summary>
        private SemaphoreSlim _refreshLock = new SemaphoreSlim(1);
        //fields
        private SearchBar _searchBar;
        /// <summary>
        /// Owns navigation, alerts and the activity indicator; in normal search mode ListTapped
        /// casts it to SearchPage.
        /// </summary>
        private ContentPageBase _enclosingPage;
        private IDataRepository _data;
        /// <summary>
        /// Last query SetListView handled; a repeat of it is skipped while the list still has a
        /// source, and RefreshCiderandCideryList clears it to force a new search.
        /// </summary>
        private string _previousSearch;

        /// <summary>
        /// Rating state of _lastTappedCider taken when it was tapped, compared in OnAppearing to
        /// tell whether the user rated it on the detail page.
        /// </summary>
        private bool _lastTappedRatingWasUser;
        private Cider _lastTappedCider;

        /// <summary>
        /// Set by the CideryCreated message callback and used once by OnAppearing, which opens its
        /// details and resets it to null.
        /// </summary>
        private Cidery _addedCidery;
        //fields for merge cider
        private Cider _ciderToMerge;
        //fields for merge cidery
        private Cidery _cideryToMerge;

        // the currently used list when searching
        private UnionedFilteredCollection<object> _currentFilteredList;

        // for merging
        private BaseObservableCollection<Cider> _currentFilteredCiderList;
        /// <summary>
        /// Merge mode keeps the full filtered result here, while the list shows it without the item
        /// being merged.
        /// </summary>
        private BaseObservableCollection<Cidery> _currentFilteredCideryList;

        //field for edit cider's ratelist
        private List<RetailerApiModel> _fullOnlineRetailerList;
        /// <summary>
        /// Grouped source with a CIDERIES and a RETAILERS group; it stays the list's ItemsSource in
        /// editing mode and is filled or cleared in place.
        /// </summary>
        private OnlineRetailerListGroup _currentFilteredOnlineRetailers;
        /// <summary>
        /// Set by the OnlineRetailerCreated message callback and used once by OnAppearing.
        /// </summary>
        private Location _addedOnlineRetailer;

        //fields of defining the searching scenario
        private SearcPageKind _searchPageKind;

        /// <summary>
        /// Raised each time the search box gets focus, in every mode.
        /// </summary>
        public event Action OnKeyboardShown;

        /// <summary>
        /// Backing state for AcquireTapLock and ReleaseTapLock, used by ShowCideryDetailPage.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        //constructor for regular search cider n cidery page
        private SearchPageContentView(IDataRepository repo, SearchPage enclosingPage, DebugTraceFileLogger debugLog)
        {
            // Startup tracing marks the start here; the block at the end either clears the trace
            // or records the end.
            debugLog.LogTraceDetail(TraceKind.Startup, "Start Initialize Search Page Content View");

            InitializeComponent();
            _data = repo;
            _enclosingPage = enclosingPage;

            _searchBar = SearchBar;
            _searchPageKind = SearcPageKind.SearchCiderAndCideries;

            EmptyLabel.Text = "Type in a cider or cidery to start rating!";
            FooterSearchCiderOrCideryForMerge.IsVisible = false;


            // No results until the user types; SetListView sets the source once a query is long
            // enough.
            listView.ItemsSource = null;
            listView.ItemTemplate = new ListViewDataTemplateSelector(_data);
            // Every text change starts a search; SetListView serializes the calls with
            // listViewLock.
            _searchBar.TextChanged += async (object sender, TextChangedEventArgs arg) => await SetListView();
            // Hidden until a query is long enough; SetListView shows it then, but only for users
            // who may add cideries.
            AddCideryBtn.IsVisible = false;

            if(!_data.CurrentUser.CanAddCideries)
                AddCideryBtn.IsEnabled = false;

            // The startup trace is cleared when it has content with no "fail" in it; when it is
            // null or holds "fail" the end marker is appended instead.
            var output = debugLog.GetTraceContent(TraceKind.Startup);
            if (output != null && !output.Contains("fail"))
                debugLog.ClearLogContent(TraceKind.Startup);
            else
                debugLog.LogTraceDetail(TraceKind.Startup, "End Initialize Search Page Content View");

            _searchBar.Focused += (object sender, FocusEventArgs args) => 
            {
                OnKeyboardShown?.Invoke();
            };
        }

        //constructor for merge cider page
        private SearchPageContentView(IDataRepository repo, Cider ciderToMerge, SearchCiderToMergeWithPage enclosingPage)
        {
            // Merge-cider mode: no startup tracing, and the item being merged is kept to leave it
            // out of the results.
            InitializeComponent();
            _data = repo;
            _ciderToMerge = ciderToMerge;
            _enclosingPage = enclosingPage;

            _searchBar = SearchBar;
            _searchPageKind = SearcPageKind.SearchCiderForMerging;

            // Merge pages hide the footer for adding cideries.
            FooterSearchCiderAndCideries.IsVisible = false;
            EmptyLabel.Text = "Type in a cider name";


            listView.ItemsSource = null;
            listView.ItemTemplate = new ListViewDataTemplateSelector(_data);
            _searchBar.TextChanged += async (object sender, TextChangedEventArgs arg) => await SetListView();

            _searchBar.Focused += (object sender, FocusEventArgs args) =>
            {
                OnKeyboardShown?.Invoke();
            };
        }

        //constructor for merge cidery page
        private SearchPageContentView(IDataRepository repo, Cidery cideryToMerge, SearchCideryToMergeWithPage enclosingPage)
        {
            // Merge-cidery mode, set up the same way as merge-cider but filtering cideries.
            InitializeComponent();
            _data = repo;
            _cideryToMerge = cideryToMerge;
            _enclosingPage = enclosingPage;

            _searchBar = SearchBar;
            _searchPageKind = SearcPageKind.SearchCideryForMerging;

            FooterSearchCiderAndCideries.IsVisible = false;
            EmptyLabel.Text = "Type in a cidery name";


            listView.ItemsSource = null;
            listView.ItemTemplate = new ListViewDataTemplateSelector(_data);
            _searchBar.TextChanged += async (object sender, TextChangedEventArgs arg) => await SetListView();

            _searchBar.Focused += (object sender, FocusEventArgs args) =>
            {
                OnKeyboardShown?.Invoke();
            };
        }

        //constructor for edit cidery's ShippingInfo
        private SearchPageContentView(IDataRepository repo, string query, List<RetailerApiModel> fullOnlineRetailerList, SearchCideryToEditPage enclosingPage)
        {
            // Editing mode: results are grouped, and retailers are filtered from the list passed
            // in rather than from the repository's cidery search.
            InitializeComponent();
            _data = repo;
            _enclosingPage = enclosingPage;

            _searchBar = SearchBar;
            _searchPageKind = SearcPageKind.SearchCideryForEditing;
            _fullOnlineRetailerList = fullOnlineRetailerList;

            FooterLabel.IsVisible = false;
            EmptyLabel.Text = "Type in a cidery or retailer name";


            // Both groups start empty; SearchUtils.FilterRetailerList fills them in place, so the
            // source set here is never replaced.
            _currentFilteredOnlineRetailers = new OnlineRetailerListGroup(
                new ListGroup<ViewModelBase>("CIDERIES", null, new BaseObservableCollection<ViewModelBase>()),
                new ListGroup<ViewModelBase>("RETAILERS", null, new BaseObservableCollection<ViewModelBase>()));

            listView.ItemsSource = _currentFilteredOnlineRetailers;
            listView.IsGroupingEnabled = true;
            listView.GroupHeaderTemplate = new DataTemplate(() =>
            {
                return new CiderPageListViewHeaderCell();
            });
            // Grouped cells use their own header and item templates instead of
            // ListViewDataTemplateSelector.
            listView.ItemTemplate = new ListViewShippingBusinessDataTemplateSelector();


            AddCideryBtn.IsVisible = false;

            if (!_data.CurrentUser.CanAddCideries)
                AddCideryBtn.IsEnabled = false;

            _searchBar.TextChanged += async (object sender, TextChangedEventArgs arg) => await SetListView();

            _searchBar.Focused += (object sender, FocusEventArgs args) =>
            {
                OnKeyboardShown?.Invoke();
            };

            // Assigned after the handlers are attached, so a query that differs from the current
            // text fires TextChanged and runs the first search at once.
            _searchBar.Text = query;
        }

        /// <summary>
        /// Called by the enclosing page when it reappears, usually after a page pushed from here
        /// has closed.
        /// </summary>
        public async Task OnAppearing()
        {
            // if the page is search cider page and the previous page is add cider page and the user is submit a new cider, or search cidery
            if(_searchPageKind == SearcPageKind.SearchCiderAndCideries || _searchPageKind == SearcPageKind.SearchCideryForEditing)
            {
                // The subscription made by AddCideryBtn_Clicked is only needed while the add page
                // is open, so it is removed on return; otherwise every click would add another
                // subscription.
                MessagingCenter.Unsubscribe<AddCideryPage, Cidery>(this, "CideryCreated");

                if (_addedCidery != null)
                {
                    // A cidery created on the add page is shown straight away; resetting the field
                    // afterwards stops it from opening again on the next appearance.
                    await _enclosingPage.Navigation.PushAsync(await CideryDetailsPage.CreatePage(_addedCidery, _data, "SearchPage"));
                    _addedCidery = null;
                }
            }

            // refresh the query result if the page is search cider&cideries page
            if (_searchPageKind == SearcPageKind.SearchCiderAndCideries)
            {
                // Here the list is refreshed only for queries longer than two characters;
                // SetListView searches from two characters.
                var query = _searchBar?.Text;
                if (!string.IsNullOrWhiteSpace(query) && query.Length > 2)
                {
                    // A fresh search picks up changes made on pages opened from here; the source
                    // is nulled first so the list rebinds fully.
                    this._currentFilteredList = await SearchUtils.FilterCidersAndCideries(_searchBar.Text, _data);
                    listView.ItemsSource = null;
                    listView.ItemsSource = _currentFilteredList;
                }

                if (_lastTappedCider != null)
                {
                    // Refresh the cells only if the tapped cider's rating state changed while its
                    // detail page was open, e.g. IsRatedByUser went from false to true.
                    if (_currentFilteredList != null && _lastTappedRatingWasUser != _lastTappedCider.IsRatedByUser)
                        this._currentFilteredList.SignalCollectionChanged();

                    _lastTappedCider = null;
                }
            }

            // if the page is search cider&cideries page and the previous page is add retailer page, and the user is submit a new retailer
            if (_searchPageKind == SearcPageKind.SearchCideryForEditing)
            {
                // Same one-shot pattern as CideryCreated, for retailers added through
                // AddRetailBusinessBtn_Clicked.
                MessagingCenter.Unsubscribe<AddShippingBusinessPage, Location>(this, "OnlineRetailerCreated");

                if (_addedOnlineRetailer != null)
                {
                    await _enclosingPage.Navigation.PushAsync(await LocationDetailsPage.CreatePage(_data, _addedOnlineRetailer));
                    _addedOnlineRetailer = null;
                }

                // try to refresh the cached retailer list
                var reloadRetailListResult = await _data.GetAllOnlineRetailers();
                // If the reload fails or returns null, the earlier cached list stays in use.
                if (reloadRetailListResult != null && reloadRetailListResult.Succeeded)
                    _fullOnlineRetailerList = reloadRetailListResult.Result;

                // refresh the query result if the page is search Edit cider&cideries page
                var query = _searchBar?.Text;
                // Refills the grouped source in place, so the ItemsSource is not reassigned.
                if (!string.IsNullOrWhiteSpace(query) && query.Length > 2)
                    await SearchUtils.FilterRetailerList(_searchBar.Text, _data, _fullOnlineRetailerList, _currentFilteredOnlineRetailers);
            }
        }

        /// <summary>
        /// Subscribes before opening the add page so the created cidery is captured; OnAppearing
        /// unsubscribes when this view shows again.
        /// </summary>
        private async void AddCideryBtn_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<AddCideryPage, Cidery>(this, "CideryCreated", ((editCideryPg, cidery) =>
            {
                _addedCidery = cidery;
            }));

            await _enclosingPage.Navigation.PushModalAsync(AddCideryPage.CreatePage(_data));
        }

        /// <summary>
        /// Same pattern as AddCideryBtn_Clicked, for online retailers in editing mode.
        /// </summary>
        private async void AddRetailBusinessBtn_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<AddShippingBusinessPage, Location>(this, "OnlineRetailerCreated", ((addRetailerPg, retailer) =>
            {
                _addedOnlineRetailer = retailer;
            }));

            await _enclosingPage.Navigation.PushModalAsync(AddShippingBusinessPage.CreatePage(_data));
        }

        #region BusinessLogics

        /// <summary>
        /// Returns true only when the box was empty and focus was requested; with text already
        /// present it does nothing and returns false.
        /// </summary>
        public bool SetFocusToQueryBox()
        {
            if (string.IsNullOrEmpty(_searchBar.Text))
            {
                _searchBar.Focus();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting the text fires TextChanged, so this also runs the search for the given query.
        /// </summary>
        public void SetPropertiesForSearchAndEditCideryShippingInfo(string cideryQuery)
        {
            _searchBar.Text = cideryQuery;
        }

        public void DismissKeyboard()
        {
            // Unfocusing to hide the keyboard is done only on iOS.
            if (Device.RuntimePlatform == Device.iOS)
                _searchBar.Unfocus();
        }

        /// <summary>
        /// The parameters are unused; the method always reads the current search box text.
        /// </summary>
        private async Task SetListView(object sender = null, TextChangedEventArgs e = null)
        {
            // reset footer with longform of text
            FormattedString fs = new FormattedString();
            // The footer is rebuilt on every call, before the lock, since a short query clears it
            // below.
            fs.Spans.Add(new Span { Text = "Can't find the cider you're looking for?\nTap on the" });
            fs.Spans.Add(new Span { Text = " cidery ", BackgroundColor = (Color)Application.Current.Resources["LightGray"] });
            fs.Spans.Add(new Span { Text = "that makes the cider, and add missing cider there." });
            FooterLabel.FormattedText = fs;

            // With an infinite timeout the wait always succeeds, so calls queue up; each reads the
            // text only after getting the lock, so a queued call searches the latest text, and one
            // that finds the same text already handled returns early.
            if (await listViewLock.WaitAsync(Timeout.Infinite)) // after a search still running, then for the latest text
            {
                try
                {
                    var query = _searchBar.Text;

                    // Example: typing "ab" and then "abc" quickly can let the first call search
                    // "abc", and the second then finds _previousSearch equal to "abc" and returns.
                    if (_previousSearch == query && listView.ItemsSource != null)
                        return;

                    // Queries of zero or one character, or only whitespace, show the empty state
                    // instead of searching.
                    if (string.IsNullOrWhiteSpace(query) || query.Length < 2)
                    {
                        // show empty list
                        EmptyLabelLayout.IsVisible = true;

                        FooterLabel.Text = "";

                        AddCideryBtn.IsVisible = false;
                        AddRetailBusiness.IsVisible = false;

                        // Editing mode clears its grouped source in place; the other modes drop
                        // their source.
                        if (_searchPageKind == SearcPageKind.SearchCideryForEditing)
                            _currentFilteredOnlineRetailers.Clear();
                        else
                            listView.ItemsSource = null;
                    }
                    else
                    {
                        // search and update the list
                        EmptyLabelLayout.IsVisible = false;

                        if (_data.CurrentUser.CanAddCideries)
                            AddCideryBtn.IsVisible = true;

                        // The add-retailer button appears only in editing mode.
                        AddRetailBusiness.IsVisible = _searchPageKind == SearcPageKind.SearchCideryForEditing;

                        switch (_searchPageKind)
                        {
                            case SearcPageKind.SearchCiderAndCideries:
                                _currentFilteredList = await SearchUtils.FilterCidersAndCideries(query, _data);
                                listView.ItemsSource = null;
                                listView.ItemsSource = _currentFilteredList;
                                break;
                            case SearcPageKind.SearchCiderForMerging:
                                _currentFilteredCiderList = await SearchUtils.FilterCiders(query, _data);
                                listView.ItemsSource = null;
                                // The cider being merged is left out so it can't be merged with
                                // itself.
                                listView.ItemsSource = _currentFilteredCiderList.Where(c => c.CiderId != _ciderToMerge.CiderId);
                                break;
                            case SearcPageKind.SearchCideryForMerging:
                                _currentFilteredCideryList = await SearchUtils.FilterCideries(query, _data);
                                listView.ItemsSource = null;
                                // Likewise the cidery being merged is left out of its own results.
                                listView.ItemsSource = _currentFilteredCideryList.Where(c => c.CideryId != _cideryToMerge.CideryId);
                                break;
                            case SearcPageKind.SearchCideryForEditing:
                                await SearchUtils.FilterRetailerList(query, _data, _fullOnlineRetailerList, _currentFilteredOnlineRetailers);
                                break;
                        }
                    }

                    // Recorded only after the list has been updated; an early return keeps the
                    // earlier value.
                    _previousSearch = query;
                }
                finally
                {
                    // Released in finally, so a search that throws doesn't leave later searches
                    // and all taps blocked.
                    listViewLock.Release();
                }
            }
        }

        private async void ListTapped(object sender, SelectedItemChangedEventArgs e)
        {
            // A zero timeout means a tap made during a running search is dropped rather than
            // queued.
            if (await listViewLock.WaitAsync(0))
            {
                try
                {
                    // A cleared selection arrives here as a null item; the return still runs the
                    // finally that releases the lock.
                    if (e.SelectedItem == null) return;

                    if (e.SelectedItem is Cider)
                    {
                        Cider cider = e.SelectedItem as Cider;
                        // Kept so OnAppearing can check whether the rating changed while the
                        // detail page was open.
                        _lastTappedCider = cider;
                        _lastTappedRatingWasUser = cider.IsRatedByUser;

                        if (_searchPageKind == SearcPageKind.SearchCiderAndCideries)
                        {
                            // show cider detail page
                            await (_enclosingPage as SearchPage).ShowCiderDetailPage(cider);
                        }
                        else if(_searchPageKind == SearcPageKind.SearchCiderForMerging)
                        {
                            // Opens the merge screen for the chosen pair; in merge mode the chosen
                            // cider can't be the one being merged, since SetListView filters it
                            // out.
                            await _enclosingPage.Navigation.PushModalAsync(new CombineCiderOrCideryPage(_ciderToMerge, cider, _data));
                        }
                    }
                    else if (e.SelectedItem is Cidery)
                    {
                        // if normal search cidery
                        if(_searchPageKind == SearcPageKind.SearchCiderAndCideries)
                        {
                            Cidery cidery = e.SelectedItem as Cidery;

                            // new filter lookup code
                            await ShowCideryDetailPage(cidery, e);
                        }
                        // or merge cidery page
                        else if (_searchPageKind == SearcPageKind.SearchCideryForMerging)
                        {
                            await _enclosingPage.Navigation.PushModalAsync(new CombineCiderOrCideryPage(_cideryToMerge, e.SelectedItem as Cidery, _data));
                        }
                        // or cidery edit ShippingInfo page
                        else if(_searchPageKind == SearcPageKind.SearchCideryForEditing)
                        {
                            // In editing mode a cidery opens its edit page modally with true as
                            // the third argument.
                            await _enclosingPage.Navigation.PushModalAsync(await EditCideryPage.CreatePage(e.SelectedItem as Cidery, _data, true));
                        }
                    }
                    // the user is accessing edit cider's ratelist page
                    else if (e.SelectedItem is RetailerApiModel)
                    {
                        // redirect page
                        var retailer = e.SelectedItem as RetailerApiModel;
                        // Retailer results are API models, so the full location is loaded before
                        // the edit page opens.
                        var location = await _data.GetLocationDetails(retailer.RetailPlaceId);

                        // A null or failed result shows an alert and returns without clearing the
                        // selection.
                        if(location == null || !location.Succeeded)
                        {
                            await _enclosingPage.DisplayAlert("Problem loading information about this retailer", "Please try again or restart the app", "Ok");
                            return;
                        }
                        await this.Navigation.PushModalAsync(AddShippingBusinessPage.CreatePage(location.Result, _data, true));
                    }

                    // Clears the highlight so the same row can be tapped again.
                    listView.SelectedItem = null;
                }
                finally
                {
                    listViewLock.Release();
                }
            }
        }

        /// <summary>
        /// Builds and pushes the cidery detail page, with the activity indicator on and the tap
        /// lock held the whole time.
        /// </summary>
        private async Task ShowCideryDetailPage(Cidery cidery, SelectedItemChangedEventArgs e)
        {
            // Errors are stored and shown after the finally block, so the indicator is stopped and
            // the tap lock released before the alert is awaited.
            string errorTitle = null;
            string errorDescription = null;

            // prevent double navigation
            if (this.AcquireTapLock())
            {
                // When the tap lock is already held, the method does nothing.
                try
                {
                    this._enclosingPage.StartActivityIndicator();
                    
                    var detailsPage = await CideryDetailsPage.CreatePage(cidery, this._data, "SearchPage");

                    await this._enclosingPage.Navigation.PushAsync(detailsPage);
                }
                catch (TaskCanceledException ex)
                {
                    // TaskCanceledException is caught before the general handler and reported as a
                    // network timeout at Info severity.
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    this._enclosingPage.ReportException("NetworkTimeout", ex, ErrorSeverity.Info);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cidery";
                    errorDescription = "Please try again or restart the app";
                    this._enclosingPage.ReportException("FailedToGetCidery", ex, ErrorSeverity.Error);
                }
                finally
                {
                    // Runs on success and failure alike, so the indicator never stays on and the
                    // lock is always freed.
                    _enclosingPage.StopActivityIndicator();
                    listView.SelectedItem = null;
                    this.ReleaseTapLock();
                }

                // if there was an error inform user
                if (errorTitle != null)
                {
                    // Shown only when one of the catch blocks set a title.
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }

        //to refresh the search page when the ciders and cideries list has been updated
        public async Task RefreshCiderandCideryList()
        {
            // do not allow refreshing while busy
            if (!_refreshLock.Wait(0))
                return;

            // The finally block stops the indicator and releases _refreshLock, even when an
            // availability check throws.
            try
            {
                _enclosingPage.StartActivityIndicator();

                // this task gets ciders and cideries if needed - and sets the flag - does not have to meet timing window
                var isCiderListAvailableTask = _data.IsCiderListAvailable(true);
                // The true argument is passed to both checks, which run at the same time.
                var isCideryListAvailableTask = _data.IsCideryListAvailable(true);

                // Waits for both checks; an exception from either propagates after the finally
                // block runs.
                await Task.WhenAll(new[] { isCiderListAvailableTask, isCideryListAvailableTask });

                // Both tasks are complete after WhenAll; the list is refreshed only when both
                // lists are reported available.
                if (isCiderListAvailableTask.IsCompleted && isCiderListAvailableTask.Result
                    && isCideryListAvailableTask.IsCompleted && isCideryListAvailableTask.Result)
                {
                    // Clearing the previous query stops SetListView from skipping the unchanged
                    // text, so the results are rebuilt from the new lists.
                    _previousSearch = null;
                    await SetListView();
                }
            }
            finally
            {
                _enclosingPage.StopActivityIndicator();
                _refreshLock.Release();
            }
        }

        /// <summary>
        /// Chooses how to close the host page from the current mode.
        /// </summary>
        private async void ClosePage_Clicked(object sender, EventArgs e)
        {
            // Merge pages are closed as modals; the other modes close with PopAsync.
            bool isParentPageModalPage = _searchPageKind == SearcPageKind.SearchCideryForMerging || _searchPageKind == SearcPageKind.SearchCiderForMerging;

            if (isParentPageModalPage)
                await _enclosingPage.Navigation.PopModalAsync();
            else
                await _enclosingPage.Navigation.PopAsync();
        }

        #endregion

        /// <summary>
        /// Factory for normal cider and cidery search.
        /// </summary>
        public static SearchPageContentView CreatePage(IDataRepository repo, SearchPage enclosingPage, DebugTraceFileLogger debugLog)
        {
            return new SearchPageContentView(repo, enclosingPage, debugLog);
        }

        /// <summary>
        /// Factory for choosing the cider to merge with; the given cider is left out of the
        /// results.
        /// </summary>
        public static SearchPageContentView CreatePage(IDataRepository repo, Cider ciderToMerge, SearchCiderToMergeWithPage enclosingPage)
        {
            return new SearchPageContentView(repo, ciderToMerge, enclosingPage);
        }

        /// <summary>
        /// Factory for choosing the cidery to merge with; the given cidery is left out of the
        /// results.
        /// </summary>
        public static SearchPageContentView CreatePage(IDataRepository repo, Cidery cideryToMerge, SearchCideryToMergeWithPage enclosingPage)
        {
            return new SearchPageContentView(repo, cideryToMerge, enclosingPage);
        }

        // for enclosing page of search edit cidery's ShippingInfo
        public static SearchPageContentView CreatePage(IDataRepository repo, string query, List<RetailerApiModel> fullOnlineRetailerList, SearchCideryToEditPage enclosingPage)
        {
            // The query starts a search right away, and the retailer list is the starting cache
            // that OnAppearing reloads.
            return new SearchPageContentView(repo, query, fullOnlineRetailerList, enclosingPage);
        }
    }
}
