/*
 * Gives the page a parameterless constructor that only builds its declared components.
 */
using Xamarin.Forms;
using Sentry;
using DataAccessLayer;

namespace CalleVo.Pages
{
    public partial class EditCiderDetailsPage : ContentPage
    {
        public EditCiderDetailsPage()
        {
            InitializeComponent();
        }
    }
}
