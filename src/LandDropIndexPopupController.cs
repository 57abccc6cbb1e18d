/*
 * Builds and shows a scrollable popup listing a land's drop-rate entries, one row per entry, each
 * row cloned from a template row under the scroll content. DisplayDropRates is the entry point. It
 * resolves scene references, rebuilds the rows, scrolls to the top and shows the popup, then
 * forces layout now and again on the next frame. Entries are filtered to the land, sorted by
 * category and turned into display data: name, icon, rarity frame, quantity, share of the land's
 * total rate and a health stat. The row's named children are then filled from that data. Between
 * rebuilds the controller keeps the list of spawned rows and the template's original sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LandDropIndexPopupController : MonoBehaviour
{
    /// <summary>
    /// Every clone gets this name, and EnsureReferences looks for a direct child of the content
    /// with this name to find the template.
    /// </summary>
    private const string TemplateName = "LandDropNode";
    private const string UnknownLabel = "Unknown";

    /// <summary>
    /// EnsureReferences fills any of these left unassigned in the inspector. popupRoot defaults to
    /// this object; the others are found by child name or by component.
    /// </summary>
    public GameObject popupRoot;
    public TextMeshProUGUI titleText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    public GameObject landDropNodeTemplate;

    /// <summary>
    /// Icons for non-item drops. If the heart icon is unset, the health stat falls back to an
    /// effect sprite.
    /// </summary>
    public Sprite chimeraIcon;
    public Sprite bossChimeraIcon;
    public Sprite shrineIcon;
    public Sprite trapIcon;
    public Sprite gemIcon;
    public Sprite heartStatIcon;

    /// <summary>
    /// Composite format with one {0} slot, filled by SetTitle with the land's name, its key, or the
    /// unknown label.
    /// </summary>
    public string popupTitleFormat = "Land Drop Rates [ {0} ]";
    public string emptyDataText = "No drop-rate data available for this land.";
    public string missingLandText = "Select a revealed land card to view its drop rates.";

    /// <summary>
    /// Rows created by this controller. They are destroyed and the list is emptied at the start of
    /// every rebuild.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// Read from the template's RarityFrame and DropImage the first time the template is found,
    /// before any row changes them. They are the fallbacks for a missing rank frame or item icon.
    /// </summary>
    private Sprite baseFrameSprite;
    private Sprite baseDropSprite;
    /// <summary>
    /// Keeps ClosePopup from being added to the close button again, since BindListeners runs on
    /// every DisplayDropRates call.
    /// </summary>
    private bool listenersBound;
    /// <summary>
    /// Handle of the pending next-frame layout pass, so a newer display call can stop an older one
    /// that has not yet run.
    /// </summary>
    private Coroutine pendingLayoutRefreshCoroutine;

    /// <summary>
    /// DisplayDropRates repeats these steps. The popup still works when its object stayed inactive
    /// and Awake has not run yet.
    /// </summary>
    private void Awake()
    {
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
    }

    /// <summary>
    /// The order matters. Rows are built before the scroll reset so the content height is current.
    /// The layout pass comes after Show because the layout helpers skip objects that are inactive
    /// in the hierarchy.
    /// </summary>
    public void DisplayDropRates(LandBaseObj landBase)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
        RefreshDropList(landBase);
        ResetScrollPosition();
        LobbyUiTransitionUtility.Show(popupRoot);
        ForceDropLayouts();
        // Repeats the layout on the next frame, after deferred Destroy calls have removed the old
        // rows.
        ScheduleDeferredLayoutRefresh();
    }

    /// <summary>
    /// Button handler that plays the click sound. HidePopup hides without a sound.
    /// </summary>
    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    public void HidePopup()
    {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(popupRoot);
    }

    /// <summary>
    /// A null land and a land with no visible entries each get one message row, with different
    /// texts, instead of drop rows.
    /// </summary>
    private void RefreshDropList(LandBaseObj landBase)
    {
        ClearSpawnedNodes();
        SetTitle(landBase);

        if (landBase == null)
        {
            CreateEmptyNode(missingLandText);
            return;
        }

        var dropRates = GetDropRates(landBase);
        if (dropRates.Count <= 0)
        {
            CreateEmptyNode(emptyDataText);
            return;
        }

        // The total sums every matching entry with a positive rate, including None and Empty
        // entries that are not shown. The visible percentages can therefore add up to less than
        // 100.
        var totalRate = GetTotalRate(landBase);
        for (var i = 0; i < dropRates.Count; i++)
        {
            CreateDropNode(dropRates[i], totalRate);
        }
    }

    /// <summary>
    /// Keeps entries that are non-null, belong to this land and have a visible drop type, then
    /// sorts them by category. A null land, rate table or items array gives an empty list.
    /// </summary>
    private List<LandDropRateEntry> GetDropRates(LandBaseObj landBase)
    {
        var result = new List<LandDropRateEntry>();
        if (landBase == null || landBase.landDropRates == null || landBase.landDropRates.items == null)
        {
            return result;
        }

        for (var i = 0; i < landBase.landDropRates.items.Length; i++)
        {
            var dropRate = landBase.landDropRates.items[i];
            if (dropRate == null || !MatchesLandBase(dropRate, landBase))
            {
                continue;
            }

            if (!ShouldShowDropRate(dropRate))
            {
                continue;
            }

            // i is the entry's position in the full items array, skipped entries included, and is
            // used only as the sort tiebreak.
            result.Add(new LandDropRateEntry(dropRate, i));
        }

        // List.Sort is not stable, so CompareDropRates breaks ties on source index to keep the
        // data's order inside each category.
        result.Sort(CompareDropRates);

        return result;
    }

    /// <summary>
    /// Uses the same land filter as GetDropRates but not the visibility filter. Entries with a rate
    /// of zero or less add nothing. Returns 0 for a missing table, which FormatRateText shows as
    /// "0%".
    /// </summary>
    private float GetTotalRate(LandBaseObj landBase)
    {
        var totalRate = 0f;
        if (landBase == null || landBase.landDropRates == null || landBase.landDropRates.items == null)
        {
            return totalRate;
        }

        for (var i = 0; i < landBase.landDropRates.items.Length; i++)
        {
            var dropRate = landBase.landDropRates.items[i];
            if (dropRate == null || !MatchesLandBase(dropRate, landBase) || dropRate.rate <= 0)
            {
                continue;
            }

            totalRate += dropRate.rate;
        }

        return totalRate;
    }

    /// <summary>
    /// An entry with an empty landbaseID applies to any land, and a land with an empty id accepts
    /// any entry. Otherwise the ids must be equal ignoring case, so "ab12" matches "AB12".
    /// </summary>
    private bool MatchesLandBase(LandDropRateObj dropRate, LandBaseObj landBase)
    {
        if (dropRate == null || landBase == null)
        {
            return false;
        }

        return string.IsNullOrEmpty(dropRate.landbaseID) ||
               string.IsNullOrEmpty(landBase.id) ||
               string.Equals(dropRate.landbaseID, landBase.id, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Fills one cloned row from the entry's display data. It stops without a row when the entry is
    /// null or the template or content root is missing.
    /// </summary>
    private void CreateDropNode(LandDropRateEntry dropRateEntry, float totalRate)
    {
        var dropRate = dropRateEntry != null ? dropRateEntry.DropRate : null;
        if (dropRate == null)
        {
            return;
        }

        var node = CreateNode();
        if (node == null)
        {
            return;
        }

        var displayData = BuildDisplayData(dropRate, totalRate);
        SetNodeText(node, "DropName", displayData.Title);
        ConfigureDropName(node);
        SetNodeImage(node, "DropImage", displayData.Sprite, displayData.Sprite != null);
        SetQuantity(node, displayData.QuantityText);
        SetRarityFrame(node, displayData.FrameSprite);
        // The rate stat is always shown, with the Dice stat sprite and the entry's percentage.
        SetStat(node, "StatRate", LoadStatSpriteSafe("Dice"), displayData.RateText, true);

        // The health stat is shown only when both an icon and a text resolved. Item drops get
        // neither, so their stat stays hidden.
        var hasSecondStat = displayData.SecondStatSprite != null && !string.IsNullOrEmpty(displayData.SecondStatText);
        SetStat(node, "Stat", displayData.SecondStatSprite, displayData.SecondStatText, hasSecondStat);

        // Clones of the deactivated template start inactive. The row is activated before forcing
        // its layout because the layout helpers skip inactive objects.
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    /// <summary>
    /// Hides entries whose normalized type is empty, "None" or "Empty", ignoring case. So "" and
    /// "NONE" are both dropped.
    /// </summary>
    private bool ShouldShowDropRate(LandDropRateObj dropRate)
    {
        if (dropRate == null)
        {
            return false;
        }

        var dropType = NormalizeDropType(dropRate.dropType);
        return !string.IsNullOrEmpty(dropType) &&
               !string.Equals(dropType, "None", StringComparison.OrdinalIgnoreCase) &&
               !string.Equals(dropType, "Empty", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Orders by category priority first, then by position in the source array.
    /// </summary>
    private int CompareDropRates(LandDropRateEntry left, LandDropRateEntry right)
    {
        var categoryComparison = GetDropSortPriority(left.DropRate).CompareTo(GetDropSortPriority(right.DropRate));
        if (categoryComparison != 0)
        {
            return categoryComparison;
        }

        return left.SourceIndex.CompareTo(right.SourceIndex);
    }

    /// <summary>
    /// Chimera 0, bosses 1, Trap 2, Shrine 3, gems 4, everything else 5. A gem counts by drop type
    /// or by item key. An "Item" entry whose itemName is "Gem" therefore sorts with the gems.
    /// </summary>
    private int GetDropSortPriority(LandDropRateObj dropRate)
    {
        var dropType = NormalizeDropType(dropRate != null ? dropRate.dropType : "");
        var itemKey = ResolveItemKey(dropRate, dropType);
        if (string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase))
        {
            return 2;
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase))
        {
            return 3;
        }

        if (string.Equals(dropType, "Gem", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemKey, "Gem", StringComparison.OrdinalIgnoreCase))
        {
            return 4;
        }

        return 5;
    }

    /// <summary>
    /// The drop type is normalized once and shared by every resolver. Only item drops look up an
    /// item record, and only they get a rank frame and a quantity. Other drops use the template
    /// frame and an empty quantity.
    /// </summary>
    private DropDisplayData BuildDisplayData(LandDropRateObj dropRate, float totalRate)
    {
        var dropType = NormalizeDropType(dropRate.dropType);
        var itemKey = ResolveItemKey(dropRate, dropType);
        var isItemDrop = IsItemDrop(dropRate, dropType);
        var itemBase = isItemDrop ? GetItemBaseSafe(itemKey) : null;
        var title = ResolveDisplayName(dropRate, dropType, itemKey, itemBase, isItemDrop);
        var sprite = ResolveDropSprite(dropRate, dropType, itemKey, itemBase, isItemDrop);
        var frameSprite = isItemDrop ? ResolveItemFrameSprite(itemBase) : baseFrameSprite;

        return new DropDisplayData
        {
            Title = title,
            Sprite = sprite,
            FrameSprite = frameSprite,
            QuantityText = isItemDrop ? BuildQuantityText(dropRate.itemQuantity) : "",
            RateText = FormatRateText(dropRate.rate, totalRate),
            SecondStatSprite = ResolveSecondStatSprite(dropType),
            SecondStatText = ResolveSecondStatText(dropType)
        };
    }

    /// <summary>
    /// Shows rate as a share of totalRate. For example, 50 of 300 is 16.666…, formatted "0.##" to
    /// "16.67%"; 150 of 300 gives "50%".
    /// </summary>
    private string FormatRateText(int rate, float totalRate)
    {
        if (rate <= 0 || totalRate <= 0f)
        {
            return "0%";
        }

        var percent = (rate / totalRate) * 100f;
        // Shares under one percent keep one decimal so they don't print as "0%", and up to three
        // under 0.05 percent so they don't print as "0.0%". For example, 1 of 300 shows "0.3%" and
        // 1 of 5000 shows "0.02%".
        var format = percent > 0f && percent < 1f ? (percent < 0.05f ? "0.0##" : "0.0") : "0.##";
        return percent.ToString(format, CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>
    /// An entry is an item when its type is Item or Gem, or when its type or itemName is one of the
    /// direct item sprite names, such as an "Energy" type with an empty itemName.
    /// </summary>
    private bool IsItemDrop(LandDropRateObj dropRate, string dropType)
    {
        return string.Equals(dropType, "Item", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(dropType, "Gem", StringComparison.OrdinalIgnoreCase) ||
               IsDirectItemSpriteName(dropType) ||
               IsDirectItemSpriteName(dropRate.itemName);
    }

    /// <summary>
    /// For items the name falls back from the database record's name to the item key, then
    /// itemName, then "Item". Bosses get spaced names. Other types are shown with a capital first
    /// letter, for example "shrine" as "Shrine".
    /// </summary>
    private string ResolveDisplayName(LandDropRateObj dropRate, string dropType, string itemKey, ItemBaseObj itemBase, bool isItemDrop)
    {
        if (isItemDrop)
        {
            return FirstNonEmpty(itemBase != null ? itemBase.name : "", itemKey, dropRate.itemName, "Item");
        }

        if (string.Equals(dropType, "None", StringComparison.OrdinalIgnoreCase))
        {
            return "Empty";
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase))
        {
            return "Boss Chimera";
        }

        if (string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase))
        {
            return "Boss Thornberry";
        }

        if (string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase))
        {
            return "Boss Ghost";
        }

        return string.IsNullOrEmpty(dropType) ? UnknownLabel : NormalizeLabel(dropRate.dropType);
    }

    /// <summary>
    /// For items the gem icon comes first, then the record's imageUrl, then a sprite named after a
    /// direct item key, then the template's original drop sprite. Non-item types use inspector
    /// icons or sprites loaded by boss name. Unknown types get null, and SetNodeImage then disables
    /// the image.
    /// </summary>
    private Sprite ResolveDropSprite(LandDropRateObj dropRate, string dropType, string itemKey, ItemBaseObj itemBase, bool isItemDrop)
    {
        if (isItemDrop)
        {
            if (string.Equals(itemKey, "Gem", StringComparison.OrdinalIgnoreCase) && gemIcon != null)
            {
                return gemIcon;
            }

            if (itemBase != null && !string.IsNullOrEmpty(itemBase.imageUrl))
            {
                return LoadItemSpriteSafe(itemBase.imageUrl);
            }

            if (IsDirectItemSpriteName(itemKey))
            {
                return LoadItemSpriteSafe(itemKey);
            }

            return baseDropSprite;
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase))
        {
            return trapIcon;
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase))
        {
            return shrineIcon;
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase))
        {
            return bossChimeraIcon;
        }

        if (string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase))
        {
            return LoadItemSpriteSafe("BossThornberry");
        }

        if (string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase))
        {
            return LoadItemSpriteSafe("BossGhost");
        }

        if (string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase))
        {
            return chimeraIcon;
        }

        return null;
    }

    /// <summary>
    /// Items with no record, or with a rank of zero or less, keep the template frame. The same
    /// happens when the rank lookup returns null or throws.
    /// </summary>
    private Sprite ResolveItemFrameSprite(ItemBaseObj itemBase)
    {
        if (itemBase == null || itemBase.rank <= 0)
        {
            return baseFrameSprite;
        }

        try
        {
            var rankSprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            return rankSprite != null ? rankSprite : baseFrameSprite;
        }
        catch (Exception)
        {
            return baseFrameSprite;
        }
    }

    /// <summary>
    /// Damage sources (traps, chimeras, bosses) show the heart icon and shrines show the Heal
    /// effect sprite. Every other type gets null, which hides the stat.
    /// </summary>
    private Sprite ResolveSecondStatSprite(string dropType)
    {
        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase))
        {
            return heartStatIcon != null ? heartStatIcon : LoadEffectSpriteSafe("StealHealth");
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase))
        {
            return LoadEffectSpriteSafe("Heal");
        }

        return null;
    }

    /// <summary>
    /// Health change per type: bosses "-5", traps and chimeras "-1", shrines "+2". Other types get
    /// "", which also hides the stat.
    /// </summary>
    private string ResolveSecondStatText(string dropType)
    {
        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase))
        {
            return "-5";
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase))
        {
            return "-1";
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase))
        {
            return "+2";
        }

        return "";
    }

    /// <summary>
    /// Clones the template under the content root. Returns null when either is missing, and the
    /// callers then create nothing.
    /// </summary>
    private GameObject CreateNode()
    {
        if (landDropNodeTemplate == null || contentRoot == null)
        {
            return null;
        }

        var node = Instantiate(landDropNodeTemplate, contentRoot);
        node.name = TemplateName;
        return node;
    }

    /// <summary>
    /// A message row: the text goes in DropName, and the icon, quantity and both stats are hidden
    /// on the template frame.
    /// </summary>
    private void CreateEmptyNode(string message)
    {
        var node = CreateNode();
        if (node == null)
        {
            return;
        }

        SetNodeText(node, "DropName", message);
        ConfigureDropName(node);
        SetNodeImage(node, "DropImage", null, false);
        SetQuantity(node, "");
        SetRarityFrame(node, baseFrameSprite);
        SetStat(node, "StatRate", null, "", false);
        SetStat(node, "Stat", null, "", false);

        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    /// <summary>
    /// Tracked rows are destroyed first. Then every other child of the content except the template
    /// is destroyed too, so rows left over from the scene are also removed. The template is
    /// deactivated so it never shows as a row.
    /// </summary>
    private void ClearSpawnedNodes()
    {
        for (var i = 0; i < spawnedNodes.Count; i++)
        {
            if (spawnedNodes[i] != null)
            {
                DestroyNode(spawnedNodes[i]);
            }
        }

        spawnedNodes.Clear();

        if (contentRoot == null)
        {
            return;
        }

        // Walks backwards so indexes stay valid if a child leaves the hierarchy during the loop,
        // as DestroyImmediate does in edit mode.
        for (var i = contentRoot.childCount - 1; i >= 0; i--)
        {
            var child = contentRoot.GetChild(i);
            if (child != null && child.gameObject != landDropNodeTemplate)
            {
                DestroyNode(child.gameObject);
            }
        }

        if (landDropNodeTemplate != null)
        {
            landDropNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// Name falls back to key, then to the unknown label. With the default format, a land named
    /// Forest shows "Land Drop Rates [ Forest ]".
    /// </summary>
    private void SetTitle(LandBaseObj landBase)
    {
        if (titleText == null)
        {
            return;
        }

        var landName = landBase != null ? FirstNonEmpty(landBase.name, landBase.key, UnknownLabel) : UnknownLabel;
        titleText.text = string.Format(popupTitleFormat, landName);
    }

    /// <summary>
    /// A null sprite falls back to the template frame, so a row never ends up with an empty frame.
    /// </summary>
    private void SetRarityFrame(GameObject node, Sprite sprite)
    {
        var frameTransform = FindChild(node.transform, "RarityFrame");
        if (frameTransform == null)
        {
            return;
        }

        var frameImage = frameTransform.GetComponent<Image>();
        if (frameImage != null)
        {
            frameImage.sprite = sprite != null ? sprite : baseFrameSprite;
        }
    }

    /// <summary>
    /// An empty value hides the Quantity object rather than showing a blank label.
    /// </summary>
    private void SetQuantity(GameObject node, string value)
    {
        var quantityTransform = FindChild(node.transform, "Quantity");
        if (quantityTransform == null)
        {
            return;
        }

        var hasQuantity = !string.IsNullOrEmpty(value);
        quantityTransform.gameObject.SetActive(hasQuantity);
        var quantityText = quantityTransform.GetComponent<TextMeshProUGUI>();
        if (quantityText != null)
        {
            quantityText.text = value;
        }
    }

    /// <summary>
    /// An inactive stat is hidden and returns before its children are touched. An active one gets
    /// its Image and Text_Value filled.
    /// </summary>
    private void SetStat(GameObject node, string statName, Sprite sprite, string value, bool active)
    {
        var statTransform = FindChild(node.transform, statName);
        if (statTransform == null)
        {
            return;
        }

        statTransform.gameObject.SetActive(active);
        if (!active)
        {
            return;
        }

        SetNodeImage(statTransform.gameObject, "Image", sprite, sprite != null);
        SetNodeText(statTransform.gameObject, "Text_Value", value);
    }

    /// <summary>
    /// Finds the child anywhere under node, depth-first. It does nothing if the child or its text
    /// component is missing.
    /// </summary>
    private void SetNodeText(GameObject node, string childName, string value)
    {
        var textTransform = FindChild(node.transform, childName);
        if (textTransform == null)
        {
            return;
        }

        var text = textTransform.GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = value;
        }
    }

    /// <summary>
    /// The image is disabled when the caller passes enabled false, as callers do for a null sprite.
    /// Otherwise a Unity Image with no sprite draws a plain rectangle.
    /// </summary>
    private void SetNodeImage(GameObject node, string childName, Sprite sprite, bool enabled)
    {
        var imageTransform = FindChild(node.transform, childName);
        if (imageTransform == null)
        {
            return;
        }

        var image = imageTransform.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            image.enabled = enabled;
        }
    }

    /// <summary>
    /// Lets long names wrap and shrink before they are cut with an ellipsis. The size range runs
    /// from min(fontSize, 16) up to the template's size. At 24 the text shrinks to 16 at most; at
    /// 12 it stays at 12.
    /// </summary>
    private void ConfigureDropName(GameObject node)
    {
        var nameTransform = FindChild(node.transform, "DropName");
        if (nameTransform == null)
        {
            return;
        }

        var nameText = nameTransform.GetComponent<TextMeshProUGUI>();
        if (nameText == null)
        {
            return;
        }

        nameText.richText = true;
        nameText.textWrappingMode = TextWrappingModes.Normal;
        nameText.overflowMode = TextOverflowModes.Ellipsis;
        nameText.enableAutoSizing = true;
        nameText.fontSizeMin = Mathf.Min(nameText.fontSize, 16f);
        nameText.fontSizeMax = nameText.fontSize;
    }

    /// <summary>
    /// Rebuilds the content layout before scrolling so the position applies to the current height.
    /// A vertical normalized position of 1 is the top.
    /// </summary>
    private void ResetScrollPosition()
    {
        if (scrollRect == null)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        }

        scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so nothing is scheduled while the popup is
    /// hidden. A pending pass is stopped so that repeated calls leave only one.
    /// </summary>
    private void ScheduleDeferredLayoutRefresh()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (pendingLayoutRefreshCoroutine != null)
        {
            StopCoroutine(pendingLayoutRefreshCoroutine);
        }

        pendingLayoutRefreshCoroutine = StartCoroutine(DeferredLayoutRefresh());
    }

    /// <summary>
    /// Waits one frame, then repeats the layout and the scroll reset, and clears the handle so a
    /// later call starts fresh.
    /// </summary>
    private IEnumerator DeferredLayoutRefresh()
    {
        yield return null;
        ForceDropLayouts();
        ResetScrollPosition();
        pendingLayoutRefreshCoroutine = null;
    }

    /// <summary>
    /// Lays out each row, then the content root and the scroll content. Canvas updates run before
    /// and after so the forced rebuilds see the current state and their results are applied.
    /// </summary>
    private void ForceDropLayouts()
    {
        Canvas.ForceUpdateCanvases();
        for (var i = 0; i < spawnedNodes.Count; i++)
        {
            ForceNodeLayout(spawnedNodes[i]);
        }

        ForceLayoutTransform(contentRoot);
        if (scrollRect != null && scrollRect.content != null)
        {
            ForceLayoutTransform(scrollRect.content);
        }

        Canvas.ForceUpdateCanvases();
    }

    private void ForceNodeLayout(GameObject node)
    {
        if (node == null || !node.activeInHierarchy)
        {
            return;
        }

        ForceLayoutTransform(node.transform);
    }

    /// <summary>
    /// Recurses into children first, so a parent is rebuilt after its children's sizes are final.
    /// Content size fitters are applied directly before the immediate rebuild. Inactive branches
    /// and plain Transforms without a RectTransform are skipped.
    /// </summary>
    private void ForceLayoutTransform(Transform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
        {
            return;
        }

        for (var i = 0; i < target.childCount; i++)
        {
            ForceLayoutTransform(target.GetChild(i));
        }

        var rectTransform = target as RectTransform;
        if (rectTransform == null)
        {
            return;
        }

        var fitters = target.GetComponents<ContentSizeFitter>();
        for (var i = 0; i < fitters.Length; i++)
        {
            if (fitters[i] != null && fitters[i].isActiveAndEnabled)
            {
                fitters[i].SetLayoutHorizontal();
                fitters[i].SetLayoutVertical();
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }

    /// <summary>
    /// Only fills references that are still null, so inspector assignments win. Because of this,
    /// the method can run on every display and hide.
    /// </summary>
    private void EnsureReferences()
    {
        if (popupRoot == null)
        {
            popupRoot = gameObject;
        }

        if (titleText == null)
        {
            titleText = GetTextByName("Text_Title");
        }

        if (scrollRect == null)
        {
            scrollRect = GetComponentInChildren<ScrollRect>(true);
        }

        if (contentRoot == null)
        {
            contentRoot = scrollRect != null && scrollRect.content != null
                ? scrollRect.content
                : FindChild(transform, "Content");
        }

        if (landDropNodeTemplate == null && contentRoot != null)
        {
            var templateTransform = FindDirectChild(contentRoot, TemplateName);
            // If no direct child has the template name, the content's first child is used as the
            // template.
            if (templateTransform == null && contentRoot.childCount > 0)
            {
                templateTransform = contentRoot.GetChild(0);
            }

            if (templateTransform != null)
            {
                landDropNodeTemplate = templateTransform.gameObject;
            }
        }

        // Sprites are captured before the template is deactivated and before any clone exists, so
        // they hold the template's own values.
        CaptureTemplateSprites();
        EnsurePopupPanelClickBlocker();

        if (landDropNodeTemplate != null)
        {
            landDropNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// The direct child named PopupPanel is preferred, then any descendant with that name. The
    /// panel's graphic is made a raycast target so pointer hits land on it. The EventTrigger makes
    /// it the handler for down, up and click events, so they stop at the panel instead of reaching
    /// a parent handler.
    /// </summary>
    private void EnsurePopupPanelClickBlocker()
    {
        var popupPanelTransform = FindDirectChild(transform, "PopupPanel");
        if (popupPanelTransform == null)
        {
            popupPanelTransform = FindChild(transform, "PopupPanel");
        }

        if (popupPanelTransform == null)
        {
            return;
        }

        var graphic = popupPanelTransform.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.raycastTarget = true;
        }

        var trigger = popupPanelTransform.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = popupPanelTransform.gameObject.AddComponent<EventTrigger>();
        }

        EnsureBlockingEvent(trigger, EventTriggerType.PointerDown);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerUp);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerClick);
    }

    /// <summary>
    /// The empty callback exists only so the event type has an entry. An existing entry for the
    /// type means return without adding, so repeated calls never add duplicates.
    /// </summary>
    private void EnsureBlockingEvent(EventTrigger trigger, EventTriggerType eventType)
    {
        if (trigger == null)
        {
            return;
        }

        if (trigger.triggers == null)
        {
            trigger.triggers = new List<EventTrigger.Entry>();
        }

        for (var i = 0; i < trigger.triggers.Count; i++)
        {
            if (trigger.triggers[i] != null && trigger.triggers[i].eventID == eventType)
            {
                return;
            }
        }

        var entry = new EventTrigger.Entry { eventID = eventType };
        entry.callback.AddListener(delegate(BaseEventData eventData)
        {
        });
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Each sprite is taken only while still null, so later calls never overwrite it with a sprite
    /// that a row changed.
    /// </summary>
    private void CaptureTemplateSprites()
    {
        if (landDropNodeTemplate == null)
        {
            return;
        }

        if (baseFrameSprite == null)
        {
            var frameTransform = FindChild(landDropNodeTemplate.transform, "RarityFrame");
            var frameImage = frameTransform != null ? frameTransform.GetComponent<Image>() : null;
            if (frameImage != null)
            {
                baseFrameSprite = frameImage.sprite;
            }
        }

        if (baseDropSprite == null)
        {
            var dropTransform = FindChild(landDropNodeTemplate.transform, "DropImage");
            var dropImage = dropTransform != null ? dropTransform.GetComponent<Image>() : null;
            if (dropImage != null)
            {
                baseDropSprite = dropImage.sprite;
            }
        }
    }

    /// <summary>
    /// The flag is set even when no Button_Close is found, so the search runs only once.
    /// </summary>
    private void BindListeners()
    {
        if (listenersBound)
        {
            return;
        }

        var closeButton = GetButtonByName("Button_Close");
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(ClosePopup);
        }

        listenersBound = true;
    }

    private Button GetButtonByName(string childName)
    {
        var child = FindChild(transform, childName);
        return child != null ? child.GetComponent<Button>() : null;
    }

    private TextMeshProUGUI GetTextByName(string childName)
    {
        var child = FindChild(transform, childName);
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    /// <summary>
    /// Depth-first, pre-order search that includes root itself. The first match wins, so a
    /// same-named child in an earlier branch hides a later one.
    /// </summary>
    private Transform FindChild(Transform root, string childName)
    {
        if (root == null)
        {
            return null;
        }

        if (root.name == childName)
        {
            return root;
        }

        for (var i = 0; i < root.childCount; i++)
        {
            var result = FindChild(root.GetChild(i), childName);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks only root's immediate children, unlike FindChild.
    /// </summary>
    private Transform FindDirectChild(Transform root, string childName)
    {
        if (root == null)
        {
            return null;
        }

        for (var i = 0; i < root.childCount; i++)
        {
            var child = root.GetChild(i);
            if (child != null && child.name == childName)
            {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame and only allowed in play mode. Edit mode needs
    /// DestroyImmediate.
    /// </summary>
    private void DestroyNode(GameObject node)
    {
        if (node == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            Destroy(node);
            return;
        }

        DestroyImmediate(node);
    }

    /// <summary>
    /// Empty names and lookup exceptions both return null, which the resolvers treat as "no
    /// record".
    /// </summary>
    private static ItemBaseObj GetItemBaseSafe(string itemName)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            return null;
        }

        try
        {
            return AxieDatabaseHelper.GetItemBaseByName(itemName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// itemName wins. Failing that, a drop type that is a direct item sprite name becomes the key,
    /// for example "Shard". Otherwise the key is "".
    /// </summary>
    private static string ResolveItemKey(LandDropRateObj dropRate, string dropType)
    {
        if (dropRate != null && !string.IsNullOrEmpty(dropRate.itemName))
        {
            return dropRate.itemName;
        }

        return IsDirectItemSpriteName(dropType) ? dropType : "";
    }

    /// <summary>
    /// This helper and the two after it share one pattern: an empty name or a loader exception
    /// gives null instead of an error.
    /// </summary>
    private static Sprite LoadItemSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }

        try
        {
            return ResourceHelper.LoadItemSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Sprite LoadStatSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }

        try
        {
            return ResourceHelper.LoadStatSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Sprite LoadEffectSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }

        try
        {
            return ResourceHelper.LoadEffectSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// For example, 3 gives "x3". A quantity of zero or less gives "", which hides the Quantity
    /// object.
    /// </summary>
    private static string BuildQuantityText(int quantity)
    {
        return quantity > 0 ? "x" + quantity : "";
    }

    /// <summary>
    /// Removes spaces, underscores and hyphens, so "Boss_Chimera" and "Boss Chimera" both become
    /// "BossChimera". Case is kept, since every comparison ignores case.
    /// </summary>
    private static string NormalizeDropType(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        return value.Replace(" ", "").Replace("_", "").Replace("-", "").Trim();
    }

    /// <summary>
    /// Turns underscores and hyphens into spaces, trims, and capitalizes only the first character.
    /// For example, "magic_scroll" becomes "Magic scroll".
    /// </summary>
    private static string NormalizeLabel(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        var normalized = value.Replace("_", " ").Replace("-", " ").Trim();
        return normalized.Length <= 1
            ? normalized.ToUpperInvariant()
            : char.ToUpperInvariant(normalized[0]) + normalized.Substring(1);
    }

    /// <summary>
    /// Names that are items themselves and load a sprite under the same name. The match ignores
    /// case, and null matches none.
    /// </summary>
    private static bool IsDirectItemSpriteName(string itemName)
    {
        return string.Equals(itemName, "Gem", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "Shard", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "AXP", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "Energy", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "ExplorePoint", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "DojoPoint", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "SeasonPoint", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(itemName, "Valor", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the first non-null, non-empty value, or "" when all of them are empty.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        for (var i = 0; i < values.Length; i++)
        {
            if (!string.IsNullOrEmpty(values[i]))
            {
                return values[i];
            }
        }

        return "";
    }

    /// <summary>
    /// Pairs an entry with its position in the source array so the sort can keep the data's order
    /// for equal categories.
    /// </summary>
    private class LandDropRateEntry
    {
        public LandDropRateEntry(LandDropRateObj dropRate, int sourceIndex)
        {
            DropRate = dropRate;
            SourceIndex = sourceIndex;
        }

        public LandDropRateObj DropRate;
        public int SourceIndex;
    }

    /// <summary>
    /// Everything one drop row needs, built by BuildDisplayData before any child of the row is
    /// touched.
    /// </summary>
    private class DropDisplayData
    {
        public string Title;
        public Sprite Sprite;
        public Sprite FrameSprite;
        public string QuantityText;
        public string RateText;
        public Sprite SecondStatSprite;
        public string SecondStatText;
    }
}
