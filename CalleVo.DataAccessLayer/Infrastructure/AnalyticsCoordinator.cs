/*
 * Fans each telemetry call out to every IAnalytics service it was given: exceptions, the signed-in
 * user and trace messages go to each service in turn. Exception reports attach optional context by
 * setting key/value pairs on every service, logging, and then setting those keys back to null, so
 * the context applies to that one report only. The dictionary overload guards this set-log-clear
 * sequence with a one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using CalleVo.DataAccessLayer.Interfaces;
using System.Threading;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    // Centralizes the different analytics services into a single telemetry source.
    public class AnalyticsCoordinator
    {
        IEnumerable<IAnalytics> _analyticsServices;
        /// <summary>
        /// Taken with a zero timeout, so a dictionary report that arrives while another is in
        /// progress is dropped rather than queued, which keeps two reports from mixing their
        /// context keys.
        /// </summary>
        SemaphoreSlim _exceptionLock = new SemaphoreSlim(1);

        public AnalyticsCoordinator(IEnumerable<IAnalytics> analytics)
        {
            _analyticsServices = analytics;
        }

        public void ReportException(string name, Exception ex, ErrorSeverity severity, string key = null, string value = null)
        {
            // Context is attached only when both key and value are non-null; with either one null,
            // the exception is logged bare.
            if (key != null && value != null) {
                foreach (var service in _analyticsServices)
                    service.SetContextInfo(key, value);
            }
            foreach (var service in _analyticsServices)
                service.LogException(severity, name, ex);

            // Clearing the key afterwards stops this context from being attached to later,
            // unrelated reports.
            if (key != null && value != null) {
                foreach (var service in _analyticsServices)
                    service.SetContextInfo(key, null);
            }
        }

        public void ReportException(string name, Exception ex, ErrorSeverity severity, Dictionary<string, string> dictionary)
        {
            if (!_exceptionLock.Wait(0))
                return;
            try {
                if (dictionary != null) {
                    foreach (var service in _analyticsServices) {
                        foreach (var kvp in dictionary)
                            service.SetContextInfo(kvp.Key, kvp.Value);
                    }
                }
                foreach (var service in _analyticsServices)
                    service.LogException(severity, name, ex);
                
                if (dictionary != null) {
                    foreach (var service in _analyticsServices) {
                        foreach (var kvp in dictionary)
                            service.SetContextInfo(kvp.Key, null);
                    }
                }
            }
            finally {
                _exceptionLock.Release();
            }
        }

        public void SetUser(PublicModel.User user)
        {
            var dict = new Dictionary<string, string>();
            // Every service gets the username plus a one-entry map holding the user id as a
            // string.
            dict["UserId"] = user.UserId.ToString();
            foreach (var service in _analyticsServices)
                service.SetUser(user.Username, dict);
        }

        public void LogTraceDetail(TraceKind kind, string info)
        {
            foreach (var service in _analyticsServices)
                service.LogTraceDetail(kind, info);
        }

        /// <summary>
        /// The string is built only for services whose ShouldNotify accepts the kind, and is built
        /// again for each such service; with none interested, getDebugString is never called.
        /// </summary>
        public void LogTraceDetail(TraceKind kind, Func<string> getDebugString)
        {
            foreach (var service in _analyticsServices) {
                if (service.ShouldNotify(kind)) {
                    service.LogTraceDetail(kind, getDebugString());
                }
            }
        }
    }
}
