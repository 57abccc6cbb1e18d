/*
 * Stands in for the game's server: the one account it serves (wallet, items, creatures, teams,
 * marketplace listings and bids, boss raids), held as JSON loaded from the seed file, and the effect of each
 * endpoint on it. Costs, returns and rates come from the game data file; random outcomes come from
 * one seeded random source. A refused request leaves the account as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class Refusal : Exception
    {
        public readonly string Code;
        public readonly JToken ReplyData;

        public Refusal(string code, string message, JToken data = null) : base(message)
        {
            Code = code;
            ReplyData = data;
        }
    }

    public class Account
    {
        private const int EnchantCrystalRequired = 3;
        private const int FragmentsPerEssence = 10;
        private const int DefaultSalvageDust = 5;
        private const long ListingSeconds = 24 * 60 * 60;
        private const int BatchChunk = 2;
        private static readonly string[] SlotLists = { "primalCoreIds", "metaIds", "manaCoreIds" };
        private const int TeamSlots = 3;
        private const int MaxUseQuantity = 500;

        private JObject state;
        private readonly JObject data;
        private readonly Random random;
        private readonly Dictionary<string, Func<JObject, JToken>> endpoints;
        private string previewToken;
        private string previewKey;

        public Account(string seedPath, string gameDataPath, int randomSeed)
        {
            state = JObject.Parse(File.ReadAllText(seedPath));
            data = JObject.Parse(File.ReadAllText(gameDataPath));
            random = new Random(randomSeed);
            endpoints = new Dictionary<string, Func<JObject, JToken>>
            {
                ["login"] = Login,
                ["get-account"] = r => GetAccount(),
                ["get-account-items"] = r => new JObject { ["listAccountItems"] = ItemList() },
                ["update-profile-icon-id"] = UpdateProfileIconId,
                ["use-item"] = UseItem,
                ["upgrade-item"] = UpgradeItem,
                ["reset-item"] = ResetItem,
                ["salvage-item"] = r => Batch(Ids(r["accountItemId"]), false, SalvageItem),
                ["salvage-core-batch"] = r => Batch(Ids(r["accountItemIds"]), true, SalvageItem),
                ["enchant-item"] = EnchantItem,
                ["disenchant-item"] = DisenchantItem,
                ["remove-equip"] = RemoveEquip,
                ["craft-meta"] = r => CraftMeta(r, false),
                ["craft-meta-batch"] = r => CraftMeta(r, true),
                ["upgrade-meta"] = UpgradeMeta,
                ["salvage-meta"] = r => Batch(Ids(r["accountItemId"]), false, SalvageMeta),
                ["salvage-meta-batch"] = r => Batch(Ids(r["accountItemIds"]), true, SalvageMeta),
                ["list-item"] = ListItem,
                ["relist-item"] = RelistItem,
                ["collect-marketplace-item-sales"] = r => CollectListing(r, true),
                ["collect-marketplace-item-return"] = r => CollectListing(r, false),
                ["get-items-by-account"] = GetItemsByAccount,
                ["get-bids-by-item"] = GetBidsByItem,
                ["get-open-marketplace-items"] = GetOpenMarketplaceItems,
                ["get-bids-by-account"] = GetBidsByAccount,
                ["bid-item"] = BidItem,
                ["collect-bid"] = CollectBid,
                ["morph-part"] = MorphPart,
                ["refine-spirit"] = RefineSpirit,
                ["transfer-exp"] = r => Transfuse(r, false),
                ["preview-extreme-transfusion"] = r => Transfuse(r, true),
                ["update-team"] = UpdateTeam,
                ["create-team"] = CreateTeam,
                ["submit-battle-result"] = SubmitBattleResult,
                ["boss-raid-refresh-lobby"] = RaidList,
                ["boss-raid-refresh-my-raids"] = RaidList,
                ["boss-raid-refresh-board"] = r => new JArray(Table("bossRaidBases")),
                ["boss-raid-refresh-detail"] = RaidDetail,
                ["boss-raid-open"] = OpenRaid,
                ["boss-raid-initiate"] = InitiateRaid,
                ["boss-raid-end"] = EndRaid,
                ["boss-raid-claim"] = r => ClaimRaids(new[] { Raid((string) r["bossRaidId"]) }, (string) r["tier"]),
                ["boss-raid-claim-all"] = r => ClaimRaids(Raids.Children<JObject>(), null),
            };
        }

        public static JObject Reply(string code, string message, JToken replyData) =>
            new JObject { ["resultCode"] = code, ["resultMessage"] = message, ["data"] = replyData };

        public JObject Handle(string endpoint, JObject body, string accessToken, string sessionId)
        {
            // A device that logged in with the Login QR holds the token alone, without a session id.
            bool signedIn = accessToken == (string) state["accessToken"]
                && (string.IsNullOrEmpty(sessionId) || sessionId == (string) state["sessionId"]) && (bool) state["sessionActive"];
            if (endpoint == "session-check")
            {
                return new JObject
                {
                    ["resultCode"] = "0",
                    ["resultMessage"] = signedIn ? "Session is active." : "Session is not active.",
                    ["authState"] = signedIn ? "active" : "inactive",
                };
            }
            Func<JObject, JToken> effect;
            if (!endpoints.TryGetValue(endpoint, out effect))
                return Reply("400", "Unknown endpoint: " + endpoint, null);
            JObject request = body["data"] as JObject ?? new JObject();
            JObject before = (JObject) state.DeepClone();
            try
            {
                if (endpoint != "login")
                {
                    Check(signedIn, "401", "Not signed in or the session has ended.");
                    string walletId = (string) request["accountWalletId"];
                    Check(string.IsNullOrEmpty(walletId) || walletId == WalletId, "403", "Unknown wallet: " + walletId);
                }
                return Reply("0", "OK", effect(request));
            }
            catch (Refusal refusal)
            {
                state = before;
                return Reply(refusal.Code, refusal.Message, refusal.ReplyData);
            }
            catch (Exception exception)
            {
                state = before;
                return Reply("400", "Bad request: " + exception.Message, null);
            }
        }

        //------------- Sign-in and account ------------------------
        private JToken Login(JObject r)
        {
            Check((string) r["username"] == (string) state["username"] && (string) r["password"] == (string) state["password"],
                "401", "Wrong username or password.");
            state["sessionActive"] = true;
            return new JObject { ["accessToken"] = state["accessToken"], ["sessionId"] = state["sessionId"] };
        }

        private JToken GetAccount() =>
            new JObject
            {
                ["accountWallet"] = Wallet.DeepClone(),
                ["listAccountItems"] = ItemList(),
                ["axies"] = new JArray(Axies.Select(ShowAxie)),
                ["teams"] = state["teams"].DeepClone(),
                ["profileIconId"] = Wallet["profileIconId"],
                ["accountProfileIcons"] = new JObject
                {
                    ["items"] = new JArray(OwnedIcons.Select(id => new JObject
                    {
                        ["id"] = WalletId + "-" + id, ["accountWalletID"] = WalletId, ["profileIconId"] = id, ["timestamp"] = 0
                    }))
                },
            };

        private JToken UpdateProfileIconId(JObject r)
        {
            string iconId = (string) r["profileIconId"];
            Check(Table("profileIcons").Any(i => (string) i["profileIconId"] == iconId), "404", "Unknown profile icon: " + iconId);
            Check(OwnedIcons.Contains(iconId) || data["globalProfileIconIds"].Any(i => (string) i == iconId), "403", "That profile icon is not owned.");
            Wallet["profileIconId"] = iconId;
            return Obtained();
        }

        //------------- Items ------------------------
        private JToken UseItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            JObject itemBase = BaseOf(item);
            int quantity = Math.Max(1, (int?) r["quantity"] ?? 1);
            Check(quantity <= Available(item), "402", "Not enough " + itemBase["name"] + " (" + Available(item) + " available).");
            Check(quantity <= MaxUseQuantity, "400", "At most " + MaxUseQuantity + " items are used at once.");
            string type = (string) itemBase["type"];
            JObject result = Obtained();
            List<JObject> obtained = new List<JObject>();
            if (type == "EnergyPack")
            {
                JObject stat = (JObject) Wallet["AccountStat"];
                Check((int) stat["dailyEnergyCount"] > 0, "409", "You have full energy");
                int energy = (int) BaseFactor(itemBase, "Energy") * quantity;
                stat["dailyEnergyCount"] = Math.Max(0, (int) stat["dailyEnergyCount"] - energy);
                result["energyObtained"] = energy;
            }
            else if (type == "AxpBooster")
            {
                long now = Now();
                long until = Math.Max(now, (long?) state["axpBoostUntil"] ?? 0);
                state["axpBoostUntil"] = until + (long) BaseFactor(itemBase, "Duration") * quantity;
                state["axpBoostFactor"] = BaseFactor(itemBase, "AXP");
            }
            else if (type == "PrimalChest" || type == "PrimalChest2" || type == "ManaChest")
            {
                // Primal Chest II opens into a core of rank Epic or above, as its description says.
                int minRank = type == "PrimalChest2" ? (int) Table("itemRanks").First(r => (string) r["name"] == "Epic")["rank"] : 0;
                JObject[] cores = Table(type == "ManaChest" ? "manaCoreBases" : "primalCoreBases")
                    .Where(c => (int) Base((string) c["id"])["rank"] >= minRank).ToArray();
                int count = (int) BaseFactor(itemBase, type == "ManaChest" ? "Mana" : "Primal") * quantity;
                for (int i = 0; i < count; i++)
                    obtained.Add(Grant((string) cores[random.Next(cores.Length)]["id"], 1, ("Grade", "0", 0)));
            }
            else if (type == "IconCharm")
            {
                Check(quantity == 1, "400", "Icon charms are used one at a time.");
                string iconId = (string) Meta(item, "Icon")?["value"];
                if (string.IsNullOrEmpty(iconId) || iconId == "Random")
                {
                    string[] left = Table("profileIcons").Select(i => (string) i["profileIconId"])
                        .Where(id => !OwnedIcons.Contains(id) && !data["globalProfileIconIds"].Any(g => (string) g == id)).ToArray();
                    Check(left.Length > 0, "409", "Every profile icon is already owned.");
                    iconId = left[random.Next(left.Length)];
                }
                Check(!OwnedIcons.Contains(iconId), "409", "That profile icon is already owned.");
                ((JArray) state["profileIcons"]).Add(iconId);
                result["profileIconsObtained"] = new JArray(iconId);
            }
            else if ((string) BaseMeta(itemBase, "Feature")?["value"] == "Random Essence")
            {
                string[] essences = { "FieryEssence", "GlacierEssence", "CresenceEssence" };
                for (int i = 0; i < quantity * (int) BaseFactor(itemBase, "Feature"); i++)
                    obtained.Add(Grant((string) BaseWhere("type", essences[random.Next(essences.Length)])["id"], 1));
            }
            else
                throw new Refusal("409", itemBase["name"] + " cannot be used.");
            Reduce(item, quantity);
            result["obtainedItems"] = Merge(obtained);
            return result;
        }

        private JToken UpgradeItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            string kind = CoreKind(item);
            int quantity = Math.Max(1, (int?) r["quantity"] ?? 1);
            int grade = Grade(item);
            int maxGrade = (int) data[kind == "PrimalCore" ? "maxPrimalGrade" : "maxManaCoreGrade"];
            Check(grade + quantity <= maxGrade, "409", "The grade can go no higher than " + maxGrade + ".");
            Check(Available(item) > 0, "409", "The item is listed on the marketplace.");
            string table = kind == "PrimalCore" ? "primalUpgradeDust" : "manaUpgradeDust";
            Spend(kind == "PrimalCore" ? "PrimalDust" : "ManaDust", Enumerable.Range(grade, quantity).Sum(g => At(table, g)));
            SetMeta(item, "Grade", (grade + quantity).ToString(), grade + quantity);
            return Obtained(Show(item));
        }

        private JToken ResetItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            string kind = CoreKind(item);
            int grade = Grade(item);
            Check(grade > 0, "409", "The item is already at grade 0.");
            Check(!Equipped((string) item["id"]), "409", BaseOf(item)["name"] + " is in a team; remove it first.");
            int dust = At(kind == "PrimalCore" ? "primalResetDust" : "manaResetDust", grade);
            SetMeta(item, "Grade", "0", 0);
            string dustType = kind == "PrimalCore" ? "PrimalDust" : "ManaDust";
            return dust > 0 ? Obtained(Grant((string) BaseWhere("type", dustType)["id"], dust)) : Obtained();
        }

        private IEnumerable<JObject> SalvageItem(string id)
        {
            JObject item = Item(id);
            if ((string) BaseOf(item)["type"] == "MetaCrystal")
                return SalvageMeta(id);
            string kind = CoreKind(item);
            CheckFree(item);
            Check(Grade(item) == 0, "409", BaseOf(item)["name"] + " must be reset to grade 0 before it is salvaged.");
            JObject coreBase = Table(kind == "PrimalCore" ? "primalCoreBases" : "manaCoreBases")
                .First(b => (string) b["id"] == (string) item["itemBaseID"]);
            int dust = (int) coreBase["salvageDustQuantity"] > 0 ? (int) coreBase["salvageDustQuantity"] : DefaultSalvageDust;
            string bonusName = (string) coreBase["salvageItemName"];
            JObject bonusBase = string.IsNullOrEmpty(bonusName) ? null : BaseWhere("name", bonusName);
            Reduce(item, (int) item["quantity"]);
            List<JObject> obtained = new List<JObject>();
            obtained.Add(Grant((string) BaseWhere("type", kind == "PrimalCore" ? "PrimalDust" : "ManaDust")["id"], dust));
            if (bonusBase != null && (int) coreBase["salvageItemQuantity"] > 0)
                obtained.Add(Grant((string) bonusBase["id"], (int) coreBase["salvageItemQuantity"]));
            if (kind == "PrimalCore")
                Wallet["AccountStat"]["salvagePrimalCount"] = (int) Wallet["AccountStat"]["salvagePrimalCount"] + 1;
            return obtained;
        }

        private JToken EnchantItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            Check(CoreKind(item) == "PrimalCore", "409", "Only primal cores can be enchanted.");
            JObject crystal = Base((string) r["itemBaseId"]);
            JObject row = Table("primalEnchants").FirstOrDefault(e => (string) e["key"] == (string) crystal["type"]);
            Check(row != null, "409", crystal["name"] + " gives no enchant.");
            Spend(i => (string) i["itemBaseID"] == (string) crystal["id"], EnchantCrystalRequired, (string) crystal["name"]);
            JObject enchant = Pick(row["enchants"].Children<JObject>().ToArray());
            SetMeta(item, "Enchant", (string) enchant["id"], (float) enchant["factor"]);
            return Obtained(Show(item));
        }

        private JToken DisenchantItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            JObject enchant = Meta(item, "Enchant");
            Check(enchant != null, "409", "The item has no enchant.");
            enchant.Remove();
            return Obtained(Show(item));
        }

        private JToken RemoveEquip(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            Check(Equipped((string) item["id"]), "409", "The item is not in any team.");
            foreach (JValue slot in Slots().SelectMany(s => s.Children<JValue>()).Where(v => (string) v == (string) item["id"]).ToList())
                slot.Value = null;
            return Obtained(Show(item));
        }

        //------------- Meta crystals ------------------------
        private JToken CraftMeta(JObject r, bool batch)
        {
            JObject itemBase = Base((string) r["itemBaseId"]);
            Check(data["craftableMetaNames"].Any(n => (string) n == (string) itemBase["name"]), "409", itemBase["name"] + " cannot be crafted.");
            JObject metaBase = MetaBase((string) itemBase["name"]);
            int quantity = Math.Max(1, (int?) r["quantity"] ?? 1);
            return Batch(Enumerable.Repeat((string) itemBase["id"], quantity).ToList(), batch, id =>
            {
                string type = (string) metaBase["type"];
                Spend(type == "Essence" ? "MetaFragment" : type + "Essence", type == "Essence" ? FragmentsPerEssence : (int) metaBase["essenceRequired"]);
                SpendShards((int) metaBase["shardRequired"]);
                if (type == "Essence")
                    return new[] { Grant(id, 1) };
                JObject crystal = NewItem(id, 1);
                RollTraits(crystal, metaBase);
                return new[] { Show(crystal) };
            }, false);
        }

        private JToken UpgradeMeta(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            JObject metaBase = MetaBase((string) BaseOf(item)["name"]);
            JObject next = Table("metaBases").FirstOrDefault(m => (string) m["type"] == (string) metaBase["type"] && (int) m["grade"] == (int) metaBase["grade"] + 1);
            Check((int) metaBase["upgradable"] >= 1 && next != null, "409", metaBase["name"] + " cannot be upgraded.");
            Check(Available(item) > 0, "409", "The item is listed on the marketplace.");
            Spend((string) metaBase["type"] + "Essence", (int) metaBase["upgradeEssenceRequired"]);
            SpendShards((int) metaBase["upgradeShardRequired"]);
            if (random.NextDouble() >= (double) metaBase["upgradeRate"])
                return Obtained();
            item["itemBaseID"] = BaseWhere("name", (string) next["name"])["id"];
            RollTraits(item, next);
            return Obtained(Show(item));
        }

        private IEnumerable<JObject> SalvageMeta(string id)
        {
            JObject item = Item(id);
            JObject metaBase = MetaBase((string) BaseOf(item)["name"]);
            Check((int) metaBase["salvagable"] >= 1, "409", metaBase["name"] + " cannot be salvaged.");
            CheckFree(item);
            Reduce(item, (int) item["quantity"]);
            return new[] { Grant((string) BaseWhere("type", (string) metaBase["type"] + "Essence")["id"], (int) metaBase["salvageReturn"]) };
        }

        private void RollTraits(JObject item, JObject metaBase)
        {
            foreach (JObject old in Metas(item).Children<JObject>().Where(m => (string) m["name"] == "Trait" || (string) m["name"] == "Special").ToList())
                old.Remove();
            foreach (string kind in new[] { "Trait", "Special" })
            {
                List<JObject> pool = metaBase[kind == "Trait" ? "traits" : "specials"].Children<JObject>().ToList();
                for (int i = 0; i < (int) metaBase[kind == "Trait" ? "traitsNo" : "specialsNo"] && pool.Count > 0; i++)
                {
                    JObject trait = pool[random.Next(pool.Count)];
                    pool.Remove(trait);
                    double min = (double) trait["minFactor"], max = (double) trait["maxFactor"];
                    AddMeta(item, kind, (string) trait["type"], (float) Math.Round(min + random.NextDouble() * (max - min), 3));
                }
            }
        }

        //------------- Marketplace ------------------------
        private JToken ListItem(JObject r)
        {
            JObject item = Item((string) r["accountItemId"]);
            int quantity = (int?) r["quantity"] ?? 0, price = (int?) r["price"] ?? 0;
            Check(price > 0, "400", "The price must be above 0.");
            Check(quantity > 0 && quantity <= Available(item), "402", "Not enough " + BaseOf(item)["name"] + " to list.");
            Check(!Equipped((string) item["id"]), "409", "The item is in a team.");
            Check(Listings.Count(l => (string) l["sellerWalletId"] == WalletId) < (int) Wallet["listLimit"], "409", "The listing limit is reached.");
            item["quantityOnSale"] = (int) item["quantityOnSale"] + quantity;
            JObject listing = new JObject
            {
                ["id"] = NewId("mi"), ["accountItemId"] = item["id"], ["sellerWalletId"] = WalletId, ["price"] = price,
                ["quantity"] = quantity, ["endDate"] = Now() + ListingSeconds, ["status"] = 1, ["bids"] = new JArray(),
            };
            Listings.Add(listing);
            return new JObject { ["marketplaceItem"] = ShowListing(listing) };
        }

        private JToken RelistItem(JObject r)
        {
            JObject listing = OwnEndedListing(r);
            Check(!listing["bids"].Any(), "409", "The listing has bids; collect the sale instead.");
            listing["endDate"] = Now() + ListingSeconds;
            return new JObject { ["marketplaceItem"] = ShowListing(listing) };
        }

        private JToken CollectListing(JObject r, bool sales)
        {
            JObject listing = OwnEndedListing(r);
            JObject bid = listing["bids"].Children<JObject>().OrderByDescending(b => (int) b["price"]).FirstOrDefault();
            Check(sales == (bid != null), "409", sales ? "The listing has no bid to collect." : "The listing was sold; collect the sale instead.");
            JObject item = Item((string) listing["accountItemId"]);
            int quantity = (int) listing["quantity"];
            item["quantityOnSale"] = (int) item["quantityOnSale"] - quantity;
            listing.Remove();
            if (!sales)
                return Obtained(Show(item, quantity));
            Reduce(item, quantity);
            Wallet["gemAmount"] = (int) Wallet["gemAmount"] + (int) bid["price"];
            JObject result = Obtained();
            result["gemObtained"] = bid["price"];
            return result;
        }

        private JToken GetItemsByAccount(JObject r)
        {
            string walletId = (string) r["accountWalletId"] ?? WalletId;
            return new JArray(Listings.Children<JObject>().Where(l => (string) l["sellerWalletId"] == walletId).Select(ShowListing));
        }

        private JToken GetBidsByItem(JObject r)
        {
            JObject listing = Listing((string) r["marketplaceItemId"]);
            return new JArray(listing["bids"].Children<JObject>().OrderByDescending(b => (int) b["price"]).Select(b => ShowBid(b, listing)));
        }

        private JToken GetOpenMarketplaceItems(JObject r) =>
            new JArray(Listings.Children<JObject>().Where(l => (string) l["sellerWalletId"] != WalletId && (int) l["status"] == 1
                && Now() < (long) l["endDate"]).Select(ShowListing));

        private JToken GetBidsByAccount(JObject r) =>
            new JArray(Listings.Children<JObject>().SelectMany(l => l["bids"].Children<JObject>()
                .Where(b => (string) b["accountWalletId"] == WalletId).Select(b => ShowBid(b, l))));

        /// <summary>
        /// The gems of the bid leave the wallet; the bid it beats is lost, its gems returned when
        /// its bidder collects it.
        /// </summary>
        private JToken BidItem(JObject r)
        {
            JObject listing = Listing((string) r["marketplaceItemId"]);
            JObject top = TopBid(listing);
            int price = (int?) r["price"] ?? 0, held = (int) Wallet["gemAmount"];
            Check((string) listing["sellerWalletId"] != WalletId, "403", "You cannot bid on your own listing.");
            Check((int) listing["status"] == 1 && Now() < (long) listing["endDate"], "409", "The auction has ended.");
            Check(top == null || (string) top["accountWalletId"] != WalletId, "409", "You already hold the top bid.");
            int least = top == null ? (int) listing["price"] : (int) top["price"] + (int) data["minPriceDelta"];
            Check(price >= least, "400", "The bid must be at least " + least + " gems.");
            Check(price <= held, "402", "Not enough gems: " + held + " of " + price + ".");
            Wallet["gemAmount"] = held - price;
            if (top != null)
                top["status"] = 2;
            ((JArray) listing["bids"]).Add(new JObject { ["id"] = NewId("bid"), ["price"] = price, ["accountWalletId"] = WalletId, ["status"] = 1 });
            return new JObject { ["marketplaceItem"] = ShowListing(listing) };
        }

        /// <summary>
        /// The top bid of an ended auction obtains the listed item; any other bid gives its gems back.
        /// </summary>
        private JToken CollectBid(JObject r)
        {
            string id = (string) r["marketplaceItemBidId"];
            JObject listing = Found(Listings.Children<JObject>().FirstOrDefault(l => l["bids"].Any(b => (string) b["id"] == id)), "404", "Unknown bid: " + id);
            JObject bid = listing["bids"].Children<JObject>().First(b => (string) b["id"] == id);
            Check((string) bid["accountWalletId"] == WalletId, "403", "The bid is not this account's.");
            Check((int) bid["status"] != 3, "409", "The bid was collected already.");
            bool won = (int) bid["status"] != 2 && TopBid(listing) == bid;
            Check(!won || Now() >= (long) listing["endDate"], "409", "The auction has not ended yet.");
            bid["status"] = 3;
            if (!won)
            {
                Wallet["gemAmount"] = (int) Wallet["gemAmount"] + (int) bid["price"];
                JObject refund = Obtained();
                refund["gemObtained"] = bid["price"];
                return refund;
            }
            JObject item = (JObject) ((listing["accountItem"] as JObject) ?? Item((string) listing["accountItemId"])).DeepClone();
            (string, string, float)[] metadata = Metas(item).Children<JObject>()
                .Select(m => ((string) m["name"], (string) m["value"], (float) m["factor"])).ToArray();
            return Obtained(Grant((string) item["itemBaseID"], (int) listing["quantity"], metadata));
        }

        private static JObject TopBid(JObject listing) =>
            listing["bids"].Children<JObject>().OrderByDescending(b => (int) b["price"]).FirstOrDefault();

        private JObject OwnEndedListing(JObject r)
        {
            JObject listing = Listing((string) r["marketplaceItemId"]);
            Check((string) listing["sellerWalletId"] == WalletId, "403", "The listing is not this account's.");
            Check((int) listing["status"] == 1 && Now() >= (long) listing["endDate"], "409", "The listing has not ended yet.");
            return listing;
        }

        private JObject Listing(string id) =>
            Found(Listings.Children<JObject>().FirstOrDefault(l => (string) l["id"] == id), "404", "Unknown marketplace item: " + id);

        private JObject ShowListing(JObject listing)
        {
            JObject[] bids = listing["bids"].Children<JObject>().OrderByDescending(b => (int) b["price"]).ToArray();
            return new JObject
            {
                ["id"] = listing["id"], ["AccountItem"] = ListedItem(listing), ["AccountWallet"] = ShowWallet((string) listing["sellerWalletId"]),
                ["price"] = listing["price"], ["quantity"] = listing["quantity"], ["endDate"] = listing["endDate"],
                ["bidCount"] = bids.Length, ["status"] = listing["status"],
                ["latestBid"] = bids.Length > 0 ? ShowBid(bids[0], null) : null,
            };
        }

        private JObject ShowBid(JObject bid, JObject listing)
        {
            JObject shown = new JObject
            {
                ["id"] = bid["id"], ["price"] = bid["price"], ["accountWalletId"] = bid["accountWalletId"],
                ["AccountWallet"] = ShowWallet((string) bid["accountWalletId"]), ["status"] = bid["status"],
            };
            if (listing != null)
            {
                JObject item = ListedItem(listing);
                shown["MarketplaceItem"] = new JObject
                {
                    ["ItemBase"] = item["ItemBase"], ["AccountItem"] = item,
                    ["AccountWallet"] = ShowWallet((string) listing["sellerWalletId"]), ["endDate"] = listing["endDate"],
                };
            }
            return shown;
        }

        private JObject ListedItem(JObject listing)
        {
            JObject item = listing["accountItem"] as JObject ?? Item((string) listing["accountItemId"]);
            JObject shown = Show(item, (int) listing["quantity"]);
            shown["accountItemAccountWalletId"] = listing["sellerWalletId"];
            return shown;
        }

        private JObject ShowWallet(string id)
        {
            JObject wallet = id == WalletId ? Wallet : state["otherWallets"].Children<JObject>().FirstOrDefault(w => (string) w["id"] == id);
            return new JObject { ["id"] = id, ["nickname"] = wallet?["nickname"] };
        }

        //------------- Creatures ------------------------
        private JToken MorphPart(JObject r)
        {
            JObject axie = Axie((string) r["axieId"]);
            JObject scroll = Item((string) r["accountItemId"]);
            Check((string) BaseOf(scroll)["type"] == "MorphScroll", "409", "The item is not a morph scroll.");
            string partId = (string) Meta(scroll, "Part")?["value"];
            JObject partBase = Table("partBases").FirstOrDefault(p => (string) p["partId"] == partId);
            Check(partBase != null, "409", "The scroll names no known part.");
            JObject part = axie["parts"].Children<JObject>().FirstOrDefault(p => (string) p["type"] == (string) partBase["partType"]);
            Check(part != null, "409", "The creature has no " + partBase["partType"] + " part.");
            int morphed = axie["parts"].Count(p => p != part && !string.IsNullOrEmpty((string) p["morphPartId"]));
            Check(morphed < MorphCapacity((int) axie["spiritGrade"], (int) axie["tier"]), "409", "No morph slot is left at this spirit grade.");
            Check(Available(scroll) > 0, "402", "The scroll is listed on the marketplace.");
            part["morphPartId"] = partId;
            Reduce(scroll, 1);
            return Obtained();
        }

        private JToken RefineSpirit(JObject r)
        {
            JObject axie = Axie((string) r["axieId"]);
            int grade = (int) axie["spiritGrade"];
            Check(grade < (int) data["maxSpiritGrade"], "409", "The spirit grade is at its maximum.");
            Check((int) axie["level"] >= (int) data["maxLevel"], "409", "The creature must reach level " + data["maxLevel"] + ".");
            Spend("SpiritStone", StoneRequired(grade, (int) axie["tier"]));
            SpendShards(At("spiritShardRequired", grade));
            axie["spiritGrade"] = grade + 1;
            axie["level"] = 1;
            axie["exp"] = 0;
            return Obtained();
        }

        private JToken Transfuse(JObject r, bool preview)
        {
            JObject from = Axie((string) r["fromAxieId"]), to = Axie((string) r["toAxieId"]);
            Check(from != to, "400", "Pick two different creatures.");
            JObject crystal = Base((string) r["itemBaseId"]);
            Check((string) crystal["type"] == "TransCrystal", "409", crystal["name"] + " is no transfusion crystal.");
            Check(Items.Children<JObject>().Any(i => (string) i["itemBaseID"] == (string) crystal["id"] && Available(i) > 0), "402", "No " + crystal["name"] + " left.");
            bool extreme = (float?) BaseMeta(crystal, "Morphs")?["factor"] == 1;
            bool parts = (float?) BaseMeta(crystal, "Parts")?["factor"] == 1;
            Check(extreme || !preview, "409", crystal["name"] + " gives no preview.");
            int maxLevel = (int) (BaseMeta(crystal, "Level") != null ? BaseFactor(crystal, "Level") : (int) data["maxLevel"]);
            Check(extreme || Math.Max((int) from["level"], (int) to["level"]) <= maxLevel, "409", crystal["name"] + " carries levels up to " + maxLevel + ".");
            int fromGrade = (int) from["spiritGrade"], toGrade = (int) to["spiritGrade"], fromTier = (int) from["tier"], toTier = (int) to["tier"];
            int delta = StonesUpTo(toGrade, fromTier) + StonesUpTo(fromGrade, toTier) - StonesUpTo(fromGrade, fromTier) - StonesUpTo(toGrade, toTier);
            JObject result = new JObject { ["obtainedItems"] = new JArray(), ["stoneDelta"] = delta };
            if (extreme)
            {
                result["fromIncoming"] = Morphed(to);
                result["fromCapacity"] = MorphCapacity(toGrade, fromTier);
                result["toIncoming"] = Morphed(from);
                result["toCapacity"] = MorphCapacity(fromGrade, toTier);
                string key = from["id"] + ">" + to["id"] + ":" + crystal["id"] + ":" + from.ToString() + to.ToString();
                string token = (string) r["extremePreviewToken"];
                if (preview || (!string.IsNullOrEmpty(token) && (token != previewToken || key != previewKey)))
                {
                    JObject fromAfter = (JObject) from.DeepClone(), toAfter = (JObject) to.DeepClone();
                    Swap(fromAfter, toAfter, parts, true);
                    previewToken = NewId("preview") + "-" + random.Next(100000, 999999);
                    previewKey = key;
                    result["previewToken"] = previewToken;
                    result["fromAxieExtData"] = ExtData(fromAfter);
                    result["toAxieExtData"] = ExtData(toAfter);
                    if (preview)
                        return result;
                    throw new Refusal("2", "The creatures changed since the preview; check it again.", result);
                }
                Check((int) result["fromIncoming"] <= (int) result["fromCapacity"] && (int) result["toIncoming"] <= (int) result["toCapacity"],
                    "409", "Extract the surplus morphs first.");
                previewToken = null;
            }
            Spend(i => (string) i["itemBaseID"] == (string) crystal["id"], 1, (string) crystal["name"]);
            if (delta > 0)
                Spend("SpiritStone", delta);
            else if (delta < 0)
                Grant((string) BaseWhere("type", "SpiritStone")["id"], -delta);
            Swap(from, to, parts, extreme);
            result["fromAxieExtData"] = ExtData(from);
            result["toAxieExtData"] = ExtData(to);
            return result;
        }

        private static void Swap(JObject from, JObject to, bool parts, bool morphs)
        {
            foreach (string field in new[] { "level", "exp", "spiritGrade" })
                SwapField(from, to, field);
            foreach (JObject part in from["parts"].Children<JObject>())
            {
                JObject other = to["parts"].Children<JObject>().FirstOrDefault(p => (string) p["type"] == (string) part["type"]);
                if (other == null)
                    continue;
                foreach (string field in (parts ? new[] { "level", "exp" } : new string[0]).Concat(morphs ? new[] { "morphPartId" } : new string[0]))
                    SwapField(part, other, field);
            }
        }

        private static void SwapField(JObject one, JObject other, string field)
        {
            JToken value = one[field];
            one[field] = other[field];
            other[field] = value;
        }

        private JObject ExtData(JObject axie) =>
            new JObject
            {
                ["axieId"] = axie["id"], ["level"] = axie["level"], ["exp"] = axie["exp"], ["mastery"] = axie["mastery"],
                ["spiritGrade"] = axie["spiritGrade"],
                ["AxiePartExtData"] = new JObject
                {
                    ["items"] = new JArray(axie["parts"].Children<JObject>().Select(p => new JObject
                    {
                        ["id"] = axie["id"] + "-" + p["type"], ["axieId"] = axie["id"], ["partId"] = p["id"], ["morphPartId"] = p["morphPartId"],
                        ["level"] = p["level"], ["exp"] = p["exp"], ["axiePartExtDataAccountWalletId"] = WalletId, ["axieextdataID"] = axie["id"],
                    }))
                },
            };

        private JObject ShowAxie(JObject axie)
        {
            JObject shown = (JObject) axie.DeepClone();
            shown["axieBase"] = new JObject { ["baseAffinity"] = axie["affinity"] };
            foreach (JObject part in shown["parts"].Children<JObject>())
                part["partBase"] = Table("partBases").FirstOrDefault(p => (string) p["partId"] == (string) part["id"])?.DeepClone();
            return shown;
        }

        private JObject Axie(string id) =>
            Found(Axies.FirstOrDefault(a => (string) a["id"] == id), "404", "Unknown creature: " + id);

        private static int Morphed(JObject axie) => axie["parts"].Count(p => !string.IsNullOrEmpty((string) p["morphPartId"]));

        private JObject SpiritTier(int tier)
        {
            JObject[] rows = Table("spiritTiers").ToArray();
            return rows.Where(t => (int) t["tier"] <= tier).OrderByDescending(t => (int) t["tier"]).FirstOrDefault() ?? rows.FirstOrDefault();
        }

        private int MorphCapacity(int spiritGrade, int tier)
        {
            JArray counts = (JArray) SpiritTier(tier)?["morphPartCount"];
            return counts == null || counts.Count == 0 || spiritGrade < 0 ? 0 : (int) counts[Math.Min(spiritGrade, counts.Count - 1)];
        }

        private int StoneRequired(int spiritGrade, int tier)
        {
            JArray stones = (JArray) SpiritTier(tier)?["spiritStoneRequired"];
            return stones != null && spiritGrade >= 0 && spiritGrade < stones.Count ? (int) stones[spiritGrade] : 0;
        }

        private int StonesUpTo(int spiritGrade, int tier) => Enumerable.Range(0, Math.Max(0, spiritGrade)).Sum(g => StoneRequired(g, tier));

        //------------- Teams ------------------------
        /// <summary>
        /// Stores the slots of the team sent; each creature and item it names must be the account's.
        /// </summary>
        private JToken UpdateTeam(JObject r)
        {
            JObject sent = Found(r["team"] as JObject, "400", "No team given.");
            JObject team = Found(state["teams"].Children<JObject>().FirstOrDefault(t => (string) t["id"] == (string) sent["id"]),
                "404", "Unknown team: " + sent["id"]);
            team["axieIds"] = new JArray(SlotIds(sent["axieIds"]).Select(id => id == null ? JValue.CreateNull() : Axie(id)["id"]));
            foreach (string list in SlotLists)
                team[list] = new JArray(SlotIds(sent[list]).Select(id => id == null ? JValue.CreateNull() : Item(id)["id"]));
            return team.DeepClone();
        }

        private JToken CreateTeam(JObject r)
        {
            JArray teams = (JArray) state["teams"];
            JObject team = new JObject { ["id"] = NewId("team"), ["name"] = "Team " + (teams.Count + 1) };
            foreach (string list in SlotLists.Prepend("axieIds"))
                team[list] = new JArray(Enumerable.Range(0, TeamSlots).Select(i => JValue.CreateNull()));
            teams.Add(team);
            return team.DeepClone();
        }

        /// <summary>
        /// A slot's id, null for an empty slot (null or "null").
        /// </summary>
        private static IEnumerable<string> SlotIds(JToken slots) =>
            (slots as JArray ?? new JArray()).Select(v => (string) v).Select(id => string.IsNullOrEmpty(id) || id == "null" ? null : id);

        //------------- Battle ------------------------
        /// <summary>
        /// An adventure battle won at the stage after the latest cleared raises it; a stage beyond
        /// that one is refused, and any other result leaves the account as it is.
        /// </summary>
        private JToken SubmitBattleResult(JObject r)
        {
            JObject battle = Found(r["battleState"] as JObject, "400", "No battle given.");
            JObject stat = (JObject) Wallet["AccountStat"];
            if ((string) battle["type"] == "WildHunt")
            {
                int stageNo = (int) r["stageNo"];
                int nextStageNo = (int) stat["latestStageCleared"] + 1;
                Check(Table("stages").Any(s => (int) s["stageNo"] == stageNo), "404", "Unknown stage: " + stageNo);
                Check(stageNo <= nextStageNo, "409", "Stage " + stageNo + " is locked: clear stage " + nextStageNo + " first.");
                if (stageNo == nextStageNo && (int) battle["winnerPlayerIndex"] == 1)
                    stat["latestStageCleared"] = stageNo;
            }
            return stat.DeepClone();
        }

        //------------- Boss raids ------------------------
        private static readonly string[] RaidViews = { "Active", "MyRaids", "Completed" };
        private static readonly string[] RaidTiers = { "Owner", "Contributor", "Mvp" };

        /// <summary>
        /// The weekly attempts and hunter points, with the attempts back to the most of the game data
        /// once the week has turned (Monday, 00:00 UTC).
        /// </summary>
        private JObject RaidStat()
        {
            JObject stat = (JObject) state["bossRaidStat"];
            if (Now() >= (long) stat["weeklyResetAt"])
            {
                DateTime today = DateTime.UtcNow.Date;
                stat["weeklyAttemptsLeft"] = data["bossRaidWeeklyAttempts"];
                stat["weeklyResetAt"] = new DateTimeOffset(today.AddDays(7 - ((int) today.DayOfWeek + 6) % 7)).ToUnixTimeSeconds();
            }
            return stat;
        }

        /// <summary>
        /// Active: every raid still running; MyRaids: those of them that the player owns or has
        /// attacked; Completed: the ended raids that the player took part in.
        /// </summary>
        private JToken RaidList(JObject r)
        {
            string view = (string) r["view"];
            Check(RaidViews.Contains(view), "400", "Unknown raid view: " + view);
            JObject stat = RaidStat();
            return new JObject
            {
                ["weeklyAttemptsLeft"] = stat["weeklyAttemptsLeft"], ["weeklyAttemptsMax"] = data["bossRaidWeeklyAttempts"],
                ["weeklyResetAt"] = stat["weeklyResetAt"], ["hunterPoints"] = stat["hunterPoints"],
                ["claimableCount"] = Raids.Children<JObject>().Count(raid => Unclaimed(raid).Any()),
                ["raids"] = new JArray(Raids.Children<JObject>().Where(raid => view == "Completed" ? Ended(raid) && TookPart(raid)
                    : !Ended(raid) && (view == "Active" || TookPart(raid))).Select(ShowRaid)),
            };
        }

        private JToken RaidDetail(JObject r)
        {
            JObject raid = Raid((string) r["bossRaidId"]);
            return new JObject
            {
                ["BossRaid"] = ShowRaid(raid), ["BossRaidBase"] = RaidBase(raid).DeepClone(), ["ranking"] = new JArray(Ranking(raid)),
                ["weeklyAttemptsLeft"] = RaidStat()["weeklyAttemptsLeft"], ["eligibleTiers"] = new JArray(EligibleTiers(raid)),
                ["claimedTiers"] = raid["claimedTiers"].DeepClone(),
            };
        }

        /// <summary>
        /// Spends the boss's requirements and starts a raid owned by the player, lasting the boss's
        /// duration.
        /// </summary>
        private JToken OpenRaid(JObject r)
        {
            string id = (string) r["bossRaidBaseId"];
            JObject bossBase = Found(Table("bossRaidBases").FirstOrDefault(b => (string) b["id"] == id), "404", "Unknown boss: " + id);
            foreach (JObject need in bossBase["requirements"].Children<JObject>())
                Spend(i => (string) i["itemBaseID"] == (string) need["itemBaseId"], (int) need["quantity"], (string) Base((string) need["itemBaseId"])["name"]);
            JObject raid = new JObject
            {
                ["id"] = NewId("raid"), ["bossRaidBaseId"] = id, ["ownerWalletId"] = WalletId,
                ["endsAt"] = Now() + (int) bossBase["durationHours"] * 3600L, ["attacks"] = new JArray(), ["claimedTiers"] = new JArray(),
            };
            Raids.Add(raid);
            return ShowRaid(raid);
        }

        /// <summary>
        /// Spends a weekly attempt and opens the player's attack on the raid.
        /// </summary>
        private JToken InitiateRaid(JObject r)
        {
            JObject raid = Raid((string) r["bossRaidId"]);
            Check(!Ended(raid), "409", "The raid has ended.");
            JObject stat = RaidStat();
            Check((int) stat["weeklyAttemptsLeft"] > 0, "409", "No weekly attempts left.");
            stat["weeklyAttemptsLeft"] = (int) stat["weeklyAttemptsLeft"] - 1;
            stat["attackRaidId"] = raid["id"];
            return ShowRaid(raid);
        }

        /// <summary>
        /// Closes the open attack: the damage, up to the HP left, goes into the raid's ranking and
        /// the player's hunter points.
        /// </summary>
        private JToken EndRaid(JObject r)
        {
            JObject raid = Raid((string) r["bossRaidId"]);
            JObject stat = (JObject) state["bossRaidStat"];
            Check((string) stat["attackRaidId"] == (string) raid["id"], "409", "No attack on this raid was started.");
            int damage = Math.Max(0, Math.Min((int) r["damage"], (int) RaidBase(raid)["maxHp"] - Damage(raid, null)));
            ((JArray) raid["attacks"]).Add(new JObject { ["accountWalletId"] = WalletId, ["damage"] = damage });
            stat["hunterPoints"] = (int) stat["hunterPoints"] + damage;
            stat.Remove("attackRaidId");
            return ShowRaid(raid);
        }

        /// <summary>
        /// Grants the rewards of the tiers earned and not yet claimed (of the one tier, when given)
        /// and marks them claimed.
        /// </summary>
        private JToken ClaimRaids(IEnumerable<JObject> raids, string tier)
        {
            List<JObject> obtained = new List<JObject>();
            int claimed = 0;
            foreach (JObject raid in raids.ToList())
            {
                foreach (string earned in Unclaimed(raid).Where(t => string.IsNullOrEmpty(tier) || t == tier))
                {
                    foreach (JObject reward in RaidBase(raid)[char.ToLowerInvariant(earned[0]) + earned.Substring(1) + "Rewards"].Children<JObject>())
                        obtained.Add(Grant((string) reward["itemBaseId"], (int) reward["quantity"]));
                    ((JArray) raid["claimedTiers"]).Add(earned);
                    claimed++;
                }
            }
            Check(claimed > 0, "409", "No raid reward to claim.");
            return Obtained(obtained.ToArray());
        }

        private JArray Raids => (JArray) state["bossRaids"];

        private JObject Raid(string id) =>
            Found(Raids.Children<JObject>().FirstOrDefault(r => (string) r["id"] == id), "404", "Unknown raid: " + id);

        private JObject RaidBase(JObject raid) => Table("bossRaidBases").First(b => (string) b["id"] == (string) raid["bossRaidBaseId"]);

        private static int Damage(JObject raid, string walletId) =>
            raid["attacks"].Where(a => walletId == null || (string) a["accountWalletId"] == walletId).Sum(a => (int) a["damage"]);

        private bool Defeated(JObject raid) => Damage(raid, null) >= (int) RaidBase(raid)["maxHp"];

        private bool Ended(JObject raid) => Defeated(raid) || Now() >= (long) raid["endsAt"];

        private bool TookPart(JObject raid) =>
            (string) raid["ownerWalletId"] == WalletId || raid["attacks"].Any(a => (string) a["accountWalletId"] == WalletId);

        private JObject WalletOf(string id) =>
            id == WalletId ? Wallet : state["otherWallets"].Children<JObject>().FirstOrDefault(w => (string) w["id"] == id) ?? new JObject();

        /// <summary>
        /// Each hunter once, with the damage of all their attacks, the most damage first.
        /// </summary>
        private List<JObject> Ranking(JObject raid) =>
            raid["attacks"].GroupBy(a => (string) a["accountWalletId"]).OrderByDescending(g => g.Sum(a => (int) a["damage"]))
                .Select((g, i) => new JObject
                {
                    ["rank"] = i + 1, ["accountWalletId"] = g.Key, ["nickname"] = WalletOf(g.Key)["nickname"], ["damage"] = g.Sum(a => (int) a["damage"]),
                }).ToList();

        /// <summary>
        /// Only a defeated raid gives rewards: to its owner, to each hunter who dealt at least the
        /// boss's minimum damage, and to the hunter ranked first.
        /// </summary>
        private List<string> EligibleTiers(JObject raid)
        {
            if (!Defeated(raid))
                return new List<string>();
            List<JObject> ranking = Ranking(raid);
            return RaidTiers.Where(tier => tier == "Owner" ? (string) raid["ownerWalletId"] == WalletId
                : tier == "Contributor" ? Damage(raid, WalletId) >= (int) RaidBase(raid)["minDamage"]
                : ranking.Count > 0 && (string) ranking[0]["accountWalletId"] == WalletId).ToList();
        }

        private IEnumerable<string> Unclaimed(JObject raid) => EligibleTiers(raid).Except(raid["claimedTiers"].Select(t => (string) t));

        private JObject ShowRaid(JObject raid)
        {
            JObject bossBase = RaidBase(raid);
            JObject owner = WalletOf((string) raid["ownerWalletId"]);
            return new JObject
            {
                ["id"] = raid["id"], ["bossRaidBaseId"] = bossBase["id"], ["bossName"] = bossBase["name"], ["stageNo"] = bossBase["stageNo"],
                ["minDamage"] = bossBase["minDamage"], ["ownerWalletId"] = raid["ownerWalletId"], ["ownerName"] = owner["nickname"],
                ["ownerProfileIconId"] = owner["profileIconId"], ["endsAt"] = raid["endsAt"],
                ["participantCount"] = raid["attacks"].Select(a => (string) a["accountWalletId"]).Distinct().Count(),
                ["claimable"] = Unclaimed(raid).Any(), ["maxHp"] = bossBase["maxHp"], ["totalDamage"] = Damage(raid, null),
            };
        }

        //------------- Shared helpers ------------------------
        private JObject Wallet => (JObject) state["accountWallet"];
        private string WalletId => (string) Wallet["id"];
        private JArray Items => (JArray) state["items"];
        private JArray Listings => (JArray) state["marketplaceItems"];
        private IEnumerable<JObject> Axies => state["axies"].Children<JObject>();
        private List<string> OwnedIcons => state["profileIcons"].Select(i => (string) i).ToList();

        private static void Check(bool ok, string code, string message)
        {
            if (!ok)
                throw new Refusal(code, message);
        }

        private static JObject Found(JObject found, string code, string message)
        {
            Check(found != null, code, message);
            return found;
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private string NewId(string prefix)
        {
            int next = (int?) state["nextId"] ?? 1000;
            state["nextId"] = next + 1;
            return prefix + "-" + next;
        }

        /// <summary>
        /// Runs one step per id. A batch commits at most BatchChunk steps, up to the first refused
        /// one, and reports how many it committed, so that the game sends the rest again; otherwise
        /// a refused step refuses the whole request.
        /// </summary>
        private JObject Batch(List<string> ids, bool batch, Func<string, IEnumerable<JObject>> step, bool reportIds = true)
        {
            Check(ids.Count > 0, "400", "No item given.");
            List<JObject> obtained = new List<JObject>();
            int committed = 0;
            foreach (string id in batch ? ids.Take(BatchChunk) : ids)
            {
                JObject before = (JObject) state.DeepClone();
                try
                {
                    obtained.AddRange(step(id).ToList());
                    committed++;
                }
                catch (Refusal)
                {
                    state = before;
                    if (!batch || committed == 0)
                        throw;
                    break;
                }
            }
            JObject result = Obtained(obtained.ToArray());
            result["committedCount"] = committed;
            result["consumedItemIds"] = reportIds ? new JArray(ids.Take(committed)) : new JArray();
            return result;
        }

        private static List<string> Ids(JToken ids)
        {
            IEnumerable<string> list = ids is JArray array ? array.Select(i => (string) i) : ((string) ids ?? "").Split(',');
            return list.Select(i => i?.Trim()).Where(i => !string.IsNullOrEmpty(i)).ToList();
        }

        private static JObject Obtained(params JObject[] items) => new JObject { ["obtainedItems"] = Merge(items) };

        private static JArray Merge(IEnumerable<JObject> items) =>
            new JArray(items.GroupBy(i => (string) i["id"]).Select(g =>
            {
                JObject first = (JObject) g.First().DeepClone();
                first["quantity"] = g.Sum(i => (int) i["quantity"]);
                return first;
            }).ToList());

        private JObject ItemList() => new JObject { ["items"] = new JArray(Items.Children<JObject>().Select(i => Show(i)).ToList()) };

        private JObject Show(JObject item, int? quantity = null)
        {
            JObject shown = (JObject) item.DeepClone();
            Metas(shown);
            shown["accountItemItemBaseId"] = item["itemBaseID"];
            shown["accountItemAccountWalletId"] = WalletId;
            shown["ItemBase"] = BaseOf(item).DeepClone();
            if (quantity != null)
                shown["quantity"] = quantity;
            return shown;
        }

        private JObject Item(string id) =>
            Found(Items.Children<JObject>().FirstOrDefault(i => (string) i["id"] == id), "404", "Unknown item: " + id);

        private static int Available(JObject item) => (int) item["quantity"] - ((int?) item["quantityOnSale"] ?? 0);

        private void CheckFree(JObject item)
        {
            Check(!Equipped((string) item["id"]), "409", BaseOf(item)["name"] + " is in a team; remove it first.");
            Check(((int?) item["quantityOnSale"] ?? 0) == 0, "409", BaseOf(item)["name"] + " is listed on the marketplace.");
        }

        private string CoreKind(JObject item)
        {
            string type = (string) BaseOf(item)["type"];
            Check(type == "PrimalCore" || type == "ManaCore", "409", BaseOf(item)["name"] + " is not a core.");
            return type;
        }

        private static int Grade(JObject item) => (int) ((float?) Meta(item, "Grade")?["factor"] ?? 0);

        private IEnumerable<JArray> Slots() =>
            state["teams"].Children<JObject>().SelectMany(t => SlotLists.Select(k => t[k] as JArray).Where(a => a != null));

        private bool Equipped(string itemId) => Slots().Any(s => s.Any(v => (string) v == itemId));

        private void Reduce(JObject item, int quantity)
        {
            item["quantity"] = (int) item["quantity"] - quantity;
            if ((int) item["quantity"] <= 0)
                item.Remove();
        }

        private void Spend(string type, int amount) =>
            Spend(i => (string) BaseOf(i)["type"] == type, amount, (string) BaseWhere("type", type)["name"]);

        private void Spend(Func<JObject, bool> match, int amount, string name)
        {
            if (amount <= 0)
                return;
            List<JObject> stacks = Items.Children<JObject>().Where(match).ToList();
            int held = stacks.Sum(Available);
            Check(held >= amount, "402", "Not enough " + name + ": " + held + " of " + amount + ".");
            foreach (JObject stack in stacks)
            {
                int take = Math.Min(amount, Available(stack));
                Reduce(stack, take);
                amount -= take;
            }
        }

        private void SpendShards(int amount)
        {
            int held = (int) Wallet["shardAmount"];
            Check(held >= amount, "402", "Not enough shards: " + held + " of " + amount + ".");
            Wallet["shardAmount"] = held - amount;
        }

        /// <summary>
        /// Adds to the stack of that base when the new items carry no metadata, else makes a new
        /// item; returns the item as obtained, with the quantity granted.
        /// </summary>
        private JObject Grant(string itemBaseId, int quantity, params (string name, string value, float factor)[] metadata)
        {
            Base(itemBaseId);
            JObject item = metadata.Length > 0 ? null : Items.Children<JObject>()
                .FirstOrDefault(i => (string) i["itemBaseID"] == itemBaseId && !Metas(i).Any());
            if (item == null)
            {
                item = NewItem(itemBaseId, 0);
                foreach ((string name, string value, float factor) in metadata)
                    AddMeta(item, name, value, factor);
            }
            item["quantity"] = (int) item["quantity"] + quantity;
            return Show(item, quantity);
        }

        private JObject NewItem(string itemBaseId, int quantity)
        {
            JObject item = new JObject
            {
                ["id"] = NewId("item"), ["itemBaseID"] = itemBaseId, ["quantity"] = quantity, ["quantityOnSale"] = 0,
            };
            Items.Add(item);
            return item;
        }

        private static JArray Metas(JObject item)
        {
            if (!(item["ItemMetadatas"] is JObject list))
                item["ItemMetadatas"] = list = new JObject();
            if (!(list["items"] is JArray entries))
                list["items"] = entries = new JArray();
            return entries;
        }

        private static JObject Meta(JObject item, string name) => Metas(item).Children<JObject>().FirstOrDefault(m => (string) m["name"] == name);

        private static void AddMeta(JObject item, string name, string value, float factor)
        {
            Metas(item).Add(new JObject
            {
                ["id"] = item["id"] + "-" + name + "-" + Metas(item).Count, ["name"] = name, ["value"] = value,
                ["accountitemID"] = item["id"], ["factor"] = factor,
            });
        }

        private static void SetMeta(JObject item, string name, string value, float factor)
        {
            JObject entry = Meta(item, name);
            if (entry == null)
            {
                AddMeta(item, name, value, factor);
                return;
            }
            entry["value"] = value;
            entry["factor"] = factor;
        }

        private IEnumerable<JObject> Table(string name) => data[name] is JArray table ? table.Children<JObject>() : Enumerable.Empty<JObject>();

        private int At(string table, int index)
        {
            JArray values = (JArray) data[table];
            return index >= 0 && index < values.Count ? (int) values[index] : 0;
        }

        private JObject Base(string id) => BaseWhere("id", id);

        private JObject BaseOf(JObject item) => Base((string) item["itemBaseID"]);

        private JObject BaseWhere(string field, string value) =>
            Found(Table("itemBases").FirstOrDefault(b => (string) b[field] == value), "404", "Unknown item base: " + value);

        private static JObject BaseMeta(JObject itemBase, string name) =>
            itemBase["metadatas"]?["items"]?.Children<JObject>().FirstOrDefault(m => (string) m["name"] == name);

        private static float BaseFactor(JObject itemBase, string name)
        {
            JObject entry = BaseMeta(itemBase, name);
            Check(entry != null, "409", itemBase["name"] + " has no " + name + " value.");
            return (float) entry["factor"];
        }

        private JObject MetaBase(string name) =>
            Found(Table("metaBases").FirstOrDefault(m => (string) m["name"] == name), "409", name + " is not a meta crystal.");

        private JObject Pick(JObject[] choices)
        {
            double roll = random.NextDouble() * choices.Sum(c => (double) c["rate"]);
            foreach (JObject choice in choices)
            {
                roll -= (double) choice["rate"];
                if (roll < 0)
                    return choice;
            }
            return choices[choices.Length - 1];
        }
    }
}
