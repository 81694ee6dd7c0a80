/*
 * A Xamarin.Forms page that shows a sortable cider list, created through two static factories: one
 * loads the current user's rated ciders from the repository, the other takes a list the caller
 * supplies for another profile. The private constructor wraps a CiderListViewWithSortingOption as
 * the content, with an activity indicator. It passes the page itself as the view's container, so
 * the view can show alerts and toggle the indicator through the explicit ICiderListContainerPage
 * members.
 */
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Interfaces;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class CiderListPageWithSortingOption : Infrastructure.ContentPageBase, ICiderListContainerPage
    {
        #region ctor

        private CiderListViewWithSortingOption _listView;

        private CiderListPageWithSortingOption(IObservableCollection<IDisplayCider> ciderList,
                                              IDataRepository repo, string header1, string header2,
                                              string messageIfListViewIsEmpty)
            : base("CiderListPage", repo)
        {
            _listView = CiderListViewWithSortingOption.CreateView(header1, header2, ciderList, repo, this, messageIfListViewIsEmpty, true);
            SetContentWithActivityIndicator(_listView, false);
        }

        #endregion

        public static CiderListPageWithSortingOption CreateMyRatedCidersPage(IDataRepository dataRepository)
        {
            var ciderList = dataRepository.GetListOfUserRatedCiders();

            // A null list from the repository yields a null page, so callers must check the
            // result.
            if (ciderList == null)
            {
                return null;
            }

            var ciderCount = ciderList.Count();
            // Counts distinct cidery ids, so ciders from cideries 1, 1, 2, 3, 3 give 5 ciders from
            // 3 cideries.
            var differentCideries = ciderList.GroupBy(c => c.BasicInfo.CideryId).Count();

            string headerText = null;
            // An empty list leaves the second header null, so no "rated 0 ciders" text is
            // produced.
            if (ciderCount > 0)
            {
                headerText = $"You've rated {ciderCount} ciders from {differentCideries} cideries";
            }

            return new CiderListPageWithSortingOption(ciderList, dataRepository, "DRUNK LIST", headerText,
                                                         "You don't have any rated or reviewed ciders yet.");
        }

        public static CiderListPageWithSortingOption CreateFollowersRatedCidersPage(IDataRepository dataRepository, PublicProfile profile, IObservableCollection<IDisplayCider> ciderList)
        {
            return new CiderListPageWithSortingOption(ciderList, dataRepository, 
                                                         "DRUNK LIST for " + profile.Username, null,
                                                         "They don't have any rated or reviewed ciders yet.");
        }

        protected override void OnAppearing()
        {
            _listView.SetHeaderForEmptyListViews();
            base.OnAppearing();
            _listView.OnAppearing();
        }

        /// <summary>
        /// These explicit implementations forward to the page's own methods and are reachable only
        /// through the interface reference the list view received.
        /// </summary>
        async Task ICiderListContainerPage.DisplayAlert(string title, string message, string cancel)
        {
            await DisplayAlert(title, message, cancel);
        }

        void ICiderListContainerPage.StartActivityIndicator()
        {
            StartActivityIndicator();
        }

        void ICiderListContainerPage.StopActivityIndicator()
        {
            StopActivityIndicator();
        }
    }
}
