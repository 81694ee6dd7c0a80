/*
 * Groups locations into two lists, Known and More.
 */
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class LocationLists
    {
        public List<Location> Known { get; set; }
        public List<Location> More { get; set; }
    }
}
