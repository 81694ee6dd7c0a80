/*
 * Wraps a list of taste property descriptions under Properties for JSON.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderTasteMetaData
    {
        public List<CiderTasteInfo> Properties { get; set; }
    }
}
