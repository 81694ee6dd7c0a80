/*
 * Two ListView subclasses that share the app-wide App.ListElementCaching cell caching strategy.
 */
using Xamarin.Forms;

namespace CalleVo.Views
{
    public class SearchPageListView : ListView
    {
        /// <summary>
        /// The strategy is passed to the base constructor, so it applies from creation.
        /// </summary>
        public SearchPageListView()
            : base(App.ListElementCaching)
        {
        }
    }

    public class ListViewWithCaching : ListView
    {
        public ListViewWithCaching()
            : base(App.ListElementCaching)
        {
        }
    }
}
