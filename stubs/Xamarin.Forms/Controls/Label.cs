// Stand-in for Xamarin.Forms, written from this project's calls: Label, FormattedString, Span, GestureElement.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Stub Label, Span and FormattedString only hold text and styling values; Span lacks the
    /// FontAttributes that Xamarin.Forms' Span has, and Label lacks such Xamarin.Forms members as
    /// MaxLines, LineHeight and CharacterSpacing.
    /// </summary>
    public class GestureElement : Element
    {
        readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public GestureElement()
        {
            _gestureRecognizers.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                    foreach (var item in e.OldItems)
                        ReleaseChild(item as Element);
                if (e.NewItems != null)
                    foreach (var item in e.NewItems)
                        AdoptChild(item as Element);
            };
        }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get { return _gestureRecognizers; }
        }

        internal override IEnumerable<Element> ContextChildren
        {
            get { return _gestureRecognizers.OfType<Element>(); }
        }
    }

    [ContentProperty("Text")]
    public class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Span), null);
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Span), -1d);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        // The older name of TextColor.
        public Color ForegroundColor
        {
            get { return TextColor; }
            set { TextColor = value; }
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        readonly ElementCollection<Span> _spans;

        public FormattedString()
        {
            _spans = new ElementCollection<Span>(this);
            _spans.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(Spans));
        }

        public IList<Span> Spans
        {
            get { return _spans; }
        }

        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return _spans; }
        }

        public override string ToString()
        {
            return string.Concat(_spans.Select(span => span.Text));
        }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null,
                propertyChanged: (b, o, n) =>
                {
                    if (n != null)
                        ((Label)b).FormattedText = null;
                });
        public static readonly BindableProperty FormattedTextProperty =
            BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), null,
                propertyChanged: (b, o, n) =>
                {
                    var label = (Label)b;
                    label.ReleaseChild(o as Element);
                    label.AdoptChild(n as Element);
                    if (n != null)
                        label.Text = null;
                });
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label), null);
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1d);
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty =
            BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty TextDecorationsProperty =
            BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Label), TextDecorations.None);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FormattedString FormattedText
        {
            get { return (FormattedString)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public TextAlignment VerticalTextAlignment
        {
            get { return (TextAlignment)GetValue(VerticalTextAlignmentProperty); }
            set { SetValue(VerticalTextAlignmentProperty, value); }
        }

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }

        public TextDecorations TextDecorations
        {
            get { return (TextDecorations)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        // The FormattedString is the label's child, so its spans get the label's BindingContext.
        public override IReadOnlyList<Element> LogicalChildren
        {
            get { return FormattedText == null ? new Element[0] : new Element[] { FormattedText }; }
        }
    }
}
