/*
 * Shows one FAQ entry as a page made up only of a WebView that loads the entry's URL, with the
 * navigation bar's title icon set to the NAVLogo image.
 */
using CalleVo.DataAccessLayer.Infrastructure;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Pages
{
    public class FAQEntryDisplayPage : ContentPage
    {
        public FAQEntryDisplayPage(string title, string url)
        {
            NavigationPage.SetTitleIconImageSource(this, "NAVLogo");
            WebView wv = new WebView
            {
                Source = url,
            };
            Content = wv;
        }

        /// <summary>
        /// FAQListPage calls this when a row is tapped, passing the entry's Desc and Url.
        /// </summary>
        public static FAQEntryDisplayPage CreatePage(FAQEntryModel faq)
        {
            return new FAQEntryDisplayPage(faq.Desc, faq.Url);
        }
    }
}
