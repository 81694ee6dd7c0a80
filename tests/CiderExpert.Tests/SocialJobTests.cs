/*
 * Exercises the social pages in two ways. The Job tests drive the app through Session: tab 2 is
 * the activity feed, tab 3 the leaderboard and tab 4 the user's profile. They check the screen
 * text and the lines the console platform printed, polling with WaitFor or a loop wherever the app
 * loads in the background. The tests after them call the repository from DataLayer directly, or a
 * CurrentUserReviewUpVoteManager on its own, to pin down the feed paging, follow-by-name and
 * up-vote rules those pages rest on. A list on screen is found by the numeric id in front of
 * "list:" and sized with ListCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using Newtonsoft.Json;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 39-44 (JOBS.md): the activity feed, the leaderboard, profiles, badges and notifications, run as a user runs
    // them on the console platform against the service stand-in. The fake's other users: Dana (42, a review of Gold, a
    // blog), Alex (17), Sam (8); their older check-ins go beyond the feed's first page of 100; the messages to the
    // user name Gold, Schilling Cider and Schilling Cider House, and a welcome names nothing.
    public class SocialJobTests
    {
        // Shows the screen again until it passes the check (the app answers from the service in the background).
        static string WaitFor(ConsoleApp app, Func<string, bool> check)
        {
            // Polls at most 100 times, 100 ms apart, which is about 10 seconds. The last screen is
            // returned even if the check never passed, so the caller's assertion fails on it.
            var screen = app.Session.Show();
            for (int i = 0; i < 100 && !check(screen); i++)
            {
                Thread.Sleep(100);
                screen = app.Session.Show();
            }
            return screen;
        }

        /// <summary>
        /// Reads the item count of the first list on the screen; a screen without a list leaves the
        /// group empty, and int.Parse throws.
        /// </summary>
        static int ListCount(string screen) => int.Parse(Regex.Match(screen, @"\] list: (\d+) items").Groups[1].Value);

        // Whether the service has the user's badges as seen (asked over HTTP, in turn with the app's requests)
        static bool BadgesSeenByService(string user)
        {
            // Uses a separate client rather than the app's, with the user name as the bearer token
            // the service accepts.
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", user);
                var info = JsonConvert.DeserializeObject<TokenVerificationInfoModel>(http.GetStringAsync(NetworkConstants.urlCurrentUserInfo).Result);
                // All is true for an empty badge list, so a user without badges counts as seen.
                return info.PublicProfile.Badges.All(b => b.HasBeenNotified);
            }
        }

        [Fact]
        public void Job39_ActivityFeed_LoadsEarlierFiltersAndOpensWhatAnEntryNames()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tab(2);
                var feed = app.Session.Wait("list: 100 items");
                Assert.Contains("Dana was the first to rate", feed);
                // Slides the feed list, found by its numeric id, to entry 100 at its end, after
                // which earlier entries are expected to load.
                app.Session.Slide(Regex.Match(feed, @"\[(\d+)\] list: ").Groups[1].Value, 100);
                // Earlier entries arrive in the background, so the count is polled until it passes
                // 100.
                Assert.True(ListCount(WaitFor(app, s => ListCount(s) > 100)) > 100);

                // no other user is followed: their check-ins leave (the user's own entries stay)
                var following = app.Session.Tap("FollowingBtn");
                // Other users' check-ins leave, so the list drops below 100.
                Assert.DoesNotContain(" checked in", following);
                Assert.True(ListCount(following) < 100);
                app.Session.Tap("PublicBtn");
                // Each part of an entry opens its own page: the user, the place, the top-rated
                // list and the review's cider. Back returns to the feed each time.
                app.Session.Tap("Alex (17) checked in");
                app.Session.Wait("(UserPage)");
                Assert.Contains("Cidre from Normandy", app.Session.Tap("About"));
                app.Session.Back();
                Assert.Contains("PCC Natural Markets", app.Session.Tap("at PCC Natural Markets"));
                app.Session.Back();
                Assert.Contains("TOP RATED", app.Session.Tap("TopRatedIcon"));
                app.Session.Back();
                Assert.Contains("(CiderPage)", app.Session.Tap("Good!"));
                app.Session.Back();

                // Tapping the list itself pulls to refresh, and the feed goes back to its first
                // page.
                var list = Regex.Match(app.Session.Show(), @"\[(\d+)\] list: ").Groups[1].Value;
                app.Session.Tap(list);
                // Waits until refreshing is over and the count is back to 100.
                Assert.Equal(100, ListCount(WaitFor(app, s => !s.Contains("refreshing") && ListCount(s) == 100)));
                // the cider the fake adds on later fetches opens: its category 0 is the metadata's Unknown
                var testCider = app.Session.Tap("Test Cider");
                Assert.Contains("CiderName: Test Cider", testCider);
                Assert.DoesNotContain("-- alert", testCider);
            }
        }

        // The first fetch of the feed fails: a pull to refresh of the following list, with the feed still unreachable, ends.
        [Fact]
        public void Job39_ActivityFeed_UnreachableFeed_FollowingListStopsRefreshing()
        {
            using (var app = new ConsoleApp())
            {
                // Set before login so the feed's first fetch fails; only URLs that begin with the
                // recent-activity address are cut off.
                ConsoleApp.Service.Value.Unreachable = url => url.StartsWith(NetworkConstants.urlRecentActivity);
                app.LogIn("dana", "dana");
                app.Session.Tab(2);
                app.Session.Tap("FollowingBtn");
                // With the feed still cut off, the pull ends with an empty list that offers the
                // pull again.
                Assert.Contains("list: 0 items, tap to pull to refresh", app.Session.Tap("tap to pull to refresh"));
            }
        }

        [Fact]
        public void Job40_Leaderboard_FollowsByNameRefusesAnUnknownOneRemovesInvitesAndOpensAUser()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                app.Session.Tab(3);
                // The public board is ordered by score, with each row as name, badge count and
                // score; [\s\S]* lets the match run across lines.
                Assert.Matches(@"Dana \| 2 \| 42[\s\S]*Alex \| \d \| 17[\s\S]*Sam \| \d \| 8", app.Session.Wait("Sam |"));
                app.Session.Tap("LabelFoll");
                app.Session.Type("AddUser_Entry", "Nobody");
                // An unknown name is refused with an alert, which must be answered before the next
                // try.
                Assert.Contains("User not found", app.Session.Tap("InviteIcon.png"));
                app.Session.Answer("Ok");
                // The name is matched whatever its case, so a lower-case spelling still finds the
                // user.
                app.Session.Type("AddUser_Entry", "sam");
                Assert.Contains("sam added to your personal leader board!", app.Session.Tap("InviteIcon.png"));
                // Answering the alert returns the personal board, which now holds the added user
                // and not the other one.
                var following = app.Session.Answer("Ok");
                Assert.Contains("Sam | 1 | 8", following);
                Assert.DoesNotContain("Alex |", following);

                app.Session.Tab(2);
                app.Session.Wait("items");
                // The feed's following filter now shows the followed user's check-ins and not the
                // others'.
                var followedActivity = app.Session.Tap("FollowingBtn");
                Assert.Contains("Sam (8) checked in", followedActivity);
                Assert.DoesNotContain("Alex (17)", followedActivity);

                app.Session.Tab(3);
                // Remove User takes the followed user off the personal board.
                Assert.DoesNotContain("Sam |", app.Session.Tap("Remove User"));
                app.Session.Tap("Or tap here to email your friends!");
                // The console platform prints the invitation mail, whose link carries the invite
                // code.
                var mail = string.Join("\n", app.Session.Printed);
                Assert.Contains("Mail, subject \"Invitation to Join Cider Expert\"", mail);
                Assert.Contains("register?invite=DANA-1", mail);

                // Back on the public board, tapping a name opens that user's page.
                app.Session.Tap("LabelPub");
                app.Session.Tap("Alex");
                Assert.Contains("Score: 17", app.Session.Wait("(UserPage)"));
            }
        }

        [Fact]
        public void Job41_AnotherUsersProfile_FollowUnfollowReviewsDrunkListBadgesAboutBlog()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // the service's Dana, not the logged-in dana (text matching ignores case)
                app.Session.Tab(3);
                // Waits for the row before tapping it, since the board loads in the background.
                app.Session.Wait("Dana | 2 | 42");
                app.Session.Tap("Dana | 2 | 42");
                var profile = app.Session.Wait("Score: 42");
                Assert.Contains("Seattle, WA, United States", profile);
                Assert.Contains("Badges: 2", profile);
                // Follow turns into Unfollow, and the user then appears on the personal board.
                Assert.Contains("Unfollow", app.Session.Tap("Follow"));
                app.Session.Back();
                Assert.Contains("Dana | 2 | 42", app.Session.Tap("LabelFoll"));
                app.Session.Tap("Dana | 2 | 42");
                app.Session.Wait("(UserPage)");
                Assert.Contains("tap: Follow", app.Session.Tap("Unfollow"));

                // The reviews, about text, blog link, badges and drunk list each open from the
                // profile; the blog shows up as a printed "[open]" line.
                Assert.Contains("tap ReviewTextLabel: Good!", app.Session.Tap("Their Reviews"));
                var about = app.Session.Tap("About");
                Assert.Contains("Dry ciders from the Northwest.", about);
                app.Session.Tap("https://dana.example/blog");
                Assert.Contains("[open] https://dana.example/blog", app.Session.Printed);
                var badges = app.Session.Tap("Badges");
                Assert.Contains("Reviewer", badges);
                // Badges viewed on another user's profile show no NEW marker.
                Assert.DoesNotContain("NEW!", badges);
                app.Session.Tap("DoneBtn");
                var drunkList = app.Session.Tap("View Ratings");
                Assert.Contains("DRUNK LIST for Dana", drunkList);
                Assert.Contains("Raspberry Hopped Cider", drunkList);
            }
        }

        [Fact]
        public void Job42_MyProfile_MyCidersReviewsAboutAndRefresh()
        {
            using (var app = ConsoleApp.LoggedIn("nora"))
            {
                // A fresh user first rates and reviews one cider, so the profile has exactly one
                // review to show.
                CiderJobTests.OpenCider(app, "Gold");
                app.Session.Tap("ratingstarempty.png");
                app.Session.Tap("AddOrEditReviewLabel");
                app.Session.Type("Review", "Crisp.");
                app.Session.Tap("SubmitLabel");
                app.Session.Answer("Ok");

                var profile = app.Session.Tab(4);
                Assert.Contains("MY PROFILE", profile);
                // A new profile starts at score 0 with no location label.
                Assert.Contains("Score: 0", profile);
                Assert.DoesNotContain("LocLabel", profile);
                // Refresh reloads the profile so the new review shows.
                app.Session.Tap("Refresh");
                Assert.Contains("list: 1 items", app.Session.Tap("My Reviews"));
                app.Session.Tap("My Ciders");
                Assert.Contains("BOOZEMARKS", app.Session.Tap("Boozemarks"));
                // Back from Boozemarks shows My Ciders again, holding the one rated cider.
                Assert.Contains("list: 1 items", app.Session.Back());
                Assert.Contains("(CiderListPageWithSortingOption)", app.Session.Tap("Drunk List"));
                app.Session.Back();
                Assert.Contains("(CiderListPage)", app.Session.Tap("Recommended for me"));
                app.Session.Back();
                // The About page offers no blog entry for this profile.
                Assert.DoesNotContain("tap Blog", app.Session.Tap("About"));

                // the location shows once the profile has one
                app.Session.Tap("Settings");
                app.Session.Tap("Edit Profile");
                app.Session.Pick("StatePicker", "Oregon");
                app.Session.Type("CityEntry", "Portland");
                app.Session.Tap("SaveBtn");
                app.Session.Answer("Ok");
                app.Session.Back();
                // After Portland and Oregon are saved, a refresh shows the location as city, state
                // code and country.
                Assert.Contains("LocLabel: Portland, OR, United States", app.Session.Tap("Refresh"));
            }
        }

        [Fact]
        public void Job43_Badges_EarnedAndUnearned_SeenOnceViewed()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // the profile's badges are read once the cider list is ready: the page shows NEW when it next appears
                var profile = app.Session.Tab(4);
                // Runs up to 50 rounds, 100 ms apart, of leaving for tab 1 and coming back, until
                // the header shows NEW.
                for (int i = 0; i < 50 && !profile.Contains("Badges NEW!"); i++)
                {
                    Thread.Sleep(100);
                    app.Session.Tab(1);
                    profile = app.Session.Tab(4);
                }
                Assert.Contains("tap BadgeHeader: Badges NEW!", profile);
                var badges = app.Session.Tap("BadgeHeader");
                Assert.Contains("BADGES  NEW!", badges);
                Assert.Contains("label: Explorer", badges);
                Assert.Contains("label: NEW!", badges);
                // All three badge kinds are listed, earned or not, and fewer than three are at
                // level 1.
                Assert.Equal(3, Regex.Matches(badges, "label: (Explorer|Reviewer|Follower)").Count);
                Assert.True(Regex.Matches(badges, "Level 1").Count < 3);
                // Taps the last tappable element by its id; as an unearned badge, it answers with
                // an alert.
                Assert.Contains("You have not earned this yet", app.Session.Tap(Regex.Matches(badges, @"\[(\d+)\] tap: ").Last().Groups[1].Value));
                app.Session.Answer("Ok");

                // Closing the badge page marks the badges seen locally, so the header ends right
                // after "Badges" with no NEW.
                Assert.Contains("tap BadgeHeader: Badges\n", app.Session.Tap("DoneBtn"));
                // the app tells the service in the background (not awaited): the restart comes once the service has it
                for (int i = 0; i < 100 && !BadgesSeenByService("dana"); i++)
                    Thread.Sleep(100);
                // After the restart the flags come from the service, which by then has the badges
                // as seen, so NEW stays gone.
                app.Restart();
                app.Session.Wait("(CiderHomePage)");
                app.Session.Tab(4);
                Assert.DoesNotContain("NEW!", app.Session.Tap("BadgeHeader"));
            }
        }

        [Fact]
        public void Job44_Notifications_OpenTheirCiderCideryAndRetailer_SeenClearsTheTabBadge()
        {
            using (var app = ConsoleApp.LoggedIn())
            {
                // The profile tab's title carries a count in brackets, and once the notifications
                // are seen, no star follows NAVPerson.
                Assert.Contains("NAVPerson (", app.Session.Wait("NAVPerson ("));
                app.Session.Tab(4);
                var notifications = app.Session.Tap("NotificationsLbl");
                // Opening the list once marks the notifications seen, so on the way back the
                // header has no marker after "Notifications".
                Assert.Contains("tap NotificationsLbl: Notifications\n", app.Session.Back());
                app.Session.Tap("NotificationsLbl");
                // The screen read on the first opening still lists the entry with its cider and
                // cidery.
                Assert.Contains("item: Gold won a medal this week | Gold from Schilling Cider", notifications);
                // Each notification opens the page for what it names: a cider, a cidery or a
                // retailer location. The welcome names nothing and stays on the notifications
                // page.
                Assert.Contains("(CiderPage)", app.Session.Tap("Gold won a medal this week"));
                app.Session.Back();
                Assert.Contains("(CideryDetailsPage)", app.Session.Tap("Schilling Cider opened a new tap room"));
                app.Session.Back();
                Assert.Contains("(LocationDetailsPage)", app.Session.Tap("Cider week at Schilling Cider House"));
                app.Session.Back();
                Assert.Contains("(NotificationsPage)", app.Session.Tap("Welcome to Cider Expert!"));
                var profile = app.Session.Back();
                Assert.Contains("tap NotificationsLbl: Notifications\n", profile);
                Assert.DoesNotContain("NAVPerson* (", profile);
            }
        }

        // Rules the jobs rest on, through the data layer over the fake

        [Fact]
        public async Task ActivityFeed_AppendsEarlierEntriesOnce_InOrder()
        {
            // DataLayer is disposed at the end, and Start gives a repository over the service.
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                // The returned collection is kept, because later calls change it in place.
                var feed = await repo.GetRecentActivityFeed(false, false, false, false);
                Assert.Equal(100, feed.Count);
                var firstPage = feed.Select(a => a.Id).ToList();

                // With the second flag set, each call appends earlier entries to the same
                // collection.
                await repo.GetRecentActivityFeed(false, true, false, false);
                await repo.GetRecentActivityFeed(false, true, false, false);
                var ids = feed.Select(a => a.Id).ToList();
                Assert.True(ids.Count > 100);
                // The first page keeps its place at the front.
                Assert.Equal(firstPage, ids.Take(100));
                // Ids stay in descending order across the appended entries.
                Assert.Equal(ids.OrderByDescending(id => id), ids);
            }
        }

        [Fact]
        public async Task FollowByName_SetsThePersonalBoardAndTheFollowedFlags_UnknownNameRefused()
        {
            using (var layer = new DataLayer())
            {
                var repo = await layer.Start();
                var feed = await repo.GetRecentActivityFeed(false, false, false, false);
                // An unknown name gives null, not an empty board.
                Assert.Null(await repo.FollowOrUnfollowUserByNameAsync(true, "Nobody"));

                // A lower-case name finds the user, and the board returns that user's name as
                // stored.
                var personal = await repo.FollowOrUnfollowUserByNameAsync(true, "alex");
                Assert.Equal(new[] { "Alex" }, personal.Select(l => l.username));
                Assert.True((await repo.GetLeaderBoard()).personal.Single().onPersonalBoard);
                // The feed fetched before the follow is updated in place: an entry is flagged as
                // followed exactly when its user is the one followed.
                Assert.All(feed, a => Assert.Equal(a.UserName == "Alex", a.IsFollowedActivity));

                // Unfollowing returns an empty board and clears every flag in that same feed.
                Assert.Empty(await repo.FollowOrUnfollowUserByNameAsync(false, "Alex"));
                Assert.DoesNotContain(feed, a => a.IsFollowedActivity);
            }
        }

        [Fact]
        public void UpVoteManager_CountsTheLocalLikeOnceByReviewId()
        {
            var manager = new CurrentUserReviewUpVoteManager();
            var likes = new List<int>();
            manager.OnLike += (ciderId, revId, up) => { likes.Add(up ? revId : -revId); return Task.CompletedTask; };
            // Review 5 is registered as already up-voted locally, and registering it fires no
            // OnLike.
            manager.AddUpvotedReviews(new List<int> { 5 });
            // The first argument is the review id. Up-voting 5 again fires nothing, up-voting 7
            // fires once, and down-voting 8, which was never up-voted, fires nothing, so likes
            // ends as just 7.
            manager.UpvoteReview(5, 1);
            manager.UpvoteReview(7, 1);
            manager.DownvoteReview(8, 1);

            var unknownToServer = new Review { ReviewId = 5, ReviewerId = 9, UpVotes = 2 };
            var reviewerIdMatches = new Review { ReviewId = 9, ReviewerId = 5, UpVotes = 1 };
            var knownToServer = new Review { ReviewId = 7, UserVote = 1, UpVotes = 4 };
            // Reviews are matched by ReviewId, not ReviewerId. Review 5 arrives without the user's
            // vote, so it gets UserVote 1 and its UpVotes go from 2 to 3. Review 9 stays as it is
            // even though its ReviewerId is 5. Review 7 already carries the vote, so its 4
            // up-votes are not counted again.
            manager.UpdateUserVoteandUpVoteOnReviews(new List<Review> { unknownToServer, reviewerIdMatches, knownToServer });

            Assert.Equal(new[] { 7 }, likes);
            Assert.Equal((1, 3), (unknownToServer.UserVote, unknownToServer.UpVotes));
            Assert.Equal((0, 1), (reviewerIdMatches.UserVote, reviewerIdMatches.UpVotes));
            Assert.Equal((1, 4), (knownToServer.UserVote, knownToServer.UpVotes));
        }
    }
}
