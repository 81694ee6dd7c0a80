namespace CalleVo.DataAccessLayer.PublicModel
{
    /// <summary>
    /// Every value is explicit, so reordering members leaves each kind's number unchanged.
    /// </summary>
    public enum NotificationKind
    {
        /// <summary>
        /// NewCider is 0, the value an unassigned NotificationKind field holds.
        /// </summary>
        NewCider = 0,
        ReviewUpVote = 1,
        AdminMsgNoCider = 2,   // Only a date, title and message - don't know any more about it
        AdminMsgWithCider = 3, // AdministorDetails Object will have a cider ID to further reference this notification later
        AdminMsgWithCidery = 4,// AdminDetails object will have a cidery ID to further reference this notification later
        AdminMsgWithRetailPlace = 5  // AdminDetails object will have a country ID, and sales channel menu link to find the place to further reference this notification later
    }
}
