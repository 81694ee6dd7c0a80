// Stand-in for Xamarin.Forms, written from this project's calls: ImageSource, FileImageSource, UriImageSource,
// StreamImageSource (sources are only described, never loaded).
using System;
using System.IO;

namespace Xamarin.Forms
{
    /// <summary>
    /// Stub image sources only hold the file, URI or stream factory they are given; unlike
    /// Xamarin.Forms, nothing ever loads or caches them.
    /// </summary>
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        public static ImageSource FromStream(Func<Stream> stream)
        {
            return new StreamImageSource { Stream = stream };
        }

        public static implicit operator ImageSource(string source)
        {
            Uri uri;
            return Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty =
            BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }

        public override string ToString()
        {
            return File;
        }
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// These are plain values that nothing reads, while Xamarin.Forms makes them bindable and
        /// uses them to cache downloads.
        /// </summary>
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public bool CachingEnabled { get; set; } = true;

        public override string ToString()
        {
            return Uri?.AbsoluteUri;
        }
    }

    public sealed class StreamImageSource : ImageSource
    {
        /// <summary>
        /// Here Stream is the caller's Func&lt;Stream&gt; itself, while Xamarin.Forms'
        /// StreamImageSource holds a Func&lt;CancellationToken, Task&lt;Stream&gt;&gt;.
        /// </summary>
        public Func<Stream> Stream { get; set; }

        public override string ToString()
        {
            return "(image)";
        }
    }
}
