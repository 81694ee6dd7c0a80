// Stand-in for Xamarin.Forms, written from this project's calls: MenuItem (context actions) and ToolbarItem.
using System;

namespace Xamarin.Forms
{
    public abstract class BaseMenuItem : Element
    {
    }

    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty =
            BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty =
            BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource IconImageSource
        {
            get { return (ImageSource)GetValue(IconImageSourceProperty); }
            set { SetValue(IconImageSourceProperty, value); }
        }

        public bool IsDestructive
        {
            get { return (bool)GetValue(IsDestructiveProperty); }
            set { SetValue(IsDestructiveProperty, value); }
        }

        public event EventHandler Clicked;

        // The console's tap on the item.
        internal void SendClicked()
        {
            // Only Clicked is raised here; in Xamarin.Forms, activating a menu item also runs its
            // Command, which this stub does not have.
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }
}
