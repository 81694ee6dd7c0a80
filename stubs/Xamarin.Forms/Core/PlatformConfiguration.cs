// Stand-in for Xamarin.Forms, written from this project's calls: platform-specifics (Page.On<iOS>(),
// iOSSpecific.Page.SetUseSafeArea / SetModalPresentationStyle). On the Android stand-in they only store values.
using System;

namespace Xamarin.Forms
{
    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }

    public partial class Page
    {
        /// <summary>
        /// Builds a new configuration object on each call, where Xamarin.Forms hands out one cached
        /// per platform; the values themselves are stored on the page either way.
        /// </summary>
        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            return new PlatformElementConfiguration<T, Page>(this);
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public enum UIModalPresentationStyle
    {
        FullScreen,
        FormSheet,
        Automatic,
        OverFullScreen,
        PageSheet
    }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty =
            BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
        public static readonly BindableProperty ModalPresentationStyleProperty =
            BindableProperty.Create("ModalPresentationStyle", typeof(UIModalPresentationStyle), typeof(Page), UIModalPresentationStyle.FullScreen);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }

        public static IPlatformElementConfiguration<iOS, FormsElement> SetModalPresentationStyle(this IPlatformElementConfiguration<iOS, FormsElement> config, UIModalPresentationStyle value)
        {
            config.Element.SetValue(ModalPresentationStyleProperty, value);
            return config;
        }
    }
}
