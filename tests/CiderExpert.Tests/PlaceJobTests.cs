/*
 * Runs the user jobs end to end through ConsoleApp. Each test logs in as dana, then taps, types,
 * picks and goes back by control name or text, and each Session call returns the screen text that
 * the asserts search. Failures are forced by setting Service.Value.Unreachable to a URL test, and
 * the test puts it back to null so later loads work. A new ConsoleApp also clears it.
 * PlaceRuleTests skips the UI and drives the repository and the retailer view model directly over
 * a DataLayer, so the rules behind those jobs can fail on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 32-38 (JOBS.md): shipping, places, taste menus and events, run as a user runs them on the console platform
    // against the service stand-in (the fake's retailers: Cider Cellar Online ships to OR and WA, Cidre Direct to CA and
    // France; Eaglemount ships to CA, WA and France, Schilling to WA).
    public class PlaceJobTests
    {
        [Fact]
        public void Job32_OrderCider_FindsWhoShipsToTheCountryOrState()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tap("Order Cider");
                // No country is picked before the search. The results, Eaglemount and Cidre Direct
                // in and Cider Cellar Online out, match the retailers that the fake has shipping
                // to France.
                var france = app.Session.Tap("SearchBtn");
                Assert.Contains("Eaglemount Wine & Cider", france);
                Assert.Contains("Cidre Direct", france);
                Assert.DoesNotContain("Cider Cellar Online", france);
                app.Session.Tap("SEARCH BY US STATE");
                app.Session.Pick("USStatePicker", "Oregon");
                var oregon = app.Session.Tap("SearchBtn");
                Assert.Contains("Cider Cellar Online", oregon);
                Assert.DoesNotContain("Eaglemount", oregon);
                // Typing in the search bar filters the results already shown, and a term that
                // matches nothing shows the empty message.
                Assert.Contains("Sorry, none found.", app.Session.Type("SearchBar", "xyz"));
            }
        }

        [Fact]
        public void Job33_EditShippingInfo_SearchesACideryToEdit()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tap("Order Cider");
                Assert.Contains("EDIT SHIPPING INFORMATION", app.Session.Tap("SearchAndEditBtn"));
                // A one-letter query gets the prompt and not a list of matches.
                Assert.Contains("Type in a cidery or retailer name", app.Session.Type("SearchBar", "e"));
                var found = app.Session.Type("SearchBar", "eagle");
                Assert.DoesNotContain("Schilling", found);
                var edit = app.Session.Tap("Eaglemount Wine & Cider");
                Assert.Contains("(EditCideryPage)", edit);
                // The edit page opens with the cidery's current shipping states, CA and WA in the
                // fake, already selected.
                Assert.Contains("(CA, WA currently selected)", edit);
            }
        }

        [Fact]
        public void Job34_AddOnlineRetailer_ThenEditIt()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tap("Order Cider");
                app.Session.Tap("SearchAndEditBtn");
                app.Session.Type("SearchBar", "pommes");
                Assert.Contains("ADD NEW RETAILER", app.Session.Tap("AddRetailBusiness"));
                app.Session.Type("3", "Pommes Online");
                app.Session.Type("5", "http://pommes.example/");
                // A site that starts with http is refused with an alert, which must be answered
                // before the form can be used again.
                Assert.Contains("Please enter a valid URL", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Okay");
                app.Session.Type("5", "https://pommes.example/");
                app.Session.Tap("13");
                app.Session.Tap("WA");
                // The first SaveBtn closes the state selection and shows WA as chosen. The second,
                // on the next line, saves the retailer.
                Assert.Contains("(WA currently selected)", app.Session.Tap("SaveBtn"));
                Assert.Contains("Pommes Online was added.", app.Session.Tap("SaveBtn"));
                var details = app.Session.Answer("Okay");
                Assert.Contains("(LocationDetailsPage)", details);
                // Only WA was chosen, so the details page counts one state.
                Assert.Contains("Ships to 1 US States", details);
                Assert.Contains("EDIT RETAILER", app.Session.Tap("editicon.png"));
                app.Session.Type("3", "Pommes Direct");
                Assert.Contains("Pommes Direct was changed.", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Okay");
                // Going back from the details shows the new name, so the list was refreshed after
                // the edit.
                Assert.Contains("Pommes Direct", app.Session.Back());
            }
        }

        [Fact]
        public void Job35_CiderSpot_NearMeByNameAndLocalCideries()
        {
            // The position must be set before LoggedIn starts the app. The finally block clears
            // it, so that later tests, such as the no-position one, start without it.
            Environment.SetEnvironmentVariable("CIDEREXPERT_POSITION", "47.6496,-122.3491");
            try
            {
                using (var app = ConsoleApp.LoggedIn())
                {
                    Thread.Sleep(2500); // the location tracker takes the position 2 s after the start
                    Assert.Contains("DistanceEntry", app.Session.Tap("Find a Cider Spot"));
                    var near = app.Session.Tap("SearchBtn");
                    // The position given above puts the user at Schilling Cider House, so it shows
                    // 0.0 mi. Tieton's bar is left out of the near-me results.
                    Assert.Contains("Schilling Cider House | 0.0 mi", near);
                    Assert.DoesNotContain("Tieton Cider Works Bar", near);
                    app.Session.Tap("SEARCH");
                    app.Session.Type("NameEntry", "zzz");
                    Assert.Contains("Nothing found", app.Session.Tap("SearchBtn"));
                    app.Session.Type("NameEntry", "cider");
                    var byName = app.Session.Tap("SearchBtn");
                    Assert.Contains("Tieton Cider Works Bar", byName);
                    // The name search for "cider" keeps places with that word in their name, so
                    // PCC drops out.
                    Assert.DoesNotContain("PCC", byName);
                    app.Session.Tap("LOCAL CIDERIES");
                    app.Session.Pick("StatePicker", "Washington");
                    var local = app.Session.Tap("SearchBtn");
                    // With the state set to Washington, Schilling in Seattle is kept and
                    // Eaglemount is left out.
                    Assert.Contains("Schilling Cider | Seattle, WA", local);
                    Assert.DoesNotContain("Eaglemount", local);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CIDEREXPERT_POSITION", null);
            }
        }

        [Fact]
        public void Job35_CiderSpot_WithoutAPosition_SaysSo()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tap("Find a Cider Spot");
                // No CIDEREXPERT_POSITION is set in this test, so NEAR ME has no position to work
                // from.
                Assert.Contains("Can not resolve your current location", app.Session.Tap("NEAR ME"));
            }
        }

        [Fact]
        public void Job36_PlaceDetails_CideriesSeenThereMapAndRetailerShipping()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tap("Find a Cider Spot");
                app.Session.Type("NameEntry", "house");
                app.Session.Tap("SearchBtn");
                var place = app.Session.Tap("Schilling Cider House");
                Assert.Contains("They've stocked ciders from these cideries:", place);
                Assert.Contains("Eaglemount Wine & Cider", place);
                app.Session.Tap("708 N 34th St, Seattle, WA");
                // Printed collects what the app opened. The address becomes a geo query with its
                // commas escaped as %2C and the place name in parentheses.
                Assert.Contains("[open] geo:0,0?q=708 N 34th St%2C Seattle%2C WA(Schilling Cider House)", app.Session.Printed);
                // a cidery that fails to load leaves no busy indicator over the place once the alert is answered
                ConsoleApp.Service.Value.Unreachable = url => url.Contains("/cidery/");
                Assert.Contains("Problem loading cidery", app.Session.Tap("Schilling Cider"));
                Assert.DoesNotContain("busy: running", app.Session.Answer("Ok"));
                ConsoleApp.Service.Value.Unreachable = null;
                Assert.Contains("CideryName: Schilling Cider", app.Session.Tap("Schilling Cider"));

                // The app switches to the first tab and then follows the same state search as
                // Job32, here for Washington.
                app.Session.Tab(1);
                app.Session.Tap("Order Cider");
                app.Session.Tap("SEARCH BY US STATE");
                app.Session.Pick("USStatePicker", "Washington");
                app.Session.Tap("SearchBtn");
                app.Session.Tap("Cider Cellar Online");
                app.Session.Tap("ShippingBusinessUrl");
                Assert.Contains("[open] https://cidercellar.example/", app.Session.Printed);
                // The fake's Cider Cellar Online ships to OR and WA, hence "2 US States" and that
                // list.
                Assert.Contains("ShipsToUSStatesFullList: OR, WA", app.Session.Tap("Ships to 2 US States"));
            }
        }

        // The featured events show in the feed's FEATURED list (the fake sends them on every other feed fetch).
        static string OpenFeaturedEvent(ConsoleApp app, string title)
        {
            var feed = app.Session.Tab(2);
            // At most three refreshes. If FeaturedBtn still does not show, the tap below is the
            // step that fails.
            for (int i = 0; i < 3 && !feed.Contains("FeaturedBtn"); i++)
                feed = app.Session.Tap("tap to pull to refresh");
            app.Session.Tap("FeaturedBtn");
            return app.Session.Tap(title);
        }

        [Fact]
        public void Job37_TasteMenus_EventCidersAndExternalMenus()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenFeaturedEvent(app, "Tieton Cidery Event at Tieton Cider Works Bar");
                var menu = app.Session.Tap("See the menu");
                Assert.Contains("Tieton Cidery Event Menu", menu);
                Assert.Contains("Precipice Perry Pear Cider | by Tieton Cider Works", menu);
                // The event menu lists only the event's ciders, so Gold must not be on it.
                Assert.DoesNotContain("Gold", menu);
                Assert.Contains("(CiderPage)", app.Session.Tap("Blossom Nectar"));
                app.Session.Back();
                app.Session.Back();
                // The three Backs undo the cider page, the menu and the event, and return to the
                // featured list, where the second event is found.
                app.Session.Back();
                app.Session.Tap("Cider at the Park Event at Some park");
                // This event's menu opens an outside page and not an in-app list.
                Assert.Contains("WebBrowser: https://www.tastingnotes.example", app.Session.Tap("See the menu"));

                app.Session.Tab(5);
                app.Session.Type("SearchBar", "tieton");
                app.Session.Tap("Tieton Cider Works");
                // On the cidery page, the menu button opens the cidery's own menu site.
                Assert.Contains("WebBrowser: https://tietonciderworks.example/menu", app.Session.Tap("MenuBtn"));
            }
        }

        [Fact]
        public void Job38_Event_CheckInThenLeave()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // The park event offers no check-in, and the Tieton event does, as the steps below
                // show.
                Assert.DoesNotContain("Check into event", OpenFeaturedEvent(app, "Cider at the Park Event at Some park"));
                app.Session.Back();
                var eventPage = app.Session.Tap("Tieton Cidery Event at Tieton Cider Works Bar");
                Assert.Contains("Tieton Cider Works Bar, 619 West J Street, Yakama, WA", eventPage);
                // a sponsor that fails to load gets the page's own alert
                ConsoleApp.Service.Value.Unreachable = url => url.Contains("/cidery/");
                Assert.Contains("Problem loading cidery", app.Session.Tap("Sponsored by Tieton Cider Works"));
                app.Session.Answer("Ok");
                ConsoleApp.Service.Value.Unreachable = null;
                Assert.Contains("CideryName: Tieton Cider Works", app.Session.Tap("Sponsored by Tieton Cider Works"));
                app.Session.Back();
                // After check-in, the page offers Leave event in place of Check into event.
                Assert.Contains("Leave event", app.Session.Tap("Check into event"));
                app.Session.Back();
                // The first tab shows the event the user is checked into. Leaving it removes that
                // entry, as the last assert checks.
                Assert.Contains("CheckedInEvent: Event details for Tieton Cidery Event", app.Session.Tab(1));
                app.Session.Tap("CheckedInEvent");
                Assert.Contains("Check into event", app.Session.Tap("Leave event"));
                Assert.DoesNotContain("CheckedInEvent", app.Session.Back());
            }
        }
    }

    // The rules jobs 34, 35 and 38 rest on: distances, the near-me list, the event check-in's end, the retailer edit.
    public class PlaceRuleTests
    {
        [Fact]
        public void Distance_IsTheGreatCircleInMetersAndMiles()
        {
            var origin = new Coordinates { Latitude = 0, Longitude = 0 };
            var north = new Coordinates { Latitude = 1, Longitude = 0 };
            // One degree of arc along the meridian comes to 111319.49 m.
            Assert.Equal(111319.49, origin.DistanceFromInMeters(north), 1);
            // 111319.49 m divided by 1609.344 m per mile gives 69.17 mi. The order of the two
            // points is swapped, which shows the result does not depend on which is the origin.
            Assert.Equal(69.17, north.DistanceFromInMiles(origin), 2);
            Assert.Equal(0, north.DistanceFromInMeters(north));
        }

        [Fact]
        public async Task NearMe_ListsThePlacesButNotTheEventOnlyOnes()
        {
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                // The loop polls every 100 ms, up to 50 times, about 5 s in all, until the tracker
                // has a position.
                for (int i = 0; i < 50 && !repo.CanRetrieveLocationsNearMe(); i++)
                    await Task.Delay(100); // the tracker takes the position 2 s after the start
                var near = await repo.GetListOfLocationsNearMe(5);
                // Known holds only these two places, in this order. The event-only places are
                // absent even though the server list below still carries PCC.
                Assert.Equal(new[] { "Schilling Cider House", "PCC Natural Markets" }, near.Known.Select(l => l.Name));
                Assert.Contains(repo.GetLatestLocationListFromServer(), l => l.DisplayName == "PCC Natural Markets");
            }
        }

        [Fact]
        public async Task EventCheckIn_HoldsUntilTheEventEnds()
        {
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                // Builds a featured event with the given id and end time, held at the "Some park"
                // location.
                Func<string, DateTime, FeaturedActivity> featured = (id, end) => new FeaturedActivity { Title = "Event " + id, CheckinLocKind = "testevent", CheckinLocId = id,
                    RetailLocation = new Location { Name = "Some park", LocId = "129", LocKind = "test" }, EventEnd = end };
                var running = featured("1", DateTime.UtcNow.AddHours(1));
                // Setting an event that ends in an hour checks the user in, and the event's
                // location becomes the current location.
                repo.SetLocation(running);
                Assert.True(repo.IsCheckedIntoEvent(running));
                Assert.Same(running, repo.GetCurrentEvent());
                Assert.Equal("Some park", repo.GetCurrentLocation().Name);
                // The second event ended a minute ago. Setting it ends the first check-in, and
                // nothing stays current: no event and no location.
                repo.SetLocation(featured("2", DateTime.UtcNow.AddMinutes(-1)));
                Assert.False(repo.IsCheckedIntoEvent(running));
                Assert.Null(repo.GetCurrentEvent());
                Assert.Null(repo.GetCurrentLocation());
            }
        }

        [Fact]
        public async Task RetailerEdit_MarksOnlyWhatChanged_AndWantsAnHttpsSite()
        {
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                var retailer = new Location { Name = "Cider Cellar Online", Website = "https://cidercellar.example/", ShipToState = new List<string> { "WA" }, ShipsToCountry = new List<int>() };
                var model = new AddShippingBusinessViewModel(repo, retailer, false);
                // A model built from the retailer without changes marks no shipping change.
                Assert.False(model.CreateEditModel(retailer, out _).ChangeShippingInfo);
                model.AllUSStatesList.First(s => s.Abbrev == "OR").Ships = true;
                var edit = model.CreateEditModel(retailer, out string message);
                Assert.Null(message);
                Assert.True(edit.ChangeShippingInfo);
                Assert.False(edit.ChangeName || edit.ChangeWebsite);
                // The OR ticked on the model is merged with the retailer's existing WA. The states
                // are sorted here because the edit's order is not checked.
                Assert.Equal(new[] { "OR", "WA" }, edit.ShipToState.OrderBy(s => s));
                model.Website = "http://cidercellar.example/";
                // An http site makes CreateEditModel return null and set the message, in place of
                // an edit.
                Assert.Null(model.CreateEditModel(retailer, out message));
                Assert.Equal("Please enter a valid URL for the Website entry", message);
            }
        }
    }
}
