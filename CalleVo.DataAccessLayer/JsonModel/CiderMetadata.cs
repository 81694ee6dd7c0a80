/*
 * Bundles versioned cider metadata: the categories, the taste properties and the search
 * dimensions, each held as a list.
 */
using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderMetadata
    {
        public int Version { get; set; }

        public List<CiderCategory> Categories { get; set; }

        public List<CiderTasteInfo> Properties { get; set; }

        public List<CiderTasteSearchMetadata> SearchDimensions { get; set; }

    }
}
