// Stand-in for Xamarin.Forms, written from this project's calls: the XAML elements
// <OnPlatform x:TypeArguments="..." Android="..." iOS="..."/> and <On Platform="Android" Value="..."/>, read through
// the implicit conversion to T for the platform Device.RuntimePlatform names.
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        private T _android;
        private T _iOS;
        private bool _hasAndroid;
        private bool _hasIOS;

        public T Android
        {
            get { return _android; }
            set { _android = value; _hasAndroid = true; }
        }

        public T iOS
        {
            get { return _iOS; }
            set { _iOS = value; _hasIOS = true; }
        }

        public T Default { get; set; }

        public IList<On> Platforms { get; } = new List<On>();

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (On on in onPlatform.Platforms)
            {
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return (T)XamlValues.Convert(on.Value, typeof(T), null);
            }
            if (Device.RuntimePlatform == Device.Android && onPlatform._hasAndroid)
                return onPlatform.Android;
            if (Device.RuntimePlatform == Device.iOS && onPlatform._hasIOS)
                return onPlatform.iOS;
            return onPlatform.Default;
        }
    }

    public class On
    {
        public IList<string> Platform { get; set; }

        public object Value { get; set; }
    }
}
