/*
 * Builds a Xamarin.Forms stack made of a header area above a ListView. The list shows either
 * ciders or taste-menu items, and can add a title bar, a picker of top-rated lists and a search
 * bar. The static CreateView factories build the ListView and pass it to one of four private
 * constructors; each constructor fills the shared fields and then calls InitializeCiderListView,
 * which assembles the header and wires item selection. Search-text and picker changes go through
 * SetListView, which swaps ItemsSource and keeps the _curDisplayed collections in step with it.
 * Taps pass through SetLastTappedItems, which records the tapped item and its user-rated flag
 * before opening the detail or merge page; OnAppearing later compares that flag to refresh the
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Interfaces;
using Xamarin.Forms;

namespace CalleVo.Pages
{
	/// <summary>
	/// Implements ITapLock so that ShowCiderDetailPage can call AcquireTapLock and ReleaseTapLock
	/// on this view.
	/// </summary>
	public class CiderListView : StackLayout, ITapLock
	{
		private ListView _listView;
		private ICiderListContainerPage _page;
		private SearchBar _searchBar;
		private Picker _picker;
		/// <summary>
		/// The last search text and its result let a longer query filter the earlier result instead
		/// of the full list.
		/// </summary>
		private string _previousSearch;
		private IEnumerable<Object> _previousFilteredList; // of type IEnumerable<Cider> or IEnumerable<TasteMenuItem>
		private IObservableCollection<Cider> _fullCiderList;
		/// <summary>
		/// Holds the collection currently bound to the ListView in cider mode, and is null while
		/// menu items are bound; OnAppearing signals row changes through it.
		/// </summary>
		private IObservableCollection<Cider> _curDisplayedCiderList;
		private Cider _lastTappedCider;
		private IObservableCollection<TasteMenuItem> _fullMenuList;
		private IObservableCollection<TasteMenuItem> _curDisplayedMenuList;
		private TasteMenuItem _lastTappedMenuItem;
		/// <summary>
		/// Captures IsRatedByUser at tap time so that OnAppearing can tell whether the rating
		/// changed on the page that was opened.
		/// </summary>
		private bool _lastTappedRatingWasUser;
		/// <summary>
		/// Item count taken at construction; it decides whether the search bar and the empty-list
		/// message are added. In the top-rated constructor it counts the lists, not the ciders.
		/// </summary>
		private int _count;
		private bool _includeSearchBar;
		/// <summary>
		/// Stays true in every constructor except the taste-menu one.
		/// </summary>
		private bool _isCiderList = true;
		private IDataRepository _data;
		private StackLayout _headerForListViews;
		private Label _labelForEmptyListViews;
		private string _messageIfListViewIsEmpty;
        TapLock ITapLock.TapLockVars { get; set; }

        /// <summary>
        /// Taste-menu constructor: it shows TasteMenuItems below a caller-supplied header and adds
        /// no title bar or background colour.
        /// </summary>
        private CiderListView(ListView listView, IObservableCollection<TasteMenuItem> tasteMenuItems, 
            IDataRepository dataRepository, ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, View header, bool includeSearchBar)
		{
			_data = dataRepository;
			_listView = listView;
		    _fullMenuList = tasteMenuItems;
			_page = enclosingPage;
			_messageIfListViewIsEmpty = messageIfListViewIsEmpty;
			_isCiderList = false;
		    _includeSearchBar = includeSearchBar;

		    _curDisplayedMenuList = tasteMenuItems;
		    Spacing = 0;
		    // A null list turns the search bar off and leaves _count at 0, so a given empty
		    // message will be shown.
		    if (tasteMenuItems == null) _includeSearchBar = false;
			else _count = tasteMenuItems.Count();

            // NavigateToCider also works for menu rows, because SetLastTappedItems unwraps
            // TasteMenuItem.Cider.
            InitializeCiderListView(NavigateToCider, header);
		}

		/// <summary>
		/// Top-rated constructor: the picker lists each TopRatedViewModel label, and
		/// displayedCiders is the list bound at first.
		/// </summary>
		private CiderListView(string pageTitle, ListView listView, IObservableCollection<TopRatedViewModel> topRatedLists, IObservableCollection<Cider> displayedCiders, 
            IDataRepository dataRepository, ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, bool includeSearchBar, string initialPickerValue)
		{
			_data = dataRepository;
			_listView = listView;
			_fullCiderList = displayedCiders;
		    _page = enclosingPage;
		    _messageIfListViewIsEmpty = messageIfListViewIsEmpty;
		    _includeSearchBar = includeSearchBar;

		    _curDisplayedCiderList = displayedCiders;
		    BackgroundColor = (Color)Application.Current.Resources["MediumGray"];
		    Spacing = 0;
		    _picker = new Picker {HorizontalOptions = LayoutOptions.Center, WidthRequest = 100, TextColor = (Color)Application.Current.Resources["DarkGray"]};
		    foreach (var topRatedList in topRatedLists)
		    {
                _picker.Items.Add(topRatedList.Label);
            }
		    // IndexOf returns -1 when initialPickerValue matches no label, which leaves the picker
		    // with no selection.
		    _picker.SelectedIndex = _picker.Items.IndexOf(initialPickerValue);
		    // The handler is attached after SelectedIndex is set, so the initial selection does
		    // not reload the list; the lambda passes topRatedLists through to the handler.
		    _picker.SelectedIndexChanged += (object sender, EventArgs e) => 
		    {
			    Picker_SelectedIndexChanged(sender, topRatedLists);
		    };
		    if (topRatedLists == null) _includeSearchBar = false;
		    else _count = topRatedLists.Count();

            AbsoluteLayout title = new AbsoluteLayout {BackgroundColor = (Color)Application.Current.Resources["BrightGreen"], Padding = 5};
		    Label titleText = new Label
		    {
			    Text = pageTitle,
			    TextColor = Color.White,
			    FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
			    FontSize = 17
		    };
            AbsoluteLayout.SetLayoutFlags(titleText, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(titleText, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            title.Children.Add(titleText);
            this.Children.Add(title);
            InitializeCiderListView(NavigateToCider);
            // The picker is added only after InitializeCiderListView has created
            // _headerForListViews, so it sits after any search bar in the header.
            _headerForListViews.Children.Add(_picker);
        }

	    /// <summary>
	    /// Finds the first list whose label matches the picker text, then makes its Ciders both the
	    /// full list and the displayed list.
	    /// </summary>
	    private void Picker_SelectedIndexChanged(object sender, IObservableCollection<TopRatedViewModel> topRatedLists)
	    {
		    TopRatedViewModel selectedList = topRatedLists.FirstOrDefault(c => c.Label == _picker.Items[_picker.SelectedIndex]);
		    // Clearing ItemsSource first makes the ListView rebind even when the new value is the
		    // same instance.
		    _listView.ItemsSource = null;
		    _listView.ItemsSource = _fullCiderList = _curDisplayedCiderList = selectedList.Ciders;
		    // Clearing the cache makes an active query run again against the new list. For
		    // example, with "dry" typed, _previousSearch becomes null, so SetListView filters the
		    // new full list instead of returning early.
		    _previousSearch = null;
		    _previousFilteredList = null;
		    SetListView();

        }

		/// <summary>
		/// Plain cider-list constructor with a centred title bar.
		/// </summary>
		private CiderListView(string pageTitle, ListView listView, IObservableCollection<Cider> ciders, 
            IDataRepository dataRepository, ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, bool includeSearchBar)
		{
			_data = dataRepository;
			_listView = listView;
			_fullCiderList = ciders;
			_page = enclosingPage;
			_messageIfListViewIsEmpty = messageIfListViewIsEmpty;
			_includeSearchBar = includeSearchBar;
		    _curDisplayedCiderList = ciders;
		    BackgroundColor = (Color)Application.Current.Resources["MediumGray"];
		    Spacing = 0;
		    if (ciders == null) _includeSearchBar = false;
			else _count = ciders.Count();

            AbsoluteLayout title = new AbsoluteLayout {BackgroundColor = (Color)Application.Current.Resources["BrightGreen"], Padding = 5 };
			Label titleText = new Label
			{
				Text = pageTitle,
				TextColor = Color.White,
				FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
				FontSize = 17
            };
            AbsoluteLayout.SetLayoutFlags(titleText, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(titleText, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            title.Children.Add(titleText);
            this.Children.Add(title);
            InitializeCiderListView(NavigateToCider);
        }
		
		/// <summary>
		/// Merge-pick constructor: it has no title bar, and each selection opens the combine page
		/// with the captured ciderToMerge.
		/// </summary>
		private CiderListView(IObservableCollection<Cider> ciders, Cider ciderToMerge, ListView listView, 
            IDataRepository dataRepository, ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, bool includeSearchBar)
		{
			_data = dataRepository;
			_listView = listView;
			_fullCiderList = ciders;
			_page = enclosingPage;
			_messageIfListViewIsEmpty = messageIfListViewIsEmpty;
			_includeSearchBar = includeSearchBar;
		    _curDisplayedCiderList = ciders;
		    BackgroundColor = (Color)Application.Current.Resources["MediumGray"];
		    Spacing = 0;
		    if (ciders == null) _includeSearchBar = false;
			else _count = ciders.Count();

		    InitializeCiderListView((sender, args) => this.NavigateToCombineCiderPage(ciderToMerge, sender, args));
		}

		/// <summary>
		/// The header stack is added before the ListView, so it sits above the list; only the
		/// taste-menu constructor passes a header.
		/// </summary>
		private void InitializeCiderListView(EventHandler<SelectedItemChangedEventArgs> itemSelected, View header = null)
		{
			_headerForListViews = new StackLayout {BackgroundColor = Color.White, Margin = new Thickness(8, 0, 8, 0), Spacing = 0};
			Children.Add(_headerForListViews);

		    if (header != null) _headerForListViews.Children.Add(header);

			if (_includeSearchBar)
			{
				_searchBar = new SearchBar {Placeholder = "Search Ciders", HeightRequest=40, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black};
				// Filtering runs on every text change.
				_searchBar.TextChanged += (object sender, TextChangedEventArgs e) =>
				{
					SetListView();
				};
			    _searchBar.Focused += _searchBar_Focused;
            }
			// The search bar is created but left out of the layout when the list started empty;
			// SetHeaderForEmptyListViews can add it later.
			if (_count > 0 && _searchBar != null)
			{
			    _headerForListViews.Children.Add(_searchBar);
			}

		    // The empty message appears only when a message was given and _count is 0.
		    if (_messageIfListViewIsEmpty != null && _count == 0)
		    {
		        _labelForEmptyListViews = new Label
		        {
		            Text = _messageIfListViewIsEmpty,
		            HorizontalTextAlignment = TextAlignment.Center,
		            FontSize = 20
		        };
		        _headerForListViews.Children.Add(_labelForEmptyListViews);
		    }

			// The empty footer is added only on iOS and only when the caller set none, so the
			// pick-cider footer is kept.
			if (Device.RuntimePlatform == "iOS" && _listView.Footer == null)
			{
				_listView.Footer = new StackLayout();
			}

		    Padding = 0;

            Children.Add(_listView);

            // This handler also fires when ShowCiderDetailPage resets SelectedItem to null;
            // SetLastTappedItems returns null for that case, which stops navigation.
            _listView.ItemSelected += itemSelected;

        }

	    /// <summary>
	    /// Raises OnKeyboardShown whenever the search bar gains focus.
	    /// </summary>
	    private void _searchBar_Focused(object sender, FocusEventArgs e)
	    {
		    OnKeyboardShown?.Invoke();
	    }

	    public event Action OnKeyboardShown;

	    /// <summary>
	    /// Needs a search bar; _searchBar is null when includeSearchBar was false or the list was
	    /// null.
	    /// </summary>
	    public void DismissKeyboard()
		{
			_searchBar.Unfocus();
		}
		
		private async void NavigateToCider(object sender, SelectedItemChangedEventArgs args)
		{
			Cider cider = SetLastTappedItems(args);
			if (cider == null) return;
			await ShowCiderDetailPage(cider, _data);
		}

		/// <summary>
		/// The cast matches what CreateViewForPickCider passes, so the tapped cider and
		/// ciderToMerge both reach the combine page.
		/// </summary>
		private async void NavigateToCombineCiderPage(Cider ciderToMerge, object sender, SelectedItemChangedEventArgs args)
		{
            if (SetLastTappedItems(args) == null) return;
		    var searchPage = _page as SearchCiderToMergeWithPage;
		    await searchPage.Navigation.PushModalAsync(new CombineCiderOrCideryPage(ciderToMerge, _lastTappedCider, _data));
        }

		/// <summary>
		/// Returns null when the selection is cleared. Otherwise it returns the cider or the menu
		/// item's cider, records it as the last tap and notes its current rating flag. A cider tap
		/// leaves _lastTappedMenuItem unchanged, and a menu tap leaves _lastTappedCider unchanged.
		/// </summary>
		private Cider SetLastTappedItems(SelectedItemChangedEventArgs args)
		{

			if (args.SelectedItem == null) return null;
			Cider cider;
			if (args.SelectedItem is Cider)
			{
				cider = (Cider)args.SelectedItem;
				_lastTappedCider = cider;
			}
			else
			{
				_lastTappedMenuItem = (TasteMenuItem)args.SelectedItem;
				cider = _lastTappedMenuItem.Cider;
			}
			_lastTappedRatingWasUser = cider.IsRatedByUser;
			return cider;
		}
		
		private void SetListView()
		{
			// With no search bar there is nothing to filter, so the full list is bound.
			if (_searchBar == null)
			{
				if (_isCiderList)
				{
					_listView.ItemsSource = _fullCiderList;
				    _curDisplayedCiderList = _fullCiderList;
                    _curDisplayedMenuList = null;
                }
				else
				{
					_listView.ItemsSource = _fullMenuList;
				    _curDisplayedMenuList = _fullMenuList;
                    _curDisplayedCiderList = null;
                }
				return;
			}

		    // Serializes callers that read and write the cached search state.
		    lock (_listView)
		    {
		        var searchText = _searchBar.Text;
		        // Returns early when the text is unchanged and a list is already bound, for
		        // example after a picker change with an empty search box.
		        if (_previousSearch == searchText && _listView.ItemsSource != null) return;

		        // Blank text restores the full list and drops the cache, so the next query starts
		        // from the full list.
		        if (string.IsNullOrWhiteSpace(searchText))
		        {
		            if (_isCiderList)
		            {
		                _listView.ItemsSource = _fullCiderList;
		                _curDisplayedCiderList = _fullCiderList;
		                _curDisplayedMenuList = null;
                    }
		            else
		            {
		                _listView.ItemsSource = _fullMenuList;
		                _curDisplayedMenuList = _fullMenuList;
		                _curDisplayedCiderList = null;
                    }

		            _previousFilteredList = null;
		        }
		        else
		        {
		            IEnumerable<object> filteredList = null;

		            // Narrowing reuses the cache: "app" followed by "apple" filters the result for
		            // "app". Going from "apple" back to "app" fails StartsWith, so the full list
		            // is filtered. Any digit in the text also forces the full list.
		            if (!string.IsNullOrWhiteSpace(_previousSearch) && searchText.StartsWith(_previousSearch) &&
		                !SearchUtils.ContainsDigit(searchText))
		            {
		                filteredList = _previousFilteredList;
		            }
		            else
		            {
		                if (_isCiderList)
		                {
		                    filteredList = _fullCiderList;
		                }
		                else
		                {
		                    filteredList = _fullMenuList;
		                }
		            }
                    
		            if (_isCiderList)
		            {
		                // In cider mode the cached list always comes from this branch, so the cast
		                // yields IEnumerable<Cider>.
		                var cidersList = filteredList as IEnumerable<Cider>;
		                cidersList = SearchUtils.FilterCiders(searchText, cidersList);
		                filteredList = cidersList;
		                _listView.ItemsSource = null;
		                // A new collection is bound, and _curDisplayedCiderList points at it so
		                // that OnAppearing signals the rows actually shown.
		                _listView.ItemsSource = _curDisplayedCiderList = new BaseObservableCollection<Cider>(cidersList);
		                _curDisplayedMenuList = null;
                    }
		            else
		            {
		                var tasteMenuList = filteredList as IEnumerable<TasteMenuItem>;
		                tasteMenuList = SearchUtils.FilterTasteMenus(searchText, tasteMenuList);
		                filteredList = tasteMenuList;

		                _listView.ItemsSource = null;
		                _listView.ItemsSource = _curDisplayedMenuList = new BaseObservableCollection<TasteMenuItem>(tasteMenuList);
		                _curDisplayedCiderList = null;
                    }

		            // The result is stored for the next narrowing query.
		            _previousFilteredList = filteredList;
		        }

		        // The text is stored on both branches, including blank text, so the early-return
		        // check compares against the latest input.
		        _previousSearch = searchText;
		    }
		    
		}

		public event Action<Cider> OnCiderSelect;


        /// <summary>
        /// The tap lock makes a second call during a load do nothing. The activity indicator runs
        /// while the page is created, then OnCiderSelect is raised and the page is pushed. Timeouts
        /// are reported at Info severity and other failures at Warning; ReportedException is not
        /// reported here.
        /// </summary>
        public async Task ShowCiderDetailPage(Cider cider, IDataRepository dataRepository)
        {
            string errorTitle = null;
            string errorDescription = null;

            if (this.AcquireTapLock())
            {
                try
                {
                    if (cider != null)
                    {
                        _page.StartActivityIndicator();
                        Pages.NewVersion.CiderPage detailsPage = await Pages.NewVersion.CiderPage.CreateCiderPage(dataRepository, cider, _page.GetType().Name, 0);
                        OnCiderSelect?.Invoke(cider);
                        _page.StopActivityIndicator();

                        await Navigation.PushAsync(detailsPage);
                    }
                }
                catch (ReportedException e)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please check your network availability and try again or restart the app";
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
                    _page.ReportException("FailedToLoadCider", e, ErrorSeverity.Warning);
                }
                finally
                {
                    // The lock is released before any error alert is shown.
                    this.ReleaseTapLock();
                }

                if (errorTitle != null)
                {
                    // An exception may skip the stop call at 356, so the indicator is stopped
                    // here.
                    _page.StopActivityIndicator();
                    await _page.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            
                // Clearing the selection lets the same row be tapped again; the null selection
                // this raises is ignored by SetLastTappedItems.
                if (cider != null) _listView.SelectedItem = null;
            }
        }

        /// <summary>
        /// On return from a detail page, a cider whose IsRatedByUser changed gets its row refreshed
        /// through SignalElementChanged, and the record is then cleared. Only one of the two
        /// tapped-item kinds is handled per call.
        /// </summary>
        public void OnAppearing()
		{
			if (_lastTappedCider != null)
			{
				if (_curDisplayedCiderList != null && _lastTappedRatingWasUser != _lastTappedCider.IsRatedByUser) _curDisplayedCiderList.SignalElementChanged(_lastTappedCider);
				_lastTappedCider = null;
			}
			else if (_lastTappedMenuItem != null)
			{
				if (_curDisplayedMenuList != null && _lastTappedRatingWasUser != _lastTappedMenuItem.Cider.IsRatedByUser) _curDisplayedMenuList.SignalElementChanged(_lastTappedMenuItem);
				_lastTappedMenuItem = null;
			    
            }

        }

		public void SetHeaderForEmptyListViews()
		{
			// The state is based on _fullCiderList, not on the filtered list, so a search with no
			// matches does not show the empty message.
			if (_fullCiderList.Count() == 0) // list is empty
			{
                if (_searchBar != null)
                {
                    if (_headerForListViews.Children.Contains(_searchBar))
                    {
                        _headerForListViews.Children.Remove(_searchBar);
                    }
                }
				if (_messageIfListViewIsEmpty != null)
				{
					// A label created here carries a text colour, while the one built in
					// InitializeCiderListView does not.
					if (_labelForEmptyListViews == null)
					{
						_labelForEmptyListViews = new Label
						{
							Text = _messageIfListViewIsEmpty,
							HorizontalTextAlignment = TextAlignment.Center,
							FontSize = 20,
							TextColor = Color.FromHex("#ffa56a6a")
						};
					}
					// Contains checks keep repeated calls from adding the same child twice.
					if (!_headerForListViews.Children.Contains(_labelForEmptyListViews))
					{
						_headerForListViews.Children.Add(_labelForEmptyListViews);
					}
				}
			}
			else
			{
				if (_labelForEmptyListViews != null)
				{
					if (_headerForListViews.Children.Contains(_labelForEmptyListViews))
					{
						_headerForListViews.Children.Remove(_labelForEmptyListViews);
					}
				}
                if(_searchBar != null)
                {
                    if (!_headerForListViews.Children.Contains(_searchBar))
                    {
                        _headerForListViews.Children.Add(_searchBar);
                    }
                }
			}
		}

        /// <summary>
        /// Focuses the search bar only when it is empty and returns whether focus was requested;
        /// the search bar must exist.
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
		/// Factory for a plain cider list. A non-null listHeader becomes a centred label in
		/// ListView.Header, separate from the header stack.
		/// </summary>
		public static CiderListView CreateView(string pageTitle, IObservableCollection<Cider> ciders, IDataRepository dataRepository, 
                                        ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, bool includeSearchBar = true, string listHeader = null)
		{
			var listView = new ListView(App.ListElementCaching)
			{
				ItemsSource = ciders,
				ItemTemplate = new ListViewDataTemplateSelector(dataRepository),
				HasUnevenRows = true,
				Margin = new Thickness(8, 0, 8, 0),
				BackgroundColor = Color.White
			};
			if (listHeader != null)
			{
				listView.Header = new Label
				{
					Text = listHeader,
					FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewaySemiBold"],
					FontSize = 15,
					HorizontalTextAlignment = TextAlignment.Center
				};
			}

			return new CiderListView(pageTitle, listView, ciders, dataRepository, enclosingPage, messageIfListViewIsEmpty, includeSearchBar);
        }

		/// <summary>
		/// Factory for the top-rated view: displayedCiders is bound first, and initialPickerValue
		/// picks the matching picker label.
		/// </summary>
		public static CiderListView CreateView(string pageTitle, IObservableCollection<TopRatedViewModel> topRatedLists, IObservableCollection<Cider> displayedCiders, 
                                        IDataRepository dataRepository, ICiderListContainerPage enclosingPage, string messageIfListViewIsEmpty, string initialPickerValue, bool includeSearchBar = true)
		{
			var listView = new ListView(App.ListElementCaching)
			{
				ItemsSource = displayedCiders,
				ItemTemplate = new ListViewDataTemplateSelector(dataRepository),
				HasUnevenRows = true,
				Margin = new Thickness(8, 0, 8, 0),
				BackgroundColor = Color.White
			};
			
			return new CiderListView(pageTitle, listView, topRatedLists, displayedCiders, dataRepository, enclosingPage, messageIfListViewIsEmpty, includeSearchBar, initialPickerValue);
        }

        /// <summary>
        /// Factory for taste menus; the empty-list message is fixed here.
        /// </summary>
        public static CiderListView CreateView(IObservableCollection<TasteMenuItem> ciders, IDataRepository dataRepository, 
            ICiderListContainerPage enclosingPage, View header, bool includeSearchBar = true)
		{
			var listView = new ListView(App.ListElementCaching)
			{
				ItemsSource = ciders,
				ItemTemplate = new ListViewDataTemplateSelector(dataRepository),
				Margin = new Thickness(8, 0, 8, 0),
				BackgroundColor = Color.White,
				HasUnevenRows = true
			};

			return new CiderListView(listView, ciders, dataRepository, enclosingPage, "There are no ciders in this menu", header, includeSearchBar);
        }


        /// <summary>
        /// Lists the other ciders of the same cidery, excluding ciderToMerge by CiderId. It uses
        /// CiderViewCell instead of the template selector and passes no empty message.
        /// </summary>
        public static CiderListView CreateViewForPickCider(Cider ciderToMerge, IDataRepository dataRepository, SearchCiderToMergeWithPage enclosingPage, string closePageString)
        {
            var ciders = new BaseObservableCollection<Cider>(ciderToMerge.Cidery.Ciders.Where(c => c.CiderId != ciderToMerge.CiderId));
            var listView = new ListView(App.ListElementCaching)
            {
                ItemsSource = ciders,
                ItemTemplate = new DataTemplate(() => { return new CiderViewCell(dataRepository); }),
                HasUnevenRows = true,
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.White
            };

            Button closePage = new Button {Text = closePageString, Style = (Style)Xamarin.Forms.Application.Current.Resources["btnStyleSecondary"], Padding = new Thickness(10, 4)};
            closePage.Clicked += async (object sender, EventArgs e) =>
            {
                // Closing sends "MergedWithCider" with a null cider before popping the modal page.
                MessagingCenter.Send(enclosingPage, "MergedWithCider", (Cider)null);
                await enclosingPage.Navigation.PopModalAsync();
            };
            Grid closePageButton = new Grid();
            closePageButton.Children.AddVertical(closePage);
            
            
            // Because a footer is set here, the iOS empty-footer branch in InitializeCiderListView
            // does not replace it.
            listView.Footer = closePageButton;
            return new CiderListView(ciders, ciderToMerge, listView, dataRepository, enclosingPage, null, true);
        }

        
    }
}
