// Stand-in for Xamarin.Forms, written from this project's calls: VisualElement and View (no measuring, no drawing).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty =
            BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty =
            BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Xamarin.Forms coerces Opacity into 0..1, but this property has no coercion, so values
        /// outside that range are stored and returned as set.
        /// </summary>
        public static readonly BindableProperty OpacityProperty =
            BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleProperty =
            BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty =
            BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty =
            BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        /// <summary>
        /// In Xamarin.Forms this property is read-only, created through a BindablePropertyKey. Here
        /// it is an ordinary bindable property, so SetValue from outside can change it.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty =
            BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary _resources;
        readonly ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();

        public VisualElement()
        {
            _triggers.CollectionChanged += OnTriggersChanged;
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public double HeightRequest
        {
            get { return (double)GetValue(HeightRequestProperty); }
            set { SetValue(HeightRequestProperty, value); }
        }

        public double WidthRequest
        {
            get { return (double)GetValue(WidthRequestProperty); }
            set { SetValue(WidthRequestProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public double TranslationX
        {
            get { return (double)GetValue(TranslationXProperty); }
            set { SetValue(TranslationXProperty, value); }
        }

        public double TranslationY
        {
            get { return (double)GetValue(TranslationYProperty); }
            set { SetValue(TranslationYProperty, value); }
        }

        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
        }

        // No measuring happens: the size is the requested one, else the one the console platform gave when it first
        // showed the element (its parent's), or -1 as before a real layout pass.
        public double Width
        {
            // In Xamarin.Forms, Width is set only by layout, and WidthRequest is a request the
            // layout may not honour. Here a non-negative request is returned as the width itself.
            // For example, WidthRequest 100 gives Width 100 before the element is ever shown.
            get { return WidthRequest >= 0 ? WidthRequest : _shownWidth; }
        }

        public double Height
        {
            get { return HeightRequest >= 0 ? HeightRequest : _shownHeight; }
        }

        double _shownWidth = -1, _shownHeight = -1;

        // The console platform's one layout pass: the first time it shows the element, the element takes the given size.
        internal void ShowAtSize(double width, double height)
        {
            if (_shownWidth >= 0)
                return;
            (_shownWidth, _shownHeight) = (width, height);
            SendSizeChanged();
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        internal bool HasResources
        {
            get { return _resources != null; }
        }

        public IList<TriggerBase> Triggers
        {
            get { return _triggers; }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler SizeChanged;

        /// <summary>
        /// Xamarin.Forms' Focus asks the platform through FocusChangeRequested and returns its
        /// answer, so it gives false when no renderer handles the request. Here focus is set
        /// directly whenever the element is enabled and visible, and the Focused event is raised
        /// from this method.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused)
                return true;
            if (!IsEnabled || !IsVisible)
                return false;
            SetValueCore(IsFocusedProperty, true, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// No Unfocused event is declared or raised here, although Xamarin.Forms' VisualElement
        /// raises Unfocused when IsFocused becomes false.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused)
                return;
            SetValueCore(IsFocusedProperty, false, true);
        }

        // Nothing is measured here.
        protected virtual void InvalidateMeasure()
        {
        }

        internal void SendSizeChanged()
        {
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        internal override void PropagateBindingContext()
        {
            TriggerBase.RefreshAll(this, _triggers);
            base.PropagateBindingContext();
        }

        void OnTriggersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TriggerBase trigger in e.OldItems)
                    trigger.DetachFrom(this);
            if (e.NewItems != null)
                foreach (TriggerBase trigger in e.NewItems)
                    trigger.AttachTo(this);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty =
            BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty =
            BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty =
            BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestureRecognizers.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                    foreach (var item in e.OldItems)
                        if (item is Element element && ReferenceEquals(element.Parent, this))
                            element.Parent = null;
                if (e.NewItems != null)
                    foreach (var item in e.NewItems)
                        if (item is Element element)
                            element.Parent = this;
            };
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public LayoutOptions HorizontalOptions
        {
            get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); }
            set { SetValue(HorizontalOptionsProperty, value); }
        }

        public LayoutOptions VerticalOptions
        {
            get { return (LayoutOptions)GetValue(VerticalOptionsProperty); }
            set { SetValue(VerticalOptionsProperty, value); }
        }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get { return _gestureRecognizers; }
        }

        internal override IEnumerable<Element> ContextChildren
        {
            get
            {
                foreach (var recognizer in _gestureRecognizers)
                    if (recognizer is Element element)
                        yield return element;
            }
        }
    }

    // The type of View.GestureRecognizers' items; GestureRecognizer (Controls) implements it.
    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged
    {
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }
}
