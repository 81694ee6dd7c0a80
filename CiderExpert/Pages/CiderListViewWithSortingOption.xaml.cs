using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Interfaces;

namespace CalleVo.Pages
{
    //the head and sorting options are manually managed and the underlying list is wrapped in a stacklayout, this allows the list to be used with nav bar shadwos (as they are shown on the stack layout, rather than tablelike view) and also allows a header on my android device 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CiderListViewWithSortingOption : ContentView, ITapLock
    {
        #region Constructor and Data Members  

        //the page this list is on
        private ICiderListContainerPage _page;

        //stores data to avoid repeated calculations unless needed
        private string _previousSearch;
        /// <summary>
        /// Holds the filtered, sorted result of the last non-blank search, so a longer search can
        /// narrow it instead of the full list. It is null after a blank search.
        /// </summary>
        private IEnumerable<IDisplayCider> _previousFilteredList;
        /// <summary>
        /// Counted once at construction and stays 0 when ciders is null. Later changes to the
        /// collection don't update it.
        /// </summary>
        private int _count;
        private IObservableCollection<IDisplayCider> _fullCiderList;
        private IObservableCollection<IDisplayCider> _curDisplayedCiderList;
        /// <summary>
        /// The tapped cider and its IsRatedByUser value at tap time. OnAppearing compares them to
        /// detect a rating made on the detail page.
        /// </summary>
        private Cider _lastTappedCider;
        private bool _lastTappedRatingWasUser;
        private IDataRepository _data;

        //used for displaying a message about no content if the list does not have any cider
        private Label _labelForEmptyListViews;
        private string _messageIfListViewIsEmpty;


        private bool _sortByName;
        private CiderListViewWithSortingOptionViewModel _viewModel;

        TapLock ITapLock.TapLockVars { get; set; }

        //constructor - note should use CreateView to generate; this is private to aid doing async initialisation
        private CiderListViewWithSortingOption(
            string header1, 
            string header2, 
            IObservableCollection<IDisplayCider> ciders, 
            IDataRepository dataRepository, 
            ICiderListContainerPage enclosingPage, 
            string messageIfListViewIsEmpty,
            bool includeSearchBar)
        {
            _data = dataRepository;
            _page = enclosingPage;
            // Both fields start as the same collection. Sorting and searching replace only
            // _curDisplayedCiderList with new collections, so _fullCiderList keeps the original
            // set.
            _fullCiderList = _curDisplayedCiderList = ciders;
            _messageIfListViewIsEmpty = messageIfListViewIsEmpty;

            if(ciders != null)
                _count = ciders.Count();

            _viewModel = new CiderListViewWithSortingOptionViewModel { Header1 = header1, Header2 = header2 };
            // The search bar is offered only when there is at least one cider, whatever
            // includeSearchBar says.
            _viewModel.IncludeSearchBar = (includeSearchBar && ciders != null && _count > 0);

            // Set before InitializeComponent so the bindings it creates see the view model
            // straight away.
            BindingContext = _viewModel;
            InitializeComponent();
            // Uses CiderListView and ListViewHeader, which exist only after InitializeComponent.
            InitializeCiderListView();
        }



        #endregion

        #region Initializing and Binding

        //initilizes listview
        private void InitializeCiderListView()
        {
            _sortByName = true;

            CiderListView.ItemTemplate = new ListViewDataTemplateSelector(_data, null);

            //some marshalling is done in the datamanager for the collection here
            CiderListView.ItemsSource = _curDisplayedCiderList;

            // Only reflects emptiness at construction. SetHeaderForEmptyListViews adds or removes
            // the label later.
            if(_messageIfListViewIsEmpty != null && _count == 0)
            {
                //display message
                _labelForEmptyListViews = new Label
                {
                    Text = _messageIfListViewIsEmpty,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 20,
                };
                ListViewHeader.Children.Add(_labelForEmptyListViews);
            }            

            //ios listviews add a sep at the end that this removes
            if (Device.RuntimePlatform == Device.iOS)
            {
                CiderListView.Footer = new StackLayout();
            }

            //handle selection of cider
            CiderListView.ItemSelected += HandleListClick;

            // Applies the initial name sort. It goes through the tap lock, so it is skipped if the
            // lock is already held.
            SortByNameLbl_Tapped(null, null);
        }

        //this handles the selected item, and then loads or updates the cider info item
        private async void HandleListClick(Object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing SelectedItem after navigation raises ItemSelected again with null, and that
            // event is ignored here.
            if (args.SelectedItem == null)
                return;

            // Items are either a Cider or an OthersCider wrapping one.
            Cider cider = args.SelectedItem as Cider;
            if (cider == null)
                cider = (args.SelectedItem as OthersCider).Cider;

            _lastTappedCider = cider;
            _lastTappedRatingWasUser = _lastTappedCider.IsRatedByUser;

            await ShowCiderDetailPage(_lastTappedCider, _data);
        }

        #endregion

        #region Event Handlers

        //handles search lists
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //take lock to ciderlist, this is required as resetting lists concurrently crashes application
            lock (CiderListView)
            {
                string search = (sender as SearchBar)?.Text;

                // An unchanged search does nothing unless ItemsSource has been cleared.
                if (_previousSearch == search && CiderListView.ItemsSource != null)
                    return;

                IEnumerable<IDisplayCider> list;

                if (string.IsNullOrWhiteSpace(search))
                {
                    // A blank search shows the full list again in the current sort order.
                    if(_sortByName)
                        list = _fullCiderList.OrderBy(c => c.Name);
                    else
                        list = _fullCiderList.OrderByDescending(c => c.Rating).ThenBy(c => c.Name);

                    CiderListView.ItemsSource = null;
                    CiderListView.ItemsSource = _curDisplayedCiderList = new BaseObservableCollection<IDisplayCider>(list);
                    // Cleared so the next non-blank search starts from the full list.
                    _previousFilteredList = null;
                }
                else
                {
                    IEnumerable<IDisplayCider> iteratedList = null;

                    // A search that extends the previous one can only match a subset, so the
                    // previous result is filtered again. For example, "ap" then "app" filters only
                    // the "ap" matches. Searches containing a digit always start from the full
                    // list.
                    if (!string.IsNullOrWhiteSpace(_previousSearch) && search.StartsWith(_previousSearch) && !SearchUtils.ContainsDigit(search))
                    {
                        iteratedList = _previousFilteredList;
                    }
                    else
                    {
                        iteratedList = _fullCiderList;
                    }

                    iteratedList = SearchUtils.FilterCiders(search, iteratedList);

                    if (_sortByName)
                        iteratedList = iteratedList.OrderBy(c => c.Name);
                    else
                        iteratedList = iteratedList.OrderByDescending(c => c.Rating).ThenBy(c => c.Name);

                    CiderListView.ItemsSource = null;
                    CiderListView.ItemsSource = _curDisplayedCiderList = new BaseObservableCollection<IDisplayCider>(iteratedList);
                    _previousFilteredList = iteratedList;

                }


                // Recorded even when blank or null so the repeat check compares against the latest
                // text.
                _previousSearch = search;
            }
        }


        //handles loading the cider detail page
        public async Task ShowCiderDetailPage(Cider cider, IDataRepository dataRepository)
        {
            string errorTitle = null;
            string errorDescription = null;

            // Only one detail page can load at a time. A tap while the lock is held does nothing.
            if (this.AcquireTapLock())
            {
                try
                {
                    if (cider != null)
                    {
                        _page.StartActivityIndicator();

                        var detailsPage = await CalleVo.Pages.NewVersion.CiderPage.CreateCiderPage(dataRepository, cider, _page.GetType().Name);

                        // On an exception this line is skipped, so the indicator is stopped again
                        // in the error path below.
                        _page.StopActivityIndicator();

                        await Navigation.PushAsync(detailsPage);
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _page.ReportException("NetworkTimeout", ex, ErrorSeverity.Error);
                }
                catch (Exception ex)
                {
                    //opening multiple pages seems to break it
                    //note I don't know how to reproduce this - seems like opening multiple pages and then killing app crashed it (suspect this is a race condition on timeout on retriving desc)
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _page.ReportException("FailedToLoadCider", ex, ErrorSeverity.Critical);
                }
                finally
                {
                    // Released in finally so a failed load doesn't leave all later taps blocked.
                    this.ReleaseTapLock();
                }

                if (errorTitle != null)
                {
                    _page.StopActivityIndicator();
                    await _page.DisplayAlert(errorTitle, errorDescription, "Ok");
                }

                // Clearing the selection lets the same row be tapped again. This raises the null
                // selection ignored in HandleListClick.
                if (cider != null)
                    CiderListView.SelectedItem = null;
            }
        }

        //fires when sort name is clicked, handles sorting by name
        private void SortByNameLbl_Tapped(object sender, EventArgs eventArgs)
        {
            if (this.AcquireTapLock())
            {
                _sortByName = true;

                //update background color
                SortByNameLbl.BackgroundColor = (Color)Application.Current.Resources["ActiveBackgroundColor"];
                SortByRatingLbl.BackgroundColor = (Color)Application.Current.Resources["InactiveBackgroundColor"];

                //take lock on listview (done so that concurrent edits dont cause errors)
                lock (CiderListView)
                {
                    // Sorts the displayed list, not the full one, so an active search filter is
                    // kept.
                    var sortedResult = _curDisplayedCiderList.OrderBy(ds => ds.Name);
                    _curDisplayedCiderList = new BaseObservableCollection<IDisplayCider>(sortedResult);
                    CiderListView.ItemsSource = null;
                    CiderListView.ItemsSource = _curDisplayedCiderList;
                }

                this.ReleaseTapLock();
            }
        }

        //fires when sort rating is clicked, handles sorting by rating
        private void SortByRating_Tapped(object sender, EventArgs eventArgs)
        {
            if (this.AcquireTapLock())
            {
                _sortByName = false;

                SortByRatingLbl.BackgroundColor = (Color)Application.Current.Resources["ActiveBackgroundColor"];
                SortByNameLbl.BackgroundColor = (Color)Application.Current.Resources["InactiveBackgroundColor"];

                lock (CiderListView)
                {
                    // Unlike the search path, equal ratings are not ordered by name.
                    // OrderByDescending is stable, so ties keep their current order.
                    var sortedResult = _curDisplayedCiderList.OrderByDescending(ds => ds.Rating);
                    _curDisplayedCiderList = new BaseObservableCollection<IDisplayCider>(sortedResult);
                    CiderListView.ItemsSource = null;
                    CiderListView.ItemsSource = _curDisplayedCiderList;
                }

                this.ReleaseTapLock();
            }
        }


        public void OnAppearing()
        {
            //this is required as ciders listed might have been rated locally 
            if(_lastTappedCider != null)
            {
                //if the lists are not null and the IsRated status has changed, signal that the cider has changed
                if(_curDisplayedCiderList != null && !(_lastTappedRatingWasUser == _lastTappedCider.IsRatedByUser))
                    _curDisplayedCiderList.SignalElementChanged(_lastTappedCider);

                // Cleared so each tap is checked only once.
                _lastTappedCider = null;
            }
        }

        /// <summary>
        /// This method is called by the page on appearing, it checks if any of the lists are empty and if they are are add the _messageIfListViewIsEmpty to it and removes the search bar (otherwise re-adds searchbar and messages
        /// </summary>
        public void SetHeaderForEmptyListViews()
        {
            //if ciders is empty
            if (_fullCiderList.Count() == 0)
            {
                _viewModel.IncludeSearchBar = false;

                if (_messageIfListViewIsEmpty != null)
                {
                    // Reuses the label from the constructor if one was made. Only a label created
                    // here gets the text colour.
                    if (_labelForEmptyListViews == null)
                    {
                        _labelForEmptyListViews = new Label
                        {
                            Text = _messageIfListViewIsEmpty,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 20,
                            TextColor = Color.FromHex("#ffa56a6a"),
                        };
                    }

                    if (!ListViewHeader.Children.Contains(_labelForEmptyListViews))
                    {
                        ListViewHeader.Children.Add(_labelForEmptyListViews);
                    }
                }
            }
            else
            {
                // Turns the search bar on whenever the list has ciders, even if the view was
                // created with includeSearchBar false.
                _viewModel.IncludeSearchBar = true;

                if (_labelForEmptyListViews != null)
                {
                    if (ListViewHeader.Children.Contains(_labelForEmptyListViews))
                    {
                        ListViewHeader.Children.Remove(_labelForEmptyListViews);
                    }
                }
            }
        }

        #endregion


        //generator
        public static CiderListViewWithSortingOption CreateView(
            string header1, 
            string header2, 
            IObservableCollection<IDisplayCider> ciders, 
            IDataRepository dataRepository, 
            ICiderListContainerPage enclosingPage,
            string messageIfListViewIsEmpty,
            bool includeSearchBar = true)
        {
            return new CiderListViewWithSortingOption(header1, header2, ciders, dataRepository, enclosingPage, messageIfListViewIsEmpty, includeSearchBar);
        }
    }
}
