/*
 * Drives the console app through adding, editing and merging ciders and cideries, and checks the
 * cidery page, by asserting on the screen text each step returns. OpenCidery reaches an entry by
 * search, and AddCidery runs the add-cidery form. SearchAfterRefresh goes back to the search page
 * and refreshes, so changes show in results. Unnamed form fields are reached by line number,
 * either found with Line or given as fixed numbers. The last test skips the UI and calls the data
 * layer to check which fields an edit model marks as changed.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 25-31 (JOBS.md): adding, editing and merging ciders and cideries, and the cidery page, run as a user runs them
    // on the console platform against the service stand-in (a fresh state for each test's ConsoleApp); the tests
    // change only what they add themselves, Tieton's place and shipping, and Raspberry Hopped Cider's ABV and serving size.
    public class CideryJobTests
    {
        // The number of the screen line that shows text (for the entries without a name)
        static string Line(string screen, string text)
        {
            // First throws if no line contains the text. The number is cut between the line's
            // first '[' and first ']', so "[12] entry: (Enter cidery name)" gives "12".
            var line = screen.Split('\n').First(l => l.Contains(text));
            return line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1);
        }

        static string OpenCidery(ConsoleApp app, string name)
        {
            app.Session.Tab(5);
            app.Session.Type("SearchBar", name);
            // The tap matches the name's text, so a cider's name opens that cider's page, as the
            // ABV edit test relies on.
            return app.Session.Tap(name);
        }

        // From the search tab: Add Missing Cidery, a name, Save; the new cidery's page opens.
        static string AddCidery(ConsoleApp app, string name)
        {
            app.Session.Tab(5);
            app.Session.Type("SearchBar", name);
            // The add button is tapped from the search results. The name entry has no name of its
            // own, so it is found by its placeholder.
            app.Session.Type(Line(app.Session.Tap("AddCideryBtn"), "(Enter cidery name)"), name);
            Assert.Contains("New cidery added!", app.Session.Tap("SaveBtn"));
            app.Session.Answer("Ok");
            // The new cidery's page appears only after the success alert is answered, so the test
            // waits for its marker.
            return app.Session.Wait("(CideryDetailsPage)");
        }

        static string SearchAfterRefresh(ConsoleApp app, string text)
        {
            app.Session.Tab(5);
            // Back is pressed until the search page shows, since tab 5 may still hold a page
            // opened from it. Refresh then reloads the lists so added, renamed or merged entries
            // show.
            while (!app.Session.Show().Contains("(SearchPage)"))
                app.Session.Back();
            app.Session.Tap("Refresh");
            return app.Session.Type("SearchBar", text);
        }

        [Fact]
        public void Job25_AddCider_RefusesADuplicateName_ThenShowsOnTheCideryAndInSearch()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCidery(app, "Tieton Cider Works");
                Assert.Contains("NEW CIDER", app.Session.Tap("Add Missing Cider"));
                // The duplicate check ignores case: an existing cider's name typed in lowercase is
                // still refused.
                app.Session.Type("NameEntry", "blossom nectar");
                Assert.Contains("This cidery already has a cider listed with that name.", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Type("NameEntry", "J7 Russet");
                // SaveBtn is tapped twice after the details picker, and only the second tap's
                // screen carries the thanks alert.
                app.Session.Tap("EditDetailsBtn");
                app.Session.Pick("SweetnessPicker", "Dry");
                app.Session.Tap("SaveBtn");
                Assert.Contains("You're awesome!", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                Assert.Contains("J7 Russet", app.Session.Wait("(CiderPage)"));
                Assert.Contains("Dry", app.Session.Tap("See More Information"));
                // Back from the new cider lands on the cidery page, which lists it already, while
                // search shows it only after a refresh.
                Assert.Contains("J7 Russet | by Tieton Cider Works", app.Session.Back());
                Assert.Contains("J7 Russet | by Tieton Cider Works", SearchAfterRefresh(app, "russet"));
            }
        }

        [Fact]
        public void Job25_EditCider_SavesTheChangedAbvAndAddsAPhoto()
        {
            string photo = Path.Combine(Path.GetTempPath(), "CiderExpert.Tests", "j7-photo.png");
            // The directory is created first, and the file must exist for the device picker's path
            // prompt.
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            File.WriteAllBytes(photo, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 4, 0, 0, 0, 3, 8, 2, 0, 0, 0 });
            using (var app = ConsoleApp.LoggedIn())
            {
                // a serving size in a unit the picker does not list (set on the service, as another client may)
                ((ICEHttpClient)ConsoleApp.Service.Value.Service).PutJsonAsync(NetworkConstants.UrlBase + "api/v1/cider/2",
                    new StringContent("{\"ServingSize\":33,\"ServingSizeUnits\":\"cl\"}"), "dana").Wait();
                // Saving a new ABV must keep the serving size that was set on the service, which
                // the saved page checks below.
                OpenCidery(app, "Raspberry Hopped Cider");
                Assert.Contains("EDIT CIDER", app.Session.Tap("EditIcon"));
                app.Session.Type("ABVEntry", "8.4");
                Assert.Contains("Success!", app.Session.Tap("SaveBtn"));
                var saved = app.Session.Answer("Ok");
                Assert.Contains("ABV: 8.4%", saved);
                Assert.Contains("33 cl serving", saved);
                app.Session.Tap("EditIcon");
                // PhotoOnlyBtn adds a photo through the same path prompt without changing other
                // fields.
                app.Session.Tap("PhotoOnlyBtn");
                app.Session.Answer("Choose from device");
                Assert.Contains("Your photo was uploaded.", app.Session.Answer(photo));
            }
        }

        [Fact]
        public void Job26_ReportDuplicateCider_MergesItIntoTheOtherOne()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // A new cider is added only to be merged. Tell us lists the cidery's other ciders,
                // choosing one asks for confirmation, and Save merges it.
                OpenCidery(app, "Schilling Cider");
                app.Session.Tap("Add Missing Cider");
                app.Session.Type("NameEntry", "J7 Oak");
                app.Session.Tap("SaveBtn");
                app.Session.Answer("Ok");
                app.Session.Wait("(CiderPage)");
                app.Session.Tap("EditIcon");
                Assert.Contains("FROM SCHILLING CIDER ONLY", app.Session.Tap("Tell us"));
                Assert.Contains("Are these the same cider?", app.Session.Tap("Oak Aged Cider"));
                Assert.Contains("J7 Oak was merged into Oak Aged Cider.", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                // After a refresh, search shows only the cider it was merged into.
                var search = SearchAfterRefresh(app, "oak");
                Assert.Contains("Oak Aged Cider", search);
                Assert.DoesNotContain("J7 Oak", search);
            }
        }

        [Fact]
        public void Job27_CideryPage_ShowsPlaceLinksCidersAndActivity_AndFiltersItsCiders()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                var page = OpenCidery(app, "Schilling Cider");
                Assert.Contains("Seattle, WA, US", page);
                Assert.Contains("http://schillingcider.com/", page);
                Assert.Contains("Gold | by Schilling Cider", page);
                Assert.Contains("Dana was the first to rate", page);
                // The cidery's cider filter is an unnamed search bar found by its placeholder, and
                // typing an empty string restores the full list.
                string searchBar = Line(page, "(Search Ciders)");
                var filtered = app.Session.Type(searchBar, "gol");
                Assert.Contains("Gold | by Schilling Cider", filtered);
                Assert.DoesNotContain("Oak Aged Cider |", filtered);
                Assert.Contains("Oak Aged Cider |", app.Session.Type(searchBar, ""));
                Assert.Contains("(CiderPage)", app.Session.Tap("Gold | by Schilling Cider"));
            }
        }

        [Fact]
        public void Job28_LikeFollowAndOpenTheCiderysLinksAndTastingRoom()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCidery(app, "Schilling Cider");
                // Like and Follow each toggle, and each tap moves the shown count by one.
                Assert.Contains("1  Likes", app.Session.Tap("LikeLayout"));
                Assert.Contains("1  Following", app.Session.Tap("FollowLayout"));
                Assert.Contains("0  Following", app.Session.Tap("FollowLayout"));
                // after the ciders list's pull to refresh the counts still go back and forth by one
                app.Session.Tap("tap to pull to refresh");
                // Likes stood at 1 before the refresh, so this tap takes it to 0 and the next one
                // back to 1.
                Assert.Contains("0  Likes", app.Session.Tap("LikeLayout"));
                Assert.Contains("1  Likes", app.Session.Tap("LikeLayout"));
                app.Session.Tap("FollowLayout");
                Assert.Contains("0  Following", app.Session.Tap("FollowLayout"));
                // Links are not opened; they appear among the printed lines with an "[open]"
                // prefix.
                app.Session.Tap("TwitterImg");
                app.Session.Tap("WebsiteLbl");
                Assert.Contains("[open] https://twitter.com/SchillingCider", app.Session.Printed);
                Assert.Contains("[open] http://schillingcider.com/", app.Session.Printed);
                // Tab 5 followed by Back leaves the session on the search side before the second
                // cidery is opened.
                app.Session.Tab(5);
                app.Session.Back();
                OpenCidery(app, "Tieton Cider Works");
                // The tasting room tap shows a page naming it, and the menu button opens a web
                // view page.
                Assert.Contains("Tasting room for Tieton Cider Works", app.Session.Tap("TastingRoomLoc"));
                app.Session.Back();
                Assert.Contains("(WebViewPage)", app.Session.Tap("MenuBtn"));
            }
        }

        [Fact]
        public void Job29_AddCidery_ChecksTheName_ThenOpensTheNewCiderysPage()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tab(5);
                app.Session.Type("SearchBar", "orchard");
                // Saving with no name is refused, and so is an existing cidery's name. A new name
                // with a state and city then saves.
                string name = Line(app.Session.Tap("AddCideryBtn"), "(Enter cidery name)");
                Assert.Contains("You must enter a cidery name", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Type(name, "Schilling Cider");
                Assert.Contains("There is already a cidery listed with that name.", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Type(name, "J7 Orchard");
                app.Session.Pick("Unknown", "Oregon");
                app.Session.Type("6", "Hood River");
                app.Session.Tap("SaveBtn");
                app.Session.Answer("Ok");
                var page = app.Session.Wait("(CideryDetailsPage)");
                Assert.Contains("CideryName: J7 Orchard", page);
                Assert.Contains("Hood River, OR, US", page);
            }
        }

        [Fact]
        public void Job30_EditCidery_PlaceAndWhereItShips()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCidery(app, "Tieton Cider Works");
                var form = app.Session.Tap("EditIcon");
                Assert.Contains("EDIT CIDERY", form);
                // These fixed line numbers follow the form's layout: name, city, state, the ships
                // box, the shop link, then the states list at 20 and the countries list at 18. A
                // change to the form's layout breaks these steps.
                app.Session.Type("2", "Tieton Cider Co");
                app.Session.Type("8", "Tieton");
                app.Session.Pick("10", "Washington");
                app.Session.Toggle("CideryShipsCheckBox");
                app.Session.Type("16", "https://tietonciderworks.example/shop");
                app.Session.Tap("20");
                app.Session.Tap("OR");
                Assert.Contains("(OR currently selected)", app.Session.Tap("Done"));
                app.Session.Tap("18");
                app.Session.Tap("France");
                Assert.Contains("(France currently selected)", app.Session.Tap("Done"));
                Assert.Contains("Changes saved!", app.Session.Tap("SaveBtn"));
                var page = app.Session.Answer("Ok");
                Assert.Contains("Tieton, WA, US", page);
                // One ticked state gives the count text, and the ticked country shows by name.
                Assert.Contains("Ships to 1 US States...", page);
                Assert.Contains("France", page);
                app.Session.Tap("ShippingBusinessUrl");
                Assert.Contains("[open] https://tietonciderworks.example/shop", app.Session.Printed);
                // After a refresh, the cidery's ciders show under its new name in search.
                Assert.Contains("Blossom Nectar | by Tieton Cider Co |", SearchAfterRefresh(app, "tieton"));
            }
        }

        [Fact]
        public void Job31_MergeDuplicateCidery_LeavesOnlyTheOtherOne()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                AddCidery(app, "J7 Schilling Twin");
                app.Session.Tap("EditIcon");
                app.Session.Tap("Tell us");
                // The merge search leaves out the cidery being merged, so only the other one can
                // be chosen.
                Assert.DoesNotContain("J7 Schilling Twin", app.Session.Type("SearchBar", "schilling"));
                Assert.Contains("Are these the same cidery?", app.Session.Tap("Schilling Cider"));
                Assert.Contains("J7 Schilling Twin was merged into Schilling Cider.", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                var search = SearchAfterRefresh(app, "schilling");
                Assert.Contains("Schilling Cider |", search);
                Assert.DoesNotContain("J7 Schilling Twin", search);
            }
        }

        // The edit model sends only what changed: nothing for an untouched form, then the name, and the ships-to sets
        // once a state is ticked; a bad ceased-production year is refused.
        [Fact]
        public async Task EditCideryModel_SendsOnlyTheChanges()
        {
            // Start returns the repository. Cidery 3's details are loaded and then used to build
            // the view model the edit model is compared against.
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                var cidery = await repo.GetCidery(3);
                var details = await cidery.GetDetailsAsync("test");
                var vm = new EditCideryViewModel(repo, details, cidery, cidery.CountryId, false);
                var model = new EditCideryModel();
                // With every value equal to the view model's, the call returns null, sets no Edit
                // flag and leaves CountryId null.
                Assert.Null(await Cidery.TryInitializeEditModel(model, vm.CideryName, vm.CideryCity, "WA", cidery.CountryId, vm.CideryURL, false, 0, null, vm, cidery));
                Assert.False(model.EditName || model.EditCity || model.EditState || model.EditURL || model.EditOperatingStatus || model.EditShippingInfo);
                Assert.Null(model.CountryId);

                // Ticking a state in the view model's list and changing the name marks both name
                // and shipping as changed and puts that state in ShipToState. The untouched city
                // and link stay unmarked.
                vm.AllUSStatesList.First(s => s.Abbrev == "OR").Ships = true;
                model = new EditCideryModel();
                Assert.Null(await Cidery.TryInitializeEditModel(model, "Schilling Cider House", vm.CideryCity, "WA", cidery.CountryId, vm.CideryURL, false, 0, null, vm, cidery));
                Assert.True(model.EditName && model.EditShippingInfo && model.CanShip);
                Assert.Equal("Schilling Cider House", model.Name);
                Assert.Contains("OR", model.ShipToState);
                Assert.False(model.EditCity || model.EditURL);

                // Passing true, 3 and the year text "soon" returns this message instead of null.
                Assert.Equal("Please enter a valid ceased production year",
                    await Cidery.TryInitializeEditModel(new EditCideryModel(), vm.CideryName, vm.CideryCity, "WA", cidery.CountryId, vm.CideryURL, true, 3, "soon", vm, cidery));
            }
        }
    }
}
