using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Internal
{
    // The cidery list: full, or incremental since the last Timestamp (with the ids to Remove)
    public class CideryListApiModel : ICachedList
    {
        public DateTime Timestamp { get; set; }
        public bool IsIncremental { get; set; }

        public string CideryInfoTemplate { get; set; }
        public List<CideryListEntryModel> Cideries { get; set; }
        /// <summary>
        /// Ids to delete locally. They are read only when IsIncremental is true, and the list may
        /// be null.
        /// </summary>
        public List<int> Remove { get; set; }
        public LocationMetadataApiModel LocationMetadata { get; set; }
    }
}
