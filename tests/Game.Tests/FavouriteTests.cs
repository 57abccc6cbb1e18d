/*
 * Favourites of the forges and the stage map, kept in PlayerPrefs per wallet, over the items that
 * the session builds from the account's items.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// These tests use only lists that the session builds, with no server. Favourites are stored
    /// per wallet, so each test first sets a wallet of its own, and nothing set in another test
    /// shows up here.
    /// </summary>
    public class FavouriteTests
    {
        [Fact]
        public void MetaCrystalFavouritesAreKeptPerWalletSortedFirstCappedAndCleanedUp()
        {
            // This gives 21 crystals, one more than the cap of 20, so setting every one of them as
            // a favourite must fail once.
            OwnItems("fiery-crystal-1", 21);
            List<MetaObj> crystals = AxieSessionHelper.GetMetaList();
            string last = crystals[20].accountItemObj.id;

            // The crystal list is passed in with each call, so the helper works on the crystals
            // the caller shows.
            Assert.True(MetaCrystalFavouriteHelper.TrySetFavourite(last, true, crystals));
            // A favourite sorts ahead of the others, even though it is last in the session list.
            Assert.Equal(last, MetaCrystalFavouriteHelper.SortForUi(crystals)[0].accountItemObj.id);
            for (int i = 0; i < 19; i++)
                Assert.True(MetaCrystalFavouriteHelper.TrySetFavourite(crystals[i].accountItemObj.id, true, crystals));
            // crystals[20] plus crystals[0..18] already make 20 favourites, so crystals[19] would
            // be the 21st and is refused.
            Assert.False(MetaCrystalFavouriteHelper.TrySetFavourite(crystals[19].accountItemObj.id, true, crystals));

            // Skip(1) leaves out crystals[0], so its favourite is no longer available. Cleanup
            // drops it and returns the other 19 of the 20.
            Assert.Equal(19, MetaCrystalFavouriteHelper.CleanupUnavailableFavourites(crystals.Skip(1).ToList()).Count);

            // A different wallet id reads a different favourite set, and this one is still empty.
            AxieSessionHelper.SetAccountWallet(new AccountWalletObj { id = "wallet-other" });
            Assert.Empty(MetaCrystalFavouriteHelper.GetFavouriteIds());
        }

        [Fact]
        public void ManaAndPrimalCoreFavouritesAreSortedFirstAndDroppedWhenNoLongerOwned()
        {
            OwnItems("sun-mana-1", 3);
            List<ManaCoreObj> manaCores = AxieSessionHelper.GetManaCoreList();
            // The primal cores are added after the mana cores rather than replacing them, so the
            // mana cores are still owned while both lists are used.
            AxieSessionHelper.SetAccountItemsList(AxieSessionHelper.GetAccountItemsList().Concat(Items("moon-core", 3)).ToList());
            List<PrimalCoreObj> primalCores = AxieSessionHelper.GetPrimalCoreList();

            Assert.True(ManaCoreFavouriteHelper.TrySetFavourite(manaCores[2].accountItemObj.id, true, manaCores));
            Assert.True(PrimalCoreFavouriteHelper.TrySetFavourite(primalCores[1].accountItemObj.id, true, primalCores));

            Assert.Equal(manaCores[2], ManaCoreFavouriteHelper.SortForUi(manaCores)[0]);
            Assert.Equal(primalCores[1], PrimalCoreFavouriteHelper.SortForUi(primalCores)[0]);
            // Take(2) leaves out manaCores[2], the only mana favourite, so cleanup leaves none. In
            // the same way, Take(1) drops primalCores[1].
            Assert.Empty(ManaCoreFavouriteHelper.CleanupUnavailableFavourites(manaCores.Take(2).ToList()));
            Assert.Empty(PrimalCoreFavouriteHelper.CleanupUnavailableFavourites(primalCores.Take(1).ToList()));
        }

        [Fact]
        public void StageFavouritesAreOnlyForUnlockedStages()
        {
            // With latestStageCleared at 2, stage 3 is the next stage that can be played, so it
            // may be a favourite but stage 4 may not.
            AxieSessionHelper.SetAccountWallet(new AccountWalletObj { id = "wallet-stages", AccountStat = new AccountStatObj { latestStageCleared = 2 } });

            Assert.True(StageFavouriteHelper.TrySetFavourite(3, true));
            Assert.False(StageFavouriteHelper.TrySetFavourite(4, true));
            // The refused stage 4 is not stored, so the favourite list holds 3 alone.
            Assert.Equal(new List<int> { 3 }, StageFavouriteHelper.GetFavouriteStageNos());
        }

        /// <summary>
        /// The wallet is named after the item base, so each test keeps its favourites under its own
        /// key. The session's items are replaced, not added to.
        /// </summary>
        private static void OwnItems(string itemBaseId, int count)
        {
            AxieSessionHelper.SetAccountWallet(new AccountWalletObj { id = "wallet-" + itemBaseId });
            AxieSessionHelper.SetAccountItemsList(Items(itemBaseId, count));
        }

        private static List<AccountItemObj> Items(string itemBaseId, int count)
        {
            // Each item has quantity 1 and an id of the form "<base>-item-<i>", so each one
            // becomes a separate crystal or core in the session lists.
            return Enumerable.Range(0, count).Select(i => new AccountItemObj { id = itemBaseId + "-item-" + i, quantity = 1, itemBaseID = itemBaseId }).ToList();
        }
    }
}
