/*
 * Answers every lookup into the game data shipped with the client. The data is one JSON file,
 * Resources/GameData.json, read once through Resources.Load on first use and kept for the rest of
 * the session: item bases and ranks, parts with their skills by level, meta crystal, primal core
 * and mana core bases, enchants, lands, profile icons, stages, the level and cost tables, the
 * filter lists of the forges and marketplace, and the battle AI settings. Lookups by id, name or
 * type return null when nothing matches; list lookups return a new list that callers may sort or
 * change. Rank frames and part gems load as sprites from Resources, giving null when the image is
 * missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AxieDatabaseHelper
{
    private const string GAME_DATA_PATH = "GameData";
    private const string RANK_ASSETS = "Rank";
    private const string PART_GEM_ASSETS = "PartGem";
    private const string PARTS_ASSETS = "Parts";

    private static GameData gameData;
    private static readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    [Serializable]
    private class GameData
    {
        public int maxLevel;
        public int maxPartLevel;
        public int maxSpiritGrade;
        public int maxPrimalGrade;
        public int maxManaCoreGrade;
        public int maxMetaGrade;
        public int maxSeasonLevel;
        public int minPriceDelta;
        public List<ItemRankRow> itemRanks = new List<ItemRankRow>();
        public string[] itemCategoryFilters = new string[0];
        public string[] listableItemTypeFilters = new string[0];
        public List<ItemBaseObj> itemBases = new List<ItemBaseObj>();
        public List<ProfileIconBaseObj> profileIcons = new List<ProfileIconBaseObj>();
        public string[] globalProfileIconIds = new string[0];
        public List<PartBase> partBases = new List<PartBase>();
        public List<PartSkillRow> partSkills = new List<PartSkillRow>();
        public int[] partExpRequired = new int[0];
        public int[] seasonExpRequired = new int[0];
        public int[] spiritShardRequired = new int[0];
        public List<SpiritTierRow> spiritTiers = new List<SpiritTierRow>();
        public int[] primalUpgradeDust = new int[0];
        public int[] primalResetDust = new int[0];
        public int[] manaUpgradeDust = new int[0];
        public int[] manaResetDust = new int[0];
        public List<MetaBaseObj> metaBases = new List<MetaBaseObj>();
        public string[] craftableMetaNames = new string[0];
        public List<PrimalCoreBaseObj> primalCoreBases = new List<PrimalCoreBaseObj>();
        public List<PrimalEffectRow> primalEffects = new List<PrimalEffectRow>();
        public List<PrimalEnchantRow> primalEnchants = new List<PrimalEnchantRow>();
        public List<ManaCoreBaseObj> manaCoreBases = new List<ManaCoreBaseObj>();
        public List<LandBaseObj> landBases = new List<LandBaseObj>();
        public List<AxieStage> stages = new List<AxieStage>();
        public List<FilterRow> primalEffectFilters = new List<FilterRow>();
        public List<FilterRow> primalTierFilters = new List<FilterRow>();
        public List<FilterRow> primalGradeFilters = new List<FilterRow>();
        public List<FilterRow> manaEffectFilters = new List<FilterRow>();
        public List<FilterRow> manaColorFilters = new List<FilterRow>();
        public List<FilterRow> manaGradeFilters = new List<FilterRow>();
        public List<FilterRow> metaEffectFilters = new List<FilterRow>();
        public List<FilterRow> metaTypeFilters = new List<FilterRow>();
        public List<FilterRow> metaGradeFilters = new List<FilterRow>();
        public List<AITypeRow> blockAITypes = new List<AITypeRow>();
        public List<AITypeRow> skillAITypes = new List<AITypeRow>();
        public string defaultConfig;
        public int defaultBlockAITypeIndex;
        public int defaultSkillAITypeIndex;
        public BattleFactorObj battleFactors = new BattleFactorObj();
    }

    [Serializable]
    private class ItemRankRow
    {
        public int rank;
        public string name;
        public string imageUrl;
    }

    /// <summary>
    /// A part's skill at each level it can reach.
    /// </summary>
    [Serializable]
    private class PartSkillRow
    {
        public string partId;
        public List<AxieSkillBase> skills = new List<AxieSkillBase>();
    }

    /// <summary>
    /// Per spirit grade of one tier: the morph capacity at that grade, and the spirit stones that
    /// refining from that grade to the next costs.
    /// </summary>
    [Serializable]
    private class SpiritTierRow
    {
        public int tier;
        public int[] morphPartCount = new int[0];
        public int[] spiritStoneRequired = new int[0];
    }

    /// <summary>
    /// The effects a primal core has from this grade on, until a row of a higher grade.
    /// </summary>
    [Serializable]
    private class PrimalEffectRow
    {
        public string coreName;
        public int grade;
        public List<PrimalEffectBaseObj> effects = new List<PrimalEffectBaseObj>();
    }

    /// <summary>
    /// The enchants one kind of prime crystal can give; key is the crystal's item type.
    /// </summary>
    [Serializable]
    private class PrimalEnchantRow
    {
        public string key;
        public List<PrimalEnchantBaseObj> enchants = new List<PrimalEnchantBaseObj>();
    }

    /// <summary>
    /// One entry of a filter list: the label shown and the value it filters by, as text.
    /// </summary>
    [Serializable]
    private class FilterRow
    {
        public string name;
        public string value;
    }

    [Serializable]
    private class AITypeRow
    {
        public string type;
        public int multiplier;
    }

    private static GameData Data
    {
        get
        {
            if (gameData == null)
            {
                gameData = LoadGameData();
            }

            return gameData;
        }
    }

    /// <summary>
    /// A missing or unreadable file logs an error and leaves every table empty.
    /// </summary>
    private static GameData LoadGameData()
    {
        TextAsset textAsset = Resources.Load<TextAsset>(GAME_DATA_PATH);
        if (textAsset == null)
        {
            Debug.LogError(GAME_DATA_PATH + " is not found!");
            return new GameData();
        }

        GameData loaded = JsonUtility.FromJson<GameData>(textAsset.text);
        if (loaded == null)
        {
            Debug.LogError(GAME_DATA_PATH + " could not be read!");
            return new GameData();
        }

        return loaded;
    }

    // Items

    public static ItemBaseObj GetItemBaseById(string itemBaseId)
    {
        if (string.IsNullOrEmpty(itemBaseId))
        {
            return null;
        }

        return Data.itemBases.Find(itemBase => itemBase != null && itemBase.id == itemBaseId);
    }

    public static ItemBaseObj GetItemBaseByName(string itemBaseName)
    {
        if (string.IsNullOrEmpty(itemBaseName))
        {
            return null;
        }

        return Data.itemBases.Find(itemBase => itemBase != null && itemBase.name == itemBaseName);
    }

    /// <summary>
    /// The first item base of that type, e.g. "FieryEssence".
    /// </summary>
    public static ItemBaseObj GetItemBaseByType(string itemBaseType)
    {
        if (string.IsNullOrEmpty(itemBaseType))
        {
            return null;
        }

        return Data.itemBases.Find(itemBase => itemBase != null && itemBase.type == itemBaseType);
    }

    /// <summary>
    /// Every item base of that type, in data order.
    /// </summary>
    public static List<ItemBaseObj> GetItemBaseListByType(ItemBaseType itemBaseType)
    {
        string typeName = itemBaseType.ToString();
        return Data.itemBases.FindAll(itemBase => itemBase != null && itemBase.type == typeName);
    }

    /// <summary>
    /// The inventory tab that shows this category; 0 is the tab of every item and -1 means no tab
    /// of its own.
    /// </summary>
    public static int GetItemCategoryIndexByName(string categoryName)
    {
        return categoryName == null ? -1 : Array.IndexOf(Data.itemCategoryFilters, categoryName);
    }

    /// <summary>
    /// The marketplace sell tab that shows this item type; 0 is the tab of every item and -1 means
    /// no tab of its own.
    /// </summary>
    public static int GetListableItemTypeIndexByName(string itemTypeName)
    {
        return itemTypeName == null ? -1 : Array.IndexOf(Data.listableItemTypeFilters, itemTypeName);
    }

    /// <summary>
    /// The frame drawn around an item of that rank; null for an unknown rank or a missing image.
    /// </summary>
    public static Sprite GetItemRankSprite(int rank)
    {
        ItemRankRow itemRank = FindItemRank(rank);
        return itemRank == null ? null : LoadSprite(RANK_ASSETS + "/" + itemRank.imageUrl);
    }

    /// <summary>
    /// "" for an unknown rank.
    /// </summary>
    public static string GetItemRankName(int rank)
    {
        ItemRankRow itemRank = FindItemRank(rank);
        return itemRank == null ? "" : itemRank.name;
    }

    private static ItemRankRow FindItemRank(int rank)
    {
        return Data.itemRanks.Find(itemRank => itemRank != null && itemRank.rank == rank);
    }

    // Profile icons

    public static ProfileIconBaseObj GetProfileIconById(string profileIconId)
    {
        if (string.IsNullOrEmpty(profileIconId))
        {
            return null;
        }

        return Data.profileIcons.Find(profileIcon => profileIcon != null && profileIcon.profileIconId == profileIconId);
    }

    /// <summary>
    /// The icons every account may use, followed by the account's own icon when it is not one of
    /// them.
    /// </summary>
    public static List<ProfileIconBaseObj> GetGlobalAndAccountProfileIconList()
    {
        List<ProfileIconBaseObj> profileIcons = new List<ProfileIconBaseObj>();
        foreach (string profileIconId in Data.globalProfileIconIds)
        {
            ProfileIconBaseObj profileIcon = GetProfileIconById(profileIconId);
            if (profileIcon != null && !profileIcons.Contains(profileIcon))
            {
                profileIcons.Add(profileIcon);
            }
        }

        ProfileIconBaseObj accountProfileIcon = GetProfileIconById(AxieSessionHelper.GetProfileIconId());
        if (accountProfileIcon != null && !profileIcons.Contains(accountProfileIcon))
        {
            profileIcons.Add(accountProfileIcon);
        }

        return profileIcons;
    }

    // Parts, skills and levels

    /// <summary>
    /// The part's image is loaded from Resources/Parts/{partId} on first lookup.
    /// </summary>
    public static PartBase GetPartBase(string partId)
    {
        if (string.IsNullOrEmpty(partId))
        {
            return null;
        }

        PartBase partBase = Data.partBases.Find(part => part != null && part.partId == partId);
        if (partBase != null && partBase.image == null)
        {
            partBase.image = LoadSprite(PARTS_ASSETS + "/" + partBase.partId);
        }

        return partBase;
    }

    /// <summary>
    /// The part's skill at exactly that level; null for a null part or a level the part has no
    /// skill at.
    /// </summary>
    public static AxieSkillBase GetAxieSkillBase(PartBase partBase, int level)
    {
        if (partBase == null)
        {
            return null;
        }

        PartSkillRow partSkill = Data.partSkills.Find(row => row != null && row.partId == partBase.partId);
        if (partSkill == null || partSkill.skills == null)
        {
            return null;
        }

        return partSkill.skills.Find(skill => skill != null && skill.level == level);
    }

    /// <summary>
    /// The gem shown for a part of that class; None gives the empty gem.
    /// </summary>
    public static Sprite GetPartGemSprite(AxieClass axieClass)
    {
        return LoadSprite(PART_GEM_ASSETS + "/" + axieClass.ToString());
    }

    public static int GetMaxPartLevel()
    {
        return Data.maxPartLevel;
    }

    /// <summary>
    /// The exp a part needs to leave level levelIndex + 1; 0 outside the table.
    /// </summary>
    public static int GetPartExpRequired(int levelIndex)
    {
        return ValueAt(Data.partExpRequired, levelIndex, 0);
    }

    public static int GetMaxLevel()
    {
        return Data.maxLevel;
    }

    // Spirit grade and morphs

    public static int GetMaxSpiritGrade()
    {
        return Data.maxSpiritGrade;
    }

    /// <summary>
    /// How many parts a creature of that spirit grade and tier may have morphed; 0 or less means
    /// none. Grades past the table keep its last value.
    /// </summary>
    public static int GetMorphPartCount(int spiritGrade, int tier)
    {
        SpiritTierRow spiritTier = FindSpiritTier(tier);
        if (spiritTier == null || spiritGrade < 0 || spiritTier.morphPartCount.Length == 0)
        {
            return 0;
        }

        return spiritTier.morphPartCount[Math.Min(spiritGrade, spiritTier.morphPartCount.Length - 1)];
    }

    /// <summary>
    /// The parts of the creature that carry a morph.
    /// </summary>
    public static int GetAxieMorphedPartCount(Axie axie)
    {
        int count = 0;
        if (axie == null || axie.parts == null)
        {
            return count;
        }

        foreach (Part part in axie.parts)
        {
            if (part != null && StringUtil.IsNotBlank(part.morphPartId))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// The spirit stones that refining from that grade to the next costs at that tier; 0 at the
    /// maximum grade.
    /// </summary>
    public static int GetSpiritStoneRequired(int spiritGrade, int tier)
    {
        SpiritTierRow spiritTier = FindSpiritTier(tier);
        return spiritTier == null ? 0 : ValueAt(spiritTier.spiritStoneRequired, spiritGrade, 0);
    }

    /// <summary>
    /// The shards that refining from that grade to the next costs; 0 at the maximum grade.
    /// </summary>
    public static int GetSpiritShardRequired(int spiritGrade)
    {
        return ValueAt(Data.spiritShardRequired, spiritGrade, 0);
    }

    /// <summary>
    /// A transfusion swaps the two spirit grades while each creature keeps its tier. The result is
    /// the spirit stones the swapped grades are worth at the new tiers less what they are worth
    /// now: positive is a cost, negative a refund, 0 when both tiers are alike. For example, grade
    /// 2 at a tier costing 5 and 10 moving to a tier costing 4 and 8, against grade 0, gives
    /// 12 - 15 = -3.
    /// </summary>
    public static int GetDeltaSpiritStone(int fromSpiritGrade, int toSpiritGrade, int fromTier, int toTier)
    {
        int current = GetTotalSpiritStone(fromSpiritGrade, fromTier) + GetTotalSpiritStone(toSpiritGrade, toTier);
        int swapped = GetTotalSpiritStone(toSpiritGrade, fromTier) + GetTotalSpiritStone(fromSpiritGrade, toTier);
        return swapped - current;
    }

    private static int GetTotalSpiritStone(int spiritGrade, int tier)
    {
        int total = 0;
        for (int grade = 0; grade < spiritGrade; grade++)
        {
            total += GetSpiritStoneRequired(grade, tier);
        }

        return total;
    }

    /// <summary>
    /// The row of the highest tier at or below the one asked for, else the first row.
    /// </summary>
    private static SpiritTierRow FindSpiritTier(int tier)
    {
        SpiritTierRow found = null;
        foreach (SpiritTierRow spiritTier in Data.spiritTiers)
        {
            if (spiritTier != null && spiritTier.tier <= tier && (found == null || spiritTier.tier > found.tier))
            {
                found = spiritTier;
            }
        }

        return found != null ? found : Data.spiritTiers.Find(spiritTier => spiritTier != null);
    }

    // Primal cores

    public static int GetMaxPrimalGrade()
    {
        return Data.maxPrimalGrade;
    }

    /// <summary>
    /// The primal dust to raise a core quantity grades from that grade, e.g. grade 2 and quantity
    /// 3 sums the costs of grades 2, 3 and 4.
    /// </summary>
    public static int GetPrimalUpgradeTotalDustRequired(int grade, int quantity)
    {
        return SumRange(Data.primalUpgradeDust, grade, quantity);
    }

    /// <summary>
    /// The primal dust that resetting a core of that grade gives back.
    /// </summary>
    public static int GetPrimalResetDustObtained(int grade)
    {
        return ValueAt(Data.primalResetDust, grade, 0);
    }

    public static PrimalCoreBaseObj GetPrimalCoreBaseByName(string primalCoreName)
    {
        if (string.IsNullOrEmpty(primalCoreName))
        {
            return null;
        }

        return Data.primalCoreBases.Find(primalCoreBase => primalCoreBase != null && primalCoreBase.name == primalCoreName);
    }

    /// <summary>
    /// The effects of the named core at that grade, from its row of the highest grade at or below
    /// it; never null.
    /// </summary>
    public static List<PrimalEffectBaseObj> GetPrimalEffectBases(string primalCoreName, int grade)
    {
        PrimalEffectRow found = null;
        foreach (PrimalEffectRow primalEffect in Data.primalEffects)
        {
            if (primalEffect != null && primalEffect.coreName == primalCoreName && primalEffect.grade <= grade
                && (found == null || primalEffect.grade > found.grade))
            {
                found = primalEffect;
            }
        }

        return found == null || found.effects == null ? new List<PrimalEffectBaseObj>() : new List<PrimalEffectBaseObj>(found.effects);
    }

    /// <summary>
    /// The enchant whose id is the metadata's value; null for null metadata or an unknown id.
    /// </summary>
    public static PrimalEnchantBaseObj GetPrimalEnchantBaseByEnchantMetadata(AccountItemMetadataObj enchantMetadata)
    {
        if (enchantMetadata == null || string.IsNullOrEmpty(enchantMetadata.value))
        {
            return null;
        }

        foreach (PrimalEnchantRow primalEnchant in Data.primalEnchants)
        {
            if (primalEnchant == null || primalEnchant.enchants == null)
            {
                continue;
            }

            PrimalEnchantBaseObj enchantBase = primalEnchant.enchants.Find(enchant => enchant != null && enchant.id == enchantMetadata.value);
            if (enchantBase != null)
            {
                return enchantBase;
            }
        }

        return null;
    }

    /// <summary>
    /// The enchants a prime crystal of that item type can give; empty for an unknown type.
    /// </summary>
    public static List<PrimalEnchantBaseObj> GetPrimalEnchantBasesByKey(string key)
    {
        PrimalEnchantRow primalEnchant = Data.primalEnchants.Find(row => row != null && row.key == key);
        return primalEnchant == null || primalEnchant.enchants == null
            ? new List<PrimalEnchantBaseObj>()
            : new List<PrimalEnchantBaseObj>(primalEnchant.enchants);
    }

    // Mana cores

    public static int GetMaxManaCoreGrade()
    {
        return Data.maxManaCoreGrade;
    }

    /// <summary>
    /// The mana dust to raise a core quantity grades from that grade.
    /// </summary>
    public static int GetManaUpgradeTotalDustRequired(int grade, int quantity)
    {
        return SumRange(Data.manaUpgradeDust, grade, quantity);
    }

    /// <summary>
    /// The mana dust that resetting a core of that grade gives back.
    /// </summary>
    public static int GetManaResetDustObtained(int grade)
    {
        return ValueAt(Data.manaResetDust, grade, 0);
    }

    public static ManaCoreBaseObj GetManaCoreBaseByName(string manaCoreName)
    {
        if (string.IsNullOrEmpty(manaCoreName))
        {
            return null;
        }

        return Data.manaCoreBases.Find(manaCoreBase => manaCoreBase != null && manaCoreBase.name == manaCoreName);
    }

    // Meta crystals

    public static int GetMaxMetaGrade()
    {
        return Data.maxMetaGrade;
    }

    public static MetaBaseObj GetMetaBaseByName(string metaName)
    {
        if (string.IsNullOrEmpty(metaName))
        {
            return null;
        }

        return Data.metaBases.Find(metaBase => metaBase != null && metaBase.name == metaName);
    }

    /// <summary>
    /// Null when no crystal of that type has that grade.
    /// </summary>
    public static MetaBaseObj GetMetaBaseByTypeAndGrade(string metaType, int grade)
    {
        return Data.metaBases.Find(metaBase => metaBase != null && metaBase.type == metaType && metaBase.grade == grade);
    }

    /// <summary>
    /// The forge's recipes in grid order, the "Essence" recipe included.
    /// </summary>
    public static List<MetaBaseObj> GetCraftableMetaBaseList()
    {
        List<MetaBaseObj> metaBases = new List<MetaBaseObj>();
        foreach (string metaName in Data.craftableMetaNames)
        {
            MetaBaseObj metaBase = GetMetaBaseByName(metaName);
            if (metaBase != null)
            {
                metaBases.Add(metaBase);
            }
        }

        return metaBases;
    }

    // Filters: index 0 of each list means no filtering.

    public static string[] GetPrimalEffectFilters()
    {
        return FilterNames(Data.primalEffectFilters);
    }

    public static PrimalEffectType GetPrimalEffectFilterValue(int index)
    {
        return ParseEnum(FilterValue(Data.primalEffectFilters, index), PrimalEffectType.None);
    }

    public static string[] GetPrimalTierFilters()
    {
        return FilterNames(Data.primalTierFilters);
    }

    /// <summary>
    /// The roman numeral ending the core names of that tier; "" for cores without one.
    /// </summary>
    public static string GetPrimalTierFilterValue(int index)
    {
        return FilterValue(Data.primalTierFilters, index);
    }

    public static string[] GetPrimalGradeFilters()
    {
        return FilterNames(Data.primalGradeFilters);
    }

    public static int GetPrimalGradeFilterValue(int index)
    {
        return ParseGrade(FilterValue(Data.primalGradeFilters, index));
    }

    public static string[] GetManaEffectFilters()
    {
        return FilterNames(Data.manaEffectFilters);
    }

    public static ManaCoreEffectType GetManaEffectFilterValue(int index)
    {
        return ParseEnum(FilterValue(Data.manaEffectFilters, index), ManaCoreEffectType.None);
    }

    public static string[] GetManaColorFilters()
    {
        return FilterNames(Data.manaColorFilters);
    }

    /// <summary>
    /// A mana colour ("Star", "Sun", "Moon", or "All" for prism cores); "" keeps every colour.
    /// </summary>
    public static string GetManaColorFilterValue(int index)
    {
        return FilterValue(Data.manaColorFilters, index);
    }

    public static string[] GetManaGradeFilters()
    {
        return FilterNames(Data.manaGradeFilters);
    }

    /// <summary>
    /// A grade; -1 keeps every grade.
    /// </summary>
    public static int GetManaGradeFilterValue(int index)
    {
        return ParseGrade(FilterValue(Data.manaGradeFilters, index));
    }

    public static string[] GetMetaEffectFilters()
    {
        return FilterNames(Data.metaEffectFilters);
    }

    public static MetaTraitType GetMetaEffectFilterValue(int index)
    {
        return ParseEnum(FilterValue(Data.metaEffectFilters, index), MetaTraitType.None);
    }

    public static string[] GetMetaTypeFilters()
    {
        return FilterNames(Data.metaTypeFilters);
    }

    public static string GetMetaTypeFilterValue(int index)
    {
        return FilterValue(Data.metaTypeFilters, index);
    }

    public static int GetMetaGradeFilterValue(int index)
    {
        return ParseGrade(FilterValue(Data.metaGradeFilters, index));
    }

    private static string[] FilterNames(List<FilterRow> filters)
    {
        return filters.ConvertAll(filter => filter.name).ToArray();
    }

    /// <summary>
    /// "" for an index outside the list.
    /// </summary>
    private static string FilterValue(List<FilterRow> filters, int index)
    {
        return index >= 0 && index < filters.Count && filters[index].value != null ? filters[index].value : "";
    }

    private static T ParseEnum<T>(string value, T fallback) where T : struct
    {
        T parsed;
        return Enum.TryParse(value, out parsed) ? parsed : fallback;
    }

    private static int ParseGrade(string value)
    {
        int grade;
        return int.TryParse(value, out grade) ? grade : -1;
    }

    // Season, stages, lands and the marketplace

    public static int GetMinPriceDelta()
    {
        return Data.minPriceDelta;
    }

    public static int GetMaxSeasonLevel()
    {
        return Data.maxSeasonLevel;
    }

    /// <summary>
    /// The season points needed to leave that level. Levels past the table keep its last value.
    /// </summary>
    public static int GetSeasonExpRequired(int seasonLevel)
    {
        int[] seasonExpRequired = Data.seasonExpRequired;
        if (seasonExpRequired.Length == 0)
        {
            return 0;
        }

        return seasonExpRequired[Mathf.Clamp(seasonLevel, 0, seasonExpRequired.Length - 1)];
    }

    /// <summary>
    /// The highest stage number; 0 without stages.
    /// </summary>
    public static int GetMaxStageLevel()
    {
        int maxStageNo = 0;
        foreach (AxieStage stage in Data.stages)
        {
            if (stage != null && stage.stageNo > maxStageNo)
            {
                maxStageNo = stage.stageNo;
            }
        }

        return maxStageNo;
    }

    /// <summary>
    /// Null when there is no stage of that number.
    /// </summary>
    public static AxieStage GetAxieStage(int stageNo)
    {
        return Data.stages.Find(stage => stage != null && stage.stageNo == stageNo);
    }

    public static List<LandBaseObj> GetLandBaseList()
    {
        return new List<LandBaseObj>(Data.landBases);
    }

    public static BattleFactorObj GetBattleFactors()
    {
        return Data.battleFactors;
    }

    // Battle AI: the configuration is "block:block:block:block:skill", each an index into the
    // block and skill AI types.

    public static string GetDefaultConfig()
    {
        return Data.defaultConfig;
    }

    public static int GetDefaultBlockAITypeIndex()
    {
        return Data.defaultBlockAITypeIndex;
    }

    public static int GetDefaultSkillAITypeIndex()
    {
        return Data.defaultSkillAITypeIndex;
    }

    public static int GetBlockAITypeCount()
    {
        return Data.blockAITypes.Count;
    }

    public static int GetSkillAITypeCount()
    {
        return Data.skillAITypes.Count;
    }

    /// <summary>
    /// An index outside the list gives the default block AI type.
    /// </summary>
    public static BlockAIType GetBlockAITypeByIndex(int index)
    {
        return ParseEnum(AITypeAt(Data.blockAITypes, index, Data.defaultBlockAITypeIndex), BlockAIType.Normal);
    }

    /// <summary>
    /// How much a gem cleared under that block AI type weighs in the AI's choice of move; 1 for a
    /// type without a row.
    /// </summary>
    public static int GetBlockAITypeMultiplier(BlockAIType blockAIType)
    {
        string typeName = blockAIType.ToString();
        AITypeRow blockType = Data.blockAITypes.Find(row => row != null && row.type == typeName);
        return blockType == null ? 1 : blockType.multiplier;
    }

    /// <summary>
    /// An index outside the list gives the default skill AI type.
    /// </summary>
    public static SkillAIType GetSkillAITypeByIndex(int index)
    {
        return ParseEnum(AITypeAt(Data.skillAITypes, index, Data.defaultSkillAITypeIndex), SkillAIType.Immediate);
    }

    private static string AITypeAt(List<AITypeRow> aiTypes, int index, int defaultIndex)
    {
        if (index < 0 || index >= aiTypes.Count)
        {
            index = defaultIndex;
        }

        return index >= 0 && index < aiTypes.Count && aiTypes[index] != null ? aiTypes[index].type : null;
    }

    // Shared

    private static int ValueAt(int[] values, int index, int fallback)
    {
        return values != null && index >= 0 && index < values.Length ? values[index] : fallback;
    }

    /// <summary>
    /// The sum of quantity entries from index start; entries outside the table count as 0.
    /// </summary>
    private static int SumRange(int[] values, int start, int quantity)
    {
        int total = 0;
        for (int i = start; i < start + quantity; i++)
        {
            total += ValueAt(values, i, 0);
        }

        return total;
    }

    /// <summary>
    /// Loaded sprites are kept by path; a missing image gives null and is looked for again next
    /// time.
    /// </summary>
    private static Sprite LoadSprite(string resourcePath)
    {
        Sprite sprite;
        if (spriteCache.TryGetValue(resourcePath, out sprite))
        {
            return sprite;
        }

        sprite = Resources.Load<Sprite>(resourcePath);
        if (sprite != null)
        {
            spriteCache[resourcePath] = sprite;
        }

        return sprite;
    }
}
