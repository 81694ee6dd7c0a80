/*
 * Pairs a selected country with a selected US state record.
 */
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class LocationAddressModel
    {
        public CountryInfoModel Country { get; set; }

        public StatesInCountryInfoModel.StateInfo USState { get; set; }
    }
}
