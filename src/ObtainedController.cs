/*
 * Shows a reward pop-up in one of two layouts. The fixed layout fills pre-placed item, axie and
 * equipment slots in order. The scrolling layout creates one node prefab per entry under a content
 * root. Each fixed-slot setter writes into the slot at its running index, advances that index and
 * switches to the fixed layout. The list builders create nodes, track them in
 * obtainedNodeControllers and switch to the scrolling layout. ResetObtainedList hides every slot,
 * zeroes the indices, restores the default title and destroys tracked nodes, so a fresh pop-up
 * starts with it; the marketplace, progression and generic entry points call it themselves.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class ObtainedController : MonoBehaviour
{
    public GameObject obtainedPanel;
    public Sprite gemSprite;
    public Sprite energySprite;
    public Sprite shardSprite;
    public Sprite dojoPointSprite;
    public Sprite honorCoreSprite;

    /// <summary>
    /// Parallel arrays: index i of itemRoot, itemImage and itemQuantityText describe one fixed item
    /// slot, so all three need the same length. That length caps how many item setters can run
    /// between resets.
    /// </summary>
    public GameObject[] itemRoot;
    public Image[] itemImage;
    public TextMeshProUGUI[] itemQuantityText;

    /// <summary>
    /// Same parallel layout for the axie slots, read at obtainedAxieIndex.
    /// </summary>
    public GameObject[] axieRoot;
    public Image[] axieImage;
    public AxieMixerController[] axieMixer;
    public TextMeshProUGUI[] axieDescText;

    public TextMeshProUGUI obtainedTitleText;

    /// <summary>
    /// equipShineRoot is switched on or off as a whole by ActivateShine and DeactivateShine,
    /// regardless of which equipment slots are filled. The remaining equip arrays are parallel per
    /// slot and read at obtainedEquipIndex.
    /// </summary>
    public GameObject[] equipShineRoot;
    public GameObject[] equipRoot;
    public Image[] equipRankFrame;
    public Image[] equipImage;
    public TextMeshProUGUI[] equipNameText;
    public TextMeshProUGUI[] equipGradeText;

    public GameObject additionalRoot;
    public TextMeshProUGUI additionalText;

    /// <summary>
    /// Next free slot in each fixed group; a setter called once its index reaches the array length
    /// throws IndexOutOfRangeException. addedIndex moves only with equipment and enchant slots, so
    /// within this class it always equals obtainedEquipIndex.
    /// </summary>
    public int obtainedItemIndex;
    public int obtainedAxieIndex;
    public int obtainedEquipIndex;
    public int addedIndex;
    public int maxDisplay = 3;

    public GameObject obtainedItemListContentRoot;
    public ScrollRect scrollRect;
    public GameObject obtainedNodePrefab;

    public GameObject normalItemListRoot;
    public GameObject scrollItemListRoot;
    /// <summary>
    /// Nodes from the latest list build; every builder assigns a new list here, and RemoveAllNodes
    /// destroys whatever is in it.
    /// </summary>
    public List<ObtainedNodeController> obtainedNodeControllers;

    /// <summary>
    /// Click-handler form: plays the click sound, then uses the silent ShowObtainedPanel;
    /// CloseObtainedPanel mirrors this for hiding.
    /// </summary>
    public void DisplayObtainedPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ShowObtainedPanel();
    }

    public void CloseObtainedPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideObtainedPanel();
    }

    public void ShowObtainedPanel()
    {
        LobbyUiTransitionUtility.Show(obtainedPanel);
    }

    public void HideObtainedPanel()
    {
        LobbyUiTransitionUtility.Hide(obtainedPanel);
    }

    /// <summary>
    /// Brings the pop-up back to an empty state: counters to zero, all fixed slots, the "+ N More"
    /// line and the shine hidden, and scroll nodes destroyed.
    /// </summary>
    public void ResetObtainedList()
    {
        addedIndex = 0;
        obtainedItemIndex = 0;
        obtainedAxieIndex = 0;
        obtainedEquipIndex = 0;

        for (int i = 0; i < itemRoot.Length; i++)
        {
            itemRoot[i].SetActive(false);
        }

        for (int i = 0; i < axieRoot.Length; i++)
        {
            axieRoot[i].SetActive(false);
        }

        for (int i = 0; i < equipRoot.Length; i++)
        {
            equipRoot[i].SetActive(false);
        }

        // This default overwrites any earlier title, so SetTitle has to run after the reset, as
        // the marketplace and progression setters do.
        obtainedTitleText.text = "OBTAINED";
        additionalRoot.SetActive(false);
        DeactivateShine();
        RemoveAllNodes();
    }

    public void SetTitle(string title)
    {
        obtainedTitleText.text = title;
    }

    public void ActivateShine()
    {
        for (int i = 0; i < equipShineRoot.Length; i++)
        {
            equipShineRoot[i].SetActive(true);
        }
    }

    public void DeactivateShine()
    {
        for (int i = 0; i < equipShineRoot.Length; i++)
        {
            equipShineRoot[i].SetActive(false);
        }
    }

    /// <summary>
    /// Resets first so the item lands in equipment slot 0, then labels it "ON SALE" under the title
    /// "LISTED".
    /// </summary>
    public void SetMarketplaceItemSale(MarketplaceItemObj marketplaceItem)
    {
        ResetObtainedList();
        var accountItem = marketplaceItem.AccountItem;
        SetEquipObtained(accountItem, "ON SALE");
        SetTitle("LISTED");
    }

    public void SetMarketplaceItemBid(MarketplaceItemObj marketplaceItem, int price)
    {
        ResetObtainedList();
        AccountItemObj accountItem = marketplaceItem.AccountItem;
        // For example, a price of 250 shows "250 GEMS" under the item, with the title "BID
        // PLACED".
        SetEquipObtained(accountItem, price + " GEMS");
        SetTitle("BID PLACED");
    }

    private void SetEquipObtained(AccountItemObj accountItem, string gradeValue)
    {
        // Uses the item base already attached to the account item, and looks it up by
        // accountItemItemBaseId only when none is attached.
        var item = accountItem.ItemBase ?? AxieDatabaseHelper.GetItemBaseById(accountItem.accountItemItemBaseId);
        // Ordinary items go through the ItemBaseObj overload. Icon charms instead get auction art
        // built from the item and its profile icon.
        if (!MarketplaceHelper.IsIconCharm(accountItem))
        {
            SetEquipObtained(item, gradeValue);
            return;
        }

        var profileIconBase = MarketplaceHelper.GetAuctionProfileIcon(accountItem);
        MarketplaceHelper.SetAuctionItemArt(equipRankFrame[obtainedEquipIndex], equipImage[obtainedEquipIndex], item, profileIconBase);
        // The name falls back to the item's name when no profile icon is found or the icon has no
        // name.
        equipNameText[obtainedEquipIndex].text = (profileIconBase != null ? profileIconBase.name : null) ?? item.name;
        ShowEquipSlot(gradeValue);
    }

    /// <summary>
    /// Generic reward entry point: clears the pop-up, then builds the scrolling list from the
    /// response.
    /// </summary>
    public void SetObtainedList(GenericItemResponseData data)
    {
        ResetObtainedList();
        InitializeObtainedList(data);
    }

    /// <summary>
    /// Fills the current equipment slot from the item base's rank sprite, image and name;
    /// ShowEquipSlot then writes the grade line and advances.
    /// </summary>
    public void SetEquipObtained(ItemBaseObj item, string gradeValue)
    {
        equipRankFrame[obtainedEquipIndex].sprite = AxieDatabaseHelper.GetItemRankSprite(item.rank);
        equipImage[obtainedEquipIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        equipNameText[obtainedEquipIndex].text = item.name;
        ShowEquipSlot(gradeValue);
    }

    /// <summary>
    /// Shared tail of the equipment setters: writes the grade text, reveals the slot, advances
    /// obtainedEquipIndex and addedIndex together and switches to the fixed layout.
    /// </summary>
    private void ShowEquipSlot(string gradeValue)
    {
        equipGradeText[obtainedEquipIndex].text = gradeValue;
        equipRoot[obtainedEquipIndex].SetActive(true);
        obtainedEquipIndex++;
        addedIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Counts are shown as plain numbers; the string overload below fills the same slot with free
    /// text instead.
    /// </summary>
    public void SetItemsObtained(ItemBaseObj item, int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    public void SetItemsObtained(ItemBaseObj item, string text)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        itemQuantityText[obtainedItemIndex].text = text;
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Fills an equipment slot from an enchant. The image is keyed by the type string, the name
    /// comes from the parsed enum and the grade line shows the factor.
    /// </summary>
    public void SetEnchantObtained(PrimalEnchantBaseObj primalEnchantBase)
    {
        equipRankFrame[obtainedEquipIndex].sprite = AxieDatabaseHelper.GetItemRankSprite(primalEnchantBase.rank);
        equipImage[obtainedEquipIndex].sprite = ResourceHelper.LoadEnchantSprite(primalEnchantBase.type.ToString());
        // Enum.Parse throws ArgumentException when type is not a PrimalEnchantType name. The slot
        // is then left hidden and neither counter moves.
        var enchantType = (PrimalEnchantType)Enum.Parse(typeof(PrimalEnchantType), primalEnchantBase.type);
        equipNameText[obtainedEquipIndex].text = SkillDescHelper.GetEnchantTypeName(enchantType);
        equipGradeText[obtainedEquipIndex].text = string.Format("{0}", primalEnchantBase.factor);
        equipRoot[obtainedEquipIndex].SetActive(true);
        obtainedEquipIndex++;
        addedIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Puts a profile icon into an item slot, with the icon's name where a quantity would normally
    /// go.
    /// </summary>
    public void SetIconObtained(ProfileIconBaseObj profileIconBase)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadProfileIconSprite(profileIconBase.profileIconId);
        itemQuantityText[obtainedItemIndex].text = profileIconBase.name;
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Uses the stat sprite set and shows the metadata's value text instead of a count.
    /// </summary>
    public void SetItemMetadataObtained(ItemBaseMetadataObj metadata)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadStatSprite(metadata.imageUrl);
        itemQuantityText[obtainedItemIndex].text = metadata.value;
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    public void SetAxieLevelObtained(Axie axie, string text)
    {
        // The axie is assigned to this slot's mixer before InitiateMix runs on it. Axie slots do
        // not advance addedIndex.
        axieMixer[obtainedAxieIndex].axie = axie;
        axieMixer[obtainedAxieIndex].InitiateMix();
        axieDescText[obtainedAxieIndex].text = text;
        axieRoot[obtainedAxieIndex].SetActive(true);
        obtainedAxieIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// The currency setters through SetValorObtained differ only in the sprite key they load. Dojo
    /// points and honor cores below use inspector-assigned sprites instead.
    /// </summary>
    public void SetGemObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Gem");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetEnergyObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Energy");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetShardObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Shard");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetSeasonPointObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetValorObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Valor");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// Takes no slot and moves no counter; for example, 5 shows "+ 5 More".
    /// </summary>
    public void SetAdditionalObtained(int quantity)
    {
        additionalText.text = "+ " + quantity.ToString() + " More";
        additionalRoot.SetActive(true);
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetDojoPointObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = dojoPointSprite;
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetHonorCoreObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = honorCoreSprite;
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();
        itemRoot[obtainedItemIndex].SetActive(true);
        obtainedItemIndex++;
        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// The node != null check uses Unity's overloaded comparison, so entries already destroyed are
    /// skipped. The list itself is not cleared; the next builder replaces it.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (obtainedNodeControllers != null)
        {
            foreach (ObtainedNodeController node in obtainedNodeControllers)
            {
                if(node != null && node.gameObject != null)
                    Destroy(node.gameObject);
            }
        }
    }

    /// <summary>
    /// Builds scroll nodes for account items, skipping null entries and quantities of zero or less.
    /// It neither resets, sets a title nor switches layout. Because it assigns a new list, nodes
    /// from an earlier build are no longer tracked unless they were removed first.
    /// </summary>
    public void InitializeObtainedItemList(List<AccountItemObj> obtainedItemList)
    {
        //initialize obtained node prefabs to display obtained item list
        obtainedNodeControllers = new List<ObtainedNodeController>();
        for (int i = 0; i < obtainedItemList.Count; i++)
        {
            AccountItemObj accountItem = obtainedItemList[i];
            if(accountItem != null && accountItem.quantity > 0)
            {
                // Each node is created at the content root's position and rotation as its child,
                // and the root's layout then places it in the row.
                GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
                obtainedNodeController.SetItem(accountItem);
                obtainedNodeControllers.Add(obtainedNodeController);
            }
        }
    }

    public void SetProgressionRewardList(List<ProgressionRewardBundleObj> rewardList)
    {
        // Resets before building so nodes from a previous list are destroyed and the title
        // assigned below is not overwritten.
        ResetObtainedList();
        obtainedNodeControllers = new List<ObtainedNodeController>();
        if(rewardList != null)
        {
            for (int i = 0; i < rewardList.Count; i++)
            {
                ProgressionRewardBundleObj reward = rewardList[i];
                // Null or non-positive rewards get no node; a null list leaves an empty scrolling
                // list that still shows the title.
                if(reward != null && reward.quantity > 0)
                {
                    GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                    ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
                    obtainedNodeController.SetProgressionReward(reward);
                    obtainedNodeControllers.Add(obtainedNodeController);
                }
            }
        }

        SetTitle("Gem Quest Reward");
        normalItemListRoot.SetActive(false);
        scrollItemListRoot.SetActive(true);
        ForceScrollRectMin();
    }

    //initialize obtained node prefabs to display obtained list
    public void InitializeObtainedList(GenericItemResponseData data)
    {
        // Node order is fixed: AXP, gems, items sorted by rank, hunter points, explore points,
        // shards, season points, valor, energy, then profile icons. Amounts of zero or less add no
        // node. This method does not reset; SetObtainedList does that before calling it.
        obtainedNodeControllers = new List<ObtainedNodeController>();
        //add axp obtained
        if (data.axpObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetAxpObtained(data.axpObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add gem obtained
        if (data.gemObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetGemObtained(data.gemObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        // Ids of profile icons already shown through an item node, so the icon loop below does not
        // show them a second time.
        HashSet<string> addedProfileIconIds = new HashSet<string>();

        //add item obtained
        if (data.obtainedItems != null && data.obtainedItems.Count > 0)
        {
            var obtainedItems = data.obtainedItems;
            // Sorts data.obtainedItems in place, so the caller's list is reordered too. Passing
            // the arguments swapped reverses the order that CompareByRank defines.
            obtainedItems.Sort((item1, item2) => item2.CompareByRank(item1));
            for (int i = 0; i < obtainedItems.Count; i++)
            {
                AccountItemObj accountItem = obtainedItems[i];
                if(accountItem != null && accountItem.quantity > 0)
                {
                    GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                    ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
                    obtainedNodeController.SetItem(accountItem);
                    obtainedNodeControllers.Add(obtainedNodeController);

                    // Only items with an auction profile icon contribute an id here.
                    var profileIconBase = MarketplaceHelper.GetAuctionProfileIcon(accountItem);
                    if (profileIconBase != null)
                    {
                        addedProfileIconIds.Add(profileIconBase.profileIconId);
                    }
                }
            }
        }

        //add hunter point obtained
        if (data.hunterPointsObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetHunterPointObtained(data.hunterPointsObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add explore point obtained
        if (data.exploreObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetExplorePointObtained(data.exploreObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add shard obtained
        if (data.shardObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetShardObtained(data.shardObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add season point obtained
        if (data.seasonPointsObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetSeasonPointObtained(data.seasonPointsObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add valor obtained
        if (data.valorObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetValorObtained(data.valorObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add energy obtained
        if (data.energyObtained > 0)
        {
            GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
            obtainedNodeController.SetEnergyObtained(data.energyObtained);
            obtainedNodeControllers.Add(obtainedNodeController);
        }

        //add icon obtained
        if (data.profileIconsObtained != null && data.profileIconsObtained.Count > 0)
        {
            List<string> profileIconIds = data.profileIconsObtained;
            if (profileIconIds.Count > 0)
            {
                for (int i = 0; i < profileIconIds.Count; i++)
                {
                    // For example, if an item node already shows icon A and profileIconsObtained
                    // is [A, B], only B gets its own node.
                    if (addedProfileIconIds.Contains(profileIconIds[i]))
                    {
                        continue;
                    }

                    ProfileIconBaseObj profileIconBase = AxieDatabaseHelper.GetProfileIconById(profileIconIds[i]);
                    GameObject obtainedNodeObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                    ObtainedNodeController obtainedNodeController = obtainedNodeObject.GetComponent<ObtainedNodeController>();
                    obtainedNodeController.SetIconObtained(profileIconBase);
                    obtainedNodeControllers.Add(obtainedNodeController);
                }
            }
        }

        // Switches to the scrolling layout even when no node was added.
        normalItemListRoot.SetActive(false);
        scrollItemListRoot.SetActive(true);
        ForceScrollRectMin();
    }

    /// <summary>
    /// Recomputes the scroll content's width for the nodes just added, then scrolls to the left
    /// edge. Without the forced pass, the position would be applied against the stale width. The
    /// content must carry both a HorizontalLayoutGroup and a ContentSizeFitter, or GetComponent
    /// returns null and the call throws NullReferenceException.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        // Zero is the left end of the horizontal range, where the first node sits.
        scrollRect.horizontalNormalizedPosition = 0.0f;
    }
}
