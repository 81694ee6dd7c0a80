/*
 * Builds the request body for setting a taste rating, attaching where the user is. A checked-in
 * location or event is sent by id; otherwise raw coordinates are sent; if neither is available
 * both are left null.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    using CalleVo.DataAccessLayer.Internal;

    public class UpdateRatingInfo
    {
        public int kind { get; set; }
        public int rating { get; set; }

        /// <summary>
        /// The menu currently being used.
        /// This is deprecated...
        /// </summary>
        public int menuid { get; set; }

        public float? lat { get; set; }
        public float? lng { get; set; }
        public string locid { set; get; }

        public string lockind { set; get; }

        public string eventid { set; get; }
        public string eventkind { set; get; }

        public static UpdateRatingInfo CreateUpdateRatingModel(LocationTracker location, int propId, int newRating, int menuId)
        {
            var result = new UpdateRatingInfo { kind = propId, rating = newRating, menuid = menuId };

            // A checked-in location takes precedence, so coordinates are never sent together with
            // a location id.
            if (location.HasLocationId())
            {
                result.locid = location.CheckedInLocationId;
                result.lockind = location.CheckedInLocationKind;
                result.eventid = location.CheckedInEventId;
                result.eventkind = location.CheckedInEventKind;
            }
            else if (location.HasCurrentCoordinates())
            {
                var coord = location.Coordinates;
                // If Coordinates is null despite the check, lat and lng stay null and only the
                // rating data is sent.
                if (coord != null)
                {
                    // Casting to float keeps about seven significant digits, so a latitude near 47
                    // is stored to roughly four millionths of a degree.
                    result.lat = (float)coord.Latitude;
                    result.lng = (float)coord.Longitude;
                }
            }

            return result;
        }
    }
}
