/*
 * JSON wrapper that holds the FAQ entries in an Entries list.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class FAQListModel
    {
        public List<FAQEntryModel> Entries { get; set; }
    }
}
