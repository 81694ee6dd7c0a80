/*
 * Builds every service URL from a base address read from the CIDEREXPERT_API environment variable,
 * falling back to the local default. Each URL is a property rather than a stored string, so the
 * variable is read again on every access and a change to it takes effect for the next request
 * built.
 */
using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    /// <summary>
    /// The service's URLs. The base comes from the setting CIDEREXPERT_API (default http://127.0.0.1:5080/);
    /// list URLs have no trailing slash (callers append "/" + id or a query), the *Updates URLs end inside their query.
    /// </summary>
    public static class NetworkConstants
    {
        public const string DefaultUrlBase = "http://127.0.0.1:5080/";

        public static string UrlBase
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("CIDEREXPERT_API");
                if (string.IsNullOrWhiteSpace(url))
                    url = DefaultUrlBase;
                // The whole value, path included, is trimmed and lowercased, and a slash is added
                // when missing, so a value with capitals, surrounding spaces and no trailing slash
                // yields the same base as its lowercase form with the slash.
                url = url.Trim().ToLowerInvariant();
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// Every endpoint except the token one lives under the versioned api/v1/ path of the base.
        /// </summary>
        static string Api => UrlBase + "api/v1/";

        // Account and login
        public static string externalLoginUrlBase => Api + "externallogin?provider=";
        /// <summary>
        /// The OAuth token endpoint sits at the base itself, outside api/v1/.
        /// </summary>
        public static string urlOauthToken => UrlBase + "token";
        public static string urlCurrentUserInfo => Api + "account/userinfo";
        public static string urlCreateAccount => Api + "account/register";
        public static string urlRecoverForgottenPassword => Api + "account/recoverpassword";
        public static string urlUpdateRaterLevel => Api + "account/raterlevel";
        public static string urlDefaultProfileImageOptions => Api + "account/defaultimages";
        public static string urlUploadNewProfileImage => Api + "account/profileimage";

        // Ciders and cideries
        public static string urlMetadata => Api + "metadata";
        /// <summary>
        /// CiderListMgr uses this both for full cider list downloads and as the target when posting
        /// a new cider.
        /// </summary>
        public static string urlCiderList => Api + "cider";
        /// <summary>
        /// Ends at since=, so the caller appends a timestamp and then &amp; before further query
        /// parameters; CiderListMgr appends its last server timestamp in the round-trip ("O")
        /// format.
        /// </summary>
        public static string urlCiderListUpdates => Api + "cider/updates?since=";
        public static string urlCiderMerge => Api + "cider/merge";
        public static string urlCideryList => Api + "cidery";
        public static string urlCideryListUpdates => Api + "cidery/updates?since=";
        public static string urlCideryMerge => Api + "cidery/merge";
        public static string urlCiderySearchByState => Api + "search/cideriesbystate";
        public static string urlSearchByTaste => Api + "search/taste";
        public static string urlSearchCideriesThatShipToLocation => Api + "search/shipping";

        // Places, retailers and check-ins
        public static string urlLocMetadataWithoutOauth => Api + "location/metadata";
        /// <summary>
        /// Ends in ?, so callers append their query parameters directly after it.
        /// </summary>
        public static string urlFetchLocations => Api + "location/near?";
        public static string locationByNameUrl => Api + "location";
        public static string urlRetailPlaceInfo => Api + "retailplace";
        public static string urlOnlineRetailers => Api + "onlineretailer";
        public static string urlOnlineRetailerCountries => Api + "onlineretailer/countries";
        public static string urlCheckin => Api + "checkin";
        public static string urlShoppingLinkTrack => Api + "shoppinglink";

        // Social
        public static string urlLeaders => Api + "leaders";
        public static string urlPersonalLeaderboardUpdate => Api + "leaders/personal";
        public static string urlRecentActivity => Api + "activity/recent";
        /// <summary>
        /// Unlike the cider and cidery update URLs, this one carries no query of its own.
        /// </summary>
        public static string urlRecentActivityUpdates => Api + "activity/updates";
        public static string urlPrevRecenActivity => Api + "activity/previous";
        public static string urlTasteMenu => Api + "tastemenu";

        // Support
        public static string urlFAQList => Api + "faq";
        public static string urlSubmitContact => Api + "contact";
        public static string urlSubmitIssueReport => Api + "issuereport";

        // US states that most shipping businesses can ship to (preselected by "Common states")
        public static readonly List<string> CommonStates = new List<string>()
        {
            "AK", "AZ", "CA", "CO", "CT", "DC", "FL", "GA", "HI", "ID", "IL", "IA", "KS", "LA", "ME", "MD", "MI", "MN", "MO",
            "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC", "ND", "OH", "OR", "SC", "TN", "TX", "VA", "WA", "WV", "WI", "WY"
        };
    }
}
