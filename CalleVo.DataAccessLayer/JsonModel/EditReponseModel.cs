using Newtonsoft.Json;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // The answer to adding or editing an online retailer
    public class EditReponseModel
    {
        public int RetailPlaceId { get; set; }
        public string Message { get; set; }

        // Filled by the client with the retailer's details
        [JsonIgnore]
        public Location AddedRetailer { get; set; }
    }
}
