/*
 * Builds each row of the FAQ list as a horizontal stack holding a single 18-point, vertically
 * centred label.
 */
using CalleVo.DataAccessLayer;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
	public class FAQListEntryCell : ViewCell
	{
		public FAQListEntryCell(FAQListPage page)
		{
			var SLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 5,
			};

			var nameLabel = new Label
			{
				FontSize = 18,
				VerticalTextAlignment = TextAlignment.Center,
			};
			// The label's text is bound to the row item's Desc, so each row shows that entry's
			// description.
			nameLabel.SetBinding(Label.TextProperty, "Desc");
			

			SLayout.Children.Add(nameLabel);
			View = SLayout;
		}
	}
}
