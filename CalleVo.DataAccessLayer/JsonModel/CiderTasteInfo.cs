/*
 * Describes one rateable taste property: its order, rater level and rating type, its allowed range
 * from MinValue to MaxValue, and level descriptions that each cover a band of that range.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderTasteInfo
    {
        /// <summary>
        /// Fixed PropertyId value that marks the star rating among the properties.
        /// </summary>
        public static readonly int StarRatingPropId = 100;

        public int PropertyId { get; set; }

        public int DisplayOrder { get; set; }

        public int RaterLevel { get; set; }

        public int RatingType { get; set; }

        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }

        public string Name { get; set; }

        public string ShortDesc { get; set; }

        public string LongDesc { get; set; }

        public List<CiderTasteLevelInfo> LevelDescs { get; set; }

    }

    /// <summary>
    /// Description text for one band of a property's scale, from MinValue to MaxValue.
    /// </summary>
    public class CiderTasteLevelInfo
    {
        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }

        public string Desc { get; set; }
    }
}
