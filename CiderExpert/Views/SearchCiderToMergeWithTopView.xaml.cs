/*
 * Header view for the cider-merge search page. It labels the cidery-only option and shows or hides
 * the options row. Each tab tap highlights its own tab, dims the other, and then calls the page to
 * switch search mode.
 */
using CalleVo.Pages;
using CalleVo.DataAccessLayer.PublicModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchCiderToMergeWithTopView : ContentView
    {
        /// <summary>
        /// Owning page that receives the tap callbacks; it is set only in the constructor.
        /// </summary>
        SearchCiderToMergeWithPage _mainContent;

        public SearchCiderToMergeWithTopView(Cidery cidery, SearchCiderToMergeWithPage mainContent, bool displayOptionsLayout)
        {
            InitializeComponent();

            // Name must be non-null or ToUpper throws. For example, "Orchard" becomes "FROM
            // ORCHARD ONLY".
            CidersFromCidery.Text = "FROM " + cidery.Name.ToUpper() + " ONLY";
            _mainContent = mainContent;
            OptionsLayout.IsVisible = displayOptionsLayout;
        }

        public void CidersFromCiderySearch_Tapped(object sender, System.EventArgs eventArgs)
        {
            // Both resource keys must exist and hold Color values, or the lookup or cast throws.
            NameSearch.BackgroundColor = (Color)Application.Current.Resources["InactiveBackgroundColor"];
            CidersFromCidery.BackgroundColor = (Color)Application.Current.Resources["ActiveBackgroundColor"];

            _mainContent.SearchCidersInCideryTap();
        }

        void NameSearch_Tapped(System.Object sender, System.EventArgs eventArgs)
        {
            // This mirrors the other handler, so exactly one tab looks active.
            NameSearch.BackgroundColor = (Color)Application.Current.Resources["ActiveBackgroundColor"];
            CidersFromCidery.BackgroundColor = (Color)Application.Current.Resources["InactiveBackgroundColor"];

            _mainContent.NameSearchTap();
        }
    }
}
