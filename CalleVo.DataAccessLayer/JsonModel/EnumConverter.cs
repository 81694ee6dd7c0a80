/*
 * Maps several cider attribute enums to display strings and list positions. Each mapping is a
 * static table with one public converter built over it. A TemplatizedConverter holds a table and a
 * fallback value, and every method delegates to one of the private static lookups. Those lookups
 * scan the array in order and take the first matching row. Lookups from a string or a display
 * order fall back to the converter's default. Lookups from a kind fall back to an empty string or
 * to 0.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public static class EnumConverter
    {
        /// <summary>
        /// One table row: an enum value, its display text, and its position when the strings are
        /// listed.
        /// </summary>
        public class EnumMapping<T>
        {
            public T Kind { get; set; }
            public string String { get; set; }
            public int DisplayOrder { get; set; }
        }

        /// <summary>
        /// Binds a table to the value returned when a string or display order has no row. It keeps
        /// a reference to the array it is given.
        /// </summary>
        public class TemplatizedConverter<T>
        {
            public EnumMapping<T>[] Map { get; set; }

            public T DefaultValue { get; set; }

            public TemplatizedConverter(EnumMapping<T>[] map, T defaultValue)
            {
                Map = map;
                DefaultValue = defaultValue;
            }

            /// <summary>
            /// Matching is exact and case-sensitive. For example, Sweetness.ToEnum("semi-dry")
            /// gives Unknown because the table holds "Semi-Dry". A null or unlisted string also
            /// gives the default.
            /// </summary>
            public T ToEnum(string val)
            {
                return StringToKind<T>(val, Map, DefaultValue);
            }

            /// <summary>
            /// Overloads rather than overrides object.ToString. A kind with no row gives an empty
            /// string.
            /// </summary>
            public string ToString(T kind)
            {
                return KindToString(kind, Map);
            }

            /// <summary>
            /// A kind with no row gives 0. In every table here, 0 is also Unknown's order.
            /// </summary>
            public int DisplayOrder(T kind)
            {
                return KindToDisplayOrder<T>(kind, Map);
            }

            /// <summary>
            /// Reverse of DisplayOrder. An order with no row, such as 9 for Sweetener, gives the
            /// default value.
            /// </summary>
            public T DisplayOrderToEnum(int displayOrder)
            {
                return DisplayOrderToKind<T>(displayOrder, Map, DefaultValue);
            }

            // returns the strings, ordered by their display order.
            public string[] GetStrings()
            {
                // For Sweetener, "Honey added" comes out between "Sugar added" and "Maple syrup
                // added". Its order 4 falls between 3 and 5, even though it is next to last in the
                // array.
                return Map.OrderBy(e => e.DisplayOrder).Select(e => e.String).ToArray();
            }
        }

        /// <summary>
        /// Linear scan with FirstOrDefault: if two rows shared a string, the earlier row in the
        /// array would win.
        /// </summary>
        static T StringToKind<T>(string val, EnumMapping<T>[] strings, T defaultValue)
        {
            var m = strings.FirstOrDefault(ent => ent.String == val);
            if (m != null)
            {
                return m.Kind;
            }
            return defaultValue;
        }

        static string KindToString<T>(T kind, EnumMapping<T>[] strings)
        {
            // Enum values are compared by value through Equals, so any kind present in the table
            // is found whatever its position.
            var m = strings.FirstOrDefault(ent => ent.Kind.Equals(kind));
            if (m != null)
            {
                return m.String;
            }
            return "";
        }

        static int KindToDisplayOrder<T>(T kind, EnumMapping<T>[] strings)
        {
            var m = strings.FirstOrDefault(ent => ent.Kind.Equals(kind));
            if (m != null)
            {
                return m.DisplayOrder;
            }
            return 0;
        }

        static T DisplayOrderToKind<T>(int displayOrder, EnumMapping<T>[] strings, T defaultValue)
        {
            // Takes the first row with the given order. Every table here keeps its orders unique,
            // so at most one row can match.
            var m = strings.FirstOrDefault(ent => ent.DisplayOrder == displayOrder);
            if (m != null)
            {
                return m.Kind;
            }
            return defaultValue;
        }

        /// <summary>
        /// Each table must appear above the converter that uses it. Static field initializers run
        /// in textual order, so a converter placed earlier would be built with a null table.
        /// </summary>
        static readonly EnumMapping<SweetnessKind>[] _sweetnessCideryStrings =
{
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.Dry, String="Dry", DisplayOrder=1 },
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.SemiDry, String="Semi-Dry", DisplayOrder=2 },
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.SemiSweet, String="Semi-Sweet", DisplayOrder=3 },
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.SemiSweetSweet, String="Semi-Sweet/Sweet", DisplayOrder=4 },
            new EnumMapping<SweetnessKind>{ Kind=SweetnessKind.Sweet, String="Sweet", DisplayOrder=5 },
        };

        /// <summary>
        /// Unlisted strings, such as "Medium", map to SweetnessKind.Unknown.
        /// </summary>
        public static TemplatizedConverter<SweetnessKind> Sweetness = new TemplatizedConverter<SweetnessKind>(_sweetnessCideryStrings, SweetnessKind.Unknown);

        static readonly EnumMapping<OrganicKind>[] _organicStrings =
{
            new EnumMapping<OrganicKind>{ Kind=OrganicKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<OrganicKind>{ Kind=OrganicKind.Organic, String="Certified organic", DisplayOrder=1 },
            new EnumMapping<OrganicKind>{ Kind=OrganicKind.PartialOrganic, String="Some organic ingredients", DisplayOrder=2 },
            new EnumMapping<OrganicKind>{ Kind=OrganicKind.NotOrganic, String="Not organic", DisplayOrder=3 },
        };

        /// <summary>
        /// DisplayOrderToEnum(2) gives PartialOrganic, and any order above 3 gives Unknown.
        /// </summary>
        public static TemplatizedConverter<OrganicKind> Organic = new TemplatizedConverter<OrganicKind>(_organicStrings, OrganicKind.Unknown);

        static readonly EnumMapping<SulfiteKind>[] _sulfitesStrings =
{
            new EnumMapping<SulfiteKind>{ Kind=SulfiteKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<SulfiteKind>{ Kind=SulfiteKind.Sulfites, String="Contains sulfites", DisplayOrder=1 },
            new EnumMapping<SulfiteKind>{ Kind=SulfiteKind.NoSulfites, String="No sulfites", DisplayOrder=2 },
        };

        /// <summary>
        /// GetStrings yields "Unknown", "Contains sulfites", "No sulfites".
        /// </summary>
        public static TemplatizedConverter<SulfiteKind> Sulfites = new TemplatizedConverter<SulfiteKind>(_sulfitesStrings, SulfiteKind.Unknown);

        static readonly EnumMapping<GlutenKind>[] _glutenStrings =
{
            new EnumMapping<GlutenKind>{ Kind=GlutenKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<GlutenKind>{ Kind=GlutenKind.Gluten, String="Contains gluten", DisplayOrder=1 },
            new EnumMapping<GlutenKind>{ Kind=GlutenKind.NoGluten, String="Gluten free", DisplayOrder=2 },
        };
        /// <summary>
        /// ToEnum("Gluten free") gives NoGluten, while "gluten free" in lower case gives Unknown.
        /// </summary>
        public static TemplatizedConverter<GlutenKind> Gluten = new TemplatizedConverter<GlutenKind>(_glutenStrings, GlutenKind.Unknown);

        static readonly EnumMapping<AvailabilityKind>[] _availabilityStrings =
        {
            new EnumMapping<AvailabilityKind>{ Kind=AvailabilityKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<AvailabilityKind>{ Kind=AvailabilityKind.OnSiteOnly, String="At cidery", DisplayOrder=1 },
            new EnumMapping<AvailabilityKind>{ Kind=AvailabilityKind.Regional, String="Regional", DisplayOrder=2 },
            new EnumMapping<AvailabilityKind>{ Kind=AvailabilityKind.National, String="National", DisplayOrder=3 },
            new EnumMapping<AvailabilityKind>{ Kind=AvailabilityKind.International, String="International", DisplayOrder=4 },
        };
        /// <summary>
        /// Array order matches display order here, so GetStrings lists the rows as written, from
        /// "Unknown" to "International".
        /// </summary>
        public static TemplatizedConverter<AvailabilityKind> Availability = new TemplatizedConverter<AvailabilityKind>(_availabilityStrings, AvailabilityKind.Unknown);

        static readonly EnumMapping<JuiceSourceKind>[] _juiceSourceStrings =
        {
            new EnumMapping<JuiceSourceKind>{ Kind=JuiceSourceKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<JuiceSourceKind>{ Kind=JuiceSourceKind.OnlyPressed, String="All fresh pressed fruit", DisplayOrder=1 },
            new EnumMapping<JuiceSourceKind>{ Kind=JuiceSourceKind.OnlyConcentrate, String="All from concentrate", DisplayOrder=2 },
            new EnumMapping<JuiceSourceKind>{ Kind=JuiceSourceKind.Mixed, String="Mixed fresh concentrate", DisplayOrder=3 },
        };
        public static TemplatizedConverter<JuiceSourceKind> JuiceSource = new TemplatizedConverter<JuiceSourceKind>(_juiceSourceStrings, JuiceSourceKind.Unknown);

        /// <summary>
        /// Array order and display order differ in this table: Honey sits next to last but has
        /// order 4. Code that needs list order should use GetStrings or DisplayOrder, not the array
        /// position.
        /// </summary>
        static readonly EnumMapping<SweetenerKind>[] _sweetenerStrings =
        {
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.None, String="No added sweetener", DisplayOrder=1 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Juice, String="Juice added", DisplayOrder=2 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Sugar, String="Sugar added", DisplayOrder=3 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Maple, String="Maple syrup added", DisplayOrder=5 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Syrup, String="Corn/glucose syrup", DisplayOrder=6 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Artificial, String="Aspertame/other artificial sweeteners", DisplayOrder=7 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Honey, String="Honey added", DisplayOrder=4 },
            new EnumMapping<SweetenerKind>{ Kind=SweetenerKind.Mixed, String="Multiple sweeteners", DisplayOrder=8 },
        };

        /// <summary>
        /// DisplayOrder(SweetenerKind.Honey) gives 4, and DisplayOrderToEnum(4) gives Honey back.
        /// </summary>
        public static TemplatizedConverter<SweetenerKind> Sweetener = new TemplatizedConverter<SweetenerKind>(_sweetenerStrings, SweetenerKind.Unknown);

        static readonly EnumMapping<ArtificialIngredientKind>[] _artificialStrings =
{
            new EnumMapping<ArtificialIngredientKind>{ Kind=ArtificialIngredientKind.Unknown, String="Unknown", DisplayOrder=0 },
            new EnumMapping<ArtificialIngredientKind>{ Kind=ArtificialIngredientKind.None, String="None", DisplayOrder=1 },
            new EnumMapping<ArtificialIngredientKind>{ Kind=ArtificialIngredientKind.Color, String="Artificial color", DisplayOrder=2 },
            new EnumMapping<ArtificialIngredientKind>{ Kind=ArtificialIngredientKind.Flavor, String="Artificial flavor", DisplayOrder=3 },
            new EnumMapping<ArtificialIngredientKind>{ Kind=ArtificialIngredientKind.Both, String="Artificial color and flavor", DisplayOrder=4 },
        };
        /// <summary>
        /// A kind absent from this table would give an empty string from ToString and 0 from
        /// DisplayOrder.
        /// </summary>
        public static TemplatizedConverter<ArtificialIngredientKind> Artificial = new TemplatizedConverter<ArtificialIngredientKind>(_artificialStrings, ArtificialIngredientKind.Unknown);
    }

}
