/*
 * A list cell whose layout comes from compiled XAML; the second constructor can give its wrapper
 * the application's shared LightGray background.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views.CideryViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CideryListViewCell : ViewCell
    {
        public CideryListViewCell()
        {
            InitializeComponent();
        }

        public CideryListViewCell(Boolean highlightBackground)
        {
            InitializeComponent();
            if (highlightBackground)
            {
                // The resource is looked up when the cell is built, so LightGray must already
                // exist in the application resources.
                CellWrapper.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            }
        }
    }
}
