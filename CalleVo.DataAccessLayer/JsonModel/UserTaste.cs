using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // The current user's ratings of a cider
    public class UserTaste
    {
        /// <summary>
        /// One Ratings entry per rated property, keyed by PropertyId.
        /// </summary>
        public List<Ratings> Ratings { get; set; }
    }
}
