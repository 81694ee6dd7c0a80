using System;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public static class StringUtils
    {
        // Returns the URL with a scheme (http:// when none is given), or null when it is not a valid web address.
        public static string GetValidUrlFromString(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;
            url = url.Trim();
            if (!url.Contains("://"))
                url = "http://" + url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return null;
            // The host needs a dot inside it, so "localhost" and "example." are rejected.
            if (!uri.Host.Contains(".") || uri.Host.StartsWith(".") || uri.Host.EndsWith("."))
                return null;
            // The trimmed text is returned, not uri.ToString(), so no trailing slash is added.
            return url;
        }
    }
}
