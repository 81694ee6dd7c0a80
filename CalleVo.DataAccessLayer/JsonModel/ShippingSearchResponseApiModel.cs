namespace CalleVo.DataAccessLayer.JsonModel
{
    using System.Collections.Generic;

    /// <summary>
    /// This is the result of a shipping search.  The IDs are used to
    /// lookup cider local data.  The retailers are the malt retailers
    /// that have the ciders from the search query.
    /// </summary>
    public class ShippingSearchResponseApiModel
    {
        public string OnlineRetailerTemplate { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both stay null when absent from the JSON.
        /// </summary>
        public List<int> CideryIds { get; set; }
        public List<RetailerApiModel> RetailerInfo { get; set; }
    }
}
