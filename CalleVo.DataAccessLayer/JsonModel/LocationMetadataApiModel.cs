/*
 * Lists of countries and of each country's states, with a Version number, sent inside the cidery
 * list.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class LocationMetadataApiModel
    {
        public int Version { get; set; }
        public List<CountryInfoModel> Countries { get; set; }
        public List<StatesInCountryInfoModel> States { get; set; }
    }
}
