/*
 * The primal core forge and its enchant panel, played through the host's Lobby scene against the
 * server stand-in: upgrade, reset and salvage, the refused salvages, enchanting with prime
 * crystals, disenchanting, unequipping and the filters. The tests share one server, so each works
 * on cores that no other test changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes a fresh instance for each test but shares one ServerProcess across the class. As
    /// a result, server-side item state carries over from one test to the next.
    /// </summary>
    public class PrimalForgeTests : IClassFixture<ServerProcess>
    {
        /// <summary>
        /// Receives the host's text output. The disenchant test clears it and then reads back the
        /// forge's text dump.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;
        private readonly ServerProcess server;
        private PrimalForgeController forge;

        public PrimalForgeTests(ServerProcess server)
        {
            this.server = server;
            // Set before the host is created, so the game's requests go to the fixture's server.
            // The no-server test briefly points it at a dead port.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void UpgradingByTwoThenResettingAndSalvagingARankSixCoreReturnsItsDustAndBonus()
        {
            // The dust total is taken before the upgrade so that the cost and refund checks can be
            // stated relative to it.
            OpenForge();
            int dust = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.PrimalDust);
            Select("item-131");
            // A single step raises the quantity from +1 to +2, and the cost label then reads as
            // held dust over the 30 needed.
            host.Execute("click PrimalForgeController.AddQuantity 1");
            Assert.Equal("+2", forge.upgradeQuantityText.text);
            Assert.Equal(dust + "/30", forge.upgradeCostText.text);

            forge.UpgradePrimal();
            Tap("item-6");
            Assert.Equal(2, ServerGrade("item-131"));
            Assert.Equal("item-131", forge.selectedPrimalCoreRef.accountItemObj.id);
            Assert.Equal("+2", forge.primalGradeText.text);
            // Resetting a +2 core is expected to refund 24 dust out of the 30 spent. The balance
            // check below therefore subtracts 30 and adds 24.
            Assert.Equal("+24", forge.resetReturnText.text);

            host.Execute("click PrimalForgeController.InitiateResetItem");
            // The confirmation is accepted once by calling the component directly and later
            // through a host click. Both routes are covered this way.
            Object.FindObjectOfType<ConfirmationController>().Confirm();
            Tap("item-6");
            Assert.Equal(0, ServerGrade("item-131"));
            Assert.Equal(dust - 30 + 24, AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.PrimalDust));
            Assert.True(forge.salvageXButton.activeSelf);
            Assert.Equal("+1", forge.salvageXPrimeCrystalText.text);

            host.Execute("click PrimalForgeController.InitiateSalvageItem");
            host.Execute("click ConfirmationController.Confirm");
            Assert.Null(Start.ServerItem(host, "item-131"));
            ObtainedController obtained = Object.FindObjectOfType<ObtainedController>();
            Assert.Equal("Salvaged", obtained.obtainedTitleText.text);
            // The reward names are sorted with an ordinal comparison, so the order of the obtained
            // nodes does not matter.
            Assert.Equal(new[] { "Primal Dust", "Prime Crystal" }, obtained.obtainedNodeControllers.Select(node => node.itemNameText.text).OrderBy(n => n, StringComparer.Ordinal));
            Assert.DoesNotContain("item-131", Shown());
        }

        [Fact]
        public void FavouriteAndEnchantedCoresAreRefusedSalvageWithTheirMessages()
        {
            OpenForge();
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            Select("item-8");
            host.Execute("click PrimalForgeController.InitiateSalvageItem");
            // item-8 carries an enchant, so salvage is refused before any confirmation appears.
            Assert.Equal("Enchanted primal cores cannot be salvaged.", lobby.messageText.text);

            Select("item-6");
            host.Execute("click PrimalForgeController.ToggleFavouriteSelectedPrimal");
            // Favouriting moves the core to the top of the list.
            Assert.Equal("item-6", Shown()[0]);
            host.Execute("click PrimalForgeController.InitiateSalvageItem");
            Assert.Equal("Favourited primal cores cannot be salvaged.", lobby.messageText.text);
            // Removing the favourite again puts item-6 back as it was for other tests. The last
            // check confirms that the refused salvage did not delete item-8.
            host.Execute("click PrimalForgeController.ToggleFavouriteSelectedPrimal");
            Assert.NotNull(Start.ServerItem(host, "item-8"));
        }

        [Fact]
        public void EnchantingWithThreePrimeCrystalsSetsTheEnchantAndAShortCrystalLeavesTheButtonOff()
        {
            OpenForge();
            Select("item-7");
            host.Execute("click PrimalForgeController.DisplayPrimalEnchant");
            PrimalEnchantController enchant = Object.FindObjectOfType<PrimalEnchantController>();
            Assert.Equal("Prime Crystal II", enchant.primeCrystalNameText.text);
            // Read as crystals held over crystals needed. The count drops to 0/3 once three have
            // been consumed.
            Assert.Equal("3/3", enchant.primeCrystalQuantityText.text);
            Assert.Equal(4, enchant.primalEnchantNodeControllers.Count);

            host.Execute("click PrimalEnchantController.NextPrimeCrystal");
            Assert.Equal("1/3", enchant.primeCrystalQuantityText.text);
            // With only one of the next crystal type, the enchant button turns off. Stepping back
            // to the crystal that has enough turns it on again.
            Assert.False(enchant.enchantButtonGroup.interactable);
            host.Execute("click PrimalEnchantController.PrevPrimeCrystal");
            Assert.True(enchant.enchantButtonGroup.interactable);

            host.Execute("click PrimalEnchantController.AttemptEnchantItem");
            Assert.Equal("Consume Prime Crystal?", Object.FindObjectOfType<ConfirmationController>().confirmationText.text);
            host.Execute("click ConfirmationController.Confirm");

            AccountItemObj core = Start.ServerItem(host, "item-7");
            string enchantId = core.ItemMetadatas.GetMetadataByName("Enchant").value;
            // Any enchant belonging to the Prime Crystal II pool counts as a pass, so the test
            // checks membership instead of one exact id.
            Assert.Contains(AxieDatabaseHelper.GetPrimalEnchantBasesByKey("PrimeCrystal2"), e => e.id == enchantId);
            // item-33 is expected to vanish from the server once its crystals are used up.
            Assert.Null(Start.ServerItem(host, "item-33"));
            Assert.Equal("0/3", enchant.primeCrystalQuantityText.text);
            Assert.False(enchant.enchantButtonGroup.interactable);
            // The enchant panel and the forge's selected core must both show the new enchant
            // without the core being selected again.
            Assert.Equal(enchantId, enchant.primalCoreRef.primalEnchantBase.id);
            Assert.Equal(enchantId, forge.selectedPrimalCoreRef.primalEnchantBase.id);
            Assert.True(forge.enchantRoot.activeSelf);
        }

        [Fact]
        public void DisenchantingRemovesTheEnchantAndKeepsTheCoreSelected()
        {
            OpenForge();
            Select("item-132");
            Assert.True(forge.disenchantButton.activeSelf);
            host.Execute("click PrimalForgeController.InitiateDisenchantItem");
            Assert.Equal("Remove enchantment?", Object.FindObjectOfType<ConfirmationController>().confirmationText.text);
            host.Execute("click ConfirmationController.Confirm");

            Assert.Null(Start.ServerItem(host, "item-132").ItemMetadatas.GetMetadataByName("Enchant"));
            Assert.Equal("Disenchanted", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.Equal("item-132", forge.selectedPrimalCoreRef.accountItemObj.id);
            Assert.False(forge.enchantRoot.activeSelf);
            Assert.False(forge.disenchantButton.activeSelf);
            // The output is cleared so that the check below sees only this dump of the forge's
            // visible text.
            output.GetStringBuilder().Clear();
            host.Execute("text PrimalForgeController");
            // The comparison is case-sensitive and applies to all of the forge's text, not only
            // the enchant panel.
            Assert.DoesNotContain("enchant", output.ToString());
        }

        [Fact]
        public void UnequippingACoreFromAllTeamsReselectsIt()
        {
            OpenForge();
            Select("item-9");
            Assert.True(forge.unequipButton.activeSelf);
            host.Execute("click PrimalForgeController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");

            // Fetches the account again, so the team check reads the server's state and not a
            // cached copy.
            Start.Call(host, done => APIHelper.GetAccount(done));
            Assert.DoesNotContain(APIHelper.instance.getAccountResponse.data.teams, team => team.primalCoreIds.Contains("item-9"));
            Assert.Equal("REMOVED FROM TEAMS", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.Equal("item-9", forge.selectedPrimalCoreRef.accountItemObj.id);
            Assert.False(forge.unequipButton.activeSelf);
            // Once the core is off every team, the reset buttons take the place of the unequip
            // button.
            Assert.True(forge.resetButtons.activeSelf);
        }

        [Fact]
        public void WithNoServerTheUpgradeAndTheEnchantShowTheirErrors()
        {
            OpenForge();
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            Select("item-6");
            // The enchant panel is opened while the server can still be reached.
            host.Execute("click PrimalForgeController.DisplayPrimalEnchant");
            // Nothing listens on a freshly picked free port, so the requests that follow fail.
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");
            host.Execute("click PrimalForgeController.UpgradePrimal");
            // Saved now because the same error text is overwritten by the enchant failure.
            string upgradeError = lobby.errorText.text;
            host.Execute("click PrimalEnchantController.InitiateEnchantItem");
            host.Execute("click ConfirmationController.Confirm");
            // The real address comes back before any assertion runs. A failed assert therefore
            // cannot leave later tests pointed at the dead port.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);

            Assert.Equal("Upgrade Failed", upgradeError);
            Assert.Equal("Enchant Failed", lobby.errorText.text);
            Assert.True(forge.upgradeButtonGroup.interactable);
        }

        [Fact]
        public void TheEffectTierAndGradeFiltersWrapAndKeepOnlyMatchingCores()
        {
            OpenForge();
            Assert.Equal(AxieSessionHelper.GetPrimalCoreList().Count, Shown().Count);

            // Stepping back from All Grades wraps around to +10, and no core has that grade.
            host.Execute("click PrimalForgeController.PrevGradeFilter");
            Assert.Equal("+10", forge.gradeFilterText.text);
            Assert.Empty(Shown());
            // One step forward wraps back to All Grades. Six more steps then reach +5, and the six
            // backward steps further down return to All Grades.
            host.Execute("click PrimalForgeController.NextGradeFilter");
            for (int i = 0; i < 6; i++)
                host.Execute("click PrimalForgeController.NextGradeFilter");
            Assert.Equal("+5", forge.gradeFilterText.text);
            Assert.Equal(new[] { "item-8" }, Shown());

            host.Execute("click PrimalForgeController.NextTierFilter");
            Assert.Equal("Tier I", forge.tierFilterText.text);
            Assert.Empty(Shown());
            host.Execute("click PrimalForgeController.NextTierFilter");
            Assert.Equal(new[] { "item-8" }, Shown());

            for (int i = 0; i < 6; i++)
                host.Execute("click PrimalForgeController.PrevGradeFilter");
            host.Execute("click PrimalForgeController.PrevTierFilter");
            Assert.Equal("Tier I", forge.tierFilterText.text);
            Assert.Equal("All Grades", forge.gradeFilterText.text);
            Assert.Contains("item-7", Shown());
            Assert.All(Cores(), core => Assert.Equal("Moon Core", core.primalCoreBase.name));

            host.Execute("click PrimalForgeController.NextEffectFilter");
            host.Execute("click PrimalForgeController.NextEffectFilter");
            Assert.Equal("Shield", forge.primalEffectFilterText.text);
            Assert.Empty(Shown());
            host.Execute("click PrimalForgeController.PrevTierFilter");
            Assert.Contains("item-8", Shown());
            Assert.All(Cores(), core => Assert.Contains(core.primalEffectBases, e => e.GetEffectType() == PrimalEffectType.Shield));
            // No core is selected at the end, since this test never taps one.
            Assert.Null(forge.selectedPrimalCoreRef);
        }

        private void OpenForge()
        {
            // Each test has its own host, so every test signs in again before opening the forge.
            Start.SignIn(host);
            host.Execute("click PrimalForgeController.DisplayForgePanel");
            forge = Object.FindObjectOfType<PrimalForgeController>();
        }

        private void Select(string itemId)
        {
            // Fails at once if tapping did not make the core the forge's selection.
            Tap(itemId);
            Assert.Equal(itemId, forge.selectedPrimalCoreRef.accountItemObj.id);
        }

        private void Tap(string itemId)
        {
            // The index counts all node components under the list root, empty ones included, which
            // is why primalCoreRef is read with ?. The host's click command picks a component by
            // that index.
            int index = Nodes().FindIndex(node => node.primalCoreRef?.accountItemObj.id == itemId);
            host.Execute("click PrimalForgeNodeController[" + index + "].SelectPrimal");
        }

        /// <summary>
        /// Nodes come back in hierarchy order, which is the order shown in the list.
        /// </summary>
        private List<PrimalForgeNodeController> Nodes()
        {
            return forge.forgePrimalListContentRoot.GetComponentsInChildren<PrimalForgeNodeController>().ToList();
        }

        private List<PrimalCoreObj> Cores()
        {
            // Nodes without a core are left out, so Shown gives only real item ids in list order.
            return Nodes().Where(node => node.primalCoreRef != null).Select(node => node.primalCoreRef).ToList();
        }

        private List<string> Shown()
        {
            return Cores().Select(core => core.accountItemObj.id).ToList();
        }

        private int ServerGrade(string itemId)
        {
            // The grade comes from the server's copy of the item, converted the same way the game
            // converts it, and not from the UI.
            PrimalCoreObj core = new PrimalCoreObj();
            core.ConvertFromAccountItem(Start.ServerItem(host, itemId));
            return core.grade;
        }
    }
}
