/*
 * Opens the given URL in the web view that is declared in the page's XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage(string url)
        {
            InitializeComponent();
            WebBrowser.Source = url;
        }
	}
}
