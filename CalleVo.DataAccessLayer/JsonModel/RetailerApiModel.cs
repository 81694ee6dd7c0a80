/*
 * Retailer details shown alongside shipping search results, bindable through ViewModelBase.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    using Newtonsoft.Json;
    using CalleVo.DataAccessLayer.Infrastructure;

    public class RetailerApiModel : ViewModelBase
    {
        public string Name { set; get; }
        public string Website { set; get; }
        public int RetailPlaceId { get; set; }
        public string Tagline { get; set; }

        /// <summary>
        /// Blank or whitespace-only taglines count as absent.
        /// </summary>
        public bool TaglineExists => !string.IsNullOrWhiteSpace(Tagline);
    }
}
