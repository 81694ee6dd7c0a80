// Stand-in for Xamarin.Forms, written from this project's calls: Cell (context actions, Appearing, Tapped),
// ViewCell and TextCell.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    /// <summary>
    /// Stub Cell keeps only context actions and the Appearing, Disappearing and Tapped events;
    /// Xamarin.Forms' Cell also has Height, IsEnabled and ForceUpdateSize, which this one lacks.
    /// </summary>
    public abstract class Cell : Element
    {
        readonly ElementCollection<MenuItem> _contextActions;

        protected Cell()
        {
            _contextActions = new ElementCollection<MenuItem>(this);
        }

        // Shown by the console with the cell; a context action is tapped through MenuItem.SendClicked.
        public IList<MenuItem> ContextActions
        {
            get { return _contextActions; }
        }

        // True for the header cell of a group in a grouped ListView.
        internal bool IsGroupHeader { get; set; }

        internal override IEnumerable<Element> ContextChildren
        {
            get { return _contextActions; }
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;

        protected virtual void OnAppearing()
        {
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDisappearing()
        {
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        internal void SendAppearing()
        {
            OnAppearing();
        }

        internal void SendDisappearing()
        {
            OnDisappearing();
        }

        internal void SendTapped()
        {
            OnTapped();
        }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get { return _view; }
            set
            {
                if (ReferenceEquals(_view, value))
                    return;
                OnPropertyChanging();
                ReleaseChild(_view);
                _view = value;
                AdoptChild(value);
                OnPropertyChanged();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _view == null ? new Element[0] : new Element[] { _view }; }
        }
    }

    /// <summary>
    /// Xamarin.Forms' TextCell also has TextColor, DetailColor and a Command that runs when the
    /// cell is tapped; this stub keeps only Text and Detail.
    /// </summary>
    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }
    }
}
