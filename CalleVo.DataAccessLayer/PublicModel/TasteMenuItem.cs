/*
 * Pairs one taste-menu entry with its resolved Cider and derives rating values from the cider's
 * basic info. As in OthersCider, it subscribes to the cider's property changes and forwards them
 * with the names of its own derived properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class TasteMenuItem : ViewModelBase
    {
        private Cider _cider;

        public Cider Cider
        {
            get
            {
                return _cider;
            }
            set
            {
                // Handlers move only when a different instance is assigned, so reassigning the
                // same cider does not subscribe twice.
                if (_cider != null && !ReferenceEquals(_cider,value)) _cider.PropertyChanged -= PropChangeHandler;
                if (value != null && !ReferenceEquals(_cider, value)) value.PropertyChanged += PropChangeHandler;
                _cider = value;
            }
        }

        private void PropChangeHandler(object sender, PropertyChangedEventArgs args)
        {
            PropertyChangedHandler(sender, args, ExtraProperties);
        }
        private static List<string> ExtraProperties = new List<string>() { nameof(IsRatedByUser), nameof(UnratedByUser), "Rating", nameof(IsInPrivateMenu) };
        public TasteMenuItemModel Item { get; set; }
        public string Name
        {
            get
            {
                return Cider.Name;
            }
        }
        public string CideryName
        {
            get
            {
                return Cider.CideryName;
            }
        }
        public decimal UserLike
        {
            get
            {
                return Cider.BasicInfo.UserLike;
            }
        }
        public decimal AvgLike
        {
            get
            {
                return Cider.BasicInfo.AvgLike;
            }
        }
        /// <summary>
        /// A positive user score counts as rated. A negative UserLike leaves both this and
        /// UnratedByUser false.
        /// </summary>
        public bool IsRatedByUser => UserLike > decimal.Zero;

        public bool IsInPrivateMenu
        {
            get
            {
                return Cider.IsInPrivateMenu;
            }
        }
        public bool UnratedByUser
        {
            get { return UserLike == decimal.Zero; }
        }
        public decimal Rating
        {
            // Example: UserLike 0 and AvgLike 3.5 give a Rating of 3.5, with UnratedByUser true.
            get { return IsRatedByUser ? UserLike : AvgLike; }
        }

        /// <summary>
        /// Requires Item to be set.
        /// </summary>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Item.ItemDesc);
    }
}
