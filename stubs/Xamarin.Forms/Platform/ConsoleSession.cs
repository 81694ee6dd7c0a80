// Stand-in for Xamarin.Forms' platform (the renderer and the user's fingers), written from this project's calls:
// runs an Application on the console UI loop and offers the console's commands as C# calls (for the tests).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    // Each action waits until the UI is idle, acts on the UI thread, waits again and returns the screen.
    // An exception the app threw on the UI thread meanwhile is thrown from the action (AggregateException).
    public sealed class ConsoleSession : IDisposable
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);
        readonly UiLoop _loop;
        readonly ConsoleHost _host;
        Screen _screen;
        bool _stillBusy;

        ConsoleSession(Func<Application> createApp)
        {
            _loop = new UiLoop();
            _host = new ConsoleHost(_loop);
            PlatformHost.Current = _host;
            Device.RuntimePlatform = Environment.GetEnvironmentVariable("CIDEREXPERT_PLATFORM") ?? Device.Android;
            PropertiesFile.Install();
            App = _loop.Invoke(() =>
            {
                NavigationProxy.Modals.Clear();
                var app = createApp();
                app.SendStart();
                return app;
            });
        }

        // Creates the app on a new UI thread and starts it (OnStart, the main page appears).
        public static ConsoleSession Start(Func<Application> createApp)
        {
            return new ConsoleSession(createApp);
        }

        public Application App { get; }

        // The screen as last shown by an action.
        public string Screen => _screen?.Text ?? "";

        // Lines the app printed through the device (opened URLs, toasts, shares...), oldest first.
        public IReadOnlyList<string> Printed => _host.Printed;

        public string Show()
        {
            Settle();
            return Render();
        }

        public string Tap(string target)
        {
            return Act(screen =>
            {
                var item = screen.Find(target, i => i.Tap != null, "tappable");
                if (item.Element is VisualElement visual && !visual.IsEnabled)
                    throw new InvalidOperationException("[" + item.Number + "] is disabled");
                item.Tap();
            });
        }

        public string Type(string target, string text)
        {
            return Act(screen =>
            {
                var input = (InputView)screen.Find(target, i => i.Element is InputView, "an entry, editor or search bar").Element;
                input.Text = text;
                if (input is SearchBar searchBar)
                    searchBar.SendSearchButtonPressed();
                else if (input is Entry entry)
                    entry.SendCompleted();
                else if (input is Editor editor)
                    editor.SendCompleted();
            });
        }

        public string Pick(string target, string item)
        {
            return Act(screen =>
            {
                var picker = (Picker)screen.Find(target, i => i.Element is Picker, "a picker").Element;
                var texts = picker.Items;
                var index = Walker.Match(texts, item);
                if (index < 0 && int.TryParse(item, out var number) && number >= 1 && number <= texts.Count)
                    index = number - 1;
                if (index < 0)
                    throw new ArgumentException("The picker has no item \"" + item + "\"");
                picker.SelectedIndex = index;
            });
        }

        public string Toggle(string target)
        {
            return Act(screen =>
            {
                var element = screen.Find(target, i => i.Element is Switch || i.Element is CheckBox, "a switch or check box").Element;
                if (element is Switch toggle)
                    toggle.IsToggled = !toggle.IsToggled;
                else
                    ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
            });
        }

        // Sets a slider's value, swipes a collection view until item number value (from 1) is the centre one, or scrolls a
        // list until item number value shows.
        public string Slide(string target, double value)
        {
            return Act(screen =>
            {
                var element = screen.Find(target, i => i.Element is Slider || i.Element is ItemsView || i.Element is ListView, "a slider, list or collection view").Element;
                if (element is Slider slider)
                    slider.Value = value;
                else if (element is ListView list)
                    list.SendItemAppearing((int)value - 1);
                else
                    ((ItemsView)element).SendScrolled((int)value - 1);
            });
        }

        // The device's back key: the top modal page or navigation stack goes back one page.
        public string Back()
        {
            return Act(screen =>
            {
                if (!PageTree.GoBack())
                    _host.Print("[back] nothing to go back to");
            });
        }

        // Selects tab n (from 1) of the tabbed page on screen. Tapping the selected tab again is reported as the
        // app's own tab renderer reports it: through the page's RegisterTabReselected(), when it has one.
        public string Tab(int n)
        {
            return Act(screen =>
            {
                var tabs = screen.Tabs ?? throw new InvalidOperationException("No tabs on screen");
                if (n < 1 || n > tabs.Children.Count)
                    throw new ArgumentException("No tab " + n);
                if (tabs.CurrentPage == tabs.Children[n - 1])
                    tabs.GetType().GetMethod("RegisterTabReselected", System.Type.EmptyTypes)?.Invoke(tabs, null);
                tabs.CurrentPage = tabs.Children[n - 1];
            });
        }

        // Answers the pending alert, action sheet or file pick: a button's text (or number), or the text asked for.
        public string Answer(string text)
        {
            return Act(screen =>
            {
                var dialog = _host.PendingDialog ?? throw new InvalidOperationException("Nothing to answer");
                if (!dialog.Answer(text))
                    throw new ArgumentException("Answer one of: " + string.Join(" | ", dialog.Buttons));
            }, true);
        }

        // Waits until the screen (or a line printed since the wait began) shows text; TimeoutException if not.
        public string Wait(string text, TimeSpan? timeout = null)
        {
            var printedBefore = Printed.Count;
            var watch = Stopwatch.StartNew();
            var limit = timeout ?? IdleTimeout;
            while (true)
            {
                Settle(TimeSpan.FromMilliseconds(200));
                var screen = Render();
                if (Contains(screen, text) || Printed.Skip(printedBefore).Any(line => Contains(line, text)))
                    return screen;
                if (watch.Elapsed > limit)
                    throw new TimeoutException("\"" + text + "\" did not show within " + limit.TotalSeconds + " s. The screen:\n" + screen);
                Thread.Sleep(100);
            }
        }

        // Runs one console command line (see README, "Console commands") and returns the screen after it.
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var command = parts.Length == 0 ? "show" : parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var first = args.Length > 0 ? args[0] : null;
            var second = args.Length > 1 ? args[1] : "";
            switch (command)
            {
                case "show":
                    return Show();
                case "tap":
                    return Tap(Require(rest, line));
                case "type":
                    return Type(Require(first, line), second);
                case "pick":
                    return Pick(Require(first, line), Require(second, line));
                case "toggle":
                    return Toggle(Require(rest, line));
                case "slide":
                    return Slide(Require(first, line), double.Parse(Require(second, line), CultureInfo.InvariantCulture));
                case "back":
                    return Back();
                case "tab":
                    return Tab(int.Parse(Require(rest, line), CultureInfo.InvariantCulture));
                case "answer":
                    return Answer(rest);
                case "wait":
                    return Wait(Require(rest, line));
                default:
                    throw new ArgumentException("Unknown command \"" + command + "\". Commands: show, tap, type, pick, toggle, slide, back, tab, answer, wait, quit");
            }
        }

        // Puts the app to sleep (which saves Application.Properties) and ends the UI thread.
        public void Dispose()
        {
            try
            {
                _loop.Invoke(() =>
                {
                    App.SendSleep();
                    return true;
                });
            }
            finally
            {
                _loop.Stop();
                if (PlatformHost.Current == _host)
                    PlatformHost.Current = null;
            }
        }

        static string Require(string value, string line)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("\"" + line + "\" misses an argument");
            return value;
        }

        static bool Contains(string text, string part)
        {
            return text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // An alert on screen takes the fingers: only `answer` acts then.
        string Act(Action<Screen> action, bool answering = false)
        {
            Settle();
            _loop.Invoke(() =>
            {
                if (!answering && _host.PendingDialog != null)
                    throw new InvalidOperationException("An alert waits for `answer`");
                action(Platform.Console.Screen.Build(_host));
                return true;
            });
            Settle();
            return Render();
        }

        void Settle()
        {
            Settle(IdleTimeout);
        }

        // Waits for idle (going on after the timeout: the screen then says so) and throws the app's errors.
        void Settle(TimeSpan timeout)
        {
            _stillBusy = !_loop.WaitIdle(timeout);
            var errors = _loop.TakeErrors();
            if (errors.Length > 0)
                throw new AggregateException("The app threw on the UI thread: " + string.Join("; ", errors.Select(e => e.Message)), errors);
        }

        string Render()
        {
            _screen = _loop.Invoke(() => Platform.Console.Screen.Build(_host));
            if (_stillBusy)
                _screen.Text += "(still busy)\n";
            return _screen.Text;
        }
    }
}
