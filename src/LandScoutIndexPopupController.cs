/*
 * Builds a scrolling list of scoutable lands by cloning an inactive row template under the scroll
 * content. It makes one row per land that has a positive rate and is not a boss reward key, sorted
 * by rate. Opening runs a fixed sequence: resolve any missing scene references, make the inner
 * panel catch clicks, bind the close handlers once, rebuild the rows, then show the popup and
 * force layouts now and again one frame later. Each row's percentage is its rate over the summed
 * rate of the shown lands. A row's Info button hides this popup and opens the drop-rate popup for
 * that land.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Land 화면의 Scout 좌측 버튼에서 사용하는 지역별 Rate 설명 팝업.
/// 별도 프리팹 없이 Land 씬에 이미 배치된 Rate UI를 동적으로 복제해서 리스팅한다.
/// </summary>
public class LandScoutIndexPopupController : MonoBehaviour
{
    /// <summary>
    /// Name given to every cloned row, and the first name tried when looking for the template under
    /// the content root.
    /// </summary>
    private const string TemplateName = "LandNode";
    /// <summary>
    /// Row label used when a land has neither a name nor a key.
    /// </summary>
    private const string UnknownLabel = "Unknown Land";

    /// <summary>
    /// Scene references; any left unassigned are looked up by EnsureReferences among this object's
    /// children before each use.
    /// </summary>
    public GameObject popupRoot;
    public TextMeshProUGUI titleText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    /// <summary>
    /// Row template, kept inactive so it never shows as a row itself; every row is a clone of it.
    /// </summary>
    public GameObject landNodeTemplate;

    public string popupTitle = "Scout Land Rates";
    public string emptyDataText = "No scout-rate data available.";

    /// <summary>
    /// Rows made by the last refresh, destroyed at the start of the next one and walked when
    /// forcing layouts.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// Guards BindListeners so the close handlers are added once, even though it runs in Awake and
    /// on every open.
    /// </summary>
    private bool listenersBound;
    /// <summary>
    /// The pending one-frame layout refresh, kept so a later open can stop it before scheduling
    /// another.
    /// </summary>
    private Coroutine pendingLayoutRefreshCoroutine;

    /// <summary>
    /// Per-row values computed once before sorting, so the sort and the row setup read the same
    /// name and texts.
    /// </summary>
    private class LandScoutDisplayData
    {
        public LandBaseObj LandBase;
        /// <summary>
        /// Position in the unfiltered source list, used as the last sort key.
        /// </summary>
        public int SourceIndex;
        public string DisplayName;
        public Sprite LandSprite;
        public string MapSizeText;
        public string RateText;
    }

    private void Awake()
    {
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
    }

    /// <summary>
    /// Rows are built before Show but layouts are forced after it, because the layout helpers skip
    /// anything not active in the hierarchy, so rows made while the popup is hidden get no layout
    /// pass until it is shown.
    /// </summary>
    public void DisplayScoutRates()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
        RefreshScoutList();
        ResetScrollPosition();
        LobbyUiTransitionUtility.Show(popupRoot);
        ForceScoutLayouts();
        ScheduleDeferredLayoutRefresh();
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    /// <summary>
    /// Hides without a click sound; also used when switching to the drop-rate popup.
    /// </summary>
    public void HidePopup()
    {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(popupRoot);
    }

    private void RefreshScoutList()
    {
        // Old rows go first, so repeated opens never stack duplicates.
        ClearSpawnedNodes();
        SetTitle();

        List<LandScoutDisplayData> displayList = BuildDisplayDataList();
        // Empty covers both a failed land read and a list where every land is filtered out; a
        // single message row is shown instead.
        if (displayList.Count <= 0)
        {
            CreateEmptyNode(emptyDataText);
            return;
        }

        for (int i = 0; i < displayList.Count; i++)
        {
            CreateScoutNode(displayList[i]);
        }
    }

    private List<LandScoutDisplayData> BuildDisplayDataList()
    {
        List<LandScoutDisplayData> displayList = new List<LandScoutDisplayData>();
        // Null here means the read threw; an empty result then leads to the message row.
        List<LandBaseObj> landBaseList = GetLandBaseListSafe();
        if (landBaseList == null)
        {
            return displayList;
        }

        // The total uses the same filter as the rows, so the shown percentages add up to about
        // 100; rates 50, 30 and 20 give 50%, 30% and 20%.
        float totalRate = GetTotalScoutRate(landBaseList);
        for (int i = 0; i < landBaseList.Count; i++)
        {
            LandBaseObj landBase = landBaseList[i];
            if (!ShouldShowLandBase(landBase))
            {
                continue;
            }

            // i is the index in the full list, counting skipped lands, so SourceIndex keeps the
            // original order.
            displayList.Add(BuildDisplayData(landBase, totalRate, i));
        }

        displayList.Sort(CompareDisplayData);
        return displayList;
    }

    private LandScoutDisplayData BuildDisplayData(LandBaseObj landBase, float totalRate, int sourceIndex)
    {
        LandScoutDisplayData data = new LandScoutDisplayData();
        data.LandBase = landBase;
        data.SourceIndex = sourceIndex;
        data.DisplayName = FirstNonEmpty(landBase.name, landBase.key, UnknownLabel);
        data.LandSprite = ResolveLandSprite(landBase);
        data.MapSizeText = BuildMapSizeText(landBase);
        data.RateText = FormatRateText(landBase.rate, totalRate);
        return data;
    }

    /// <summary>
    /// Order is higher rate first, then lower rank, then name ignoring case, then original
    /// position. The last key fixes the order, because List.Sort is not stable and equal rows could
    /// otherwise swap between opens.
    /// </summary>
    private int CompareDisplayData(LandScoutDisplayData left, LandScoutDisplayData right)
    {
        int rateCompare = right.LandBase.rate.CompareTo(left.LandBase.rate);
        if (rateCompare != 0)
        {
            return rateCompare;
        }

        int rankCompare = left.LandBase.rank.CompareTo(right.LandBase.rank);
        if (rankCompare != 0)
        {
            return rankCompare;
        }

        int nameCompare = string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase);
        if (nameCompare != 0)
        {
            return nameCompare;
        }

        return left.SourceIndex.CompareTo(right.SourceIndex);
    }

    /// <summary>
    /// A land is shown when it is non-null, has a positive rate and is not one of the three boss
    /// reward keys; the total rate uses this same test.
    /// </summary>
    private static bool ShouldShowLandBase(LandBaseObj landBase)
    {
        return landBase != null && landBase.rate > 0 && !IsSpecialBossRewardLandKey(landBase.key);
    }

    private static bool IsSpecialBossRewardLandKey(string landKey)
    {
        // Null becomes empty and surrounding spaces are trimmed, so " bossghost " also matches.
        string key = (landKey ?? "").Trim();
        return string.Equals(key, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(key, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(key, "BossGhost", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Fills a clone by child name: LandName, LandImage, the Count texts beside the MapSize and
    /// Rate icons, the Premium group and the Info button. Each lookup takes the first depth-first
    /// match, and a missing child is skipped.
    /// </summary>
    private void CreateScoutNode(LandScoutDisplayData displayData)
    {
        GameObject node = CreateNode();
        if (node == null)
        {
            return;
        }

        SetNodeText(node, "LandName", displayData.DisplayName);
        ConfigureLandName(node);
        // The image is disabled, not just left blank, when no sprite loads.
        SetNodeImage(node, "LandImage", displayData.LandSprite, displayData.LandSprite != null);
        SetNestedStatText(node, "MapSize", displayData.MapSizeText);
        SetNestedStatText(node, "Rate", displayData.RateText);
        SetPremiumStatRoot(node, displayData.LandBase.premium);
        BindDropRateInfoButton(node, displayData.LandBase);
        // Clones of the inactive template start inactive, so the row is activated before its
        // layout pass, which skips inactive objects.
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    private void BindDropRateInfoButton(GameObject node, LandBaseObj landBase)
    {
        Button infoButton = GetButtonByName(node.transform, "Info");
        if (infoButton == null)
        {
            return;
        }

        // Clears runtime listeners before adding one; the lambda captures this row's landBase, so
        // each button opens its own land.
        infoButton.onClick.RemoveAllListeners();
        infoButton.onClick.AddListener(() => DisplayDropRatesForLand(landBase));
    }

    private void DisplayDropRatesForLand(LandBaseObj landBase)
    {
        // Hides this popup first; when no drop-rate controller resolves, nothing else opens.
        HidePopup();

        LandDropIndexPopupController dropIndexPopup = ResolveLandDropIndexPopupController();
        if (dropIndexPopup != null)
        {
            dropIndexPopup.DisplayDropRates(landBase);
        }
    }

    /// <summary>
    /// The message row reuses the template, hiding the Info button and the stat group so that only
    /// the text remains.
    /// </summary>
    private void CreateEmptyNode(string message)
    {
        GameObject node = CreateNode();
        if (node == null)
        {
            return;
        }

        SetNodeText(node, "LandName", message);
        ConfigureLandName(node);
        SetNodeImage(node, "LandImage", null, false);
        SetGameObjectActive(FindChild(node.transform, "Info"), false);
        SetGameObjectActive(FindChild(node.transform, "StatGroup"), false);
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    private GameObject CreateNode()
    {
        if (landNodeTemplate == null || contentRoot == null)
        {
            return null;
        }

        // The clone keeps the template's inactive state and is parented under contentRoot.
        GameObject node = Instantiate(landNodeTemplate, contentRoot);
        // Renaming drops the "(Clone)" suffix, so every row carries the template's name.
        node.name = TemplateName;
        return node;
    }

    private void ClearSpawnedNodes()
    {
        for (int i = 0; i < spawnedNodes.Count; i++)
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

        // A second pass removes any other children left under the content, keeping only the
        // template. It runs backwards, so removal by DestroyImmediate outside play mode does not
        // shift the indexes still to be visited.
        for (int i = contentRoot.childCount - 1; i >= 0; i--)
        {
            Transform child = contentRoot.GetChild(i);
            if (child != null && child.gameObject != landNodeTemplate)
            {
                DestroyNode(child.gameObject);
            }
        }

        if (landNodeTemplate != null)
        {
            landNodeTemplate.SetActive(false);
        }
    }

    private void SetTitle()
    {
        if (titleText != null)
        {
            titleText.text = popupTitle;
        }
    }

    /// <summary>
    /// The value goes into the Count text that is a direct sibling of the named icon, under the
    /// icon's parent, not into the icon itself.
    /// </summary>
    private void SetNestedStatText(GameObject node, string iconName, string value)
    {
        Transform icon = FindChild(node.transform, iconName);
        if (icon == null || icon.parent == null)
        {
            return;
        }

        Transform count = FindDirectChild(icon.parent, "Count");
        if (count == null)
        {
            return;
        }

        TextMeshProUGUI text = count.GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = value;
        }
    }

    /// <summary>
    /// Toggles the Premium object's parent, the whole stat entry holding the icon, or Premium
    /// itself when it has no parent.
    /// </summary>
    private void SetPremiumStatRoot(GameObject node, bool active)
    {
        Transform premium = FindChild(node.transform, "Premium");
        if (premium == null)
        {
            return;
        }

        SetGameObjectActive(premium.parent != null ? premium.parent : premium, active);
    }

    private void SetNodeText(GameObject node, string childName, string value)
    {
        Transform child = FindChild(node.transform, childName);
        if (child == null)
        {
            return;
        }

        TextMeshProUGUI text = child.GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = value;
        }
    }

    private void SetNodeImage(GameObject node, string childName, Sprite sprite, bool enabled)
    {
        Transform child = FindChild(node.transform, childName);
        if (child == null)
        {
            return;
        }

        Image image = child.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            image.enabled = enabled;
        }
    }

    /// <summary>
    /// The name text wraps, shrinks, and then ends in an ellipsis. Auto size runs from min(current
    /// size, 14) up to the current size: a size of 24 gives 14 to 24, while a size of 12 stays
    /// fixed at 12.
    /// </summary>
    private void ConfigureLandName(GameObject node)
    {
        Transform child = FindChild(node.transform, "LandName");
        if (child == null)
        {
            return;
        }

        TextMeshProUGUI text = child.GetComponent<TextMeshProUGUI>();
        if (text == null)
        {
            return;
        }

        text.richText = true;
        text.textWrappingMode = TextWrappingModes.Normal;
        text.overflowMode = TextOverflowModes.Ellipsis;
        text.enableAutoSizing = true;
        text.fontSizeMin = Mathf.Min(text.fontSize, 14f);
        text.fontSizeMax = text.fontSize;
    }

    private void ResetScrollPosition()
    {
        if (scrollRect == null)
        {
            return;
        }

        // Canvases and content are rebuilt first so the content height is current; a value of 1 is
        // the top of a vertical scroll.
        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        }
        scrollRect.verticalNormalizedPosition = 1f;
    }

    // 공통 Rate 팝업과 동일하게 레이아웃 값을 한 프레임 뒤에 강제 갱신한다.
    private void ScheduleDeferredLayoutRefresh()
    {
        // A coroutine cannot start on an inactive object, so the deferred pass is skipped while
        // the popup is still hidden.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Stopping an earlier pass keeps only one refresh pending when the popup is opened twice
        // within a frame.
        if (pendingLayoutRefreshCoroutine != null)
        {
            StopCoroutine(pendingLayoutRefreshCoroutine);
        }

        pendingLayoutRefreshCoroutine = StartCoroutine(DeferredLayoutRefresh());
    }

    private System.Collections.IEnumerator DeferredLayoutRefresh()
    {
        // Waits one frame, then repeats layout and the scroll reset once the shown popup has gone
        // through a normal frame update.
        yield return null;
        ForceScoutLayouts();
        ResetScrollPosition();
        pendingLayoutRefreshCoroutine = null;
    }

    private void ForceScoutLayouts()
    {
        // Canvases are updated both before and after the rebuilds, so they start from current
        // values and end with the new sizes applied.
        Canvas.ForceUpdateCanvases();
        for (int i = 0; i < spawnedNodes.Count; i++)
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
    /// Rebuilds bottom-up: children first, recursively, so each parent's fitters and layout see
    /// their children's final sizes. Inactive objects and their whole subtrees are skipped, and
    /// after recursing a transform that is not a RectTransform is left alone.
    /// </summary>
    private void ForceLayoutTransform(Transform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
        {
            return;
        }

        for (int i = 0; i < target.childCount; i++)
        {
            ForceLayoutTransform(target.GetChild(i));
        }

        RectTransform rectTransform = target as RectTransform;
        if (rectTransform == null)
        {
            return;
        }

        ContentSizeFitter[] fitters = target.GetComponents<ContentSizeFitter>();
        for (int i = 0; i < fitters.Length; i++)
        {
            if (fitters[i] != null && fitters[i].isActiveAndEnabled)
            {
                // Fitters on this object are applied directly on both axes before the immediate
                // rebuild.
                fitters[i].SetLayoutHorizontal();
                fitters[i].SetLayoutVertical();
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }

    private void EnsureReferences()
    {
        // With no root assigned, this object itself is shown and hidden.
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
            // Content prefers the ScrollRect's content; otherwise it is the first object named
            // Content found depth-first from this object.
            contentRoot = scrollRect != null && scrollRect.content != null ? scrollRect.content : FindChild(transform, "Content");
        }

        if (landNodeTemplate == null && contentRoot != null)
        {
            // The template is the direct child named by TemplateName, or else the first child of
            // the content.
            Transform template = FindDirectChild(contentRoot, TemplateName);
            if (template == null && contentRoot.childCount > 0)
            {
                template = contentRoot.GetChild(0);
            }
            if (template != null)
            {
                landNodeTemplate = template.gameObject;
            }
        }

        if (landNodeTemplate != null)
        {
            // Hidden on every call, so the template never appears as a row.
            landNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// Makes the inner PopupPanel catch pointer events. Its graphic becomes a raycast target, and
    /// an EventTrigger with empty down, up and click entries handles them, so presses inside the
    /// panel stop there instead of reaching a Button on popupRoot that closes the popup.
    /// </summary>
    private void EnsurePopupPanelClickBlocker()
    {
        // A direct child is tried first, then a match anywhere below.
        Transform popupPanel = FindDirectChild(transform, "PopupPanel");
        if (popupPanel == null)
        {
            popupPanel = FindChild(transform, "PopupPanel");
        }
        if (popupPanel == null)
        {
            return;
        }

        Graphic graphic = popupPanel.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.raycastTarget = true;
        }

        EventTrigger trigger = popupPanel.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = popupPanel.gameObject.AddComponent<EventTrigger>();
        }

        EnsureBlockingEvent(trigger, EventTriggerType.PointerDown);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerUp);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerClick);
    }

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

        // An existing entry of the same type ends the call, so repeated opens add no duplicates.
        for (int i = 0; i < trigger.triggers.Count; i++)
        {
            if (trigger.triggers[i] != null && trigger.triggers[i].eventID == eventType)
            {
                return;
            }
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        // The callback does nothing; the entry exists only so the event is handled on the panel.
        entry.callback.AddListener((BaseEventData eventData) => { });
        trigger.triggers.Add(entry);
    }

    private void BindListeners()
    {
        if (listenersBound)
        {
            return;
        }

        // The close button and a Button on the popup root itself, which acts as the outside-click
        // area, both close through ClosePopup with its sound.
        Button closeButton = GetButtonByName(transform, "Button_Close");
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(ClosePopup);
        }

        Button outsideButton = popupRoot != null ? popupRoot.GetComponent<Button>() : null;
        if (outsideButton != null)
        {
            outsideButton.onClick.AddListener(ClosePopup);
        }

        listenersBound = true;
    }

    private Button GetButtonByName(Transform root, string childName)
    {
        Transform child = FindChild(root, childName);
        return child != null ? child.GetComponent<Button>() : null;
    }

    private TextMeshProUGUI GetTextByName(string childName)
    {
        Transform child = FindChild(transform, childName);
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    /// <summary>
    /// Depth-first search that also matches root itself and returns the first hit, so duplicate
    /// names resolve to the earliest one in hierarchy order.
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

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = FindChild(root.GetChild(i), childName);
            if (child != null)
            {
                return child;
            }
        }

        return null;
    }

    private Transform FindDirectChild(Transform root, string childName)
    {
        if (root == null)
        {
            return null;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child != null && child.name == childName)
            {
                return child;
            }
        }

        return null;
    }

    private void DestroyNode(GameObject node)
    {
        if (node == null)
        {
            return;
        }

        // Destroy is deferred to the end of the frame and is not allowed outside play mode, where
        // DestroyImmediate is used instead.
        if (Application.isPlaying)
        {
            Destroy(node);
        }
        else
        {
            DestroyImmediate(node);
        }
    }

    private LandDropIndexPopupController ResolveLandDropIndexPopupController()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets such as prefabs; requiring
        // a valid scene keeps only scene instances, including a hidden popup.
        LandDropIndexPopupController[] popups = Resources.FindObjectsOfTypeAll<LandDropIndexPopupController>();
        for (int i = 0; i < popups.Length; i++)
        {
            LandDropIndexPopupController popup = popups[i];
            if (popup != null && popup.gameObject.scene.IsValid())
            {
                return popup;
            }
        }

        // As a fallback, an object named LandDropIndexPopup in a scene is used, and it is given
        // the controller if it has none.
        Transform popupRootTransform = FindSceneTransform("LandDropIndexPopup");
        if (popupRootTransform == null)
        {
            return null;
        }

        LandDropIndexPopupController result = popupRootTransform.GetComponent<LandDropIndexPopupController>();
        if (result == null)
        {
            result = popupRootTransform.gameObject.AddComponent<LandDropIndexPopupController>();
        }

        return result;
    }

    private Transform FindSceneTransform(string transformName)
    {
        Transform[] transforms = Resources.FindObjectsOfTypeAll<Transform>();
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform candidate = transforms[i];
            if (candidate != null && candidate.name == transformName && candidate.gameObject.scene.IsValid())
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Any exception from the read is swallowed and turned into null, which leads to the empty row.
    /// </summary>
    private static List<LandBaseObj> GetLandBaseListSafe()
    {
        try
        {
            return AxieDatabaseHelper.GetLandBaseList();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static float GetTotalScoutRate(List<LandBaseObj> landBaseList)
    {
        float totalRate = 0f;
        if (landBaseList == null)
        {
            return totalRate;
        }

        for (int i = 0; i < landBaseList.Count; i++)
        {
            LandBaseObj landBase = landBaseList[i];
            if (ShouldShowLandBase(landBase))
            {
                totalRate += landBase.rate;
            }
        }

        return totalRate;
    }

    /// <summary>
    /// The main image comes from imageUrl and falls back to the icon named by iconUrl; the result
    /// is null when both are empty or fail to load.
    /// </summary>
    private static Sprite ResolveLandSprite(LandBaseObj landBase)
    {
        if (landBase == null)
        {
            return null;
        }

        Sprite sprite = LoadLandSpriteSafe(landBase.imageUrl);
        if (sprite != null)
        {
            return sprite;
        }

        return LoadLandIconSpriteSafe(landBase.iconUrl);
    }

    /// <summary>
    /// Empty names and load exceptions both give null.
    /// </summary>
    private static Sprite LoadLandSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }

        try
        {
            return ResourceHelper.LoadLandSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Sprite LoadLandIconSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }

        try
        {
            return ResourceHelper.LoadLandIconsSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// xCount 10 and yCount 8 give "10x8"; any count of zero or less gives "-".
    /// </summary>
    private static string BuildMapSizeText(LandBaseObj landBase)
    {
        if (landBase == null || landBase.xCount <= 0 || landBase.yCount <= 0)
        {
            return "-";
        }

        return landBase.xCount.ToString() + "x" + landBase.yCount.ToString();
    }

    /// <summary>
    /// Percent of the shown total: rate 1 over 3 is 33.333 and prints "33.33%", and 50 over 100
    /// prints "50%". Values under 1 use one decimal, so 1 over 300 prints "0.3%", and up to three
    /// under 0.05, so 1 over 5000 prints "0.02%". Invariant culture keeps a dot as the decimal
    /// separator.
    /// </summary>
    private static string FormatRateText(int rate, float totalRate)
    {
        if (rate <= 0 || totalRate <= 0f)
        {
            return "0%";
        }

        float percent = (rate / totalRate) * 100f;
        string format = percent > 0f && percent < 1f ? (percent < 0.05f ? "0.0##" : "0.0") : "0.##";
        return percent.ToString(format, CultureInfo.InvariantCulture) + "%";
    }

    private static void SetGameObjectActive(Transform target, bool active)
    {
        if (target != null)
        {
            target.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Returns the first value that is neither null nor empty; whitespace-only counts as present,
    /// and "" is returned when all are empty.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (!string.IsNullOrEmpty(values[i]))
            {
                return values[i];
            }
        }

        return "";
    }
}
