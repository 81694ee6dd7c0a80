using System;
using Xamarin.Forms;

namespace CalleVo.Pages.NewVersion
{
    public static class ImageProcessor
    {
        // An image from the web, kept in the cache for a month.
        public static ImageSource GetImage(string url)
        {
            // The Uri constructor throws on a null or relative url string.
            return new UriImageSource { Uri = new Uri(url), CachingEnabled = true, CacheValidity = TimeSpan.FromDays(30) };
        }
    }
}
