/*
 * Request body for adding a cidery or editing one. Plain strings and bools cannot use null to mean
 * "unchanged", so they come paired with flags. Id is nullable, so the body can be sent with no id.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // A new cidery, or the changes to a cidery: the Edit* flags mark the changed fields
    public class EditCideryModel
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public bool EditName { get; set; }
        public string URL { get; set; }
        public bool EditURL { get; set; }
        public string City { get; set; }
        public bool EditCity { get; set; }
        public string State { get; set; }
        public bool EditState { get; set; }
        public int? CountryId { get; set; }
        public bool EditOperatingStatus { get; set; }
        public bool? NoLongerOperating { get; set; }
        public int? NoLongerOperatingYear { get; set; }
        public int? NoLongerOperatingMonth { get; set; }
        public string OnlineOrderUrl { get; set; }
        /// <summary>
        /// These hold the state abbreviations and country ids the cidery ships to, each one at most
        /// once.
        /// </summary>
        public HashSet<string> ShipToState { get; set; }
        public HashSet<int> ShipsToCountry { get; set; }
        public bool CanShip { get; set; }
        public bool EditShippingInfo { get; set; }
    }
}
