/*
 * The mana rune forge, played through the host's Lobby scene against the server stand-in:
 * upgrade, reset, salvage, unequip, the filters, the details, bulk salvage with the toolbar, and
 * the marketplace's mana stats view. The tests share one server, so each reads the runes it uses
 * from the account as it finds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class ManaForgeTests : IClassFixture<ServerProcess>
    {
        private readonly Host host = new Host(TextWriter.Null);
        private readonly ServerProcess server;
        private ManaForgeController forge;

        public ManaForgeTests(ServerProcess server)
        {
            this.server = server;
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        }

        [Fact]
        public void UpgradingARuneByTwoRaisesItsGradeOnTheServerAndOnScreenAndSpendsItsDust()
        {
            OpenForge();
            int dust = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust);
            Select("item-14");
            host.Execute("click ManaForgeController.AddQuantity 1");
            host.Execute("click ManaForgeController.AddQuantity 1");
            Assert.Equal(dust + "/60", Text("ManageButtonGroup/Text_SlotCount"));

            host.Execute("click ManaForgeController.UpgradeItem");

            Assert.Equal(4, ServerGrade("item-14"));
            Assert.Equal("+4", Text("ManaCoreNode/Grade/TextGrade"));
            Assert.Equal(dust - 60, AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust));

            host.Execute("click ManaForgeController.AddQuantity 6");
            host.Execute("click ManaForgeController.AddQuantity 1");
            Assert.Equal("+10", Text("ManageButtonGroup/QuantityCount/Text_Qty"));
            Assert.Equal("Need Mana Dust", Text("ManageButtonGroup/Button_Upgrade/Text_Upgrade"));
            host.Execute("click ManaForgeController.UpgradeItem");
            Assert.Equal(4, ServerGrade("item-14"));
        }

        [Fact]
        public void ResetAndSalvageReturnDustAndAFavouriteIsNotSalvaged()
        {
            OpenForge();
            int dust = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust);
            Select("item-13");
            Assert.Equal("+221", Text("ManageButtonGroup/Button_Reset/ResetGain"));
            host.Execute("click ManaForgeController.ResetItem");
            host.Execute("click ConfirmationController.Confirm");
            Assert.Equal(0, ServerGrade("item-13"));

            Select("item-11");
            host.Execute("click ManaForgeController.ToggleFavouriteSelectedMana");
            host.Execute("click ManaForgeController.SalvageItem");
            Assert.Equal("Favourited mana runes cannot be salvaged.", Object.FindObjectOfType<AxieLobbyController>().messageText.text);
            Assert.False(Object.FindObjectOfType<ConfirmationController>().confirmationPanel.activeSelf);

            host.Execute("click ManaForgeController.ToggleFavouriteSelectedMana");
            host.Execute("click ManaForgeController.SalvageItem");
            host.Execute("click ConfirmationController.Confirm");
            Assert.Null(Start.ServerItem(host, "item-11"));
            Assert.Equal(dust + 221 + 5, AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust));
        }

        [Fact]
        public void AnEquippedRuneOffersUnequipThatReportsANoReplyAndTheServerRefusesToResetOrSalvageIt()
        {
            OpenForge();
            Select("item-12");
            Assert.True(GameObject.Find("Button_Unequip").activeInHierarchy);
            Assert.Null(GameObject.Find("Button_Reset"));

            Start.Call(host, done => APIHelper.ResetItem("wallet-1", "item-12", done));
            Assert.Equal("Star Mana II is in a team; remove it first.", APIHelper.instance.resetItemResponse.resultMessage);
            Start.Call(host, done => APIHelper.UpgradeItem("wallet-1", "item-12", 6, done));
            Assert.StartsWith("Not enough Mana Dust", APIHelper.instance.upgradeItemResponse.resultMessage);

            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");
            host.Execute("click ManaForgeController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            Assert.Equal("Mana Forge request failed", Object.FindObjectOfType<AxieLobbyController>().errorText.text);

            host.Execute("click ManaForgeController.AttemptRemoveEquip");
            host.Execute("click ConfirmationController.Confirm");
            Start.Call(host, done => APIHelper.GetAccount(done));
            Assert.DoesNotContain(APIHelper.instance.getAccountResponse.data.teams, team => team.manaCoreIds.Contains("item-12"));
            Assert.True(GameObject.Find("Button_Reset").activeInHierarchy);
            Start.Call(host, done => APIHelper.SalvageItem("wallet-1", "item-12", done));
            Assert.Equal("Star Mana II must be reset to grade 0 before it is salvaged.", APIHelper.instance.salvageItemResponse.resultMessage);
        }

        [Fact]
        public void BulkSalvageOfThreeRunesIsSentUntilTheServerCommitsAllAndListsTheDust()
        {
            OpenForge();
            int dust = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust);
            host.Execute("press CoreSalvageToolbar/modeButton");
            host.Execute("click ManaForgeController.NextColorFilter");
            host.Execute("press CoreSalvageToolbar/allButton");
            host.Execute("press CoreSalvageToolbar/reviewButton");
            Assert.Equal("Salvage (3/99)", forge.salvageToolbar.reviewLabel.text);
            host.Execute("press CoreSalvageToolbar/reviewButton");
            Assert.Equal("Salvage 3 Mana runes for 30 Mana Dust?", Object.FindObjectOfType<ConfirmationController>().confirmationText.text);

            host.Execute("click ConfirmationController.Confirm");

            Assert.All(new[] { "item-121", "item-122", "item-123" }, id => Assert.Null(Start.ServerItem(host, id)));
            Assert.Equal(dust + 30, AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust));
            ObtainedController obtained = Object.FindObjectOfType<ObtainedController>();
            Assert.Equal("SALVAGED 3 / 3", obtained.obtainedTitleText.text);
            Assert.Equal("30", obtained.obtainedNodeControllers.Single().itemQuantityText.text);
            Assert.Equal("Multi-Select", forge.salvageToolbar.modeLabel.text);
        }

        [Fact]
        public void TheDetailOfARuneWithAColourBadgeShowsItsChargeAndActiveTiers()
        {
            OpenForge();
            host.Execute("click ManaForgeController.PrevGradeFilter");
            Assert.Null(forge.selectedManaCoreRef);
            host.Execute("click ManaForgeController.NextGradeFilter");
            Select("item-12");

            Assert.Equal("Charge Tiers", Text("ManaCoreNode/Badge_ChargeTiers/Text_ChargeTiers"));
            Assert.Equal("2 Active Tiers", Text("ManaCoreNode/Badge_ActiveTiers/Text_ActiveTiers"));
            Assert.Equal("Star", Text("ManaCoreNode/Badge_ManaColor/Text_ManaColor"));
            Assert.Equal("Tier 2 - Charge 20: +15% Shield", Text("ManaTierPanel/Mana Tier 2/BaseFactor"));
        }

        [Fact]
        public void FiltersStartUnfilteredWrapAndKeepOnlyMatchingRunes()
        {
            OpenForge();
            Assert.Equal(AxieSessionHelper.GetManaCoreList().Count, Shown().Count);
            Assert.Equal("All Effects", forge.effectFilterText.text);

            host.Execute("click ManaForgeController.PrevEffectFilter");
            Assert.Equal("Gain Random", forge.effectFilterText.text);
            Assert.Equal(new[] { "item-14" }, Shown());

            host.Execute("press ManaForgeController/forgePanel/ManaFilterGroup/ManaEffectFilter/Button_Stage_Arrow_R");
            host.Execute("click ManaForgeController.NextEffectFilter");
            host.Execute("click ManaForgeController.NextEffectFilter");
            host.Execute("click ManaForgeController.NextEffectFilter");
            Assert.Equal("Shield", forge.effectFilterText.text);
            Assert.Equal(new[] { "item-12" }, Shown());

            host.Execute("click ManaForgeController.PrevColorFilter");
            host.Execute("click ManaForgeController.PrevColorFilter");
            Assert.Equal("Moon", forge.colorFilterText.text);
            Assert.Empty(Shown());
            Assert.Null(forge.selectedManaCoreRef);
            Assert.Null(GameObject.Find("ManaCoreNode"));
        }

        [Fact]
        public void TheMarketplaceStatsViewShowsTheTiersOfAManaCoreItemAndHidesForOtherItems()
        {
            OpenForge();
            MarketplaceManaCoreStatsView view = new GameObject("stats").AddComponent<MarketplaceManaCoreStatsView>();
            for (int i = 0; i < 3; i++)
            {
                GameObject root = new GameObject("row" + i);
                view.rows.Add(new MarketplaceManaCoreStatRowView
                {
                    root = root,
                    thresholdText = root.AddComponent<TextMeshProUGUI>(),
                    factorText = new GameObject("factor").AddComponent<TextMeshProUGUI>()
                });
            }
            List<AccountItemObj> items = AxieSessionHelper.GetAccountItemsList();

            view.Bind(items.Find(item => item.id == "item-12"));

            Assert.True(view.gameObject.activeSelf);
            Assert.Equal(new[] { "", "20" }, view.rows.Take(2).Select(row => row.thresholdText.text));
            Assert.Equal(new[] { "+1 Star", "+15% Shield" }, view.rows.Take(2).Select(row => row.factorText.text));
            Assert.False(view.rows[2].root.activeSelf);

            view.Bind(items.Find(item => item.id == "item-15"));
            Assert.False(view.gameObject.activeSelf);
        }

        private void OpenForge()
        {
            Start.SignIn(host);
            host.Execute("click ManaForgeController.DisplayForgePanel");
            forge = Object.FindObjectOfType<ManaForgeController>();
        }

        private void Select(string itemId)
        {
            int index = forge.manaCoreContentRoot.GetComponentsInChildren<ManaForgeNodeController>()
                .ToList().FindIndex(node => node.manaCoreRef?.accountItemObj.id == itemId);
            host.Execute("click ManaForgeNodeController[" + index + "].Select");
            Assert.Equal(itemId, forge.selectedManaCoreRef.accountItemObj.id);
        }

        private List<string> Shown()
        {
            return forge.manaCoreContentRoot.GetComponentsInChildren<ManaForgeNodeController>()
                .Where(node => node.manaCoreRef != null).Select(node => node.manaCoreRef.accountItemObj.id).ToList();
        }

        private string Text(string path)
        {
            Transform found = forge.transform.Find("forgePanel/ManaGroupRight/" + path);
            return found.gameObject.activeInHierarchy ? found.GetComponent<TextMeshProUGUI>().text : null;
        }

        private int ServerGrade(string itemId)
        {
            ManaCoreObj core = new ManaCoreObj();
            core.ConvertFromAccountItem(Start.ServerItem(host, itemId));
            return core.grade;
        }
    }
}
