/*
 * The meta crystal forge, played through the host's lobby scene against the server stand-in:
 * crafting one or a batch, upgrading, salvaging one or several, unequipping, favouriting and the
 * filters. The tests share one server, so each works on crystals and materials of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test signs in again, opens the forge panel and drives it with the host's "click"
    /// commands. It reads the account from the server before and after an action. Because the
    /// fixture's server keeps its state for the whole class, the checks compare differences and
    /// look at item ids that no other test here changes.
    /// </summary>
    public class ForgeTests : IClassFixture<ServerProcess>
    {
        /// <summary>
        /// Host output is thrown away, and the tests read the scene's controllers directly.
        /// </summary>
        private readonly Host host = new Host(TextWriter.Null);
        private readonly ServerProcess server;
        private ForgeController forge;

        public ForgeTests(ServerProcess server)
        {
            this.server = server;
            // The game takes its API address from GAME_API_URL. Tests that point it elsewhere set
            // it back to this URL afterwards.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        }

        [Fact]
        public void CraftingACrystalAddsItAndSpendsEssenceAndShardsAndAShortfallShowsTheServersMessage()
        {
            Open();
            GetAccountResponseData before = Server();
            // Mode 1 fills the list with recipe cells, so TapRecipe can find a cell of type
            // "Craft".
            host.Execute("click ForgeController.SelectModeType 1");
            TapRecipe("Cresence Crystal I");
            host.Execute("click ForgeController.CraftMeta");

            GetAccountResponseData after = Server();
            // The new crystal is the one cresence-crystal-1 item whose id was not there before, so
            // crystals of the same kind made by other tests don't count.
            AccountItemObj crafted = after.listAccountItems.items.Single(i => i.itemBaseID == "cresence-crystal-1" && !before.listAccountItems.items.Any(b => b.id == i.id));
            Assert.Equal(Held(before, "CresenceEssence") - 10, Held(after, "CresenceEssence"));
            Assert.Equal(before.accountWallet.shardAmount - 500, after.accountWallet.shardAmount);
            // After crafting, the forge selects the new crystal and lists it.
            Assert.Equal(crafted.id, forge.selectedMetaRef.accountItemObj.id);
            Assert.Contains(forge.filteredMetaList, m => m.accountItemObj.id == crafted.id);
            // The lobby's shard label shows the new amount as a plain integer.
            Assert.Equal((before.accountWallet.shardAmount - 500).ToString(), Object.FindObjectOfType<AxieLobbyController>().shardText.text);

            host.Execute("click ForgeController.SelectModeType 1");
            TapRecipe("Meta Essence");
            // The quantity starts at 1, so adding 98 makes 99 Meta Essence. That needs more Meta
            // Fragment than the account has, and the server's refusal message is shown.
            host.Execute("click ForgeController.AddQuantity 98");
            host.Execute("click ForgeController.CraftMeta");
            Assert.StartsWith("Not enough Meta Fragment", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            // Comparing with "after" shows that the refused craft took no fragments.
            Assert.Equal(Held(after, "MetaFragment"), Held(Server(), "MetaFragment"));
        }

        [Fact]
        public void CraftingThreeSendsTheBatchUntilAllThreeAreCommitted()
        {
            Open();
            GetAccountResponseData before = Server();
            host.Execute("click ForgeController.SelectModeType 1");
            TapRecipe("Glacier Crystal I");
            host.Execute("click ForgeController.AddQuantity 2");
            // Tapping the same recipe again keeps the quantity at 3 instead of resetting it to 1.
            TapRecipe("Glacier Crystal I");
            Assert.Equal(3, forge.craftQuantity);
            host.Execute("click ForgeController.CraftMeta");

            GetAccountResponseData after = Server();
            // The title counts committed crafts out of the number asked for, so 3 / 3 means the
            // whole batch went through.
            Assert.Equal("CRAFTED 3 / 3", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.Equal(3, after.listAccountItems.items.Count(i => i.itemBaseID == "glacier-crystal-1") - before.listAccountItems.items.Count(i => i.itemBaseID == "glacier-crystal-1"));
            // 30 is 10 Glacier Essence for each crystal, times 3.
            Assert.Equal(Held(before, "GlacierEssence") - 30, Held(after, "GlacierEssence"));
            // Once the batch is done, the list shows every crystal in the session, so it was
            // rebuilt with no filter left on.
            Assert.Equal(AxieSessionHelper.GetMetaList().Count, forge.filteredMetaList.Count);
        }

        [Fact]
        public void UpgradingACrystalSpendsItsCostAndShowsTheOutcomeThoughAnotherIsTappedBeforeTheReply()
        {
            Open();
            GetAccountResponseData before = Server();
            TapCrystal("item-21");
            // UpgradeMeta is called directly and item-37 is tapped before Server() settles the
            // reply. The outcome must therefore be shown for item-21 and not for the crystal now
            // selected.
            forge.UpgradeMeta();
            TapCrystal("item-37");

            GetAccountResponseData after = Server();
            // One upgrade of item-21 costs 20 Fiery Essence and 1000 shards, whether it succeeds
            // or not.
            Assert.Equal(Held(before, "FieryEssence") - 20, Held(after, "FieryEssence"));
            Assert.Equal(before.accountWallet.shardAmount - 1000, after.accountWallet.shardAmount);
            Assert.Equal(after.accountWallet.shardAmount.ToString(), Object.FindObjectOfType<AxieLobbyController>().shardText.text);
            // An upgrade can fail. On success the item's base becomes fiery-crystal-2, so the
            // branch that matches the server's result decides which message to expect.
            if (after.listAccountItems.items.Single(i => i.id == "item-21").itemBaseID == "fiery-crystal-2")
            {
                Assert.Equal("Success", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
                Assert.Equal("Fiery Crystal II", forge.metaNameText.text);
            }
            else
            {
                Assert.Equal("Upgrade Failed", Object.FindObjectOfType<AxieLobbyController>().messageText.text);
            }
        }

        [Fact]
        public void WithNoServerAnUpgradeShowsAnErrorAndFreesItsButton()
        {
            Open();
            TapCrystal("item-21");
            // FreePort gives a port with nothing listening, so the upgrade request fails. The URL
            // is restored right after, so later calls reach the server again.
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");
            host.Execute("click ForgeController.UpgradeMeta");
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);

            Assert.Equal("Could not confirm the upgrade.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            // The upgrade button, blocked while the request is pending, must be usable again after
            // the failure.
            Assert.True(forge.upgradeButtonCanvasGroup.interactable);
        }

        [Fact]
        public void SalvagingOneAfterConfirmingGrantsItsEssenceThoughAnotherIsTappedBeforeTheReply()
        {
            Open();
            GetAccountResponseData before = Server();
            TapCrystal("item-24");
            host.Execute("click ForgeController.InitiateSalvageMeta");
            // Confirm is called on the controller itself, and item-21 is tapped before the reply,
            // so the salvage must still apply to item-24.
            Object.FindObjectOfType<ConfirmationController>().Confirm();
            TapCrystal("item-21");

            GetAccountResponseData after = Server();
            Assert.DoesNotContain(after.listAccountItems.items, i => i.id == "item-24");
            // Salvaging item-24 returns 15 Cresence Essence.
            Assert.Equal(Held(before, "CresenceEssence") + 15, Held(after, "CresenceEssence"));
            // The crystal is taken out of the forge list, while the crystal tapped afterwards
            // stays.
            Assert.DoesNotContain(forge.filteredMetaList, m => m.accountItemObj.id == "item-24");
            Assert.Contains(forge.filteredMetaList, m => m.accountItemObj.id == "item-21");
        }

        [Fact]
        public void BulkSalvageReviewsTheChosenCrystalsAndSalvagesThemAfterConfirming()
        {
            Open();
            GetAccountResponseData before = Server();
            host.Execute("click ForgeController.ToggleBulkMode");
            // Each id is tapped twice.
            foreach (string id in new[] { "item-22", "item-22", "item-23", "item-23" })
                TapCrystal(id);
            TapCrystal("item-37");
            TapCrystal("item-37");
            host.Execute("click ForgeController.ReviewSalvage");
            // The first ReviewSalvage narrows the list to the chosen crystals. It holds item-22
            // and item-23 once each and leaves out item-37, which was also tapped twice.
            Assert.Equal(new[] { "item-22", "item-23" }, forge.forgeMetaListContentRoot.GetComponentsInChildren<MetaForgeNodeController>().Select(c => c.metaObj.accountItemObj.id).OrderBy(id => id));
            // The second ReviewSalvage opens the confirmation, with the essence totals grouped by
            // type.
            host.Execute("click ForgeController.ReviewSalvage");
            // The two crystals give 10 Fiery and 5 Glacier Essence, and the same amounts are
            // checked on the server after confirming.
            Assert.Equal("Salvage 2 crystals for 10 Fiery Essence, 5 Glacier Essence?", Object.FindObjectOfType<ConfirmationController>().confirmationText.text);
            host.Execute("click ConfirmationController.Confirm");

            GetAccountResponseData after = Server();
            Assert.Equal("SALVAGED 2 / 2", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.DoesNotContain(after.listAccountItems.items, i => i.id == "item-22" || i.id == "item-23");
            Assert.Equal(Held(before, "FieryEssence") + 10, Held(after, "FieryEssence"));
            Assert.Equal(Held(before, "GlacierEssence") + 5, Held(after, "GlacierEssence"));
            // After a bulk salvage, the forge leaves multi-select mode.
            Assert.False(forge.IsMultiSelecting);
        }

        [Fact]
        public void UnequippingRemovesTheCrystalFromTheServersTeams()
        {
            Open();
            TapCrystal("item-21");
            // While item-21 is in a team, the forge offers Unequip and blocks its salvage button.
            Assert.True(forge.unequipButton.activeSelf);
            Assert.False(forge.salvageButtonCanvasGroup.interactable);
            host.Execute("click ForgeController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");

            Assert.Equal("REMOVED FROM TEAMS", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            // The server's teams list crystals under metaIds, and none of them may still hold
            // item-21.
            Assert.DoesNotContain(Server().teams, team => team.metaIds.Contains("item-21"));
            // Tapping again rebuilds the details from the updated session, so Unequip goes away
            // and salvage is allowed again.
            TapCrystal("item-21");
            Assert.False(forge.unequipButton.activeSelf);
            Assert.True(forge.salvageButtonCanvasGroup.interactable);
        }

        [Fact]
        public void OnlyTwentyCrystalsCanBeFavourites()
        {
            Open();
            // The 20 extra crystals are added only to the session, not to the server. Setting 19
            // of them as favourites through the helper leaves the toggle to make the 20th, and
            // then to hit the cap.
            AxieSessionHelper.AddAccountItem(Enumerable.Range(0, 20).Select(i => new AccountItemObj { id = "owned-" + i, quantity = 1, itemBaseID = "glacier-crystal-1" }).ToList());
            for (int i = 0; i < 19; i++)
                Assert.True(MetaCrystalFavouriteHelper.TrySetFavourite("owned-" + i, true, AxieSessionHelper.GetMetaList()));
            // InitializeForge rebuilds the list, so the added crystals get cells that can be
            // tapped.
            host.Execute("click ForgeController.InitializeForge");
            try
            {
                TapCrystal("owned-19");
                host.Execute("click ForgeController.ToggleFavouriteSelectedMeta");
                Assert.True(MetaCrystalFavouriteHelper.IsFavourite("owned-19"));
                // The star on the selected crystal shows its new favourite state.
                Assert.True(forge.starOnRoot.activeSelf);

                TapCrystal("item-37");
                host.Execute("click ForgeController.ToggleFavouriteSelectedMeta");
                Assert.False(MetaCrystalFavouriteHelper.IsFavourite("item-37"));
                // At the cap the toggle changes nothing and shows this message.
                Assert.Equal("You can only favourite up to 20 meta crystals.", Object.FindObjectOfType<AxieLobbyController>().messageText.text);
            }
            finally
            {
                // All 20 are cleared, even if an assert failed, so that later tests under the same
                // wallet start below the cap.
                for (int i = 0; i < 20; i++)
                    MetaCrystalFavouriteHelper.SetFavourite("owned-" + i, false);
            }
        }

        [Fact]
        public void TheEffectTypeAndGradeFiltersKeepOnlyMatchingCrystals()
        {
            Open();
            // The expected sets apply the same rules to the session's crystals. They are compared
            // as sorted ids, so the list order doesn't matter.
            Func<MetaObj, bool> fiery = m => m.metaBaseObj.type == "Fiery";
            Func<MetaObj, bool> damage = m => m.traits.Concat(m.specials).Any(t => t.GetMetaTraitType() == MetaTraitType.IncDamage);
            Assert.Equal(AxieSessionHelper.GetMetaList().Count, forge.filteredMetaList.Count);

            // From the unfiltered start, one step forward selects the Fiery type.
            host.Execute("click ForgeController.NextTypeFilter");
            Assert.Equal(Shown(fiery), Ids(forge.filteredMetaList));
            Assert.NotEmpty(forge.filteredMetaList);
            host.Execute("click ForgeController.SelectGrade 2");
            Assert.Equal(Shown(m => fiery(m) && m.metaBaseObj.grade == 2), Ids(forge.filteredMetaList));
            // Stepping the type back returns to all types, while grade 2 stays selected.
            host.Execute("click ForgeController.PrevTypeFilter");
            Assert.Equal(Shown(m => m.metaBaseObj.grade == 2), Ids(forge.filteredMetaList));
            Assert.Contains("item-37", Ids(forge.filteredMetaList));

            // Grade 0 clears the grade filter, so the result below depends only on the effect.
            host.Execute("click ForgeController.SelectGrade 0");
            host.Execute("click ForgeController.NextEffectFilter");
            Assert.Equal("Damage Power", forge.effectFilterText.text);
            // A crystal matches the effect when any of its traits or specials has that type.
            Assert.Equal(Shown(damage), Ids(forge.filteredMetaList));
            Assert.DoesNotContain("item-37", Ids(forge.filteredMetaList));
            // Overheal sits two steps before Damage Power in the effect cycle.
            host.Execute("click ForgeController.PrevEffectFilter");
            host.Execute("click ForgeController.PrevEffectFilter");
            Assert.Equal("Overheal", forge.effectFilterText.text);
        }

        private void Open()
        {
            // Signing in again for each test rebuilds the scene and the session before the forge
            // opens.
            Start.SignIn(host);
            host.Execute("click ForgeController.DisplayForgePanel");
            forge = Object.FindObjectOfType<ForgeController>();
            Assert.True(forge.forgePanel.activeSelf);
        }

        private void TapRecipe(string name)
        {
            // Recipe cells carry type "Craft" and a base. Crystal cells carry a MetaObj, which
            // recipe cells lack.
            Tap(cell => cell.type == "Craft" && cell.metaBaseObj.name == name);
        }

        private void TapCrystal(string id)
        {
            Tap(cell => cell.metaObj != null && cell.metaObj.accountItemObj.id == id);
        }

        private void Tap(Predicate<MetaForgeNodeController> match)
        {
            // The host addresses a cell by its index among MetaForgeNodeController components, so
            // the index is taken in the same GetComponentsInChildren order.
            int index = Array.FindIndex(forge.forgeMetaListContentRoot.GetComponentsInChildren<MetaForgeNodeController>(), match);
            // A crystal or recipe that is filtered out has no cell, and the test stops here.
            Assert.True(index >= 0);
            host.Execute("click MetaForgeNodeController[" + index + "].SelectMeta");
        }

        private static List<string> Shown(Func<MetaObj, bool> rule)
        {
            // The expected ids come from the whole session list, not from what the forge shows.
            return Ids(AxieSessionHelper.GetMetaList().Where(rule));
        }

        private static List<string> Ids(IEnumerable<MetaObj> crystals)
        {
            return crystals.Select(m => m.accountItemObj.id).OrderBy(id => id).ToList();
        }

        private GetAccountResponseData Server()
        {
            // GetAccount is asked for with an empty callback, and Settle runs the pending work
            // until the reply is stored. The data returned is therefore the server's account at
            // this moment.
            APIHelper.GetAccount(() => { });
            host.Settle();
            return APIHelper.instance.getAccountResponse.data;
        }

        private static int Held(GetAccountResponseData account, string itemType)
        {
            // Quantities of every item of that type are added up, so essence split over several
            // stacks still counts in full.
            return account.listAccountItems.items.Where(i => i.ItemBase.type == itemType).Sum(i => i.quantity);
        }
    }
}
