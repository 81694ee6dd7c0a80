/*
 * Backs the cider details page by wrapping one Cider, relaying that cider's property changes as
 * changes of its own display properties, and deriving labels, colours and visibility flags from
 * it. Rate mode and quick-rate mode are toggles whose setters also raise notices for their label
 * and colour. Rate mode is also passed to the page through the callback given at construction. The
 * submitted review, the editing flag and the current location check-in drive the review button and
 * the location-tagging options, so each of their setters re-raises every property derived from
 * them.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;
using System.ComponentModel;
using Xamarin.Essentials;

namespace CalleVo.Model
{
    public class CiderDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only in the constructor, to read the current user's rater level.
        /// </summary>
        private IDataRepository _data;
        /// <summary>
        /// Page callback, called with the new value on every IsInRateMode set, even when the value
        /// is unchanged.
        /// </summary>
        private Action<bool> _switchRateMode;

        /// <summary>
        /// Taken from the cider at construction and read by CideryInfo, which allows it to be null.
        /// </summary>
        private Cidery _cidery;
        private Cider _cider;

        public CiderDetailsViewModel( Cider cider, IDataRepository data, System.Action<bool> switchRateMode )
        {
            // Set through the property so the change handler gets hooked to this cider; cider must
            // be non-null because the next line reads its Cidery.
            Cider = cider;
            _cidery = cider.Cidery;
            _data = data;
            _switchRateMode = switchRateMode;

            // Quick-rate mode starts on only for users whose RaterLevel is exactly 1; CurrentUser
            // must already be set.
            IsInQuickRateMode = _data.CurrentUser.RaterLevel == 1;

            SetRateMode = new Command((param) => DoSetRateMode(param));
        }

        // properties:
        public Cider Cider
        {
            get { return _cider; }
            // Swapping ciders moves the PropertyChanged subscription from the old cider to the new
            // one. Assigning the same instance again does nothing, so the handler is never
            // attached twice.
            private set
            {
                if (_cider != null && _cider != value)
                    _cider.PropertyChanged -= PropChangeHandler;
                if (value != null && _cider != value)
                    value.PropertyChanged += PropChangeHandler;
                _cider = value;
            }
        }

        /// <summary>
        /// Defaults to keeping an existing review's location tag; the UpdateCheckedinLocation
        /// setter clears it when the user chooses to re-tag.
        /// </summary>
        private bool _keepPreviousLocationCheckin = true;

        private bool _isInRateMode = false;

        public bool IsInRateMode
        {
            get { return _isInRateMode; }
            set
            {
                // The label and colour are computed from this flag, so they are re-raised by name
                // after the page callback gets the new mode.
                SetMonitoredProperty( ref _isInRateMode, value );
                _switchRateMode(_isInRateMode);
                OnPropertyChanged("TextRateLabel");
                OnPropertyChanged("TextColorRateLabel");
            }
        }

        private bool _isInQuickRateMode = false;
        public bool IsInQuickRateMode
        {
            get { return _isInQuickRateMode; }
            set
            {
                SetMonitoredProperty(ref _isInQuickRateMode, value);
                OnPropertyChanged("TextQuickRate");
                OnPropertyChanged("TextColorQuickRate");
            }
        }

        public Color TextColorQuickRate
        {
            // Read from the application resource dictionary on every get, so both keys must exist
            // there.
            get => IsInQuickRateMode ? (Color)Application.Current.Resources["Orange"] : (Color)Application.Current.Resources["DarkGray"];
        }

        public string TextQuickRate
        {
            get => IsInQuickRateMode ? "☑\uFE0E Quick Rate" : "☐\uFE0E Quick Rate";
        }

        public Color TextColorRateLabel
        {
            get => IsInRateMode ? (Color)Application.Current.Resources["Orange"] : (Color)Application.Current.Resources["DarkGray"];
        }

        public string TextRateLabel
        {
            get => IsInRateMode ? "☑\uFE0E Rate" : "☐\uFE0E Rate";
        }

        /// <summary>
        /// Maps each Cider property name to the view-model properties computed from it and
        /// re-raises those. For example, a change of IsRatedByUser refreshes both RateText and
        /// IsRatedByUser, and any of the four serving fields refreshes the calorie flag and text
        /// together. Properties not listed here, such as TagLine behind Description or IsRetired,
        /// are not relayed.
        /// </summary>
        private void PropChangeHandler(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Cider.IsRatedByUser))
            {
                PropertyChangedHandler(nameof(RateText));
                PropertyChangedHandler(nameof(IsRatedByUser));
            }
            if (args.PropertyName == nameof(Cider.Name))
                PropertyChangedHandler(nameof(Name));
            if (args.PropertyName == nameof(Cider.CideryName))
                PropertyChangedHandler(nameof(CideryInfo));
            if (args.PropertyName == nameof(Cider.ABV))
                PropertyChangedHandler(nameof(ABV));
            if (args.PropertyName == nameof(Cider.IconUrl))
                PropertyChangedHandler(nameof(IconUrl));
            if (args.PropertyName == nameof(Cider.CERecommends))
                PropertyChangedHandler(nameof(IsRecommended));
            if (args.PropertyName == nameof(Cider.WhenRated))
            {
                PropertyChangedHandler(nameof(WhenRated));
            }
            if (args.PropertyName == nameof(Cider.ServingSizeUnits) || args.PropertyName == nameof(Cider.ServingSize)
                || args.PropertyName == nameof(Cider.SugarGramsPerServing) || args.PropertyName == nameof(Cider.KCalPerServing))
            {
                PropertyChangedHandler(nameof(ShowCaloriesAndSugar));
                PropertyChangedHandler(nameof(CaloriesAndSugar));
            }
            if (args.PropertyName == nameof(Cider.AvgLike))
                PropertyChangedHandler(nameof(AvgLike));
            if (args.PropertyName == nameof(Cider.UserLike))
                PropertyChangedHandler(nameof(UserLike));
        }

        public string Name
        {
            get { return _cider.Name; }
        }

        public string CideryInfo
        {
            get
            {
                // With no cidery, the null address is concatenated as empty, so the text still
                // ends in the comma and space.
                return _cider.CideryName + ", " + _cidery?.GetAddressString();
            }
        }

        public string ABV
        {
            get
            {
                // Zero or negative ABV gives an empty string, hiding the label, while 6.5 gives
                // "ABV: 6.5%". decimal.ToString uses the current culture.
                return _cider.ABV > 0.0m ? "ABV: " + _cider.ABV.ToString() + "%" : "";
            }
        }

        public bool IsRatedByUser
        {
            get { return _cider.IsRatedByUser; }
        }

        public decimal AvgLike
        {
            get { return _cider.AvgLike; }
        }

        public decimal UserLike
        {
            get { return _cider.UserLike; }
        }

        public string IconUrl
        {
            get
            {
                string iconUrl = "ciderpint.png";
                if (!string.IsNullOrWhiteSpace(_cider.IconUrl) && _cider.IconUrl.Contains("https://") && !_cider.IconUrl.Contains("/ciderpintsq.png"))
                    iconUrl = _cider.IconUrl;
                return iconUrl;
            }
        }

        public bool IsRecommended
        {
            get { return _cider.CERecommends; }
        }

        public bool IsRetired { get => _cider.IsRetired; }

        public string RateText
        {
            get { return _cider.IsRatedByUser ? "Update Your Rating " : "Rate This Cider"; }
        }

        public string WhenRated
        {
            // Only the date part is formatted: the day without a leading zero, the abbreviated
            // month name in the current culture, and a four-digit year.
            get { return !_cider.IsRatedByUser ? "You haven't rated this Cider" : "You rated on " + _cider.WhenRated.Date.ToString("d MMM yyyy"); }
        }

        public bool ShowCaloriesAndSugar
        {
            // Depends only on the serving units being set, not on whether sugar or calories are
            // present.
            get { return !string.IsNullOrWhiteSpace(_cider.ServingSizeUnits); }
        }

        public string CaloriesAndSugar
        {
            get
            {
                // A serving of 12 oz with sugar 10.5 and 150 calories gives "12 oz serving: 10.5g
                // sugar, 150 cal". The comma appears only when both parts exist, and "0.##" drops
                // trailing zeros, so 12.00 prints as 12.
                var text = _cider.ServingSize.ToString("0.##") + " " + _cider.ServingSizeUnits + " serving: ";
                if (_cider.SugarGramsPerServing != null)
                    text += ((_cider.SugarGramsPerServing ?? 0.0m)).ToString("0.##") + "g sugar";
                if (_cider.SugarGramsPerServing != null && _cider.KCalPerServing != null)
                    text += ", ";
                if (_cider.KCalPerServing != null)
                    text += _cider.KCalPerServing.ToString() + " cal";
                return text;
            }
        }

        public string Description
        {
            get { return _cider.TagLine; }
        }

        /// <summary>
        /// Switches are drawn at 0.8 scale on wide screens and 0.5 otherwise.
        /// </summary>
        public double SwitchScale => App.ScreenDim.IsWide ? 0.8 : 0.5;

        private Review _review = null;
        public Review SubmittedReview
        {
            get { return _review; }
            set
            {
                // Every set re-raises all the review-dependent properties, whether or not the
                // value changed, because each one is derived from _review.
                _review = value;
                PropertyChangedHandler(nameof(ReviewButtonState));
                PropertyChangedHandler("DisplayReview");
                PropertyChangedHandler("DisplayCancelBtn");
                PropertyChangedHandler(nameof(DisplayDeleteBtn));
                PropertyChangedHandler(nameof(DisplayLocationLayoutForNewReview));
                PropertyChangedHandler(nameof(LocationCheckinTextForNewReview));
                PropertyChangedHandler(nameof(DisplayKeepPreviousLocationCheckinLayout));
                PropertyChangedHandler(nameof(KeepPreviousLocationCheckinText));
                PropertyChangedHandler(nameof(KeepPreviousLocationCheckin));
                PropertyChangedHandler(nameof(DisplayOptionToUpdateCheckedInLocation));
                PropertyChangedHandler(nameof(OptionToUpdateCheckedInLocationText));
                PropertyChangedHandler(nameof(UpdateCheckedinLocation));
            }
        }

        private bool _isUserEditingReview = false;
        public bool IsUserEditingReview
        {
            get { return _isUserEditingReview; }
            set
            {
                // Dependent notices go out only when SetMonitoredProperty reports that the value
                // changed.
                if (SetMonitoredProperty(ref _isUserEditingReview, value))
                {
                    PropertyChangedHandler(nameof(ReviewButtonState));
                    PropertyChangedHandler(nameof(DisplayDeleteBtn));
                    PropertyChangedHandler(nameof(DisplayLocationLayoutForNewReview));
                    PropertyChangedHandler(nameof(LocationCheckinTextForNewReview));
                    PropertyChangedHandler(nameof(DisplayKeepPreviousLocationCheckinLayout));
                    PropertyChangedHandler(nameof(KeepPreviousLocationCheckinText));
                    PropertyChangedHandler(nameof(KeepPreviousLocationCheckin));
                    PropertyChangedHandler(nameof(DisplayOptionToUpdateCheckedInLocation));
                    PropertyChangedHandler(nameof(OptionToUpdateCheckedInLocationText));
                    PropertyChangedHandler(nameof(UpdateCheckedinLocation));
                }
            }
        }

        private ILocationCheckIn _currentLocationCheckin = null;
        public ILocationCheckIn CurrentLocationCheckin
        {
            get { return _currentLocationCheckin; }
            set
            {
                // The location texts and the keep/update choices all read this value, so each set
                // re-raises them.
                _currentLocationCheckin = value;
                PropertyChangedHandler(nameof(DisplayLocationLayoutForNewReview));
                PropertyChangedHandler(nameof(LocationCheckinTextForNewReview));
                PropertyChangedHandler(nameof(DisplayKeepPreviousLocationCheckinLayout));
                PropertyChangedHandler(nameof(KeepPreviousLocationCheckinText));
                PropertyChangedHandler(nameof(KeepPreviousLocationCheckin));
                PropertyChangedHandler(nameof(DisplayOptionToUpdateCheckedInLocation));
                PropertyChangedHandler(nameof(OptionToUpdateCheckedInLocationText));
                PropertyChangedHandler(nameof(UpdateCheckedinLocation));
            }
        }

        public ReviewButtonState ReviewButtonState
        {
            get
            {
                // Editing takes priority, so the button is Enabled even if a review exists.
                // Otherwise the state tells whether a review has been submitted.
                if( _isUserEditingReview )
                    return ReviewButtonState.Enabled;
                else if( _review != null )
                    return ReviewButtonState.DisabledAndHaveReviewed;
                else
                    return ReviewButtonState.DisabledAndHaveNotReviewed;
            }
        }

        public bool DisplayDeleteBtn
        {
            get { return _isUserEditingReview && _review != null; }
        }

        public bool DisplayLocationLayoutForNewReview
        {
            get
            {
                // The new-review location option needs editing, no submitted review yet, and a
                // known current check-in.
                return ReviewButtonState == ReviewButtonState.Enabled && _review == null && _currentLocationCheckin != null;
            }
        }

        public string LocationCheckinTextForNewReview
        {
            get
            {
                // Returns null whenever the layout is hidden, so _currentLocationCheckin is
                // dereferenced only when it is non-null.
                return DisplayLocationLayoutForNewReview ? "Tag your review at " + _currentLocationCheckin.DisplayName : null;
            }
        }

        public bool DisplayKeepPreviousLocationCheckinLayout
        {
            get
            {
                // Shown only while editing an existing review that has a location.
                return ReviewButtonState == ReviewButtonState.Enabled && _review != null && _review.HasLocation;
            }
        }

        public string KeepPreviousLocationCheckinText
        {
            get
            {
                return DisplayKeepPreviousLocationCheckinLayout ? "Keep review tagged at " + _review.Location : null;
            }
        }

        public bool KeepPreviousLocationCheckin
        {
            get
            {
                // Keep reads false when the update option is visible and chosen, even if the
                // stored keep flag is still true.
                return _keepPreviousLocationCheckin && !(DisplayOptionToUpdateCheckedInLocation && _updateCheckedinLocation);
            }
            set
            {
                // Setting keep to true clears the update flag, while setting it false leaves
                // update as it is. UpdateCheckedinLocation is re-raised so its checkbox follows.
                if (_keepPreviousLocationCheckin != value)
                {
                    _keepPreviousLocationCheckin = value;
                    if (value) _updateCheckedinLocation = false;
                    PropertyChangedHandler(nameof(UpdateCheckedinLocation));
                }
            }
        }

        public bool DisplayOptionToUpdateCheckedInLocation
        {
            get
            {
                // Needs editing, an existing review and a current check-in; unlike the keep
                // layout, it does not require the review to have a location.
                return ReviewButtonState == ReviewButtonState.Enabled && _currentLocationCheckin != null && _review != null;
            }
        }

        public string OptionToUpdateCheckedInLocationText
        {
            get
            {
                return DisplayOptionToUpdateCheckedInLocation ? "Tag your review at " + _currentLocationCheckin.DisplayName : null;
            }
        }

        private bool _updateCheckedinLocation = false;
        public bool UpdateCheckedinLocation
        {
            get
            {
                // Mirrors KeepPreviousLocationCheckin. The two setters never leave both stored
                // flags true, so at most one of the two properties reads true.
                return _updateCheckedinLocation && !(DisplayKeepPreviousLocationCheckinLayout && _keepPreviousLocationCheckin);
            }
            set
            {
                if(_updateCheckedinLocation != value)
                {
                    _updateCheckedinLocation = value;
                    // Choosing update clears keep, which is the reverse of the keep setter.
                    if (value) _keepPreviousLocationCheckin = false;
                    PropertyChangedHandler(nameof(KeepPreviousLocationCheckin));
                }
            }
        }

        // commands
        public ICommand SetRateMode { get; }
        /// <summary>
        /// The parameter is compared as lower-cased text, so the string "True" or a boolean true
        /// turns rate mode on, and anything else turns it off.
        /// </summary>
        public void DoSetRateMode(object value)
        {
            IsInRateMode = value.ToString().ToLower() == "true";
        }
    }
}
