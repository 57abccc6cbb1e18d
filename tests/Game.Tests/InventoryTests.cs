/*
 * The inventory, played through the host's Lobby scene against the server stand-in: the mana rune
 * tab and a core's details, energy packs, opening chests, salvage, unequip, a morph scroll's part
 * row and a trans crystal's transfusion. The tests share one server, so each works on items that
 * no other test changes.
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
    /// Each test signs in, opens the inventory panel and picks items by tapping their node. It then
    /// checks the panel's texts and reads items back from the server through the Start helpers. The
    /// fixed ids are items in the server's starting data. Because one server serves the whole
    /// class, each test changes only items that the others don't touch.
    /// </summary>
    public class InventoryTests : IClassFixture<ServerProcess>
    {
        private readonly Host host = new Host(TextWriter.Null);
        private readonly ServerProcess server;
        private InventoryController inventory;

        public InventoryTests(ServerProcess server)
        {
            this.server = server;
            // Tests that point the game at a dead port restore this URL before they go on.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        }

        [Fact]
        public void TheManaRuneTabListsOnlyManaCoresAndAnEquippedCoreShowsItsStatsAndUnequip()
        {
            OpenInventory();
            // The unfiltered list holds energy packs, so the rune filter below is seen to remove
            // something.
            Assert.Contains(Shown(), item => item.ItemBase.type == "EnergyPack");

            // Filter 6 shows mana runes, and its focus marker is the object at the same index.
            host.Execute("click InventoryController.SelectFilterIndex 6");

            Assert.NotEmpty(Shown());
            Assert.All(Shown(), item => Assert.Equal("ManaCore", item.ItemBase.type));
            // The marker at index 6 shows that the rune tab is the one selected.
            Assert.True(inventory.filterCategoryFocusedObjects[6].activeSelf);
            Select("item-12");
            Assert.Equal("Star Mana II", inventory.itemNameText.text);
            // The first stat row gives the effect name and its value text for the selected core.
            Assert.Equal("GainStar", inventory.statNameTexts[0].text);
            Assert.Equal("Start: +1 Star", inventory.statValueTexts[0].text);
            // Only as many stat rows show as the core has entries: the second row is visible and
            // the third is hidden.
            Assert.True(inventory.statRoots[1].activeSelf);
            Assert.False(inventory.statRoots[2].activeSelf);
            // item-12 is equipped, so the panel offers Unequip instead of Use.
            Assert.True(inventory.unequipButton.activeSelf);
            Assert.False(inventory.useButton.activeSelf);

            Select("item-13");
            // item-13 is not equipped, and its panel has no Unequip.
            Assert.False(inventory.unequipButton.activeSelf);
        }

        [Fact]
        public void AnEnergyPackIsUsedThenConfirmedBelowItsAmountAndRefusedAtFullEnergy()
        {
            OpenInventory();
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            ConfirmationController confirmation = Object.FindObjectOfType<ConfirmationController>();
            Select("item-1");
            Assert.True(inventory.useButton.activeSelf);
            host.Execute("click InventoryController.UseConsumableItem");
            // The first use goes through with no confirmation and takes one pack off the server's
            // stack of item-1.
            Assert.Equal(4, Start.ServerItem(host, "item-1").quantity);
            Assert.Equal(10, AxieSessionHelper.GetAccountWallet().AccountStat.dailyEnergyCount);

            Select("item-1");
            // This time the panel asks for confirmation, and the stack stays at 4 until Confirm is
            // pressed.
            host.Execute("click InventoryController.UseConsumableItem");
            Assert.True(confirmation.confirmationPanel.activeSelf);
            Assert.Equal(4, Start.ServerItem(host, "item-1").quantity);
            host.Execute("click ConfirmationController.Confirm");
            Assert.Equal(3, Start.ServerItem(host, "item-1").quantity);
            Assert.Equal(0, AxieSessionHelper.GetAccountWallet().AccountStat.dailyEnergyCount);

            Select("item-1");
            host.Execute("click InventoryController.UseConsumableItem");
            // At full energy the use is refused with an error, and the stack keeps its 3.
            Assert.Equal("You have full energy", lobby.errorText.text);
            Assert.Equal(3, Start.ServerItem(host, "item-1").quantity);
        }

        [Fact]
        public void OpeningThreeChestsListsTheirCoresAndTheServerHoldsThem()
        {
            OpenInventory();
            // Cores and chests opened are counted first, so the +3 checks hold whatever earlier
            // tests did.
            int cores = Start.ServerItems(host).Count(item => item.ItemBase.type == "PrimalCore");
            int opened = AxieSessionHelper.GetAccountWallet().AccountStat.primalChestOpened;
            host.Execute("click InventoryController.SelectFilterIndex 2");
            Select("item-3");
            Assert.True(inventory.openButton.activeSelf);
            // item-3 is a stack of three chests, and the open-all label names that count.
            Assert.Equal("Open 3", inventory.openAllText.text);

            host.Execute("click InventoryController.UseAllItem");

            ObtainedController obtained = Object.FindObjectOfType<ObtainedController>();
            Assert.True(obtained.obtainedPanel.activeSelf);
            // Only active nodes are counted, and each one must name a core.
            Assert.Equal(3, obtained.obtainedNodeControllers.Count(node => node.gameObject.activeSelf && node.itemNameText.text.Contains("Core")));
            // Opening all of them uses up the stack, so the item is gone from the server and from
            // the list.
            Assert.Null(Start.ServerItem(host, "item-3"));
            Assert.Equal(cores + 3, Start.ServerItems(host).Count(item => item.ItemBase.type == "PrimalCore"));
            Assert.Equal(opened + 3, AxieSessionHelper.GetAccountWallet().AccountStat.primalChestOpened);
            Assert.DoesNotContain(Shown(), item => item.id == "item-3");
        }

        [Fact]
        public void SalvagingOneCoreThenAllOfItsRankLeavesTheEquippedAndGradedOnes()
        {
            OpenInventory();
            host.Execute("click InventoryController.SelectFilterIndex 6");
            Select("item-121");
            host.Execute("click InventoryController.InitiateSalvageItem");
            host.Execute("click ConfirmationController.Confirm");
            // Salvaging item-121 alone leaves item-122 in place.
            Assert.Null(Start.ServerItem(host, "item-121"));
            Assert.NotNull(Start.ServerItem(host, "item-122"));

            Select("item-122");
            // Salvage all on item-122 removes the rest of its rank, here item-122 and item-123.
            // item-12, which is equipped, stays.
            host.Execute("click InventoryController.InitiateSalvageAllItem");
            host.Execute("click ConfirmationController.Confirm");
            Assert.Null(Start.ServerItem(host, "item-122"));
            Assert.Null(Start.ServerItem(host, "item-123"));
            Assert.NotNull(Start.ServerItem(host, "item-12"));
            // The rune tab ends with these four, listed in this order.
            Assert.Equal(new[] { "item-11", "item-12", "item-13", "item-14" }, Shown().Select(item => item.id));
        }

        [Fact]
        public void UnequippingACoreWithNoReplyShowsAnErrorThenTitlesThePanelAndTakesItOutOfTheServersTeams()
        {
            OpenInventory();
            host.Execute("click InventoryController.SelectFilterIndex 3");
            Select("item-7");
            Assert.True(inventory.unequipButton.activeSelf);

            // With a dead port the confirmed unequip fails and shows an error. The URL is restored
            // before the retry.
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");
            host.Execute("click InventoryController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            Assert.Equal("Unable to unequip the item.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);

            // The retry goes to the real server, so this second attempt succeeds.
            host.Execute("click InventoryController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");

            Assert.Equal("REMOVED FROM TEAMS", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            // Start.Call waits for the GetAccount reply. The server's teams list cores under
            // primalCoreIds.
            Start.Call(host, done => APIHelper.GetAccount(done));
            Assert.DoesNotContain(APIHelper.instance.getAccountResponse.data.teams, team => team.primalCoreIds.Contains("item-7"));
            Select("item-7");
            Assert.False(inventory.unequipButton.activeSelf);
        }

        [Fact]
        public void APrimalCoreWithoutGradeMetadataShowsItsDetailsAndButtons()
        {
            OpenInventory();
            // Only the session's copy of item-9 loses its metadata, so the panel must still build
            // its details without grade data.
            AxieSessionHelper.GetAccountItemsList().Find(item => item.id == "item-9").ItemMetadatas.items.Clear();
            host.Execute("click InventoryController.SelectFilterIndex 3");
            Select("item-9");

            Assert.Equal("Sun Core III", inventory.itemNameText.text);
            // A primal core shows no quantity, so the text is empty.
            Assert.Equal("", inventory.itemQuantityText.text);
            Assert.True(inventory.primalCoreButtons.activeSelf);
        }

        [Fact]
        public void AMorphScrollTappedAfterAnotherItemShowsItsOwnPartRow()
        {
            OpenInventory();
            host.Execute("click InventoryController.SelectFilterIndex 5");
            Select("item-29");
            // item-29 fills the stat rows first, and item-26 must replace them with its single
            // Part row.
            Select("item-26");

            Assert.Equal("Part", inventory.statNameTexts[0].text);
            Assert.Equal("Shell Horn", inventory.statValueTexts[0].text);
            // The part's image is the sprite named after the part id.
            Assert.Equal("aquatic-horn-01", inventory.statImages[0].sprite.name);
            Assert.False(inventory.statRoots[1].activeSelf);
            Assert.False(inventory.useButton.activeSelf);
        }

        [Fact]
        public void ATransCrystalOpensTheTransfusionOnTheAccountsCreaturesAndATransferFromThereGoesThrough()
        {
            OpenInventory();
            host.Execute("click InventoryController.SelectFilterIndex 5");
            Select("item-28");

            // Using a trans crystal opens the transfusion panel instead of spending the crystal
            // directly.
            host.Execute("click InventoryController.UseConsumableItem");

            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            Assert.True(transfusion.transfusionPanel.activeSelf);
            Assert.Equal("Ember Fang", transfusion.fromAxieNameText.text);
            Assert.Equal("Tidal", transfusion.toAxieNameText.text);
            // Changing the target and the source keeps trans-crystal-1 as the selected crystal.
            host.Execute("click TransfusionController.PrevToAxie");
            host.Execute("click TransfusionController.NextFromAxie");
            Assert.Equal("trans-crystal-1", transfusion.transCrystalList[transfusion.selectedTransCrystalIndex].id);
            host.Execute("click TransfusionController.TransferExp");
            Assert.Equal("TRANSFUSED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            // The server's stack of item-28 holds 2 after the transfer.
            Assert.Equal(2, Start.ServerItem(host, "item-28").quantity);
        }

        [Fact]
        public void APrimalChestIIGivesACoreOfRankEpicOrAbove()
        {
            OpenInventory();
            // The ids held before opening let the single new core be found by id.
            List<string> held = Start.ServerItems(host).Select(item => item.id).ToList();
            host.Execute("click InventoryController.SelectFilterIndex 2");
            Select("item-4");

            // UseItem opens one chest from the stack, unlike UseAllItem.
            host.Execute("click InventoryController.UseItem");

            AccountItemObj core = Start.ServerItems(host).Single(item => !held.Contains(item.id));
            Assert.Equal("PrimalCore", core.ItemBase.type);
            // Rank 4 is the lowest rank the check accepts.
            Assert.True(core.ItemBase.rank >= 4, core.ItemBase.name + " is below Epic.");
        }

        private void OpenInventory()
        {
            // Signing in for each test rebuilds the scene before the panel opens.
            Start.SignIn(host);
            host.Execute("click InventoryController.DisplayInventoryPanel");
            inventory = Object.FindObjectOfType<InventoryController>();
        }

        private void Select(string itemId)
        {
            // The host addresses nodes by index among InventoryNodeController components. Nodes
            // without an item have a null ref, hence the null-conditional. An id that isn't listed
            // gives -1, and the check after the click fails.
            int index = Nodes().FindIndex(node => node.accountItemRef?.id == itemId);
            host.Execute("click InventoryNodeController[" + index + "].SelectItem");
            Assert.Equal(itemId, inventory.selectedAccountItemRef.id);
        }

        private List<InventoryNodeController> Nodes()
        {
            return inventory.inventoryListContentRoot.GetComponentsInChildren<InventoryNodeController>().ToList();
        }

        private List<AccountItemObj> Shown()
        {
            // Empty nodes are skipped, so this holds only the items that are listed.
            return Nodes().Where(node => node.accountItemRef != null).Select(node => node.accountItemRef).ToList();
        }
    }
}
