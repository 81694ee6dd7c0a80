/*
 * Writes analytics and diagnostics as timestamped lines, one text file per trace kind under the
 * logs folder, through the injected local file service. One lock covers appends, reads, deletes
 * and changes to the shared context dictionary, so lines from concurrent callers do not
 * interleave. Exceptions are logged with the current context pairs and user changes with their
 * properties; view events go to the Analytics log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// An analytics service that writes one trace log a TraceKind (logs/&lt;kind&gt;.log in the data folder):
    /// trace details, exceptions, the user and the views shown. A log can be read, cleared or mailed.
    /// </summary>
    public class DebugTraceFileLogger : IAnalytics
    {
        private const string _logFolder = "logs";

        private readonly ILocalFile _localFile;
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _context = new Dictionary<string, string>();

        public DebugTraceFileLogger(ILocalFile localFile)
        {
            _localFile = localFile;
        }

        private static string LogName(TraceKind kind)
        {
            // The enum name becomes the file name, so TraceKind.General gives General.log.
            return kind + ".log";
        }

        public void LogTraceDetail(TraceKind kind, string info)
        {
            // Each entry is one line that starts with the local time to the millisecond, year
            // first.
            lock (_lock)
                _localFile.AppendToTextFile(DirectoryKind.AppStorage, _logFolder, LogName(kind), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + info + Environment.NewLine);
        }

        public string GetTraceContent(TraceKind kind)
        {
            lock (_lock)
                return _localFile.ReadTextFile(DirectoryKind.AppStorage, _logFolder, LogName(kind)) ?? "";
        }

        public void ClearLogContent(TraceKind kind)
        {
            lock (_lock)
                _localFile.DeleteFile(DirectoryKind.AppStorage, _logFolder, LogName(kind));
        }

        public void SendFileToEmail(TraceKind kind)
        {
            // The content is read under the lock but mailed outside it, so logging can continue
            // while the mail goes out.
            _localFile.SendFileToEmail(GetTraceContent(kind), "Cider Expert " + kind + " log");
        }

        public bool ShouldNotify(TraceKind kind)
        {
            return kind != TraceKind.None;
        }

        public void SetContextInfo(string key, string value)
        {
            lock (_lock)
            {
                // A null value removes the key, so that pair no longer appears in later exception
                // entries.
                if (value == null)
                    _context.Remove(key);
                else
                    _context[key] = value;
            }
        }

        public void SetUser(string username, Dictionary<string, string> properties)
        {
            LogTraceDetail(TraceKind.General, "User " + username + Describe(properties));
        }

        public void LogException(ErrorSeverity severity, string name, Exception ex)
        {
            string context;
            // The context is formatted under the lock, and the lock is released before
            // LogTraceDetail takes it again.
            lock (_lock)
                context = Describe(_context);
            LogTraceDetail(TraceKind.General, severity + " " + name + context + (ex == null ? "" : Environment.NewLine + ex));
        }

        private static string Describe(Dictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return "";
            // Two pairs a=1 and b=2 give " (a=1, b=2)"; the leading space lets the text follow the
            // name directly.
            return " (" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + ")";
        }

        public void LogViewLoaded(string pageName)
        {
            LogTraceDetail(TraceKind.Analytics, "Loaded " + pageName);
        }

        public void LogViewUnloaded(string pageName)
        {
            LogTraceDetail(TraceKind.Analytics, "Unloaded " + pageName);
        }

        public void LogViewDisplayed(string pageName)
        {
            LogTraceDetail(TraceKind.Analytics, "Displayed " + pageName);
        }

        public void LogViewHidden(string pageName)
        {
            LogTraceDetail(TraceKind.Analytics, "Hidden " + pageName);
        }
    }
}
