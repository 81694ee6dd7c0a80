/*
 * Exercises the repository that DataLayer.Start builds over the fake service and a SQLite file in
 * a temp folder. xUnit constructs the class anew for each fact, so every test gets its own
 * DataLayer: its own folder, its own TestHttpClient and its own first login. Dispose deletes that
 * folder afterwards. Some tests change the fake between calls, or set Unreachable, or call Start a
 * second time, and then check what the local database and the cached objects hold.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Utility;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using Xunit;

namespace CiderExpert.Tests
{
    // The cider and cidery lists: loaded from the service, kept in the local database, searched there.
    public class ListTests : System.IDisposable
    {
        readonly DataLayer _layer = new DataLayer();

        public void Dispose() => _layer.Dispose();

        [Fact]
        public async Task CiderList_LoadsFully_ThenIncrementally_WithAdditionsAndRemovals()
        {
            var repo = await _layer.Start();
            var blossom = await repo.GetCiderNoLoad(1);
            Assert.Equal("Blossom Nectar", blossom.Name);
            // Of the ids 1 to 8, only seven come back, so GetCiderList leaves out any id that the
            // loaded list does not hold.
            Assert.Equal(7, (await repo.GetCiderList(Enumerable.Range(1, 8).ToList())).Count);

            var added = _layer.Service.AddCider(new EditCiderModel { Name = "Dry Hop", CideryId = 3 });
            _layer.Service.DeleteCider(7);
            // Start already loaded the list with false, and true makes the repository fetch again.
            // The asserts below show that the second load drops id 7, adds the new cider and keeps
            // the very same object for id 1.
            await repo.IsCiderListAvailable(true);

            Assert.Null(await repo.GetCiderNoLoad(7));
            Assert.Equal("Dry Hop", (await repo.GetCiderNoLoad(added.ciderId)).Name);
            Assert.Same(blossom, await repo.GetCiderNoLoad(1));

            // After a removal, a new cider's activity is still the newest in the feed (the fake adds its Test Cider on each
            // reload), under an id of its own
            _layer.Service.AddCider(new EditCiderModel { Name = "Wet Hop", CideryId = 3 });
            // The fake has just added Wet Hop after a removal. The two newest entries must be Test
            // Cider and Wet Hop, and no two entries may share an id.
            var feed = await repo.GetRecentActivityFeed(false, false, true, false);
            Assert.Equal(new[] { "Test Cider", "Wet Hop" }, feed.Take(2).Select(ra => ra.CiderName));
            Assert.Equal(feed.Count, feed.Select(ra => ra.Id).Distinct().Count());
        }

        [Fact]
        public async Task Search_KeepsEntriesMatchingEveryTerm()
        {
            var repo = await _layer.Start();
            // A local helper that runs one search with any number of terms and keeps only the
            // cider names, in the order the repository returns them.
            async Task<IEnumerable<string>> Ciders(params string[] terms) => (await repo.GetFilteredListOfCidersAsync(terms)).Result.Select(c => c.Name);

            // "tieton" is in neither cider name, so a term can match through the cidery as well as
            // the name.
            Assert.Equal(new[] { "Blossom Nectar", "Precipice Perry Pear Cider" }, await Ciders("tieton"));
            // Terms match regardless of case, and each term must match, which narrows the two hits
            // to one.
            Assert.Equal(new[] { "Precipice Perry Pear Cider" }, await Ciders("Perry", "TIETON"));
            Assert.Empty(await Ciders("gold", "tieton"));
            // a cidery whose country the location metadata lacks is left out
            await SQLDatabase.Current.InsertOrUpdateCideries(new[] { new CideryListEntryModel { CideryId = 99, Name = "Seattle Cidre", City = "Seattle", CountryId = 9 } });
            Assert.Equal(new[] { "Schilling Cider" }, (await repo.GetFilteredListOfCideriesAsync(new[] { "seattle" })).Result.Select(c => c.Name));
        }

        [Fact]
        public async Task FollowingACidery_UpdatesItsDetailsAndTheUser()
        {
            var repo = await _layer.Start();
            var schilling = await repo.GetCidery(3);

            Assert.True(await repo.FollowOrUnfollowCideryAsync(schilling, true));
            var details = await schilling.GetDetailsAsync("test");
            Assert.True(details.UserFollows);
            Assert.Equal(1, details.NumFollowers);
            Assert.Contains(3, repo.CurrentUser.IsFollowingCideryIds);

            Assert.True(await repo.FollowOrUnfollowCideryAsync(schilling, false));
            // The details fetched after following change to false without a new fetch, so the
            // repository updates that same object when the user unfollows.
            Assert.False(details.UserFollows);
            Assert.DoesNotContain(3, repo.CurrentUser.IsFollowingCideryIds);
        }

        [Fact]
        public async Task CiderDetails_NamingANewerMetadataVersion_ReloadTheMetadata()
        {
            var repo = await _layer.Start();
            var gold = await repo.GetCider(6);
            Assert.DoesNotContain((await repo.GetCiderCategoryMetadataAsync()).Properties, c => c.Name == "Apple: Ice");
            _layer.Service.AddCiderCategory("Apple: Ice");
            // Adding the category on the fake does not change the cached metadata by itself, as
            // the earlier assert shows. Only the details reply, which names a newer metadata
            // version, leads to the reload.
            await repo.GetMoreCiderDetails("test", gold);
            Assert.Contains((await repo.GetCiderCategoryMetadataAsync()).Properties, c => c.Name == "Apple: Ice");
        }

        [Fact]
        public async Task Boozemark_WithoutTheService_LeavesTheWishlist()
        {
            var repo = await _layer.Start();
            var gold = await repo.GetCider(6);
            _layer.Unreachable = true;
            // With Unreachable set, ServiceSwitch fails the call, and the flag must not reach the
            // local wishlist.
            await gold.SetWishlistFlag(true);
            Assert.DoesNotContain(gold, repo.GetCiderWishlist());
        }

        [Fact]
        public async Task Caches_SurviveARestartWithoutTheService()
        {
            var repo = await _layer.Start();
            var gold = await repo.GetCider(6);
            var details = await repo.GetMoreCiderDetails("test", gold);
            var rated = await repo.SetRating(gold, 4, details.SetUserRating);
            Assert.Equal(1, rated.Result.NumberOfUserRatedCiders);

            _layer.Unreachable = true;
            // This second Start runs with the service unreachable. It reuses the token from the
            // first login and opens the same database file, so everything checked below has to
            // come from what the first run stored.
            var restarted = await _layer.Start();

            var goldAgain = await restarted.GetCiderNoLoad(6);
            Assert.Equal(4, goldAgain.BasicInfo.UserLike);
            Assert.Contains(goldAgain, restarted.GetListOfUserRatedCiders());
            Assert.Equal("Tieton Cider Works", (await restarted.GetCideryNoLoad(1)).Name);
        }
    }
}
