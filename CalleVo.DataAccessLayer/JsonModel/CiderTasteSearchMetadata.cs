/*
 * Describes one search dimension: how it is chosen, its display and query names, and the options
 * offered.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderTasteSearchMetadata
    {
        public SelectionKind Kind { get; set; }

        public string Name { get; set; }

        public string QueryName { get; set; }

        public List<string> Options { get; set; }

        public enum SelectionKind
        {
            Slider1to3 = 1,
            DropDown = 2,
            CountryDropDown = 3,
            /// <summary>
            /// These are aliases with the same numbers 1 to 3, so TasteProperty compares equal to
            /// Slider1to3, Other to DropDown, and Country to CountryDropDown.
            /// </summary>
            TasteProperty = Slider1to3, Other = DropDown, Country = CountryDropDown,
        }
    }
}
