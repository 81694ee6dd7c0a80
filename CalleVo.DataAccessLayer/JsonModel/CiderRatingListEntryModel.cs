/*
 * Pairs a cider id with a rating, serialized under the short JSON names Id and R.
 */
using Newtonsoft.Json;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderRatingListEntryModel
    {
        [JsonProperty("Id")]
        public int CiderId { get; set; }

        [JsonProperty("R")]
        public int Rating { get; set; }
    }
}
