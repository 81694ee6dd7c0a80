// Stand-in for Xamarin.Forms, written from this project's calls: WebView, WebViewSource/UrlWebViewSource and the
// navigation event args. On the console platform a page is fetched, not shown: each URL, and each redirect target,
// is reported as a navigation (Navigating, then Navigated where the fetch ends).
using System;
using System.Net.Http;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url)
        {
            return new UrlWebViewSource { Url = url };
        }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public override string ToString()
        {
            return Url;
        }
    }

    public enum WebNavigationEvent
    {
        Back = 1,
        Forward = 2,
        NewPage = 3,
        Refresh = 4
    }

    public enum WebNavigationResult
    {
        Success = 1,
        Cancel = 2,
        Timeout = 3,
        Failure = 4
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
            : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result)
            : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((WebView)bindable).Load());

        public WebViewSource Source
        {
            get { return (WebViewSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        // Once the code that set Source has run (so its handlers are attached): GETs the URL without following
        // redirects; Navigating for the URL and for each redirect target; Navigated for the last one.
        void Load()
        {
            if (!(Source is UrlWebViewSource source) || PlatformHost.Current == null)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var url = source.Url;
                    // Each pass makes one request; if all ten requests redirect, the loop ends and
                    // no Navigated event follows the last Navigating.
                    for (int hops = 0; hops < 10; hops++)
                    {
                        var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                        Navigating?.Invoke(this, navigating);
                        if (navigating.Cancel)
                            return;
                        var result = WebNavigationResult.Success;
                        try
                        {
                            var response = await client.GetAsync(url);
                            if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                            {
                                url = new Uri(new Uri(url), response.Headers.Location).ToString();
                                continue;
                            }
                        }
                        catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException)
                        {
                            result = WebNavigationResult.Failure;
                        }
                        Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result));
                        return;
                    }
                }
            });
        }

        // The console's report of a page load: Navigating, then (unless cancelled) Navigated. True when it loaded.
        internal bool SendNavigation(string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return false;
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            return true;
        }
    }
}
