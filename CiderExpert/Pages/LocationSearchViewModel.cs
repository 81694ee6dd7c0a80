/*
 * Decides which location-search controls are visible from three search-mode flags and a flag for
 * whether current coordinates are known. Each flag setter stores its value through
 * SetMonitoredProperty and then raises change notifications for the derived Display properties
 * that read that flag, so bound controls refresh. The derived properties store nothing and
 * recompute on every read, so any new derived property must also be notified from the setters of
 * every flag it reads.
 */
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalleVo.Pages
{
	class LocationSearchViewModel : LocationBaseModel, INotifyPropertyChanged
	{
		
		#region view_stuff
		private bool _displaySearchByName;
		private bool _displaySearchByDist;
		private bool _displayCideriesNearMe;
		private bool _haveCurrentCoordinates;

		public bool DisplaySearchByName
		{ 
			get { return _displaySearchByName; }
			set
			{
				SetMonitoredProperty(ref _displaySearchByName, value);
				OnPropertyChanged(nameof(DisplaySearchBtn));
				OnPropertyChanged(nameof(DisplayCountryPicker));
                OnPropertyChanged(nameof(DisplayStateEntryLabel));
            }
		}

		public bool DisplaySearchByDistance
		{
			get { return _displaySearchByDist; }
			set
			{
				SetMonitoredProperty(ref _displaySearchByDist, value);
				OnPropertyChanged(nameof(DisplayDistancePicker));
				OnPropertyChanged(nameof(DisplayMessageCantResolveCurrLoc));
				OnPropertyChanged(nameof(DisplaySearchBtn));
				OnPropertyChanged(nameof(DisplayCountryPicker));
                OnPropertyChanged(nameof(DisplayStateEntryLabel));
            }
		}

		public bool DisplayCideriesNearMe
		{
			get { return _displayCideriesNearMe;  }
			set
			{
				SetMonitoredProperty(ref _displayCideriesNearMe, value);
				OnPropertyChanged(nameof(DisplayCountryPicker));
				OnPropertyChanged(nameof(DisplaySearchBtn));
                OnPropertyChanged(nameof(DisplayStateEntryLabel));
            }
		}

		public bool HaveCurrentCoordinates
		{
			get { return _haveCurrentCoordinates;  }
			set
			{
				// Only the three derived properties that read this flag are notified; the country
				// picker and state label ignore coordinates.
				SetMonitoredProperty(ref _haveCurrentCoordinates, value);

				OnPropertyChanged(nameof(DisplayDistancePicker));
				OnPropertyChanged(nameof(DisplayMessageCantResolveCurrLoc));
				OnPropertyChanged(nameof(DisplaySearchBtn));
			}
		}

		/// <summary>
		/// Needs both flags: distance mode with no coordinates gives false here.
		/// </summary>
		public bool DisplayDistancePicker { get { return DisplaySearchByDistance && HaveCurrentCoordinates; } }
        public bool DisplayStateEntryLabel { get { return DisplaySearchByName || DisplayCideriesNearMe; } }
        /// <summary>
        /// True exactly when distance mode is on but coordinates are missing, e.g. distance true
        /// and coordinates false shows the message instead of the picker.
        /// </summary>
        public bool DisplayMessageCantResolveCurrLoc { get { return DisplaySearchByDistance && !DisplayDistancePicker; } }
		/// <summary>
		/// In distance mode without coordinates this is false unless name or near-me mode is also
		/// on, so a search cannot start without a location.
		/// </summary>
		public bool DisplaySearchBtn { get { return (DisplaySearchByName || (DisplaySearchByDistance && HaveCurrentCoordinates)) || DisplayCideriesNearMe; } }
		/// <summary>
		/// Same expression as DisplayStateEntryLabel, so the two controls always appear together.
		/// </summary>
		public bool DisplayCountryPicker { get { return DisplayCideriesNearMe || DisplaySearchByName; } }
		#endregion
    }
}
