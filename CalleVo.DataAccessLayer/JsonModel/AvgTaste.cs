using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // The average ratings of a cider
    public class AvgTaste
    {
        /// <summary>
        /// Null when the JSON has no Ratings field, not an empty list.
        /// </summary>
        public List<Ratings> Ratings { get; set; }
    }
}
