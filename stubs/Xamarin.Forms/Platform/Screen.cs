// Stand-in for Xamarin.Forms' platform (the renderer), written from this project's calls: draws the page on screen
// as text, one numbered line for each visible element that shows something or can be acted on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    internal sealed class ScreenItem
    {
        public int Number;
        public string Kind;
        public string Name;
        public string Text;
        public Element Element;
        public Action Tap;
        public int Indent;
    }

    internal sealed class Screen
    {
        public readonly List<ScreenItem> Items = new List<ScreenItem>();
        public TabbedPage Tabs;
        public string Text;

        public static Screen Build(ConsoleHost host)
        {
            var screen = new Screen();
            new Walker(screen).Draw(host.PendingDialog);
            return screen;
        }

        // The item a command names: its number, else its x:Name, else its text (whole, then part); it must fit.
        public ScreenItem Find(string target, Func<ScreenItem, bool> fits, string what)
        {
            ScreenItem item;
            if (int.TryParse(target, out var number))
            {
                item = Items.FirstOrDefault(i => i.Number == number) ?? throw new ArgumentException("No [" + number + "] on screen");
            }
            else
            {
                var fitting = Items.Where(fits).ToList();
                item = fitting.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))
                    ?? fitting.FirstOrDefault(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
                    ?? fitting.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? throw new ArgumentException("Nothing " + what + " named or showing \"" + target + "\" on screen");
            }
            if (!fits(item))
                throw new ArgumentException("[" + item.Number + "] is not " + what);
            return item;
        }
    }

    internal sealed partial class Walker
    {
        static FieldInfo s_badgeText;
        readonly Screen _screen;
        readonly StringBuilder _text = new StringBuilder();
        readonly Dictionary<object, string> _names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        List<string> _merged;
        int _indent;

        public Walker(Screen screen)
        {
            _screen = screen;
        }

        public void Draw(Dialog dialog)
        {
            var top = PageTree.CurrentTopPage;
            if (top == null)
            {
                _text.AppendLine("(no page)");
            }
            else
            {
                var title = string.IsNullOrEmpty(top.Title) ? "" : Flat(top.Title) + " ";
                _text.AppendLine("== " + title + "(" + top.GetType().Name + ") ==");
                var chain = new List<Page>();
                for (var page = PageTree.CurrentRootPage; page != null; page = page.CurrentChild)
                    chain.Add(page);
                foreach (var page in chain)
                    AddNames(page);
                _screen.Tabs = chain.OfType<TabbedPage>().FirstOrDefault();
                if (_screen.Tabs != null)
                    DrawTabs(_screen.Tabs);
                foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                    Line("toolbar", item, item.Text, item.SendClicked);
                Walk(top);
            }
            foreach (var item in _screen.Items)
            {
                _text.Append(' ', item.Indent * 2).Append('[').Append(item.Number).Append("] ").Append(item.Kind);
                _text.Append(item.Name == null ? "" : " " + item.Name).Append(": ").AppendLine(item.Text);
            }
            if (dialog != null)
            {
                _text.AppendLine("-- " + dialog.Kind + ": " + Flat(dialog.Title) + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    _text.AppendLine(dialog.Message);
                _text.AppendLine("answer " + (dialog.FreeText ? "<text> or " : "") + string.Join(" | ", dialog.Buttons));
            }
            _screen.Text = _text.ToString();
        }

        void DrawTabs(TabbedPage tabs)
        {
            var line = new StringBuilder("tabs:");
            for (int i = 0; i < tabs.Children.Count; i++)
            {
                var tab = tabs.Children[i];
                // A tab shows its title, else its icon.
                var icon = tab.IconImageSource is FileImageSource file ? System.IO.Path.GetFileNameWithoutExtension(file.File) : null;
                line.Append(i == 0 ? " " : " | ").Append(i + 1).Append(' ').Append(Flat(tab.Title ?? icon ?? tab.GetType().Name));
                if (ReferenceEquals(tab, tabs.CurrentPage))
                    line.Append('*');
                var badge = BadgeText(tab);
                if (!string.IsNullOrEmpty(badge))
                    line.Append(" (").Append(badge).Append(')');
            }
            _text.AppendLine(line.ToString());
        }

        // Plugin.Badge's TabBadge.BadgeText attached property, found by name so that this assembly needs not know it.
        static string BadgeText(Page tab)
        {
            if (s_badgeText == null)
            {
                s_badgeText = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType("Plugin.Badge.Abstractions.TabBadge"))
                    .FirstOrDefault(t => t != null)?.GetField("BadgeTextProperty", BindingFlags.Public | BindingFlags.Static);
                if (s_badgeText == null)
                    return null;
            }
            return tab.GetValue((BindableProperty)s_badgeText.GetValue(null))?.ToString();
        }

        void AddNames(Element element)
        {
            if (element.NameScope == null)
                return;
            foreach (var pair in element.NameScope)
            {
                if (pair.Value != null)
                    _names[pair.Value] = pair.Key;
            }
        }

        // A numbered line (or, inside a merged row, only its text when it is not actionable).
        ScreenItem Line(string kind, Element element, string text, Action tap = null)
        {
            if (_merged != null && tap == null && !(element is InputView || element is Picker || element is Switch || element is CheckBox || element is Slider))
            {
                if (!string.IsNullOrEmpty(text))
                    _merged.Add(Flat(text));
                return null;
            }
            var item = Row(kind, element, tap);
            item.Text = Flat(text) ?? "";
            return item;
        }

        // A numbered line whose text may be set later (rows whose text is merged from their children).
        ScreenItem Row(string kind, Element element, Action tap)
        {
            var item = new ScreenItem
            {
                Number = _screen.Items.Count + 1,
                Kind = kind,
                Name = Name(element),
                Element = element,
                Tap = tap,
                Indent = _indent,
            };
            _screen.Items.Add(item);
            return item;
        }

        string Name(Element element)
        {
            if (element == null)
                return null;
            if (_names.TryGetValue(element, out var name))
                return name;
            return string.IsNullOrEmpty(element.StyleId) ? null : element.StyleId;
        }

        static string Flat(string text)
        {
            return text?.Replace("\r", "").Replace('\n', ' ');
        }

        // Walks children with their texts merged into one row's text; actionable elements inside keep their lines.
        string Merged(Element element, Action<Element> walk)
        {
            var outer = _merged;
            _merged = new List<string>();
            _indent++;
            try
            {
                walk(element);
                return string.Join(" | ", _merged);
            }
            finally
            {
                _merged = outer;
                _indent--;
            }
        }

        void Children(Element element)
        {
            foreach (var child in element.LogicalChildren.ToList())
                Walk(child);
        }

        void Walk(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is VisualElement shown)
            {
                // A phone-sized screen: an element shown for the first time takes its parent's size (SizeChanged).
                var parent = element.Parent as VisualElement;
                // Xamarin.Forms sizes each child in its layout pass, so children of a stack or
                // grid get their own share of the space; here an element is handed its whole
                // parent's width and height instead, or 360 by 640 when it has no visual parent or
                // the parent's size is still negative (Forms reports -1 before layout).
                shown.ShowAtSize(parent != null && parent.Width >= 0 ? parent.Width : 360, parent != null && parent.Height >= 0 ? parent.Height : 640);
            }
            AddNames(element);
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps != null && taps.Count > 0 && !(element is Button || element is ImageButton))
            {
                var row = Row("tap", element, () => taps.ForEach(t => t.SendTapped(view)));
                var text = Merged(element, e => Content(e));
                row.Text = text.Length > 0 ? text : element is Image image ? SourceText(image.Source) : row.Name ?? element.GetType().Name;
                return;
            }
            Content(element);
        }

        // Draws an element (without its tap gestures).
        void Content(Element element)
        {
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(LabelText(label)))
                        Line("label", label, LabelText(label));
                    break;
                case Button button:
                    Line("button", button, button.Text, button.SendClicked);
                    break;
                case ImageButton imageButton:
                    Line("imagebutton", imageButton, SourceText(imageButton.Source), imageButton.SendClicked);
                    break;
                case InputView input:
                    var shown = string.IsNullOrEmpty(input.Text) ? (string.IsNullOrEmpty(input.Placeholder) ? "\"\"" : "(" + input.Placeholder + ")")
                        : input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : "\"" + input.Text + "\"";
                    Line(input.GetType().Name.ToLowerInvariant(), input, shown);
                    break;
                case Picker picker:
                    var items = picker.Items;
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(none)";
                    // Unlike a Xamarin.Forms Picker, which shows only the selected item and opens
                    // its list on tap, this line lists the choices inline, cut to the first 12
                    // with the total after them: a picker of 20 items shows 12 names, then ", ...
                    // 20 items".
                    Line("picker", picker, selected + " [" + string.Join(", ", items.Take(12)) + (items.Count > 12 ? ", ... " + items.Count + " items" : "") + "]");
                    break;
                case Switch toggle:
                    Line("switch", toggle, toggle.IsToggled ? "on" : "off");
                    break;
                case CheckBox checkBox:
                    Line("checkbox", checkBox, checkBox.IsChecked ? "checked" : "unchecked");
                    break;
                case Slider slider:
                    Line("slider", slider, slider.Value + " (" + slider.Minimum + ".." + slider.Maximum + ")");
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("busy", indicator, "running");
                    break;
                case WebView webView:
                    // Only the URL is drawn, or "(page)" for any other source such as HTML; unlike
                    // a Xamarin.Forms WebView, the page's content is not shown, so nothing inside
                    // it gets a line or a number to act on.
                    Line("web", webView, webView.Source is UrlWebViewSource url ? url.Url : "(page)");
                    break;
                default:
                    if (!DrawItems(element))
                        Children(element);
                    break;
            }
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return source == null ? "(image)" : source.GetType().Name;
            }
        }

        // The index of the text equal to text (ignoring case), else of the first containing it; -1 if none.
        public static int Match(IList<string> texts, string text)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                if (string.Equals(texts[i], text, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            for (int i = 0; i < texts.Count; i++)
            {
                if (texts[i] != null && texts[i].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            }
            return -1;
        }
    }
}
