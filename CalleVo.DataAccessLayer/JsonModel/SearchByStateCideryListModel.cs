namespace CalleVo.DataAccessLayer.JsonModel
{
    using System.Collections.Generic;

    /// <summary>
    /// A data model for search by state results.
    /// </summary>
    public class SearchByStateCideryListModel
    {
        /// <summary>
        /// There is no initializer, so this is null when the JSON omits it.
        /// </summary>
        public List<int> CideryIds { get; set; }
    }
}
