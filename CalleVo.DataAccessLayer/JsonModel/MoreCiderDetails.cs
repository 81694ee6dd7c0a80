/*
 * Holds a cider's details as Cider caches them. Plain fields carry the facts, the nutrition
 * values, the reviews and the taste ratings. Cider reads these through its own properties and
 * falls back to defaults while no details are loaded. The WebApiLinkModel fields are the addresses
 * that Cider hands to the repository for editing, rating, reviewing, pictures, the wishlist and
 * recommendation feedback. Cider's IconUrl setter writes into this object, so the change is raised
 * from here.
 */
using System.Collections.Generic;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// The details of a cider (CiderInfoUrlTemplate + id). Its links drive every per-cider call.
    /// The pictures and the wishlist flag change on the client, so they signal their changes.
    /// </summary>
    public class MoreCiderDetails : ViewModelBase
    {
        string _iconUrl;
        string _largeImageUrl;
        bool _isInWishlist;

        public int MetadataVersion { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public WebApiLinkModel Cidery { get; set; }
        public decimal ABV { get; set; }
        public int Category { get; set; }
        public string CategoryDetails { get; set; }
        public OrganicKind Organic { get; set; }
        public SulfiteKind Sulfites { get; set; }
        public SweetnessKind CideryReportedSweetness { get; set; }
        public GlutenKind Gluten { get; set; }
        public AvailabilityKind Availability { get; set; }
        public JuiceSourceKind JuiceSource { get; set; }
        public SweetenerKind Sweetener { get; set; }
        public ArtificialIngredientKind Artificial { get; set; }
        public bool IsRetired { get; set; }
        public bool IsHomebrew { get; set; }
        public int KCalPerServing { get; set; }
        public decimal ServingSize { get; set; }
        public string ServingSizeUnits { get; set; }
        /// <summary>
        /// Unlike the other nutrition fields, this one is nullable, so Cider passes null through
        /// when no sugar amount was sent.
        /// </summary>
        public decimal? SugarGramsPerServing { get; set; }
        public List<Review> ReviewList { get; set; }
        public List<RatingByOtherApiModel> RatingsByOthers { get; set; }
        /// <summary>
        /// Both hold Ratings lists keyed by PropertyId. After a rating call, Cider.SetTasteRatings
        /// updates the matching entries in place and adds an entry when none matches.
        /// </summary>
        public UserTaste UserTaste { get; set; }
        public AvgTaste AvgTaste { get; set; }
        public bool UserCanEditCider { get; set; }
        public bool UserCanSetDefaultImage { get; set; }

        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetMonitoredProperty(ref _iconUrl, value); }
        }

        public string LargeImageUrl
        {
            get { return _largeImageUrl; }
            set { SetMonitoredProperty(ref _largeImageUrl, value); }
        }

        public bool IsInWishlist
        {
            get { return _isInWishlist; }
            set { SetMonitoredProperty(ref _isInWishlist, value); }
        }

        /// <summary>
        /// SubmitEdit sends its changes to Edit2. SetUserRating serves both the star rating and the
        /// taste ratings, and Cider gives up on any rating call when that link is null.
        /// </summary>
        public WebApiLinkModel Edit2 { get; set; }
        public WebApiLinkModel SetUserRating { get; set; }
        public WebApiLinkModel NewReview { get; set; }
        public WebApiLinkModel ImageList { get; set; }
        public WebApiLinkModel AddImage { get; set; }
        public WebApiLinkModel Wishlist { get; set; }
        public WebApiLinkModel CERecoFeedback { get; set; }
    }
}
