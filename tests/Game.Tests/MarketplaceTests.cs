/*
 * The marketplace, played through the host's Lobby scene against the server stand-in: listing an
 * item up to the limit, collecting and relisting the account's ended listings (the sell tab then
 * drops the sold item), and the auctions of the other wallets with their bid popup, bids, refusals
 * and collects. The tests share one server, so each uses its own listings and compares what it
 * changes with what it found.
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
    public class MarketplaceTests : IClassFixture<ServerProcess>
    {
        private readonly Host host = new Host(TextWriter.Null);

        public MarketplaceTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        }

        [Fact]
        public void ListingAnItemPutsItOnTheServerAndRaisesTheCounterUntilTheLimitShowsMaxedListing()
        {
            MarketplaceSellController sell = OpenSell();
            int count = sell.listingCount;
            SelectSellItem(sell, "item-6");
            host.Execute("click MarketplaceSellController.AddPrice");
            host.Execute("click MarketplaceSellController.AttemptListItem");
            host.Execute("click ConfirmationController.Confirm");

            Start.Call(host, done => APIHelper.GetItemsByAccount(done, "wallet-1"));
            MarketplaceItemObj listed = APIHelper.instance.getMarketplaceItemsResponse.data.Single(l => l.AccountItem.id == "item-6");
            Assert.Equal(70, listed.price);
            Assert.Equal((count + 1) + "/5", sell.maxListingText.text);
            Assert.Equal("LISTED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            host.Execute("click MarketplaceSellController.InitializeListing");
            Assert.Contains(ListingRows(sell), row => row.marketplaceItemRef.id == listed.id);

            host.Execute("click MarketplaceSellController.DisplaySellPanel");
            foreach (string itemId in new[] { "item-26", "item-27", "item-22", "item-23" }.Take(4 - count))
            {
                SelectSellItem(sell, itemId);
                host.Execute("click MarketplaceSellController.AttemptListItem");
                host.Execute("click ConfirmationController.Confirm");
            }
            SelectSellItem(sell, "item-24");
            Assert.Equal("5/5", sell.maxListingText.text);
            Assert.Equal("MAXED LISTING", sell.sellButtonText.text);
            Assert.False(sell.sellButtonGroup.interactable);
        }

        [Fact]
        public void EndedListingsGiveTheirSaleOrTheirItemBackAnUnsoldOneIsRelistedAndTheSellTabDropsTheSoldItem()
        {
            MarketplaceSellController sell = OpenSell();
            host.Execute("click MarketplaceSellController.InitializeListing");
            int gems = AxieSessionHelper.GetAccountWallet().gemAmount;

            host.Execute("click MarketplaceListingItemNodeController[" + ListingRow(sell, "mi-1") + "].ViewBids");
            Assert.Equal(3, Object.FindObjectOfType<MarketplaceBidHistoryController>().controllers.Count);
            host.Execute("click MarketplaceListingItemNodeController[" + ListingRow(sell, "mi-1") + "].CollectItem");
            Assert.Equal(gems + 240, AxieSessionHelper.GetAccountWallet().gemAmount);
            Assert.Equal(gems + 240, ServerAccount().accountWallet.gemAmount);

            host.Execute("click MarketplaceListingItemNodeController[" + ListingRow(sell, "mi-2") + "].CollectItem");
            Assert.Equal(0, ServerAccount().listAccountItems.items.Single(item => item.id == "item-1").quantityOnSale);
            Assert.DoesNotContain(ListingRows(sell), row => row.marketplaceItemRef.id == "mi-1" || row.marketplaceItemRef.id == "mi-2");

            MarketplaceListingItemNodeController expired = ListingRows(sell)[ListingRow(sell, "mi-9")];
            Assert.Equal("Expired", expired.statusText.text);
            host.Execute("click MarketplaceListingItemNodeController[" + ListingRow(sell, "mi-9") + "].RelistItem");
            host.Execute("click ConfirmationController.Confirm");
            Start.Call(host, done => APIHelper.GetItemsByAccount(done, "wallet-1"));
            Assert.True(APIHelper.instance.getMarketplaceItemsResponse.data.Single(l => l.id == "mi-9").endDate > DateUtil.GetCurrentUnixTimestamp());
            Assert.Equal("NO BIDS", ListingRows(sell)[ListingRow(sell, "mi-9")].viewBidsText.text);

            host.Execute("click MarketplaceSellController.DisplaySellPanel");
            Assert.DoesNotContain(sell.marketplaceSellItemContentRoot.GetComponentsInChildren<MarketplaceSellItemNodeController>(), cell => cell.accountItemRef?.id == "item-37");
        }

        [Fact]
        public void TheOtherWalletsAuctionsShowAndABidTakesTheGemsAndLeads()
        {
            MarketplaceBuyController buy = OpenBuy();
            MarketplaceAuctionItemNodeController[] cards = buy.marketplaceAuctionItemContentRoot.GetComponentsInChildren<MarketplaceAuctionItemNodeController>();
            Assert.Equal(new[] { "mi-5", "mi-6", "mi-4" }, cards.Select(card => card.marketplaceItemRef.id));
            Assert.Equal("Seller: Rival", cards[1].sellerText.text);
            Assert.Equal("[Latest Bid: 120 Gem by Collector]", cards[1].bidStatusText.text);
            Assert.Equal("130", cards[1].priceText.text);
            Assert.Equal("[No Bids]", cards[0].bidStatusText.text);
            int gems = AxieSessionHelper.GetAccountWallet().gemAmount;

            host.Execute("click MarketplaceAuctionItemNodeController[" + AuctionCard(buy, "mi-5") + "].DisplayBidScreen");
            host.Execute("click MarketplaceAuctionItemBidController.AttemptBidItem");
            host.Execute("click ConfirmationController.Confirm");

            Assert.Equal(gems - 150, AxieSessionHelper.GetAccountWallet().gemAmount);
            Assert.Equal(gems - 150, ServerAccount().accountWallet.gemAmount);
            Assert.Equal("BID PLACED", Object.FindObjectOfType<ObtainedController>().obtainedTitleText.text);
            MarketplaceBidNodeController bid = BidCards(buy).Single(card => card.marketplaceItemRef.AccountItem.id == "item-151");
            Assert.Equal("Bid Leading", bid.bidStatusText.text);
            Assert.Equal("150", bid.priceText.text);
            Assert.False(bid.collectButtonGroup.interactable);
        }

        [Fact]
        public void ALowBidTheTopBidAndOnesOwnListingAreRefused()
        {
            MarketplaceBuyController buy = OpenBuy();
            MarketplaceAuctionItemBidController popup = Object.FindObjectOfType<MarketplaceAuctionItemBidController>();
            int gems = AxieSessionHelper.GetAccountWallet().gemAmount;
            host.Execute("click MarketplaceAuctionItemNodeController[" + AuctionCard(buy, "mi-6") + "].DisplayBidScreen");
            Assert.Equal(130, popup.selectedPrice);
            popup.selectedPrice = 120;
            host.Execute("click MarketplaceAuctionItemBidController.BidItem");

            Assert.Equal("The bid must be at least 130 gems.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            Assert.Equal(gems, ServerAccount().accountWallet.gemAmount);
            Assert.True(popup.bidButtonGroup.interactable);

            host.Execute("click MarketplaceAuctionItemNodeController[" + AuctionCard(buy, "mi-4") + "].DisplayBidScreen");
            Assert.False(popup.bidButtonGroup.interactable);
            Start.Call(host, done => APIHelper.BidItem(BidRequest("mi-4", null, 720), done));
            Assert.Equal("You already hold the top bid.", APIHelper.instance.bidItemResponse.resultMessage);
            Start.Call(host, done => APIHelper.BidItem(BidRequest("mi-3", null, 200), done));
            Assert.Equal("You cannot bid on your own listing.", APIHelper.instance.bidItemResponse.resultMessage);
        }

        [Fact]
        public void AWonBidGivesTheItemAndALostBidGivesItsGemsBack()
        {
            MarketplaceBuyController buy = OpenBuy();
            int gems = AxieSessionHelper.GetAccountWallet().gemAmount;
            int runes = AxieSessionHelper.GetAccountItemsList().Count(item => item.accountItemItemBaseId == "star-mana-2");
            Assert.Equal("Bid Won", BidCards(buy)[BidCard(buy, "bid-8")].bidStatusText.text);

            host.Execute("click MarketplaceBidNodeController[" + BidCard(buy, "bid-8") + "].CollectBid");
            Assert.Equal(runes + 1, AxieSessionHelper.GetAccountItemsList().Count(item => item.accountItemItemBaseId == "star-mana-2"));
            Assert.Equal(runes + 1, ServerAccount().listAccountItems.items.Count(item => item.accountItemItemBaseId == "star-mana-2"));
            Assert.Equal("Collected", BidCards(buy)[BidCard(buy, "bid-8")].bidStatusText.text);

            Assert.Equal("Bid Lost", BidCards(buy)[BidCard(buy, "bid-9")].bidStatusText.text);
            host.Execute("click MarketplaceBidNodeController[" + BidCard(buy, "bid-9") + "].CollectBid");
            Assert.Equal(gems + 70, AxieSessionHelper.GetAccountWallet().gemAmount);
            Assert.Equal(gems + 70, ServerAccount().accountWallet.gemAmount);
            Assert.Equal("Collected", BidCards(buy)[BidCard(buy, "bid-9")].bidStatusText.text);
        }

        [Fact]
        public void TheBidPopupShowsAScrollsSkillsPowerRequirementAndAGradedCoresStatsAtItsGrade()
        {
            MarketplaceBuyController buy = OpenBuy();
            host.Execute("click MarketplaceAuctionItemNodeController[" + AuctionCard(buy, "mi-5") + "].DisplayBidScreen");

            MarketplaceAuctionItemBidController popup = Object.FindObjectOfType<MarketplaceAuctionItemBidController>();
            Assert.Equal("Spike Tail (Level 5)", popup.skillPartNameText.text);
            Assert.True(popup.skillResourceRoot.activeSelf);
            Assert.Equal("2", popup.skillResourceText.text);
            Assert.Equal("Power", popup.skillResourceImage.sprite.name);

            host.Execute("click MarketplaceAuctionItemNodeController[" + AuctionCard(buy, "mi-4") + "].DisplayBidScreen");
            Assert.Equal("+2", popup.itemQuantityText.text);
            Assert.Equal(new[] { "48%", "1", "24%" }, popup.statValueTexts.Select(text => text.text));
        }

        [Fact]
        public void TheSellDetailsOfAManaRuneShowItsTiersOnTheStatsRows()
        {
            SelectSellItem(OpenSell(), "item-13");

            MarketplaceManaCoreStatsView view = Object.FindObjectOfType<MarketplaceManaCoreStatsView>();
            Assert.Equal(new[] { "+1 Moon", "+15% Heal", "+25% Heal" }, view.rows.Where(row => row.root.activeSelf).Select(row => row.factorText.text));
        }

        private MarketplaceSellController OpenSell()
        {
            Start.SignIn(host);
            host.Execute("click MarketplaceModeSelectController.DisplayMarketplaceModeSelect");
            host.Execute("click MarketplaceModeSelectController.DisplayMarketplaceSell");
            return Object.FindObjectOfType<MarketplaceSellController>();
        }

        private MarketplaceBuyController OpenBuy()
        {
            Start.SignIn(host);
            host.Execute("click MarketplaceModeSelectController.DisplayMarketplaceModeSelect");
            host.Execute("click MarketplaceModeSelectController.DisplayMarketplaceBuy");
            return Object.FindObjectOfType<MarketplaceBuyController>();
        }

        private void SelectSellItem(MarketplaceSellController sell, string itemId)
        {
            int index = Array.FindIndex(sell.marketplaceSellItemContentRoot.GetComponentsInChildren<MarketplaceSellItemNodeController>(),
                cell => cell.accountItemRef?.id == itemId);
            host.Execute("click MarketplaceSellItemNodeController[" + index + "].SelectItem");
            Assert.Equal(itemId, sell.selectedAccountItemRef.id);
        }

        private static MarketplaceListingItemNodeController[] ListingRows(MarketplaceSellController sell)
        {
            return sell.marketplaceListingItemContentRoot.GetComponentsInChildren<MarketplaceListingItemNodeController>();
        }

        private static int ListingRow(MarketplaceSellController sell, string marketplaceItemId)
        {
            return Array.FindIndex(ListingRows(sell), row => row.marketplaceItemRef?.id == marketplaceItemId);
        }

        private static int AuctionCard(MarketplaceBuyController buy, string marketplaceItemId)
        {
            return Array.FindIndex(buy.marketplaceAuctionItemContentRoot.GetComponentsInChildren<MarketplaceAuctionItemNodeController>(),
                card => card.marketplaceItemRef.id == marketplaceItemId);
        }

        private static MarketplaceBidNodeController[] BidCards(MarketplaceBuyController buy)
        {
            return buy.marketplaceBidContentRoot.GetComponentsInChildren<MarketplaceBidNodeController>();
        }

        private static int BidCard(MarketplaceBuyController buy, string bidId)
        {
            return Array.FindIndex(BidCards(buy), card => card.marketplaceItemBidRef.id == bidId);
        }

        private static MarketplaceBidRequest BidRequest(string marketplaceItemId, string bidId, int price)
        {
            MarketplaceBidRequest request = new MarketplaceBidRequest();
            request.data = new MarketplaceBidRequestData("wallet-1", marketplaceItemId, bidId, price);
            return request;
        }

        private GetAccountResponseData ServerAccount()
        {
            Start.Call(host, done => APIHelper.GetAccount(done));
            return APIHelper.instance.getAccountResponse.data;
        }
    }
}
