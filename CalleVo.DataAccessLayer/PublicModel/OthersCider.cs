/*
 * Presents another user's cider for display, reading name, cidery, private-menu flag and basic
 * info through to the wrapped Cider while keeping its own settable Rating. It subscribes to the
 * cider's property changes and passes them to the base handler together with the Rating and
 * IsInPrivateMenu names. The display flags are fixed, so the entry always shows as rated, with the
 * label "Their Rating".
 */
using System.Collections.Generic;
using System.ComponentModel;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class OthersCider : ViewModelBase, IDisplayCider, INotifyPropertyChanged
    {
        public int CiderId
        {
            get
            {
                // This and the other read-through properties dereference Cider, so they throw if
                // the cider is null.
                return Cider.CiderId;
            }
        }

        private Cider _cider;

        public Cider Cider
        {
            get
            {
                return _cider;
            }
            set
            {
                // Handlers move only when the reference changes. Reassigning the same cider does
                // not subscribe twice, and a replaced cider stops raising changes here.
                if (_cider != null && !ReferenceEquals(_cider, value)) _cider.PropertyChanged -= PropChangeHandler;
                if (value != null && !ReferenceEquals(_cider, value)) value.PropertyChanged += PropChangeHandler;
                _cider = value;
            }
        }

        public string CideryName
        {
            get
            {
                return Cider.CideryName;
            }
        }

        public string Name
        {
            get
            {
                return Cider.Name;
            }
        }

        private void PropChangeHandler(object sender, PropertyChangedEventArgs args)
        {
            PropertyChangedHandler(sender, args, ExtraProperties);
        }
        /// <summary>
        /// The list is static and shared by every instance. These names are passed with each
        /// forwarded change because both values are derived from, or sit beside, the cider.
        /// </summary>
        private static List<string> ExtraProperties = new List<string>() { nameof(OthersCider.Rating), nameof(OthersCider.IsInPrivateMenu) };

        public decimal Rating { get; set; }

        public bool IsInPrivateMenu
        {
            get
            {
                return Cider.IsInPrivateMenu;
            }
        }
        public CiderListEntryModel BasicInfo
        {
            get
            {
                return Cider.BasicInfo;
            }
        }

        public bool DisplayFollowersRating { get; } = true;

        public bool IsRatedByUser { get; } = true;

        public string TextDisplayRating { get; } = "Their Rating";

        public OthersCider(Cider cider)
        {
            Cider = cider;
        }

    }
}
