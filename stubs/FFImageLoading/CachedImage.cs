// Stand-in for FFImageLoading's FFImageLoading.Forms.CachedImage, written from this project's calls and XAML:
// `new CachedImage { Source, Aspect, RetryCount, RetryDelay, CacheDuration, ... }`, CachedImage.SourceProperty,
// subclasses overriding OnBindingContextChanged (LikeButton, CEImageButton<T>), and
// `<sys:CachedImage Aspect RetryCount RetryDelay Source ...>` in XAML. It is an Image: Source, Aspect and
// SourceProperty come from Xamarin.Forms.Image; the cache and retry settings are kept and not acted on.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// FFImageLoading's CachedImage derives from View, not Image.
    /// </summary>
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }

        public int RetryCount { get; set; }

        public int RetryDelay { get; set; }
    }
}
