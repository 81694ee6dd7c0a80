using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class OnlineRetailerListApiModel
    {
        /// <summary>
        /// OnlineRetailers is null when the JSON omits it.
        /// </summary>
        public string OnlineRetailerTemplate { get; set; }
        public IEnumerable<RetailerApiModel> OnlineRetailers { get; set; }
    }
}
