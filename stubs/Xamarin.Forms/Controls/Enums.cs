// Stand-in for Xamarin.Forms, written from this project's calls: the enums the controls' properties take.
using System;

namespace Xamarin.Forms
{
    /// <summary>
    /// Enums and flag sets that control properties take, plus a small Keyboard class whose
    /// instances only carry a name.
    /// </summary>
    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        /// <summary>
        /// NamedSize stops at Large here, while Xamarin.Forms also has Body, Header, Title,
        /// Subtitle and Caption.
        /// </summary>
        Large
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation
    }

    [Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Strikethrough = 2
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    public enum ItemsLayoutOrientation
    {
        Vertical,
        Horizontal
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum ListViewCachingStrategy
    {
        RetainElement = 0,
        RecycleElement = 1,
        RecycleElementAndDataTemplate = 3
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = ~0
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        CapitalizeWord = 8,
        CapitalizeCharacter = 16,
        CapitalizeNone = 32,
        All = ~0
    }

    // Keyboard kinds are only remembered (no soft keyboard here).
    public class Keyboard
    {
        readonly string _name;

        Keyboard(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only three kinds exist here; Xamarin.Forms also offers Chat, Plain, Telephone, Text and
        /// Url.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public static Keyboard Create(KeyboardFlags flags)
        {
            return new Keyboard("Custom " + flags);
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
