/*
 * Shows one cider as a single scrolling page: a details header, taste-property sliders, a
 * collapsible block of description rows, and a grouped list of ratings by followed people and
 * reviews. CreateCiderPage loads the cider details, cidery and metadata, then the constructor
 * builds the layout. _mainView holds the details, sliders and description rows and becomes the
 * list's header, so everything scrolls together. Description cells live in _descriptionDictionary
 * so each OnAppearing only updates their view models. The IReviewListContainerPage members give
 * list cells the page's tap lock, activity indicator, navigation and alerts, and let them reload
 * the review groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;
using CalleVo.Pages.CideryPages;
using CalleVo.Views;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.Pages.NewVersion {
	/// <summary>
	/// Implements ITapLock so AcquireTapLock/ReleaseTapLock can guard async tap handlers, and
	/// IReviewListContainerPage so list cells can drive this page.
	/// </summary>
	public class CiderPage : ContentPageBase, ITapLock, IReviewListContainerPage {
        private StackLayout _mainView;
        private CiderDetailsView _detailsSection;
        private StackLayout _tastePropertySection;
        private StackLayout _propSectionLayout;
        private Label _propSectionToggleBtn;
        /// <summary>
        /// Keyed by row label: "Category", "Category Details", or the desc text passed to
        /// AddDescription. Cells are created on the first build and reused, so a refresh changes
        /// bindings instead of adding rows.
        /// </summary>
        Dictionary<string, CustomCiderDescriptionCell> _descriptionDictionary = new Dictionary<string, CustomCiderDescriptionCell>();
        private ListView _listView;
        private TastePropertyCellFactory _tastePropCellFactory;
        private Cider _cider;
        private CiderCategoryMetaData _categoryMetadata;
        private CiderTasteMetaData _ciderTasteMetadata;
        private List<Review> _reviews;
        private List<RatingByOtherApiModel> _othersRatings;
        private List<CiderTastePropertyObject> _tasteMetaDataRatings;
        private CiderListsManager _fullList;
        /// <summary>
        /// Zero means no scroll is wanted; OnAppearing consumes it and resets it to zero.
        /// </summary>
        private int _reviewIdToScrollTo;
        /// <summary>
        /// True only for the first page instance built before the default-view tooltips were marked
        /// seen.
        /// </summary>
        private bool _showCiderPageToolTips;

        TapLock ITapLock.TapLockVars { get; set; }

        /// <summary>
        /// Order matters: _detailsSection must exist before SetupListView reads its
        /// DisplayEditReviewLayout, the metadata fields must be set before the sliders are built,
        /// and _mainView must be filled before it becomes the list header.
        /// </summary>
        public CiderPage(Cider cider, Cidery cidery, IDataRepository data, CiderTasteMetaData ciderTasteMetaData, CiderCategoryMetaData categoryMetadata, int reviewIdToScrollTo)
            : base("CiderPage", data) {

            _cider = cider;
            _reviews = cider.Reviews;
            _othersRatings = cider.RatingsByOthers;
            _reviewIdToScrollTo = reviewIdToScrollTo;

            // The flag is read before the tooltip is marked seen, so this instance still shows the
            // tooltips while later instances do not.
            _showCiderPageToolTips = !InstructionalTooltipMgr.HasTooltipBeenSeen(InstructionalTooltipMgr.CiderDefaultViewTooltips);
            if(_showCiderPageToolTips) {
                InstructionalTooltipMgr.MarkTooltipSeen(InstructionalTooltipMgr.CiderDefaultViewTooltips);
            }

            // The last argument is true while the rate-view tooltips are still unseen; that flag
            // is not marked seen here.
            _detailsSection = new CiderDetailsView(this, data, cider, _showCiderPageToolTips, !InstructionalTooltipMgr.HasTooltipBeenSeen(InstructionalTooltipMgr.CiderRateViewTooltips));
            // When the details view changes its rate options, the slider cells are rebuilt from
            // fresh ratings through UpdateTastePropertySection.
            _detailsSection.EnableTastePropertyRate_Changed += UpdateTastePropertySection;
            var reportIssueBtn = new ToolbarItem { Text = "Report Issue" };
            reportIssueBtn.Clicked += async (s, e) => await Navigation.PushAsync(ReportIssuePage.CreatePage(cider, data));
            ToolbarItems.Add(reportIssueBtn);

            // Get Metadata
            _ciderTasteMetadata = ciderTasteMetaData;
            _categoryMetadata = categoryMetadata;

            // Details
            _mainView = new StackLayout() { Style = (Style)Application.Current.Resources["layoutStylePrimary"], Padding = new Thickness(10,5,10,0) };
            _mainView.Children.Add(_detailsSection);

            // Taste Properties
            _tastePropCellFactory = new TastePropertyCellFactory();
            _tastePropertySection = new StackLayout() {Spacing = 0};

            // Reads the cider's details without loading them, so it relies on CreateCiderPage
            // having awaited GetDetailsAsync first.
            PopulateSliderTastePropertySection(_tastePropertySection);
            _mainView.Children.Add(_tastePropertySection);

            _propSectionToggleBtn = new Label() {
                WidthRequest = 180,
                HeightRequest = 28,
                Text = "See More Information",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"]
            };

            // The layout starts with only the toggle label. BuildCiderDescriptionSection checks
            // for exactly one child to decide whether the cells still need adding.
            _propSectionLayout = new StackLayout() { Children = { _propSectionToggleBtn }, Spacing = 0 };
            _mainView.Children.Add(_propSectionLayout);
            var tapRecon = new TapGestureRecognizer();
            tapRecon.Tapped += (a, b) => TogglePropertySection();
            _propSectionToggleBtn.GestureRecognizers.Add(tapRecon);
            // Creates the description cells and adds them under the toggle. RefreshPage repeats
            // this call on every appearance, but later calls only update the view models.
            BuildCiderDescriptionSection(_categoryMetadata, cider, _propSectionLayout);

            // List
            SetupListView();

            var cideryStackLayout = new StackLayout {
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"], 
                Padding=5,
                Children = {
                    new Label {
                        // cidery may be null; the null-conditional then yields null and the label
                        // reads as the cidery name followed by ", ".
                        Text = _cider.CideryName + ", " + cidery?.GetAddressString(),
                        TextColor= Color.White,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                        FontSize= 17,
                        LineBreakMode = LineBreakMode.WordWrap,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                    }
                }
            };

            var cidLabelRecon = new TapGestureRecognizer();
            cidLabelRecon.Tapped += async (a, b) => await CideryLabelTapped();
            // The tap handler goes on the label, the layout's only child, not on the green
            // background layout.
            cideryStackLayout.Children[0].GestureRecognizers.Add(cidLabelRecon);

            var pageLayout = new StackLayout { 
                Children = {
                    cideryStackLayout,
                    _listView
                }, 
                Spacing=0,
                BackgroundColor = (Color)Application.Current.Resources["MediumGray"]
            };
            SetContentWithActivityIndicator(pageLayout, false);
        }

        /// <summary>
        /// The tap lock stops a second tap from starting a parallel fetch and push. Any exception
        /// from fetching the cidery or building its page shows the network alert. The finally block
        /// releases the lock and stops the indicator on both paths.
        /// </summary>
        private async Task CideryLabelTapped() {
            if(this.AcquireTapLock()) {
                try {
                    StartActivityIndicator();
                    var cidery = await _cider.GetCideryAsync();
                    await Navigation.PushAsync(await CideryDetailsPage.CreatePage(cidery, _data, "CiderPage"));
                } catch (Exception) {
                    await DisplayAlert("Network failure", "Unable to find cidery information on server. Please try again later.", "Ok");
                } finally {
                    this.ReleaseTapLock();
                    StopActivityIndicator();
                }
            }
        }

        /// <summary>
        /// Use this instead of the constructor: it awaits everything the constructor reads
        /// synchronously.
        /// </summary>
        public static async Task<CiderPage> CreateCiderPage(IDataRepository dataRepository, Cider cider, string fromPageName, int reviewIdToScrollTo = 0)
        {
			// Details must be loaded before the metadata checks below read cider.AvgTaste and
			// before the constructor calls GetDetailsNoLoad.
			await cider.GetDetailsAsync(fromPageName, false);

			// Started without awaiting, so the cidery fetch runs while the metadata is requested;
			// it is awaited when the page is constructed.
			var cideryTask = cider.GetCideryAsync();
			var ciderTasteMetaData = await dataRepository.GetTastePropertyMetadataAsync(false);
            var categoryMetaData = await dataRepository.GetCiderCategoryMetadataAsync(false);
            // If the cached category list has no entry for this cider's category, the metadata is
            // requested again with the argument true.
            if( !categoryMetaData.Properties.Any(c => c.CategoryId == cider.Category))
                categoryMetaData = await dataRepository.GetCiderCategoryMetadataAsync(true);
            // Same check for taste properties: one average rating whose PropertyId is absent from
            // the metadata causes the metadata to be requested again with true.
            if ( cider.AvgTaste.Ratings.Any( a => !ciderTasteMetaData.Properties.Any( tp => tp.PropertyId == a.PropertyId )) ) {
				ciderTasteMetaData = await dataRepository.GetTastePropertyMetadataAsync(true);
            }

            return new CiderPage(cider, await cideryTask, dataRepository, ciderTasteMetaData, categoryMetaData, reviewIdToScrollTo);
        }

		/// <summary>
		/// Builds one slider model per taste property in DisplayOrder, skipping the star-rating
		/// property. Example: properties with DisplayOrder 2 and 1 plus the star property give two
		/// objects, order 1 first. Each pairs the cider's average and the user's rating for that
		/// PropertyId.
		/// </summary>
		static List<CiderTastePropertyObject> GetTastePropertyRatings(CiderTasteMetaData ciderTasteMetaData, MoreCiderDetails details)
		{
			List<CiderTasteInfo> ciderTasteProps = ciderTasteMetaData.Properties.OrderBy(p => p.DisplayOrder).ToList();

			var rating = new List<CiderTastePropertyObject>();

			foreach (var ciderProp in ciderTasteProps)
			{
				if (ciderProp.PropertyId == CiderTasteInfo.StarRatingPropId)
					continue;

				CiderTastePropertyObject ratingObject = new CiderTastePropertyObject();
				ratingObject.Taste = ciderProp.Name;
				ratingObject.RaterLevel = ciderProp.RaterLevel;
				ratingObject.PropertyID = ciderProp.PropertyId;
				ratingObject.Description = ciderProp.LongDesc;
				// A blank long description falls back to the short one.
				if (String.IsNullOrWhiteSpace(ratingObject.Description))
					ratingObject.Description = ciderProp.ShortDesc;

				var propID = ciderProp.PropertyId;
				var avgRating = details.AvgTaste.Ratings.FirstOrDefault(r => r.PropertyId == propID);
				// No average yet for this property: a zero rating with empty text stands in so the
				// slider still has a value.
				if (null == avgRating)
				{
					avgRating = new Ratings() { PropertyId = ciderProp.PropertyId, Rating = 0, RatingDesc = "" };
				}
				var userRating = details.UserTaste.Ratings.FirstOrDefault(u => u.PropertyId == propID);
				
				ratingObject.AvgTasteDesc = avgRating.RatingDesc;
				ratingObject.UserTasteDesc = userRating.RatingDesc;
				ratingObject.Rating = userRating.Rating;
				ratingObject.AvgRating = avgRating;
				ratingObject.UserRating = userRating;
				ratingObject.MoreCiderDetails = details;
				rating.Add(ratingObject);
			}

			return rating;
		}

        /// <summary>
        /// Runs on every appearance, including a return from a pushed page, so description rows
        /// pick up changes made elsewhere.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            
            RefreshPage();

            // The scroll is skipped while first-time tooltips are showing. The id is cleared
            // either way, so it is used at most once.
            if(!_showCiderPageToolTips)
                ScrollToReview(_reviewIdToScrollTo);
            _reviewIdToScrollTo = 0;
        }

        /// <summary>
        /// Tooltips are removed on leaving so none stay over the next page.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();

            _detailsSection.RemoveAllTooltips();
        }

        /// <summary>
        /// Finds the review by ReviewId in the Reviews group and scrolls it into view with
        /// animation. An id of zero, a null group or no match does nothing.
        /// </summary>
        public void ScrollToReview(int reviewIdToScrollTo) {
            if(reviewIdToScrollTo != 0 && _fullList.Reviews != null) {
                var itemToScrollTo = _fullList.Reviews.FirstOrDefault(r => (r as Review).ReviewId == reviewIdToScrollTo);
                if(itemToScrollTo != null)
                    _listView.ScrollTo(itemToScrollTo, _fullList.Reviews, ScrollToPosition.MakeVisible, true);
            }
        }

        /// <summary>
        /// Only the description rows are refreshed here; sliders and lists are updated through
        /// their own paths.
        /// </summary>
        void RefreshPage()
        {
            BuildCiderDescriptionSection(_categoryMetadata, _cider, _propSectionLayout);
        }

        /// <summary>
        /// The label text is the only state: "See Less Information" means the rows are expanded, so
        /// a tap collapses them. Every row's TableVisible is set to the same value.
        /// </summary>
        private void TogglePropertySection()
        {
            bool showProps = _propSectionToggleBtn.Text == "See Less Information";
            if (showProps)
            {
                _propSectionToggleBtn.Text = "See More Information";
                foreach (var field in _descriptionDictionary)
                {
                    var viewModel = field.Value.BindingContext as CiderDescriptionViewModel;
                    viewModel.TableVisible = false;
                }
            }
            else
            {
                _propSectionToggleBtn.Text = "See Less Information";
                foreach (var field in _descriptionDictionary)
                {
                    var viewModel = field.Value.BindingContext as CiderDescriptionViewModel;
                    viewModel.TableVisible = true;
                }
            }
        }

        /// <summary>
        /// The child-count check adds the cells only on the first build. Later calls just update
        /// existing view models through SetDescriptionList.
        /// </summary>
        void BuildCiderDescriptionSection(CiderCategoryMetaData categoryMetaData, Cider cider, StackLayout layout)
        {
            SetDescriptionList(categoryMetaData, cider);
            if (layout.Children.Count == 1)
            {
                foreach (var field in _descriptionDictionary)
                {
                    layout.Children.Add(field.Value);
                }
            }
        }

        /// <summary>
        /// The first call adds the Category row, the Category Details row and eight enum rows to
        /// the dictionary. Each later call finds the keys and updates Value, HasProperty and, for
        /// Category Details, Key.
        /// </summary>
        public void SetDescriptionList(CiderCategoryMetaData categoryMetaData, Cider cider)
        {
            var fields = _descriptionDictionary;
            
            // Category
            var category = categoryMetaData.Properties.FirstOrDefault(c => c.CategoryId == cider.Category);
            // A category named "Unknown" is kept as a row but marked as having no property.
            if (!fields.ContainsKey("Category"))
            {
                CiderDescriptionViewModel viewModel = new CiderDescriptionViewModel()
                {
                    Key = "Category",
                    Value = category.Name,
                    HasProperty = category.Name != "Unknown"
                };
				
                CustomCiderDescriptionCell viewCell = new CustomCiderDescriptionCell()
                {
                    BindingContext = viewModel
                };
                fields.Add("Category", viewCell);
            } else {
                var viewCell = fields != null ? fields["Category"] : null;
                var viewModel = viewCell?.BindingContext as CiderDescriptionViewModel;
                viewModel.Value = category.Name;
                viewModel.HasProperty = category.Name != "Unknown";
            }
            
            // Category Details
            if (!fields.ContainsKey("Category Details"))
            {
                // Unlike the other rows, the displayed Key here is the category's DetailsInfo
                // text, while the dictionary key stays "Category Details". HasProperty needs both
                // HasCategoryDetails and non-blank DetailsInfo.
                CiderDescriptionViewModel viewModel = new CiderDescriptionViewModel()
                {
                    Key = category.DetailsInfo,
                    Value = cider.CategoryDetails,
                    HasProperty = category.HasCategoryDetails && !String.IsNullOrWhiteSpace(category.DetailsInfo)
                };
                CustomCiderDescriptionCell viewCell = new CustomCiderDescriptionCell()
                {
                    BindingContext = viewModel
                };
                fields.Add("Category Details", viewCell);
            } else {
                var viewCell = fields != null ? fields["Category Details"] : null;
                var viewModel = viewCell?.BindingContext as CiderDescriptionViewModel;
                viewModel.Key = category.DetailsInfo;
                viewModel.Value = cider.CategoryDetails;
                viewModel.HasProperty = category.HasCategoryDetails && !String.IsNullOrWhiteSpace(category.DetailsInfo);
            }

            // Sweetness
            this.AddDescription(cider.CideryReportedSweetness, SweetnessKind.Unknown, EnumConverter.Sweetness, "Sweetness rated by cidery");

            // Organic
            this.AddDescription(cider.Organic, OrganicKind.Unknown, EnumConverter.Organic, "Organic");

            // Sulfites
            this.AddDescription(cider.Sulfites, SulfiteKind.Unknown, EnumConverter.Sulfites, "Sulfites");

            // Gluten
            this.AddDescription(cider.Gluten, GlutenKind.Unknown, EnumConverter.Gluten, "Gluten");

            // Availability
            this.AddDescription(cider.Availability, AvailabilityKind.Unknown, EnumConverter.Availability, "Availability");

            // Juice Source
            this.AddDescription(cider.JuiceSource, JuiceSourceKind.Unknown, EnumConverter.JuiceSource, "Juice source");

            // Sweetener
            this.AddDescription(cider.Sweetener, SweetenerKind.Unknown, EnumConverter.Sweetener, "Added sweetener");

            // Artificial
            this.AddDescription(cider.Artificial, ArtificialIngredientKind.Unknown, EnumConverter.Artificial, "Artificial additives");
        }

        /// <summary>
        /// One row per enum-valued property. The converter gives the display text, and HasProperty
        /// is false when the value equals the kind's Unknown member. Example: OrganicKind.Unknown
        /// yields a row with HasProperty false. desc is both the dictionary key and the shown
        /// label.
        /// </summary>
        private void AddDescription<T>(T value, T defaultValue, EnumConverter.TemplatizedConverter<T> converter, string desc)
        {
            var fields = _descriptionDictionary;
            String valueStr = converter.ToString(value);

            if (!fields.ContainsKey(desc))
            {
                CiderDescriptionViewModel viewModel = new CiderDescriptionViewModel()
                {
                    Key = desc,
                    Value = valueStr,
                    HasProperty = !value.Equals(defaultValue)
                };
                CustomCiderDescriptionCell viewCell = new CustomCiderDescriptionCell()
                {
                    BindingContext = viewModel
                };
                fields.Add(desc, viewCell);
            } else {
                var viewCell = fields != null ? fields[desc] : null;
                var viewModel = viewCell?.BindingContext as CiderDescriptionViewModel;
                viewModel.Value = valueStr;
                viewModel.HasProperty = !value.Equals(defaultValue);
            }
        }

        /// <summary>
        /// Recomputes the rating models and asks the factory for slider cells. They are added only
        /// when the section is empty, so a repeat call adds no duplicates.
        /// </summary>
        private void PopulateSliderTastePropertySection(StackLayout section)
        {
            // Other people's rating and user's rating
            _tasteMetaDataRatings = GetTastePropertyRatings(_ciderTasteMetadata, _cider.GetDetailsNoLoad());
            var sliders = _tastePropCellFactory.GetTasteDictionary(_tasteMetaDataRatings, this, _data, _cider);
            if (section.Children.Count == 0) {
                foreach (var sliderCell in sliders) {
                    section.Children.Add(sliderCell.Value);
                }
            }
		}

        /// <summary>
        /// Unlike PopulateSliderTastePropertySection, this hands the fresh ratings and the two rate
        /// flags from the details view to the factory to update its cells.
        /// </summary>
        private void UpdateTastePropertySection(bool enableTastePropertyRate, bool enableQuickRate) {
            _tasteMetaDataRatings = GetTastePropertyRatings(_ciderTasteMetadata, _cider.GetDetailsNoLoad());
            _tastePropCellFactory.UpdateTastePropertyCells(_tasteMetaDataRatings, this, _data, _cider, enableTastePropertyRate, enableQuickRate);
        }

        /// <summary>
        /// Builds two groups in order: ratings by followed people, then reviews sorted by upvotes
        /// and then newest first. Example: reviews with 8, 5 (newer) and 5 (older) upvotes appear
        /// in that order. Null source lists become empty groups.
        /// </summary>
        private void SetupListView()
        {
            List<RatingByOtherApiModel> rbo = _othersRatings ?? new List<RatingByOtherApiModel>();
            ListGroup<IListGroup> ratingByFriends = new ListGroup<IListGroup>("Ratings by people you follow", null, new BaseObservableCollection<IListGroup>(rbo));
            var reviews = _reviews ?? new List<Review>();
            reviews = reviews.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList();
            ListGroup<IListGroup> listReviews = new ListGroup<IListGroup>("Reviews", null, new BaseObservableCollection<IListGroup>(reviews));
            _fullList = new CiderListsManager(ratingByFriends, listReviews);

            _listView = new ListView(App.ListElementCaching)
            {
                ItemsSource = _fullList,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Title"),
                ItemTemplate = new ListViewCiderPageDataTemplateSelector(_data, _cider, this, _detailsSection.DisplayEditReviewLayout),
                GroupHeaderTemplate = new DataTemplate(() => {
                    return new CiderPageListViewHeaderCell();
                }),
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.White
            };
            // Clearing the selection stops the row from staying highlighted and lets the same row
            // raise the event again.
            _listView.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null; // de-select the row
            };
            // Making _mainView the header keeps details, sliders and description rows scrolling
            // with the reviews.
            _listView.Header = _mainView;

            //Fix for ios bug where secont cell is concealed by navbar
            if(Device.RuntimePlatform == Device.iOS) {
                _listView.Footer = new StackLayout();
            }
        }


        #region IReviewListContainerPage

        /// <summary>
        /// These explicit members forward to the page's own tap lock, activity indicator and
        /// Navigation, so list cells reach them only through the interface.
        /// </summary>
        bool IReviewListContainerPage.AcquireTapLock() {
            return this.AcquireTapLock();
        }

        void IReviewListContainerPage.ReleaseTapLock() {
            this.ReleaseTapLock();
        }

        void IReviewListContainerPage.StartActivityIndicator() {
            this.StartActivityIndicator();
        }

        void IReviewListContainerPage.StopActivityIndicator() {
            this.StopActivityIndicator();
        }

        async Task IReviewListContainerPage.PushAsync(Page page) {
            await Navigation.PushAsync(page);
        }

        async Task IReviewListContainerPage.PushModalAsync(Page page) {
            await Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Rebuilds the groups from the cider's already-held reviews and ratings, with no network
        /// call.
        /// </summary>
        void IReviewListContainerPage.RefreshNoLoad() {
            if(_cider != null) {
                _reviews = _cider.Reviews;
                _othersRatings = _cider.RatingsByOthers;
            }
            RepopulateCiderLists();
        }

        /// <summary>
        /// Fetches reviews and others' ratings again before rebuilding the groups. With a null
        /// cider, only the re-sort and list update run.
        /// </summary>
        async Task IReviewListContainerPage.Refresh() {
            if(_cider != null) {
                _reviews = await _cider.GetReviewsAsync();
                _othersRatings = await _cider.GetOthersRatingsAsync();
            }

            RepopulateCiderLists();
        }

        /// <summary>
        /// Uses the same sort as SetupListView so refreshed lists keep the order. A null _reviews
        /// stays null and is passed on as is.
        /// </summary>
        public void RepopulateCiderLists() {
            _reviews = _reviews?.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList();
            _fullList.UpdateFullList(_othersRatings, _reviews);
        }

        /// <summary>
        /// Both DisplayAlert overloads map to the base page's alerts, whose return value tells the
        /// caller which button was pressed.
        /// </summary>
        Task IReviewListContainerPage.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);

        Task<bool> IReviewListContainerPage.DisplayAlert(string title, string message, string accept, string cancel) => base.DisplayAlert(title, message, accept, cancel);
        #endregion
    }
}
