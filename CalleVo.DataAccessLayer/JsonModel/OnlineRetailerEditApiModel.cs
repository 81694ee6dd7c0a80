using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // A new online retailer, or the changes to one (the Change* flags mark the changed fields)
    public class OnlineRetailerEditApiModel
    {
        public string Name { get; set; }
        public bool ChangeName { get; set; }
        public string Website { get; set; }
        public bool ChangeWebsite { get; set; }
        public bool LocalDelivery { get; set; }
        public bool UsesShippingService { get; set; }
        /// <summary>
        /// Both sets are sent in full. There is no per-entry change flag.
        /// </summary>
        public HashSet<string> ShipToState { get; set; }
        public HashSet<int> ShipsToCountry { get; set; }
        public bool ChangeShippingInfo { get; set; }
    }
}
