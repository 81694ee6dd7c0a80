using System;

namespace CalleVo.DataAccessLayer.Interfaces
{
    // A list downloaded from the service and cached locally: full, or incremental since the last Timestamp
    public interface ICachedList
    {
        DateTime Timestamp { get; }
        /// <summary>
        /// When true, the list holds only changes since the previous Timestamp and is merged into
        /// the cached one.
        /// </summary>
        bool IsIncremental { get; }
    }
}
