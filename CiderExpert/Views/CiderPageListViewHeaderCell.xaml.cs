/*
 * Declares the code-behind for a list header cell that only loads its XAML layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CalleVo.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CiderPageListViewHeaderCell : ViewCell
    {
        public CiderPageListViewHeaderCell ()
        {
            InitializeComponent();
        }
    }
}
