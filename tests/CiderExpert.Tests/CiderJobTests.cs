/*
 * End-to-end tests that drive the logged-in console app through its session object and assert on
 * the screen text each step returns. Steps switch tabs by number, tap a label or a bracketed line
 * number, type into entries, pick, slide, toggle and answer alerts. The helpers at the top find
 * those targets. OpenCider reaches a cider page through the search tab, and Nth turns a text match
 * into the line number the session accepts. Rate and RateCider tap a star relative to the rating
 * bar's line, RefreshCiderList reloads lists after a change, and WaitFor polls for screens that
 * update after a step returns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 10-18 and 20-24 (JOBS.md): Cider Home, the searches, the cider lists, the cider page, rating, check-in,
    // reviews, likes, Boozemarks, recommendation feedback, the personal menu and cider photos, run as a user runs them
    // on the console platform against the service stand-in (a fresh state for each test's ConsoleApp); each test rates
    // the ciders it looks at itself and checks orders and contents relative to them.
    public class CiderJobTests
    {
        // Searches the cider by name on the Search tab and opens its page.
        internal static string OpenCider(ConsoleApp app, string name)
        {
            // Tab 5 is the search tab. The bar's text narrows the results, and the tap then
            // targets text made of the name followed by " | by". That is how cider rows show in
            // search, so a cidery with the same name is not opened.
            app.Session.Tab(5);
            app.Session.Type("SearchBar", name);
            app.Session.Tap(name + " | by");
            // The tap's own screen is not returned. The test instead waits for the cider page's
            // marker, so callers get the page after it has loaded.
            return app.Session.Wait("(CiderPage)");
        }

        // The number of the n-th line (from 1) showing the text, after the line showing `after` when given.
        static string Nth(string screen, string text, int n, string after = null)
        {
            var lines = screen.Split('\n').SkipWhile(l => after != null && !l.Contains(after)).Where(l => l.Contains(text));
            // ElementAt throws when fewer than n lines match, which fails the test at this point.
            // The regex takes the first bracketed number on the line, so a line like "[37] item:
            // ..." gives "37". A line with no brackets gives an empty string.
            return Regex.Match(lines.ElementAt(n - 1), @"\[(\d+)\]").Groups[1].Value;
        }

        // Taps the n-th star of the user's rating bar on the cider page.
        static string Rate(ConsoleApp app, int stars)
        {
            // The bar's line is tapped first, and the bar is then found again on the screen that
            // tap returned. The star is taken as that many lines below the bar, so with the bar at
            // [40] a three-star rating taps "43".
            var screen = app.Session.Tap(Nth(app.Session.Show(), "clearratingbar.png", 1));
            return app.Session.Tap((int.Parse(Nth(screen, "clearratingbar.png", 1)) + stars).ToString());
        }

        /// <summary>
        /// Rates the cider and goes back one step, leaving the user one page above the cider page.
        /// It returns the screen from the star tap, not from the Back.
        /// </summary>
        static string RateCider(ConsoleApp app, string name, int stars)
        {
            OpenCider(app, name);
            var screen = Rate(app, stars);
            app.Session.Back();
            return screen;
        }

        // Reloads the cider list (and the lists it carries) from the service: the Search tab's Refresh.
        static void RefreshCiderList(ConsoleApp app)
        {
            // Tests that rate or send feedback call this before opening a list page, so the list
            // reflects the change. It ends on tab 1, where the home tiles are.
            app.Session.Tab(5);
            app.Session.Tap("Refresh");
            app.Session.Tab(1);
        }

        static string WaitFor(ConsoleApp app, Func<string, bool> check)
        {
            var screen = app.Session.Show();
            // Polls up to 100 times, 100 ms apart, so roughly 10 s. It returns the last screen
            // even if the check never held, so the caller's assert reports the failure.
            for (int i = 0; i < 100 && !check(screen); i++)
            {
                Thread.Sleep(100);
                screen = app.Session.Show();
            }
            return screen;
        }

        [Fact]
        public void Job10_CiderHome_TilesOpenWhatTheyName()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // Each pair is a home tile and the header its page must show. Back must land on
                // the home page again, or the next tile's tap would miss.
                foreach (var (tile, header) in new[] { ("Top Rated Ciders", "TOP RATED"), ("Boozemarks", "BOOZEMARKS"), ("Personal Cider Menu", "MY PERSONAL MENU"),
                    ("Recommended for Me", "RECOMMENDED FOR ME"), ("Drunk List", "DRUNK LIST"), ("Find a Cider Spot", "CIDER SPOT"), ("Order Cider", "FIND CIDERIES OR RETAILERS THAT SHIP") })
                {
                    Assert.Contains(header, app.Session.Tap(tile));
                    Assert.Contains("(CiderHomePage)", app.Session.Back());
                }
                // The taste search is expected to show tab 5's entry with its star mark and to
                // start with no taste preference.
                var search = app.Session.Tap("Search by Taste Properties");
                Assert.Contains("5 NAVMagnify*", search);
                Assert.Contains("tasteRatingLabel: No preference", search);
            }
        }

        [Fact]
        public void Job11_SearchByName_FiltersCidersAndCideriesAndOpensThem()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tab(5);
                // One term matches both cideries and ciders. A cidery shows as "item: Name", and a
                // cider shows as "item: Name | by Cidery".
                var all = app.Session.Type("SearchBar", "Cider");
                Assert.Contains("item: Tieton Cider Works", all);
                Assert.Contains("item: Blossom Nectar | by Tieton Cider Works", all);
                // Both words of a two-word search must match, across the cider's name and its
                // cidery's name. The pear cider therefore stays and another cider of the same
                // cidery drops out.
                var perry = app.Session.Type("SearchBar", "perry tieton");
                Assert.Contains("item: Precipice Perry Pear Cider", perry);
                Assert.DoesNotContain("Blossom Nectar", perry);
                // A term that matches nothing gives an empty list rather than the full one.
                Assert.Contains("list listView: 0 items", app.Session.Type("SearchBar", "zzzq"));
                app.Session.Type("SearchBar", "Tieton");
                // Cidery rows end with a country code, which lets this tap pick the cidery over
                // its ciders.
                Assert.Contains("(CideryDetailsPage)", app.Session.Tap("Tieton Cider Works | US"));
                app.Session.Back();
                app.Session.Type("SearchBar", "perry");
                app.Session.Tap("Precipice Perry Pear Cider");
                Assert.Contains("label CiderName: Precipice Perry Pear Cider", app.Session.Wait("(CiderPage)"));
            }
        }

        [Fact]
        public void Job12_SearchByTaste_BuildsTheQueryFromPickersAndSliders()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                var screen = app.Session.Tap("Search by Taste Properties");
                app.Session.Pick("CountryPicker", "United States");
                // A country alone is refused, and the alert must be answered before the form can
                // be used again.
                Assert.Contains("choose at least one taste option", app.Session.Tap("SearchBtn"));
                app.Session.Answer("Ok");
                // The slider is looked up again from a fresh screen each time, as the first slider
                // line below the Sweetness label. A number read from an older screen could point
                // at another line.
                Func<string> slider = () => Nth(app.Session.Show(), "slider", 1, "Sweetness");
                // Position 1 reads Dry, and position 3 gives the sweeter results below. Position 0
                // sets no taste, as the refusal after the later reset shows.
                Assert.Contains("tasteRatingLabel: Dry", app.Session.Slide(slider(), 1));
                var dry = app.Session.Tap("SearchBtn");
                Assert.Contains("Precipice Perry Pear Cider", dry);
                Assert.DoesNotContain("item: Gold", dry);
                app.Session.Slide(slider(), 3);
                var sweet = app.Session.Tap("SearchBtn");
                Assert.Contains("item: Gold", sweet);
                Assert.DoesNotContain("Precipice Perry Pear Cider", sweet);
                app.Session.Slide(slider(), 0);
                // The second picker sets an apple or pear kind. The refusal that follows shows
                // that the kind alone does not count as a taste option, so the slider is set to 1
                // again.
                app.Session.Pick(Nth(app.Session.Show(), "picker", 2), "Pear Common/Draft");
                Assert.Contains("choose at least one taste option", app.Session.Tap("SearchBtn"));
                app.Session.Answer("Ok");
                app.Session.Slide(slider(), 1);
                var pear = app.Session.Tap("SearchBtn");
                Assert.Contains("item: Precipice Perry Pear Cider", pear);
                // A kind the pear cider lacks removes it even with the same sweetness. No
                // preference then clears the kind before the last search at position 3.
                app.Session.Pick(Nth(app.Session.Show(), "picker", 2), "Apple: Common/Draft");
                Assert.DoesNotContain("Precipice Perry Pear Cider", app.Session.Tap("SearchBtn"));
                app.Session.Pick(Nth(app.Session.Show(), "picker", 2), "No preference");
                app.Session.Slide(slider(), 3);
                app.Session.Tap("SearchBtn");
                Assert.Contains("(CiderPage)", app.Session.Tap("Gold | by"));
            }
        }

        [Fact]
        public void Job13_CiderLists_TopRatedByCategoryAndRecommended()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // A five-star rating plus a refresh should put the cider in Top Rated under its
                // category. The last asserts check that a cider the user rated is not offered in
                // Recommended.
                RateCider(app, "Blossom Nectar", 5);
                RefreshCiderList(app);
                var top = app.Session.Tap("Top Rated Ciders");
                Assert.Contains("Apple: Common/Draft", top);
                // The first picker on the Top Rated page chooses the category, and the list then
                // keeps only ciders of that category.
                var category = app.Session.Pick(Nth(top, "picker", 1), "Apple: Common/Draft");
                Assert.Contains("item: Blossom Nectar", category);
                Assert.DoesNotContain("item: Gold", category);
                Assert.Contains("label CiderName: Blossom Nectar", app.Session.Tap("Blossom Nectar | by"));
                app.Session.Back();
                // The first Back leaves the cider page for Top Rated, and the second returns to
                // the home page.
                app.Session.Back();
                var recommended = app.Session.Tap("Recommended for Me");
                Assert.Contains("item: Homestead Semisweet Cider", recommended);
                Assert.DoesNotContain("item: Blossom Nectar", recommended);
            }
        }

        [Fact]
        public void Job14_DrunkList_SortsByNameOrRatingAndFilters()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // Two ciders get different stars so that name order and rating order disagree. By
                // name the lower-rated one comes first, and by rating the five-star one does.
                RateCider(app, "Raspberry Hopped Cider", 5);
                RateCider(app, "Precipice Perry Pear Cider", 2);
                app.Session.Tab(1);
                var byName = app.Session.Tap("Drunk List");
                Assert.True(byName.IndexOf("item: Precipice") < byName.IndexOf("item: Raspberry"));
                var byRating = app.Session.Tap("SortByRatingLbl");
                Assert.True(byRating.IndexOf("item: Raspberry") < byRating.IndexOf("item: Precipice"));
                Assert.Contains("item: Raspberry Hopped Cider | by Eaglemount Wine & Cider | ★★★★★ | Your Rating", byRating);
                // The Drunk List's filter bar has no name, so it is reached by its line number on
                // the sorted screen.
                var filtered = app.Session.Type(Nth(byRating, "searchbar", 1), "Rasp");
                Assert.Contains("item: Raspberry", filtered);
                Assert.DoesNotContain("item: Precipice", filtered);
                Assert.Contains("(CiderPage)", app.Session.Tap("Raspberry Hopped Cider | by"));
                // Tapping the bar clears the user's rating. The page shows this only later, hence
                // WaitFor. Once unrated, the cider is gone from the Drunk List.
                app.Session.Tap("clearratingbar.png");
                Assert.Contains("You haven't rated this Cider", WaitFor(app, s => s.Contains("You haven't rated")));
                app.Session.Back();
                app.Session.Back();
                Assert.DoesNotContain("item: Raspberry", app.Session.Tap("Drunk List"));
            }
        }

        [Fact]
        public void Job15_CiderPage_DetailsDescriptionTableAndReviews()
        {
            // Logged in as the second user, the test follows the first user from tab 3. The cider
            // page can then show a group of ratings by people followed.
            using (var app = ConsoleApp.LoggedIn("fan"))
            {
                app.Session.Tab(3);
                app.Session.Wait("Dana |");
                app.Session.Tap("LabelFoll");
                app.Session.Type("AddUser_Entry", "Dana");
                app.Session.Tap("InviteIcon.png");
                app.Session.Answer("Ok");
                var page = OpenCider(app, "Gold");
                // The group header, a five-star row and the rater with their count must sit on
                // consecutive lines.
                Assert.Matches(@"group: Ratings by people you follow\n\s*\[\d+\] item: ★★★★★\n\s*\[\d+\] tap: Dana \(42\)", page);
                Assert.Contains("tap: Schilling Cider, Seattle, WA, US", page);
                Assert.Contains("label: ABV: 5.5%", page);
                Assert.Contains("group: Reviews", page);
                Assert.Contains("Good! | ", page);
                // The cidery's taste table stays hidden until See More Information and is hidden
                // again by See Less Information.
                Assert.DoesNotContain("Sweetness rated by cidery", page);
                var table = app.Session.Tap("See More Information");
                Assert.Contains("label: Sweetness rated by cidery", table);
                Assert.Contains("label: Apple: Cyser", table);
                Assert.DoesNotContain("Sweetness rated by cidery", app.Session.Tap("See Less Information"));
                // Tapping the rater opens their profile with their place, and Back returns to the
                // cider page.
                Assert.Contains("label: Seattle, WA, United States", app.Session.Tap("Dana (42)"));
                app.Session.Back();
                Assert.Contains("(CideryDetailsPage)", app.Session.Tap("Schilling Cider, Seattle, WA, US"));
            }
        }

        [Fact]
        public void Job16_Rate_StarsTasteSlidersAndQuickRate()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCider(app, "Oak Aged Cider");
                // Once rated, the page offers an update and shows the date of the rating.
                var rated = Rate(app, 3);
                Assert.Contains("Update Your Rating", rated);
                Assert.Contains("You rated on", rated);
                // Tapping the Rate box enters rate mode. A Done button and a ticked Quick Rate box
                // appear, and the Tartness row is hidden until Quick Rate is unticked.
                var rateMode = app.Session.Tap("☐︎ Rate");
                Assert.Contains("DoneRateBtn", rateMode);
                Assert.Contains("☑︎ Quick Rate", rateMode);
                Assert.DoesNotContain("tap: Tartness", rateMode);
                // The slider used is the second one below the Sweetness row. Its label updates
                // only later, so WaitFor polls for the new value.
                var slid = app.Session.Slide(Nth(rateMode, "slider", 2, "tap: Sweetness"), 4);
                Assert.Contains("label: Sweetness: 4", WaitFor(app, s => s.Contains("Sweetness: 4")));
                Assert.Contains("tap: Tartness", app.Session.Tap("☑︎ Quick Rate"));
                // Quick Rate is ticked again before Done, and Done leaves rate mode.
                app.Session.Tap("☐︎ Quick Rate");
                var done = app.Session.Tap("DoneRateBtn");
                Assert.Contains("☐︎ Rate", done);
                Assert.DoesNotContain("DoneRateBtn", done);
            }
        }

        [Fact]
        public void Job17_CheckIn_NearbyPlaceOrSearchByName()
        {
            // The position reaches the app through this environment variable. It is cleared in
            // finally, so a failing step does not leave it set for later tests in the process.
            Environment.SetEnvironmentVariable("CIDEREXPERT_POSITION", "47.6496,-122.3491");
            try
            {
                using (var app = ConsoleApp.LoggedIn())
                {
                    Thread.Sleep(2500); // the location tracker takes the position 2 s after the start
                    OpenCider(app, "Gold");
                    // With a position set, tapping the spot offers nearby places, and answering
                    // with one checks in there.
                    Assert.Contains("PCC Natural Markets", app.Session.Tap("CiderSpot"));
                    Assert.Contains("CiderSpot: Schilling Cider House", app.Session.Answer("Schilling Cider House"));
                    Rate(app, 4);
                    app.Session.Tap("AddOrEditReviewLabel");
                    app.Session.Type("Review", "Crisp.");
                    // The switch tags the new review with the current check-in place.
                    app.Session.Toggle("LocationForNewReviewSwitch");
                    app.Session.Tap("SubmitLabel");
                    Assert.Contains("Crisp. | ", app.Session.Answer("Ok"));
                    app.Session.Tap("CiderSpot");
                    // A second tap on the spot offers to check out, and Yes clears the spot. A
                    // third tap with "Somewhere else" opens a search by name instead.
                    Assert.Contains("CiderSpot: Tap to check in", app.Session.Answer("Yes"));
                    app.Session.Tap("CiderSpot");
                    Assert.Contains("(LocationSearchPage)", app.Session.Answer("Somewhere else"));
                    app.Session.Type("NameEntry", "PCC");
                    app.Session.Tap("SearchBtn");
                    app.Session.Wait("PCC Natural Markets |");
                    Assert.Contains("CiderSpot: PCC Natural Markets", app.Session.Tap("PCC Natural Markets |"));
                    // the review moves to the new check-in when that option is ticked over the kept place
                    app.Session.Toggle(Nth(app.Session.Tap("AddOrEditReviewLabel"), "switch", 1, "Keep review tagged at Schilling Cider House"));
                    // The review's line should now end with the new place after its date part.
                    app.Session.Tap("SubmitLabel");
                    Assert.Matches(@"Crisp\. \| .* \| Found at PCC Natural Markets", app.Session.Answer("Ok"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CIDEREXPERT_POSITION", null);
            }
        }

        [Fact]
        public void Job18_Review_WriteEditDelete()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCider(app, "Raspberry Hopped Cider");
                Rate(app, 4);
                app.Session.Tap("AddOrEditReviewLabel");
                // An empty review is refused with an alert before anything is sent.
                Assert.Contains("You did not enter a review", app.Session.Tap("SubmitLabel"));
                app.Session.Answer("Ok");
                app.Session.Tap("AddOrEditReviewLabel");
                app.Session.Type("Review", "Hoppy and tart.");
                Assert.Contains("Your review has been sent", app.Session.Tap("SubmitLabel"));
                // The review row shows the user's stars, four full and one empty, before the text.
                Assert.Contains("★★★★☆ | Hoppy and tart.", app.Session.Answer("Ok"));
                app.Session.Tap("AddOrEditReviewLabel");
                // Typing again replaces the text, so the edited row must not keep the old words.
                app.Session.Type("Review", "Hoppy, tart and bright.");
                app.Session.Tap("SubmitLabel");
                var edited = app.Session.Answer("Ok");
                Assert.Contains("Hoppy, tart and bright.", edited);
                Assert.DoesNotContain("Hoppy and tart.", edited);
                app.Session.Tap("AddOrEditReviewLabel");
                // Delete first asks for confirmation, and the review goes only once "Delete it" is
                // answered.
                Assert.Contains("There is no undo", app.Session.Tap("DeleteLabel"));
                Assert.DoesNotContain("Hoppy, tart and bright.", app.Session.Answer("Delete it"));
            }
        }

        [Fact]
        public void Job20_LikeAReview_AndTakeTheLikeBack()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                var page = OpenCider(app, "Gold");
                // Every review row has a like button, so the first LikeBtn line at or below that
                // review's line is the one taken.
                string like = Nth(page, "LikeBtn", 1, "Good! |");
                // The button's image shows the state: the full image after a like, and the plain
                // one after a second tap takes the like back. The count row accepts either Like or
                // Likes.
                Assert.Contains("LikeBtn: thumbs4full.png", app.Session.Tap(like));
                Assert.Matches(@"item: \d+ Likes? \| ★+☆* \| Good!", app.Session.Show());
                Assert.Contains("LikeBtn: thumbs4.png", app.Session.Tap(Nth(app.Session.Show(), "LikeBtn", 1, "Good! |")));
            }
        }

        [Fact]
        public void Job21_Boozemark_AddsToAndRemovesFromTheBoozemarksList()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCider(app, "Precipice Perry Pear Cider");
                // The tap switches the bookmark image, and the info toast appears among the
                // session's printed lines.
                Assert.Contains("Boozemark: boozemarkFilled.png", app.Session.Tap("Boozemark"));
                Assert.Contains("Toast (Info): Boozemark added", string.Join("\n", app.Session.Printed));
                app.Session.Back();
                app.Session.Tab(1);
                Assert.Contains("item: Precipice Perry Pear Cider", app.Session.Tap("Boozemarks"));
                app.Session.Back();
                OpenCider(app, "Precipice Perry Pear Cider");
                // A second tap on the same cider removes the bookmark, so the home tile's list no
                // longer shows it.
                Assert.Contains("Boozemark: boozemark.png", app.Session.Tap("Boozemark"));
                app.Session.Back();
                app.Session.Tab(1);
                Assert.DoesNotContain("Precipice Perry Pear Cider", app.Session.Tap("Boozemarks"));
            }
        }

        [Fact]
        public void Job22_RecommendationFeedback_TakesTheCiderOffTheRecommendations()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // A five-star rating plus a refresh brings a related cider into Recommended. The
                // feedback sent from that cider's page must take it off again after another
                // refresh.
                RateCider(app, "Gold", 5);
                RefreshCiderList(app);
                Assert.Contains("item: Cyser", app.Session.Tap("Recommended for Me"));
                app.Session.Back();
                OpenCider(app, "Cyser");
                // Tapping the recommendation line asks for feedback with choices, one of which is
                // answered next.
                Assert.Contains("Doesn't sound good", app.Session.Tap("CE recommends this cider for you"));
                Assert.Contains("Feedback sent", app.Session.Answer("Doesn't sound good"));
                app.Session.Answer("Ok");
                app.Session.Back();
                RefreshCiderList(app);
                Assert.DoesNotContain("item: Cyser", app.Session.Tap("Recommended for Me"));
            }
        }

        [Fact]
        public void Job23_PersonalMenu_AddFromSearchAndRemove()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tab(5);
                var found = app.Session.Type("SearchBar", "Cyser");
                // Search rows carry their actions as separate lines, and the first add action on
                // the screen is used.
                app.Session.Tap(Nth(found, "action: Add to Personal Menu", 1));
                app.Session.Tab(1);
                var menu = app.Session.Tap("Personal Cider Menu");
                Assert.Contains("item: Cyser", menu);
                // The remove action is taken at or below the cider's row, so the right menu entry
                // is removed.
                var removed = app.Session.Tap(Nth(menu, "action: Remove from Personal Menu", 1, "item: Cyser"));
                Assert.DoesNotContain("item: Cyser", removed);
            }
        }

        [Fact]
        public void Job24_CiderPhotos_AddTwoAndSetTheDefault()
        {
            // The device picker needs a real file, so the JPEG bytes are written to a temp file
            // that is deleted at the end.
            string photo = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(photo, TinyJpeg);
            using (var app = ConsoleApp.LoggedIn())
            {
                OpenCider(app, "Blossom Nectar");
                app.Session.Tap("CiderPicture");
                app.Session.Tap("Add Photo");
                app.Session.Answer("Choose from device");
                // A path that does not exist is refused with a message, and that alert is answered
                // before the loop.
                Assert.Contains("There is no photo at", app.Session.Answer(photo + ".missing"));
                app.Session.Answer("Ok");
                // Each source goes through the same path prompt. After the upload alert, Ok leaves
                // the page and CiderPicture reopens the gallery, so the gallery holds at least the
                // two photos just added.
                foreach (var source in new[] { "Choose from device", "Use Camera" })
                {
                    app.Session.Tap("Add Photo");
                    app.Session.Answer(source);
                    Assert.Contains("Your photo was uploaded", app.Session.Answer(photo));
                    app.Session.Answer("Ok");
                    app.Session.Tap("Ok");
                    app.Session.Tap("CiderPicture");
                }
                var gallery = app.Session.Show();
                // The photo count is read from the gallery's list line. Sliding the list to
                // position count moves to its last photo, and Set default makes that photo the
                // cider's picture.
                int count = int.Parse(Regex.Match(gallery, @"\] list: (\d+) items").Groups[1].Value);
                Assert.True(count >= 2);
                app.Session.Slide(Nth(gallery, "list:", 1), count);
                var page = app.Session.Tap("Set default");
                Assert.Contains("(CiderPage)", page);
                // The picture link must contain the count in three digits after a 1, so a count of
                // 2 gives "1002-".
                Assert.Matches(@"CiderPicture: https://images\.tastingnotes\.example/cider/1/1" + count.ToString("000") + "-", page);
            }
            System.IO.File.Delete(photo);
        }

        // The start of a 32x16 JPEG: its JFIF header and the frame that gives its size.
        static readonly byte[] TinyJpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00, 0x01, 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00,
            0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x10, 0x00, 0x20, 0x01, 0x01, 0x11, 0x00, 0xFF, 0xD9 };
    }
}
