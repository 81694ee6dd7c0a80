/*
 * Wraps a set of country ids; deserializing into a HashSet drops duplicate ids.
 */
using System.Collections.Generic;

namespace DataAccessLayer.JsonModel.Retailers
{
    public class OnlineRetailerCountryList
    {
        public HashSet<int> CountryIds { get; set; }
    }
}
