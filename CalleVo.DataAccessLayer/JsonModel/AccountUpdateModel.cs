/*
 * Holds a partial account update that is sent as JSON. Each Change flag pairs with a New value.
 * User builds instances that set only the pair or timestamp being changed, then passes them to the
 * repository together with its AccountUpdate link.
 */
using System;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class AccountUpdateModel
    {
        /// <summary>
        /// Because of this attribute, a null value for any nullable member is left out of the
        /// serialized JSON entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ChangeUsername { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NewUsername { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ChangeTwitterName { get; set; }

        /// <summary>
        /// This member has no attribute, so a null NewTwitterName is still written out, as null.
        /// </summary>
        public string NewTwitterName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ChangeBlogUrl { get; set; }

        public string NewBlogUrl { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ChangeStatement { get; set; }

        public string NewStatement { get; set; }

        /// <summary>
        /// Plain bool and int members are always serialized. An unset flag goes out as false and an
        /// unset id as 0.
        /// </summary>
        public bool ChangeCountry { get; set; }

        public int NewCountryId { get; set; }

        public bool ChangeState { get; set; }
        public string NewState { get; set; }

        public bool ChangeCity { get; set; }
        public string NewCity { get; set; }

        public bool ChangePrivacyOptions { get; set; }

        public bool NewShowOnlyMyCountry { get; set; }

        public bool ChangeDrunkListVisibility { get; set; }

        public DrunkListVisibility NewDrunkListVisibility { get; set; }


        /// <summary>
        /// User.MarkBadgesSeen fills this with the profile's timestamp. When it is null, the member
        /// is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? NewBadgesSeenAt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? NotificationsSeenAt { get; set; }


    }
}
