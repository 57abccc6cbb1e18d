/*
 * The team editor, played through the host's Lobby scene against the server stand-in: picking and
 * removing creatures, the crystal and primal core pickers, creating a team and a refused save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class TeamEditorTests : IClassFixture<ServerProcess>
    {
        /// <summary>
        /// The host writes command output here, and it builds up over a whole test, so a text read
        /// must clear the builder first if its result has to stand alone.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        public TeamEditorTests(ServerProcess server)
        {
            // Set before the Host is built, so anything that reads GAME_API_URL while the host
            // starts already sees the fixture's URL.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void APickAndARemovalAreSavedWhenTheEditorCloses()
        {
            OpenEditor(0);
            host.Execute("click AxieSelectedController[1].RemoveSelectedAxie");
            // Drops the sign-in and click output, so the DoesNotContain check sees only the text
            // of slot 1.
            output.GetStringBuilder().Clear();
            host.Execute("text AxieSelectedController[1]");
            Assert.DoesNotContain("axieName", output.ToString());
            // The card for axie "104" is found by its position among the children, because the
            // click command names controllers by index.
            int ripple = Array.FindIndex(Object.FindObjectOfType<EditTeamController>().axieSelectionContentRoot
                .GetComponentsInChildren<AxieSelectionController>(), card => card.axieRef.id == "104");
            host.Execute("click AxieSelectionController[" + ripple + "].SelectCharacter");
            host.Execute("click EditTeamController.CloseEditTeam");

            Assert.False(Object.FindObjectOfType<EditTeamController>().editTeamPanel.activeSelf);
            // Slot 1 was emptied and then 104 was picked, and the expected list is 101, 104, 103,
            // so the pick fills the emptied middle slot and the other slots keep their places.
            Assert.Equal(new List<string> { "101", "104", "103" }, ServerTeams()[0].axieIds);
            // The output is not cleared before this read, but the expected path names slot 1, and
            // slot 1's earlier text held no axieName.
            host.Execute("scene Lobby");
            host.Execute("text AxieSelectedController[1]");
            Assert.Contains("axieSelectedControllers1/axieRootPanel/axieName: Ripple", output.ToString());
        }

        [Fact]
        public void ThePickersEquipAndClearASlotAndMarkWhatAnotherSlotHoldsInUse()
        {
            OpenEditor(1);
            host.Execute("click AxieSelectionController[1].SelectCharacter");
            AxieEquipmentController equipment = Object.FindObjectOfType<AxieEquipmentController>();

            // Slot 0 equips item-23 first, so that slot 1's picker can then show that cell as in
            // use and without an equip button.
            OpenPicker(0, "OpenMetaSelect");
            host.Execute("click MetaSelectNodeController[" + MetaCell("item-23") + "].SelectMeta");
            Assert.Equal("item-23", AxieSessionHelper.GetCurrentEditTeamMetaIds()[0]);
            Assert.Equal("Glacier Crystal I", equipment.metaNameText.text);
            OpenPicker(1, "OpenMetaSelect");
            MetaSelectNodeController[] cells = Object.FindObjectOfType<MetaSelectController>().metaContentRoot.GetComponentsInChildren<MetaSelectNodeController>();
            Assert.True(cells[MetaCell("item-23")].inUseButton.activeSelf);
            Assert.False(cells[MetaCell("item-23")].equipButton.activeSelf);
            Assert.True(cells[MetaCell("item-37")].onSaleButton.activeSelf);
            OpenPicker(0, "OpenMetaSelect");
            host.Execute("click MetaSelectNodeController[" + MetaCell("item-23") + "].DeselectSlot");
            // A cleared slot holds the string "null", unlike the untouched slot in the
            // refused-save test, which is a null reference.
            Assert.Equal("null", AxieSessionHelper.GetCurrentEditTeamMetaIds()[0]);
            Assert.Equal("None", equipment.metaNameText.text);

            OpenPicker(0, "OpenPrimalCoreSelect");
            host.Execute("click PrimalCoreSelectNodeController[" + PrimalCell("item-8") + "].SelectPrimalCore");
            Assert.Equal("Star Core II +5", equipment.primalCoreNameText.text);
            // Equipping a primal core turns slot 0's enchant root on, and clearing the core turns
            // it off again.
            Assert.True(Object.FindObjectOfType<EditTeamController>().axieSelectedControllers[0].enchantRoot.activeSelf);
            OpenPicker(1, "OpenPrimalCoreSelect");
            PrimalCoreSelectNodeController[] coreCells = Object.FindObjectOfType<PrimalCoreSelectController>().primalCoreContentRoot.GetComponentsInChildren<PrimalCoreSelectNodeController>();
            Assert.True(coreCells[PrimalCell("item-8")].inUseButton.activeSelf);
            OpenPicker(0, "OpenPrimalCoreSelect");
            host.Execute("click PrimalCoreSelectNodeController[" + PrimalCell("item-8") + "].DeselectSlot");
            Assert.Equal("null", AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds()[0]);
            Assert.False(Object.FindObjectOfType<EditTeamController>().axieSelectedControllers[0].enchantRoot.activeSelf);
        }

        [Fact]
        public void CreatingATeamAddsOneToTheAccountAndChoosesIt()
        {
            Start.SignIn(host);
            // The new team is expected at index teams. For example, with 2 teams it sits at index
            // 2 and is named "Team 3".
            int teams = ServerTeams().Count;

            host.Execute("click TeamCreateController.CreateTeam");

            Assert.Equal(teams + 1, ServerTeams().Count);
            Assert.Equal("Team " + (teams + 1), Object.FindObjectOfType<TeamSelectController>().teamNameText.text);
            Assert.Equal(ServerTeams()[teams].id, AxieSessionHelper.GetCurrentEditTeam().id);
        }

        [Fact]
        public void ARefusedSaveShowsTheServersMessageAndTheTeamItHolds()
        {
            OpenEditor(0);
            // Puts an id the server does not know into slot 2, so that the save made on close is
            // refused.
            AxieSessionHelper.SetCurrentEditTeamMeta(2, "item-999");

            host.Execute("click EditTeamController.CloseEditTeam");

            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            Assert.True(lobby.errorPanel.activeSelf);
            Assert.Equal("Unknown item: item-999", lobby.errorText.text);
            // After the refusal the editor stays open, and slot 2 reads null both locally and on
            // the server.
            Assert.True(Object.FindObjectOfType<EditTeamController>().editTeamPanel.activeSelf);
            Assert.Null(AxieSessionHelper.GetCurrentEditTeamMetaIds()[2]);
            Assert.Null(ServerTeams()[0].metaIds[2]);
        }

        /// <summary>
        /// Every editor test starts from a fresh sign-in, then selects the team by its index before
        /// opening the editor.
        /// </summary>
        private void OpenEditor(int teamIndex)
        {
            Start.SignIn(host);
            host.Execute("click TeamSelectController.SelectTeam " + teamIndex);
            host.Execute("click EditTeamController.DisplayEditTeam");
        }

        /// <summary>
        /// picker is the name of a method on AxieEquipmentController, such as "OpenMetaSelect" or
        /// "OpenPrimalCoreSelect".
        /// </summary>
        private void OpenPicker(int slot, string picker)
        {
            host.Execute("click AxieSelectedController[" + slot + "].ViewEquipment");
            host.Execute("click AxieEquipmentController." + picker);
        }

        /// <summary>
        /// A cell holds only an index into metaList, so the id is read through it. The picker must
        /// be in the scene, and the result is -1 when no cell holds the item.
        /// </summary>
        private static int MetaCell(string itemId)
        {
            MetaSelectController picker = Object.FindObjectOfType<MetaSelectController>();
            return Array.FindIndex(picker.metaContentRoot.GetComponentsInChildren<MetaSelectNodeController>(),
                cell => picker.metaList[cell.index].accountItemObj.id == itemId);
        }

        private static int PrimalCell(string itemId)
        {
            return Array.FindIndex(Object.FindObjectOfType<PrimalCoreSelectController>().primalCoreContentRoot.GetComponentsInChildren<PrimalCoreSelectNodeController>(),
                cell => cell.primalCoreRef.accountItemObj.id == itemId);
        }

        /// <summary>
        /// Settle runs before the response is read, so the list returned is the server's copy and
        /// not the editor's session state.
        /// </summary>
        private List<TeamObj> ServerTeams()
        {
            APIHelper.GetAccount(null);
            host.Settle();
            return APIHelper.instance.getAccountResponse.data.teams;
        }
    }
}
