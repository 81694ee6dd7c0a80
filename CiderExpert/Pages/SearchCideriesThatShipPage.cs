/*
 * Builds a page that hosts the search view for cideries that ship, after fetching the user's
 * current location and the set of countries that have online retailers. If the countries lookup
 * does not succeed, the page still opens and the view receives null instead of the set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;

namespace CalleVo.Pages
{
	public class SearchCideriesThatShipPage : ContentPageBase
	{
        SearchCideriesThatShipView _content;

        public SearchCideriesThatShipPage (IDataRepository data, LocationAddressModel currentUserLocation, HashSet<int> countriesWithOnlineRetailers) : base("SearchCideriesThatShipPage", data)
        {
            _content = new SearchCideriesThatShipView(data, this, currentUserLocation, countriesWithOnlineRetailers);
            SetContentWithActivityIndicator(_content, false);
        }

        public static async Task<SearchCideriesThatShipPage> CreatePage(IDataRepository data)
        {
            var currentUserLocation = await data.GetCurrentLocationAddressInfo();
            var countriesWithOnlineRetailers = await data.GetCountriesWithOnlineRetailBusinesses();
            // Only a successful result is passed on; a failed lookup becomes null and raises no
            // error.
            return new SearchCideriesThatShipPage(data, currentUserLocation, countriesWithOnlineRetailers.Succeeded ? countriesWithOnlineRetailers.Result : null);
        }
    }
}
