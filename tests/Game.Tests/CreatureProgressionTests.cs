/*
 * Creature progression, played through the host's Lobby scene against the server stand-in: the
 * spirit morph, the spirit temple and the transfusion, ordinary and extreme.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every test checks the server through Server(), a fresh GetAccount call, as well as the
    /// lobby's own texts; the tests share one server, so items spent in one test stay spent for the
    /// next.
    /// </summary>
    public class CreatureProgressionTests : IClassFixture<ServerProcess>
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        public CreatureProgressionTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void MorphingAPartSavesItsMorphAndUsesTheScroll()
        {
            // Part 1 of creature 103 is selected for the morph.
            OpenSpiritMorph("103", 1);
            SpiritMorphController morph = Object.FindObjectOfType<SpiritMorphController>();
            Assert.Equal("MORPH", morph.morphButtonText.text);

            // Morphing asks for confirmation first, and the change is made only on Confirm.
            host.Execute("click SpiritMorphController.InitiateMorphPart");
            Assert.Equal("Confirm Morph?", Object.FindObjectOfType<ConfirmationController>().confirmationText.text);
            host.Execute("click ConfirmationController.Confirm");

            Assert.Equal("PART MORPHED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            // The server now holds the morph on part 1, the part shows its scroll, the count reads
            // 3/3, and scroll item-26 is gone from both the server and the session's scroll list.
            Assert.Equal("aquatic-horn-01", ServerAxie("103").parts[1].morphPartId);
            Assert.True(morph.scrollOnRoots[1].activeSelf);
            Assert.Equal("3/3", morph.morphPartCountText.text);
            Assert.Null(Server().listAccountItems.items.Find(item => item.id == "item-26"));
            Assert.Null(AxieSessionHelper.GetScrollList().Find(item => item.id == "item-26"));
        }

        [Fact]
        public void TheMorphButtonNamesWhyAPartCannotBeMorphed()
        {
            // Creature 102's part 3 has no morph, 101's part 3 is at its limit, and 101's part 0
            // lacks a scroll, and each reason gives its own button text.
            OpenSpiritMorph("102", 3);
            Assert.Equal("NO MORPH", Object.FindObjectOfType<SpiritMorphController>().morphButtonText.text);
            OpenSpiritMorph("101", 3);
            Assert.Equal("MAXED", Object.FindObjectOfType<SpiritMorphController>().morphButtonText.text);
            host.Execute("click SpiritMorphController.SelectPart 0");
            Assert.Equal("NO SCROLLS", Object.FindObjectOfType<SpiritMorphController>().morphButtonText.text);
        }

        [Fact]
        public void ALevel50CreatureIsRebornAtTheNextGradeAndALowerOneIsNot()
        {
            // The temple opens on creature 101, offering rebirth and previewing +19 health.
            Start.SignIn(host);
            host.Execute("click SpiritTempleController.InitiateAndDisplaySpiritTemple");
            SpiritTempleController temple = Object.FindObjectOfType<SpiritTempleController>();
            Assert.Equal("101", temple.selectedAxie.id);
            Assert.Equal("REBORN", temple.rebornButtonText.text);
            Assert.Equal("+19", temple.toHealthText.text);
            int shards = Server().accountWallet.shardAmount;

            // Rebirth costs 2000 shards and sets 101 to grade 2 at level 1 on the server; the
            // temple stays on 101 and shows the new grade.
            host.Execute("click SpiritTempleController.RefineSpirit");

            Assert.Equal("SPIRIT UPGRADED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.Equal(2, ServerAxie("101").spiritGrade);
            Assert.Equal(1, ServerAxie("101").level);
            Assert.Equal(shards - 2000, Server().accountWallet.shardAmount);
            Assert.Equal("101", temple.selectedAxie.id);
            Assert.Equal("2", temple.axieSpiritGradeText.text);

            // One step back reaches 104, which is below level 50. The button says so, and a forced
            // refine shows an error and leaves its grade at 0 on the server.
            host.Execute("click SpiritTempleController.PrevAxie");
            Assert.Equal("104", temple.selectedAxie.id);
            Assert.Equal("Lv 50 Required", temple.rebornButtonText.text);
            host.Execute("click SpiritTempleController.RefineSpirit");
            Assert.Equal("The creature must reach level 50.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            Assert.Equal(0, ServerAxie("104").spiritGrade);
        }

        [Fact]
        public void AMorphAndARebirthThatNoReplyReachesShowAnError()
        {
            OpenSpiritMorph("103", 1);
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            // Once the panel is open the address moves to a port from FreePort, so the calls below
            // get no reply.
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");

            host.Execute("click SpiritMorphController.InitiateMorphPart");
            host.Execute("click ConfirmationController.Confirm");
            Assert.Equal("Unable to morph the part.", lobby.errorText.text);

            host.Execute("click SpiritTempleController.InitiateAndDisplaySpiritTemple");
            host.Execute("click SpiritTempleController.RefineSpirit");
            Assert.Equal("Unable to refine the spirit.", lobby.errorText.text);
        }

        [Fact]
        public void AnOrdinaryTransfusionSwapsTheLevelsFromTheReplyAndUsesOneCrystal()
        {
            // The helper leaves giver 102 and receiver 104 selected.
            OpenTransfusionOn102And104(host);
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            Assert.Equal("trans-crystal-1", transfusion.transCrystalList[transfusion.selectedTransCrystalIndex].id);
            // Levels and the crystal count are read from the server before the transfer.
            int from = ServerAxie("102").level, to = ServerAxie("104").level, crystals = ServerQuantity("trans-crystal-1");

            host.Execute("click TransfusionController.TransferExp");

            // The levels swap: if 102 stood at 10 and 104 at 3, the reply, the server and the
            // texts all give 102 level 3 and 104 level 10.
            TransferExpResponseData reply = APIHelper.instance.transferExpResponse.data;
            Assert.Equal("TRANSFUSED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            Assert.Equal(to, reply.fromAxieExtData.level);
            Assert.Equal(from, reply.toAxieExtData.level);
            Assert.Equal(reply.fromAxieExtData.level, ServerAxie("102").level);
            Assert.Equal(reply.toAxieExtData.level, ServerAxie("104").level);
            Assert.Equal(to.ToString(), transfusion.fromAxieLevelText.text);
            Assert.Equal(from.ToString(), transfusion.toAxieLevelText.text);
            // One crystal is spent, on the server and in the session alike.
            Assert.Equal(crystals - 1, ServerQuantity("trans-crystal-1"));
            Assert.Equal(crystals - 1, AxieSessionHelper.GetAccountItemQuantityByItemBaseId("trans-crystal-1"));
        }

        [Fact]
        public void TheCrystalCountLeavesTheStackListedForSaleOut()
        {
            OpenTransfusionOn102And104(host);
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            Assert.Equal("trans-crystal-1", transfusion.transCrystalList[transfusion.selectedTransCrystalIndex].id);
            // Some trans-crystal-1 stack is listed for sale, and the count shown must equal
            // ServerQuantity, which sums GetAvailableQuantity over every stack of that base id.
            Assert.Contains(Server().listAccountItems.items, item => item.GetItemBaseId() == "trans-crystal-1" && item.quantityOnSale > 0);
            Assert.Equal(ServerQuantity("trans-crystal-1").ToString(), transfusion.transCrystalCountText.text);
        }

        [Fact]
        public void AnExtremeTransfusionIsPreviewedWithATokenAndTheConfirmationAppliesIt()
        {
            OpenExtremePreview(host);
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            // The preview shows before anything changes, and the request it holds carries a token
            // starting with "preview".
            Assert.True(transfusion.extremePreviewPanel.activeSelf);
            Assert.Contains("0 incoming / 0 slots", transfusion.extremeLeft.text);
            Assert.StartsWith("preview", PreviewToken(transfusion));
            int from = ServerAxie("102").level, to = ServerAxie("104").level;

            // Confirming closes the preview, swaps the levels on the server and spends the extreme
            // crystal.
            host.Execute("click TransfusionController.ConfirmExtreme");

            Assert.False(transfusion.extremePreviewPanel.activeSelf);
            Assert.Equal("Transfused", Object.FindObjectOfType<AxieLobbyController>().messageTitleText.text);
            Assert.Equal(to, ServerAxie("102").level);
            Assert.Equal(from, ServerAxie("104").level);
            Assert.Equal(0, ServerQuantity("trans-crystal-x"));
        }

        internal static string PreviewToken(TransfusionController transfusion)
        {
            // extremeRequest is private, so it is read by reflection. The ?. gives null when no
            // request is held, and a renamed field makes GetField return null and the next line
            // throw.
            FieldInfo field = typeof(TransfusionController).GetField("extremeRequest", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((TransferExpRequest)field.GetValue(transfusion))?.data.extremePreviewToken;
        }

        private void OpenSpiritMorph(string axieId, int partIndex)
        {
            Start.SignIn(host);
            host.Execute("click SpiritMorphController.InitializeSpiritMorphAxies");
            host.Execute("click SpiritMorphController.DisplaySpiritMorphPanel");
            // Steps forward until the wanted creature is selected; an id that is not in the list
            // would loop forever.
            while (Object.FindObjectOfType<SpiritMorphController>().axieList[Object.FindObjectOfType<SpiritMorphController>().axieIndex].id != axieId)
                host.Execute("click SpiritMorphController.NextAxie");
            host.Execute("click SpiritMorphController.SelectPart " + partIndex);
        }

        /// <summary>The pair 102 to 104: the receiver steps back past the giver to 104, the giver on to 102.</summary>
        internal static void OpenTransfusionOn102And104(Host host)
        {
            Start.SignIn(host);
            host.Execute("click TransfusionController.InitiateAndDisplayTranfusion");
            host.Execute("click TransfusionController.PrevToAxie");
            host.Execute("click TransfusionController.NextFromAxie");
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            // These asserts make the tests fail here if the steps above select a different pair.
            Assert.Equal("102", transfusion.selectedFromAxie.id);
            Assert.Equal("104", transfusion.selectedToAxie.id);
        }

        /// <summary>Chooses the extreme crystal, then reaches the preview through the extraction and back.</summary>
        internal static void OpenExtremePreview(Host host)
        {
            OpenTransfusionOn102And104(host);
            ChooseExtremeCrystal(host);
            // The spirit morph panel must be showing the giver, 102, before it is closed.
            host.Execute("click TransfusionController.ExtractFromSource");
            Assert.Equal("102", Object.FindObjectOfType<SpiritMorphController>().axieList[Object.FindObjectOfType<SpiritMorphController>().axieIndex].id);
            host.Execute("click SpiritMorphController.CloseSpiritMorphPanel");
        }

        internal static void ChooseExtremeCrystal(Host host)
        {
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            // Cycles the crystals until the extreme one is chosen; if it is not in the list this
            // never ends.
            while (transfusion.transCrystalList[transfusion.selectedTransCrystalIndex].id != "trans-crystal-x")
                host.Execute("click TransfusionController.NextTransCrystal");
        }

        internal static GetAccountResponseData Server(Host host)
        {
            // No callback is passed; the reply is read from APIHelper after host.Settle, so the
            // data comes from the server rather than the session.
            APIHelper.GetAccount(null);
            host.Settle();
            return APIHelper.instance.getAccountResponse.data;
        }

        private GetAccountResponseData Server()
        {
            return Server(host);
        }

        private Axie ServerAxie(string id)
        {
            return Server().axies.Find(axie => axie.id == id);
        }

        private int ServerQuantity(string itemBaseId)
        {
            // Sums the available quantity over every stack with the base id, so split stacks count
            // together.
            return Server().listAccountItems.items.FindAll(item => item.GetItemBaseId() == itemBaseId).Sum(item => item.GetAvailableQuantity());
        }
    }

    /// <summary>
    /// Spends the one extreme crystal, so it has a server of its own.
    /// </summary>
    public class ExtremeTransfusionRefusalTests : IClassFixture<ServerProcess>
    {
        private readonly Host host;

        public ExtremeTransfusionRefusalTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(new StringWriter());
        }

        [Fact]
        public void TheTransfuseButtonOpensTheExtremePreviewAndOnceTheCrystalIsSpentIsRefused()
        {
            CreatureProgressionTests.OpenTransfusionOn102And104(host);
            CreatureProgressionTests.ChooseExtremeCrystal(host);
            TransfusionController transfusion = Object.FindObjectOfType<TransfusionController>();
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();

            // With the extreme crystal chosen, the transfuse button opens the preview instead of
            // transferring at once.
            host.Execute("click TransfusionController.TransferExp");
            Assert.True(transfusion.extremePreviewPanel.activeSelf);
            Assert.NotNull(CreatureProgressionTests.PreviewToken(transfusion));
            host.Execute("click TransfusionController.ConfirmExtreme");
            Assert.Equal("Transfused", lobby.messageTitleText.text);
            // The server's record of 102 is fetched fresh to check the applied level.
            Assert.Equal(8, CreatureProgressionTests.Server(host).axies.Find(axie => axie.id == "102").level);

            // Choosing the spent crystal again and transfusing is refused with an error, and no
            // preview opens.
            CreatureProgressionTests.ChooseExtremeCrystal(host);
            host.Execute("click TransfusionController.TransferExp");
            Assert.Equal("No Extreme Trans Crystal left.", lobby.errorText.text);
            Assert.False(transfusion.extremePreviewPanel.activeSelf);
        }
    }
}
