/*
 * Wraps a list of cider categories under one Properties member for JSON.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderCategoryMetaData
    {
        public List<CiderCategory> Properties { get; set; }
    }
}
