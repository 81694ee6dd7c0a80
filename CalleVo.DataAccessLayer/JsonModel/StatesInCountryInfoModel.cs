using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    public class StatesInCountryInfoModel
    {
        public int CountryId { get; set; }

        // What the country calls its states ("State", "Province"...)
        public string StateTerm { get; set; }

        /// <summary>
        /// The states of CountryId. Null when the JSON omits them.
        /// </summary>
        public List<StateInfo> States { get; set; }

        public class StateInfo
        {
            public string Abbrev { get; set; }
            public string Name { get; set; }
        }
    }
}
