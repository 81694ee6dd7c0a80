namespace CalleVo.DataAccessLayer.JsonModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Encapsulate the response to a Taste Prop based search.
    /// </summary>
    public class TastePropSearchModel
    {
        /// <summary>
        /// The ids of the ciders that match the search query.
        /// </summary>
        public List<int> CiderIds { get; set; }
    }
}
