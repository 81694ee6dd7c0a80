using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// Summary information about a taste menu.
    /// </summary>
    public class TasteMenu
    {
        public string Name { get; set; }
        public int NumberOfCiders { get; set; }
        /// <summary>
        /// First and last use are stored as raw strings, not parsed dates. TasteMenuDetailsObject
        /// does the same.
        /// </summary>
        public string FirstUsed { get; set; }
        public string LastUsed { get; set; }
        public WebApiLinkModel MenuDetails { get; set; }
    }

    /// <summary>
    /// A single cider on a taste menu.
    /// </summary>
    public class TasteMenuItemModel
    {
        public int CiderId { set; get; }
        public CiderListEntryModel CiderInfo { set; get; }
        public string ItemDesc { set; get; }
        public int Order { set; get; }
        public WebApiLinkModel LinkTrack { get; set; }
    }

    /// <summary>
    /// The JSON object consists of outer stuff plus the menu-specific data.
    /// </summary>
    public class TasteMenuDetailsObject
    {
        public string Name { get; set; }
        public int MenuId { get; set; }
        public int NumberOfCiders { get; set; }
        public string FirstUsed { get; set; }
        public string LastUsed { get; set; }
        public String ExternalUrl { get; set; }
        /// <summary>
        /// There is no initializer, so Ciders is null when the JSON omits it. Each item carries its
        /// own Order, which list position need not match.
        /// </summary>
        public List<TasteMenuItemModel> Ciders { get; set; }
    }
}
