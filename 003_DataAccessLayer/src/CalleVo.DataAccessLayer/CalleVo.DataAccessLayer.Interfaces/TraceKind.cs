namespace CalleVo.DataAccessLayer.Interfaces
{
    [System.Flags]
    public enum TraceKind
    {
        None = 0,
        LocationTracker = 1,
        SearchPageCrashTracker = 2,
        WebRequestTracker = 3
    }
}
