/*
 * Builds the cider home tab, a scroll view of shortcut tiles, and handles taps on them by pushing
 * a new page onto the enclosing page's navigation stack. At construction and whenever
 * ResetCheckedInMenuAndEventLabels is called, it asks the repository for the current event and
 * checked-in location to decide whether the event link, the location menu link or neither is
 * shown. It can also register three instructional tooltips and mark them as seen. Every tap
 * handler takes a one-slot semaphore without waiting, so a tap that arrives while another handler
 * holds it is dropped, not queued. Most handlers show an alert when they fail, and some also
 * report the exception through the repository.
 */
using System;

using System.Collections.Generic;







using Xamarin.Forms;

using Xamarin.Forms.Xaml;

using CalleVo;

using CalleVo.DataAccessLayer.Interfaces;

using CalleVo.DataAccessLayer.PublicModel;

using System.Threading;

using CalleVo.Infrastructure;


using CalleVo.Effects;



namespace CalleVo.Pages.NewVersion

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CiderHomeView : ScrollView

    {

        /// <summary>
        /// Source of the current event and location, the data passed into every page built here,
        /// and the sink for reported exceptions.
        /// </summary>
        private IDataRepository _data;

        /// <summary>
        /// Page whose Navigation stack receives the pushed pages and which shows the error alerts.
        /// </summary>
        private CiderHomePage _enclosingPage;

        /// <summary>
        /// Set only when no event is current, so while an event is current it keeps whatever value
        /// an earlier reset gave it; CheckedInCiderMenu_Tapped reads it.
        /// </summary>
        private Location _checkedInLoc;

        /// <summary>
        /// Null when the repository reports no current event; CheckedInEvent_Tapped reads it.
        /// </summary>
        private CalleVo.DataAccessLayer.JsonModel.FeaturedActivity _checkedInEvent;

        /// <summary>
        /// Filled only when the tooltips are shown, so RemoveTooltips clears an empty list
        /// otherwise.
        /// </summary>
        List<ToolTipDefinition> ToolTipDefinitions = new List<ToolTipDefinition>();

        bool _showToolTipCiderHome;

        /// <summary>
        /// Initial count 1 lets one tap handler run at a time; handlers use Wait(0) and skip their
        /// work when the count is 0.
        /// </summary>
        SemaphoreSlim _lock = new SemaphoreSlim(1);



        public CiderHomeView(IDataRepository data, CiderHomePage enclosingPage, bool showToolTipCiderHome)

        {

            _data = data;

            _enclosingPage = enclosingPage;



            // Must run before the label reset below, which sets properties on elements created
            // from the XAML.
            this.InitializeComponent();



            this.ResetCheckedInMenuAndEventLabels();



            _showToolTipCiderHome = showToolTipCiderHome;

            if (_showToolTipCiderHome)

            {

                // Word put into the search tooltip text: "bottom" on iOS and "top" on every other
                // platform.
                var device = Device.RuntimePlatform == Device.iOS ? "bottom" : "top";



                ToolTipDefinitions.Add(new ToolTipDefinition() { Reference = this.DrunkListLayout, Text = "Find the ciders you've rated here" });

                ToolTipDefinitions.Add(new ToolTipDefinition() { Reference = this.BoozemarksLayout, Text = "Put Boozemarks on ciders you want to try - see those ciders here" });

                // The search hint is anchored to BlankLayout rather than to a tile of its own.
                ToolTipDefinitions.Add(new ToolTipDefinition() { Reference = this.BlankLayout, Text = "Use Search 🔍 tab at " + device + " of page to find ciders or cideries (cider makers)" });
                TooltipEffect.DisplayTooltips(ToolTipDefinitions);



                // Recorded right after the tooltips are displayed.
                InstructionalTooltipMgr.MarkTooltipSeen(InstructionalTooltipMgr.CiderHomeTooltips);

            }



        }



        /// <summary>
        /// Clears the same definitions that the constructor displayed.
        /// </summary>
        public void RemoveTooltips()

        {

            TooltipEffect.ClearTooltips(ToolTipDefinitions);

        }



        /// <summary>
        /// The event takes precedence: if GetCurrentEvent returns an event, the menu link is hidden
        /// and the location is not queried at all. Only when there is no event is the menu link
        /// shown, and then only if the location and its Menu are both non-null; a location without
        /// a menu hides it.
        /// </summary>
        public void ResetCheckedInMenuAndEventLabels()

        {

            this._checkedInEvent = this._data.GetCurrentEvent();

            if (_checkedInEvent != null)

            {

                this.CheckedInLocMenu.IsVisible = false;

                this.CheckedInEvent.IsVisible = true;

                this.CheckedInEventLabel.Text = "Event details for " + _checkedInEvent.Title.ToString();

            }

            else

            {

                this.CheckedInEvent.IsVisible = false;

                this._checkedInLoc = _data.GetCurrentLocation();

                if (_checkedInLoc != null && _checkedInLoc.Menu != null)

                {

                    this.CheckedInLocMenu.IsVisible = true;

                    this.CheckedInLocMenuLabel.Text = "Cider Menu at " + _checkedInLoc.Name.ToString();

                }

                else

                {

                    this.CheckedInLocMenu.IsVisible = false;

                }

            }

        }



        /// <summary>
        /// Wait(0) returns false at once when another handler holds the slot, so a second quick tap
        /// does nothing.
        /// </summary>
        async void CheckedInEvent_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        // Reads SponsorCideryId with .Value; if it has no value this throws, and
                        // the catch below shows the alert and reports the exception.
                        Cidery cidery = await _data.GetCidery(_checkedInEvent.SponsorCideryId.Value);



                        EventDetailsPage eventDetailsPage = new EventDetailsPage(_checkedInEvent, _data, cidery);



                        await _enclosingPage.Navigation.PushAsync(eventDetailsPage);

                    }

                    catch (Exception ex)

                    {

                        // The alert is awaited inside the try, so the slot stays held until the
                        // user dismisses it.
                        await _enclosingPage.DisplayAlert("Error", "Unable to load event details. Please try again later", "Ok");



                        _data.ReportException("FailedToCreateEventDetailsPage", ex);

                    }

                }

                finally

                {

                    // Runs even if the alert or the report throws, so the slot is always freed
                    // once it was taken.
                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Builds a menu from the location captured at the last reset, not from a fresh lookup.
        /// </summary>
        async void CheckedInCiderMenu_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        var ciderMenuAtCheckedInLoc = new CiderMenu(this._checkedInLoc.Menu, _data);

                        // The page is built asynchronously before it is pushed, so slow loading
                        // keeps the slot held and blocks other taps.
                        var menuPage = await TasteMenuDetailsPage.CreatePage(ciderMenuAtCheckedInLoc, _data);

                        await _enclosingPage.Navigation.PushAsync(menuPage);

                    }

                    catch (Exception ex)

                    {

                        await _enclosingPage.DisplayAlert("Error", "Unable to load cider menu. Please try again later", "Ok");



                        _data.ReportException("FailedToCreateMenuDetailsPage", ex);

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Unlike the event and menu handlers, the exception is not reported; only a "Network
        /// Error" alert is shown.
        /// </summary>
        async private void DrunkList_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        CiderListPageWithSortingOption drunkListPage = CiderListPageWithSortingOption.CreateMyRatedCidersPage(_data);

                        await _enclosingPage.Navigation.PushAsync(drunkListPage);

                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Same guarded pattern: build the page, push it, and on failure show an alert without
        /// reporting.
        /// </summary>
        async private void CiderSpot_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        LocationSearchPage ciderSpotPage = LocationSearchPage.CreateCiderSpotPage(_data);

                        await _enclosingPage.Navigation.PushAsync(ciderSpotPage);

                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load cider spots. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Pushes the wishlist page built from the repository; failures get the same alert with no
        /// report.
        /// </summary>
        async private void Boozemark_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        CiderListPage wishListPage = CiderListPage.CreateCiderWishlistPage(_data);

                        await _enclosingPage.Navigation.PushAsync(wishListPage);



                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Recommended list; the same single-slot guard and alert-only error path.
        /// </summary>
        async private void Recommended_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        CiderListPage recommendedPage = CiderListPage.CreateRecommendedCiderListPage(_data);

                        await _enclosingPage.Navigation.PushAsync(recommendedPage);



                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        async private void TopRated_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        // "Overall" is passed through as the argument to the top-rated list
                        // factory.
                        CiderListPage topRatedPage = CiderListPage.CreateTopCiderListPage(_data, "Overall");

                        await _enclosingPage.Navigation.PushAsync(topRatedPage);



                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Private cider menu page; same alert-only handling as the other list tiles.
        /// </summary>
        async private void PrivateCiderMenu_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        CiderListPage privateMenuPage = CiderListPage.CreatePrivateCiderMenuPage(_data);

                        await _enclosingPage.Navigation.PushAsync(privateMenuPage);

                    }

                    catch (Exception)

                    {

                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Synchronous, so the slot is held only for the tab switch and message send; failures are
        /// reported but no alert is shown.
        /// </summary>
        void TastePropSearch_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        // Expects the enclosing page's grandparent to be MainPage; if it is not,
                        // the cast yields null and the next line throws into the catch.
                        var mainPage = _enclosingPage.Parent.Parent as MainPage;



                        // Switches to tab index 4 with supressTabSwitchAct set, then sends the
                        // message, so any subscriber receives it after the tab switch.
                        mainPage.TabSwitch(4, supressTabSwitchAct: true);



                        MessagingCenter.Send(_enclosingPage, "NavigateToSearchTasteProp");

                    }

                    catch (Exception ex)

                    {

                        _data.ReportException("NavigateToSearchTastePropertiesTabFailure", ex);

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }



        /// <summary>
        /// Same pattern as the menu handler: the page factory is awaited, and failures are both
        /// alerted and reported.
        /// </summary>
        async private void SearchCideriesThatShip_Tapped(object sender, EventArgs e)

        {

            if (_lock.Wait(0))

            {

                try

                {

                    try

                    {

                        SearchCideriesThatShipPage searchPage = await SearchCideriesThatShipPage.CreatePage(_data);



                        await _enclosingPage.Navigation.PushAsync(searchPage);

                    }

                    catch (Exception ex)

                    {

                        await _enclosingPage.DisplayAlert("Error", "Unable to load Cidery shipping information. Please try again later", "Ok");



                        _data.ReportException("FailedToCreateSearchCideriesThatShipPage", ex);

                    }

                }

                finally

                {

                    _lock.Release();

                }

            }

        }

    }

}
