/*
 * Request body for creating a cider or editing one. Every value-type field is nullable, so an edit
 * can leave out each field it does not change. Cider.SubmitEdit sends it, and when the answer
 * carries no details it copies a non-null Name into the list entry.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    // A new cider, or the changes to a cider: null means unchanged
    public class EditCiderModel
    {
        public string Name { get; set; }
        public int? CideryId { get; set; }
        public decimal? ABV { get; set; }
        public int? Category { get; set; }
        public string CategoryDetails { get; set; }
        public SweetnessKind? Sweetness { get; set; }
        public OrganicKind? Organic { get; set; }
        public SulfiteKind? Sulfites { get; set; }
        public GlutenKind? Gluten { get; set; }
        public AvailabilityKind? Availability { get; set; }
        public JuiceSourceKind? JuiceSource { get; set; }
        public SweetenerKind? Sweetener { get; set; }
        public ArtificialIngredientKind? Artificial { get; set; }
        public bool? IsRetired { get; set; }
        public bool? IsHomebrew { get; set; }
        /// <summary>
        /// These are the nutrition values per serving; ServingSizeUnits names the unit that
        /// ServingSize is measured in.
        /// </summary>
        public int? KCalPerServing { get; set; }
        public decimal? ServingSize { get; set; }
        public string ServingSizeUnits { get; set; }
        public decimal? SugarGramsPerServing { get; set; }
    }
}
