using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Interfaces
{
    // An analytics / crash reporting sink, registered through CEServiceResolver.RegisterService
    public interface IAnalytics
    {
        // A null value clears the key
        void SetContextInfo(string key, string value);
        /// <summary>
        /// name labels the report, and severity ranks it.
        /// </summary>
        void LogException(ErrorSeverity severity, string name, Exception ex);
        void SetUser(string username, Dictionary<string, string> properties);
        void LogTraceDetail(TraceKind kind, string info);
        /// <summary>
        /// Reports whether traces of this kind are wanted by the sink.
        /// </summary>
        bool ShouldNotify(TraceKind kind);

        void LogViewLoaded(string pageName);
        void LogViewUnloaded(string pageName);
        void LogViewDisplayed(string pageName);
        void LogViewHidden(string pageName);
    }
}
