// Stand-in for Xamarin.Forms' platform (the renderer's dialogs and the device), written from this project's calls:
// alerts, action sheets and file picks wait for the console's `answer`; URLs, maps, mail, share and toasts print
// one line; Device.BeginInvokeOnMainThread and Device.StartTimer run on the UI loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    // A question on screen until `answer`: an alert, an action sheet or a file pick.
    internal sealed class Dialog
    {
        public string Kind;
        public string Title;
        public string Message;
        public string[] Buttons;
        public bool FreeText;
        public Func<string, bool> Answer;
    }

    internal sealed class ConsoleHost : IPlatformHost
    {
        readonly UiLoop _loop;
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<string> _printed = new List<string>();

        public ConsoleHost(UiLoop loop)
        {
            _loop = loop;
        }

        public bool IsMainThread => _loop.IsUiThread;

        // The dialog waiting for an answer (the oldest first).
        public Dialog PendingDialog
        {
            get
            {
                lock (_dialogs)
                    return _dialogs.FirstOrDefault();
            }
        }

        public string[] Printed
        {
            get
            {
                lock (_printed)
                    return _printed.ToArray();
            }
        }

        public void Print(string line)
        {
            lock (_printed)
                _printed.Add(line);
        }

        /// <summary>
        /// Only records the URI as a printed line; on a device Xamarin.Forms hands it to the system
        /// to open.
        /// </summary>
        public void OpenUri(Uri uri)
        {
            Print("[open] " + uri);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(_ => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _loop.StartTimer(interval, callback);
        }

        public Task<bool> DisplayAlert(Page page, string title, string message, string accept, string cancel)
        {
            var buttons = accept == null ? new[] { cancel ?? "OK" } : new[] { accept, cancel };
            return Ask("alert", title, message, buttons, false, answer => answer == accept);
        }

        public Task<string> DisplayActionSheet(Page page, string title, string cancel, string destruction, string[] buttons)
        {
            var all = new[] { destruction }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(b => b != null).ToArray();
            return Ask("choose", title, null, all, false, answer => answer);
        }

        public Task<string> PickFile(string prompt)
        {
            return Ask("file", prompt, "answer with a file path", new[] { "Cancel" }, true,
                answer => answer == "Cancel" || answer.Length == 0 ? null : answer);
        }

        Task<T> Ask<T>(string kind, string title, string message, string[] buttons, bool freeText, Func<string, T> result)
        {
            var done = new TaskCompletionSource<T>();
            var dialog = new Dialog { Kind = kind, Title = title, Message = message, Buttons = buttons, FreeText = freeText };
            dialog.Answer = text =>
            {
                var button = buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
                if (button == null && !freeText && int.TryParse(text, out var number) && number >= 1 && number <= buttons.Length)
                    button = buttons[number - 1];
                if (button == null && !freeText)
                    return false;
                lock (_dialogs)
                    _dialogs.Remove(dialog);
                _loop.DialogClosed();
                done.SetResult(result(button ?? text));
                return true;
            };
            lock (_dialogs)
                _dialogs.Add(dialog);
            _loop.DialogOpened();
            return done.Task;
        }
    }
}
