/*
 * Bit flags for trace categories that combine with |, with None as 0; WebRequestTracker takes 32
 * out of declaration order, so a new member needs 64.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    [System.Flags]
    public enum TraceKind
    {
        None = 0,
        LocationTracker = 1,
        SearchPageCrashTracker = 2,
        WebRequestTracker = 32,
        General = 4,
        Analytics = 8,
        Startup = 16
    }
}
