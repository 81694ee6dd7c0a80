/*
 * Adds one search cell per taste metadata entry to MainLayout, then later reads those cells back
 * to turn their slider ratings into a query-string fragment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TastePropertyTableForSearchingCider : ContentView
    {
     

        public TastePropertyTableForSearchingCider(List<CiderTasteSearchMetadata> searchTastePropData)
        {
            // Must run first, since it creates MainLayout that the loop fills.
            InitializeComponent();
           
            foreach (var tasteSearchData in searchTastePropData)
            {
                MainLayout.Children.Add(new TastePropertyCellForCiderSearch(tasteSearchData));
            }

        }

		public string GetTastePropQueryString()
		{
			StringBuilder searchString = new StringBuilder();
			foreach (var childObj in MainLayout.Children)
			{
				TastePropertyCellForCiderSearch childProp = childObj as TastePropertyCellForCiderSearch;
				// Cells left at rating 0 are skipped, so with no ratings set the result is an
				// empty string.
				if (childProp != null && childProp.Rating != 0)
				{
					// & PropName = Rating

					searchString.Append("&");
					searchString.Append(childProp.PropName);
					searchString.Append("=");
					searchString.Append(childProp.Rating.ToString());


				}
			}
			return searchString.ToString();
		}
    }
}
