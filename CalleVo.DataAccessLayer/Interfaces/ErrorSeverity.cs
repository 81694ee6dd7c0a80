/*
 * Severity levels passed with each exception to IAnalytics.LogException.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    public enum ErrorSeverity
    {
        Log,
        Info,
        Information,
        Development,
        Characteristics,
        Minor,
        Warning,
        Error,
        Unexpected,
        Critical
    }
}
