/*
 * Builds cider list pages from repository collections. Each public factory fetches or wraps a
 * collection and returns null when the repository yields none. Otherwise it passes a title and
 * empty-list text to one of two private constructors. Both constructors hand everything to
 * CiderListView.CreateView and set the resulting view as the page content, with the activity
 * indicator off. The page passes itself to the view as ICiderListContainerPage, so the view can
 * show alerts and toggle the activity indicator through it.
 */
using System;
using System.Linq;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class CiderListPage : ContentPageBase, ICiderListContainerPage
    {
        #region Members
        /// <summary>
        /// Assigned in both constructors; OnAppearing dereferences it without a null check.
        /// </summary>
        private CiderListView _listView;
        #endregion

        #region Constructor

        /// <summary>
        /// Plain list variant: listHeader is optional and forwarded unchanged, so pages built
        /// without one pass null.
        /// </summary>
        private CiderListPage(IObservableCollection<Cider> ciderList, IDataRepository repo, string pageTitle, string messageIfListViewIsEmpty, string listHeader = null)
            : base("CiderListPage",repo)
        {
            _listView = CiderListView.CreateView(pageTitle, ciderList, repo, this, messageIfListViewIsEmpty, true, listHeader);
            SetContentWithActivityIndicator(_listView, false);
        }

        private CiderListPage(IObservableCollection<TopRatedViewModel> topRatedLists, IDataRepository repo, string pageTitle, string messageIfListViewIsEmpty, string initialPickerValue)
            :base("CiderListPage",repo)
        {
            // Prefers the list whose Label equals initialPickerValue and falls back to the one
            // flagged IsDefault; e.g. with the factory default "Overall", a list labelled
            // "Overall" is chosen even if another is the default.
            var selectedTopList = topRatedLists.FirstOrDefault(l => l.Label == initialPickerValue) ?? topRatedLists.FirstOrDefault(l => l.IsDefault);
            var ciders = selectedTopList.Ciders;

            // The view receives every top-rated list plus the selected list's ciders and the
            // picker value, so it can offer switching between lists.
            _listView = CiderListView.CreateView(pageTitle, topRatedLists, ciders, repo, this, messageIfListViewIsEmpty, initialPickerValue, true);
            SetContentWithActivityIndicator(_listView, false);
        }



        #endregion

        #region Factory Methods

        public static CiderListPage CreateCiderWishlistPage(IDataRepository dataRepository)
        {
            var wishlist = dataRepository.GetCiderWishlist();
            // Callers must handle a null page when the repository has no wishlist; the other
            // repository-backed factories follow the same pattern.
            if (wishlist == null)
                return null;

            return new CiderListPage(wishlist, dataRepository, "BOOZEMARKS", "You have not Boozemarked any ciders yet.", "Use Boozemarks to mark your favorites, ciders you want to try, or other ciders you want to remember in the future.");
        }

        public static CiderListPage CreateRecommendedCiderListPage(IDataRepository dataRepository)
        {
            var recommendedList = dataRepository.GetRecommendedCiderList();
            if (recommendedList == null)
                return null;

            return new CiderListPage(recommendedList, dataRepository, "RECOMMENDED FOR ME",
                "You don't have any recommended ciders yet.\n\nAfter you rate 10 ciders,\nour recommendation system can go to work.\nYou may have to wait up to 24 hours after rating your 10th cider to see recommendations.\n\nUntil then, try out Taste Property Search to find your next cider!");
        }

        public static CiderListPage CreateSearchCiderFromCideryCiders(IDataRepository dataRepository, Cidery cidery)
        {
            // Wraps the cidery's own ciders in a new collection; unlike the other factories there
            // is no repository fetch and no null check.
            BaseObservableCollection<Cider> collection = new BaseObservableCollection<Cider>(cidery.Ciders);
            return new CiderListPage(collection, dataRepository, cidery.Name, "This cidery has no ciders listed yet.");
        }

        public static CiderListPage CreateTopCiderListPage(IDataRepository dataRepository, string initialPickerValue = "Overall")
        {
            var topCiderList = dataRepository.GetTopRatedCiders();
            if (topCiderList == null)
                return null;

            return new CiderListPage(topCiderList, dataRepository, "TOP RATED", "No top rated ciders", initialPickerValue);
        }

        public static CiderListPage CreatePrivateCiderMenuPage(IDataRepository dataRepository)
        { 
            var privateCiderMenu = dataRepository.GetPrivateDefaultCiderMenu();
            if (privateCiderMenu == null)
                return null;

            string addCiderMessage = null;
            // Only iOS, Android and UWP set a hint; on any other platform addCiderMessage stays
            // null, which the string concatenation below treats as empty.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    addCiderMessage = "Swipe left on a cider from the search page to add a cider here.";
                    break;

                case Device.Android:
                    addCiderMessage = "Long-tap on a cider from the search page to add a cider here.";
                    break;

                case Device.UWP:
                    addCiderMessage = "";
                    break;
            }

            string headerMessage = "Planning a cider tasting? Use list to easily create and edit your own menu whenever you need one.\n\nYou don't have any ciders in your personal menu yet.\n\n" + addCiderMessage;

            return new CiderListPage(privateCiderMenu, dataRepository, "MY PERSONAL MENU", headerMessage);
        }
        #endregion

        #region Lifecycle Methods

        protected override void OnAppearing()
        {
            // The empty-list header is set before base.OnAppearing runs, and the list view's own
            // appearing step runs last.
            _listView.SetHeaderForEmptyListViews();

            base.OnAppearing();

             _listView.OnAppearing();
        }
        #endregion

        #region ICiderListContainerPage implementation

        public void RefreshHeaderViews()
        {
            // Reruns only the base page's appearing logic, skipping the header and list-view steps
            // of the override above.
            base.OnAppearing();
        }

        async System.Threading.Tasks.Task ICiderListContainerPage.DisplayAlert(string title, string message, string cancel)
        {
            // Inside the explicit implementation the plain name resolves to the inherited page
            // method, so this forwards rather than recursing.
            await DisplayAlert(title, message, cancel);
        }

        void ICiderListContainerPage.StartActivityIndicator()
        {
            // Exposes the base page's indicator controls to the list view through the interface.
            StartActivityIndicator();
        }

        void ICiderListContainerPage.StopActivityIndicator()
        {
            StopActivityIndicator();
        }
        #endregion
    }
}
