/*
 * Drives the enchant panel for one primal core. DisplayDirectPrimal builds the list of prime
 * crystal grades and picks one. RefreshPrimalCore then draws the core, and RefreshPrimeCrystal
 * draws the chosen crystal, its owned count and the enchant outcomes for its type. Confirming
 * sends an enchant request for the core with that crystal. The reply handler applies the returned
 * item, deducts the crystals, shows the result and redraws this panel, the forge and the lobby.
 * primalCoreRef, primeCrystalBases and primeCrystalIndex are shared by every redraw, so a core
 * must be set before any refresh runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class PrimalEnchantController : MonoBehaviour
{
	/// <summary>
	/// Passed to both TryBeginInlineRequest and EndInlineRequest, so every path that begins a
	/// request under this key must end it under the same key.
	/// </summary>
	private const string PrimalEnchantRequestKey = "primal-enchant.mutation";

	public GameObject rootPanel;
	public PrimalForgeController primalForgeController;
	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ConfirmationController confirmationController;
	public InfoPanelController infoPanelController;

	public Image primalCoreFrameImage;
	public Image primalCoreImage;
	public TextMeshProUGUI gradeText;
	public TextMeshProUGUI nameText;
	public List<Image> effectTypeImages;
	public Image enchantTypeImage;
	public TextMeshProUGUI enchantFactorText;
	public GameObject enchantRoot;

	public TextMeshProUGUI primeCrystalNameText;
	public Image primeCrystalImage;
	public Image primeCrystalFrameImage;
	public CanvasGroup enchantButtonGroup;
	public TextMeshProUGUI primeCrystalQuantityText;

	public List<TextMeshProUGUI> primalCoreFactorTexts;
	public List<GameObject> primalCoreEffectRoots;

	public GameObject primalEnchantListContentRoot;

	public List<ItemBaseObj> primeCrystalBases;
	public List<PrimalEnchantBaseObj> primalEnchantBases;
	public List<PrimalEnchantNodeController> primalEnchantNodeControllers;

	/// <summary>
	/// Set by DisplayDirectPrimal or RefreshDirectPrimal; RefreshPrimalCore and EnchantItem
	/// dereference it without a null check.
	/// </summary>
	public PrimalCoreObj primalCoreRef;
	public ItemBaseObj selectedPrimeCrystal;
	/// <summary>
	/// Index into primeCrystalBases, valid only while that list is non-empty; PrevPrimeCrystal and
	/// NextPrimeCrystal wrap it around the list's ends.
	/// </summary>
	public int primeCrystalIndex;

	public GameObject primalEnchantNodePrefab;
	/// <summary>
	/// Snapshot of the crystal and core at send time, read by the reply handler and cleared after
	/// it, so changing the selection while waiting does not change which crystal is deducted.
	/// </summary>
	private ItemBaseObj pendingPrimeCrystalRef;
	private PrimalCoreObj pendingPrimalCoreRef;

	public void DisplayDirectPrimal(PrimalCoreObj primalCoreRef)
	{
		this.primalCoreRef = primalCoreRef;
		InitPrimeCrystals();
		InitializePrimalEnchant();
		DisplayPanel();
	}

	/// <summary>
	/// Unlike DisplayDirectPrimal, keeps the current crystal list and index, so the player's chosen
	/// grade survives a redraw.
	/// </summary>
	public void RefreshDirectPrimal(PrimalCoreObj primalCoreRef)
	{
		this.primalCoreRef = primalCoreRef;
		InitializePrimalEnchant();
		DisplayPanel();
	}

	public void DisplayPanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		rootPanel.SetActive(true);
	}

	public void ClosePanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		HidePanel();
	}

	public void HidePanel()
	{
		rootPanel.SetActive(false);
	}

    public void InitializePrimalEnchant()
    {
        RefreshPrimalCore();
		RefreshPrimeCrystal();
    }

	public void RefreshPrimeCrystal()
	{
		// With no crystal grades available the selection is cleared, and the name, image, quantity
		// and button keep whatever they last showed.
		if (primeCrystalBases != null && primeCrystalBases.Count > 0) {
			selectedPrimeCrystal = primeCrystalBases[primeCrystalIndex];
			int currentItemCount = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(selectedPrimeCrystal.id);

			primeCrystalNameText.text = selectedPrimeCrystal.name;
			primeCrystalImage.sprite = ResourceHelper.LoadItemSprite(selectedPrimeCrystal.imageUrl);
			primeCrystalFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(selectedPrimeCrystal.rank);
			// Shows owned over required: with 2 owned and 5 required it reads "2/5", and the
			// branch below dims the button to half alpha and disables it.
			primeCrystalQuantityText.text = currentItemCount.ToString() + "/" + PrimalEnchantHelper.GetEnchantCrystalRequired().ToString();

			if (currentItemCount >= PrimalEnchantHelper.GetEnchantCrystalRequired()) {
				enchantButtonGroup.alpha = 1;
				enchantButtonGroup.interactable = true;
			} else {
				enchantButtonGroup.alpha = 0.5f;
				enchantButtonGroup.interactable = false;
			}
		}
		else {
			selectedPrimeCrystal = null;
		}

		// Runs even when no crystal is selected; RefreshPrimalEnchants then only clears the old
		// nodes.
		RefreshPrimalEnchants();
	}

	public void RefreshPrimalEnchants()
	{
		// Old nodes are destroyed first so that switching crystal grade does not stack lists.
		RemoveAllNodes();

		if (primeCrystalBases.Count > 0)
		{
			// Outcomes are looked up by the crystal's type, so each grade shows its own enchant
			// table.
			List<PrimalEnchantBaseObj> primalEnchantBasesList = AxieDatabaseHelper.GetPrimalEnchantBasesByKey(primeCrystalBases[primeCrystalIndex].type);
			
			if (primalEnchantBasesList.Count > 0 && primalEnchantNodePrefab != null)
			{
				primalEnchantNodeControllers = new List<PrimalEnchantNodeController>();

				foreach (PrimalEnchantBaseObj primalEnchantBase in primalEnchantBasesList)
				{
					if (primalEnchantBase != null)
					{
						PrimalEnchantNodeController primalEnchantNodeController = Instantiate(primalEnchantNodePrefab, primalEnchantListContentRoot.transform.position, primalEnchantListContentRoot.transform.rotation, primalEnchantListContentRoot.transform).GetComponent<PrimalEnchantNodeController>();
						primalEnchantNodeController.SetPrimalEnchant(primalEnchantBase);
						primalEnchantNodeControllers.Add(primalEnchantNodeController);
					}
				}
			}
		}
	}

	public void InitPrimeCrystals()
	{
		// Only grades found in the database are added, so list positions shift when one is
		// missing: if the second grade is absent, the third sits at index 1.
		ItemBaseObj itemBase1 = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal.ToString());
		ItemBaseObj itemBase2 = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal2.ToString());
		ItemBaseObj itemBase3 = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.PrimeCrystal3.ToString());

		primeCrystalIndex = 0;
		primeCrystalBases = new List<ItemBaseObj>();

		if (itemBase1 != null) primeCrystalBases.Add(itemBase1);
		if (itemBase2 != null) primeCrystalBases.Add(itemBase2);
		if (itemBase3 != null) primeCrystalBases.Add(itemBase3);

		if (primeCrystalBases.Count > 0) {
			// Searches from the last added grade down and selects the first one the account owns
			// enough of. With quantities 10, 5 and 0 and 5 required, index 1 is chosen; if none
			// qualifies, the index stays 0.
			for (var i=primeCrystalBases.Count-1; i>=0; i--)
			{
				if (AxieSessionHelper.GetAccountItemQuantityByItemBaseId(primeCrystalBases[i].id) >= PrimalEnchantHelper.GetEnchantCrystalRequired())
				{
					primeCrystalIndex = i;
					break;
				}
			}
		}
	}

	public void RefreshPrimalCore()
	{
		var itemBase = primalCoreRef.accountItemObj.ItemBase;
		var primalCoreBase = primalCoreRef.primalCoreBase;
		var primalEffectBaseList = primalCoreRef.GetPrimalEffectBases();
		var primalGrade = primalCoreRef.grade;

		//Reset UI
		primalCoreFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
		primalCoreImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreBase.name);
		// Grade 3 shows "+3"; zero or below shows "0".
		gradeText.text = primalGrade > 0 ? "+" + primalGrade.ToString() : "0";

		// Every effect row is hidden first, then one row per effect is filled and shown.
		// effectTypeImages, primalCoreFactorTexts and primalCoreEffectRoots must each hold at
		// least as many entries as the core has effects.
		foreach (GameObject effectRoot in primalCoreEffectRoots) {
			effectRoot.SetActive(false);
		}

		for (var i=0; i<primalEffectBaseList.Count; i++) {
			PrimalEffectType primalEffectType = primalEffectBaseList[i].GetEffectType();

			effectTypeImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
			primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBaseList[i].factor);
			primalCoreEffectRoots[i].SetActive(true);
		}

		//Render Enchant
		enchantRoot.SetActive(false);

		PrimalEnchantBaseObj primalEnchantBase = primalCoreRef.primalEnchantBase;
		// The enchant row appears only when the core has an enchant base with a non-blank id.
		if (primalEnchantBase != null)
		{
			if (StringUtil.IsNotBlank(primalEnchantBase.id))
			{
				enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalEnchantBase.type.ToString());
				enchantFactorText.text = string.Format("{0}", primalEnchantBase.factor);

				enchantRoot.SetActive(true);
			}
		}
	}

	public void RemoveAllNodes() {
		if (primalEnchantNodeControllers != null) {
			foreach (PrimalEnchantNodeController primalEnchantNodeController in primalEnchantNodeControllers) {
				Destroy(primalEnchantNodeController.gameObject);
			}
			// Nulled so that a second call does nothing until RefreshPrimalEnchants builds a new
			// list.
			primalEnchantNodeControllers = null;
		}
	}

	public void AttemptEnchantItem()
	{
		// Both branches lead to EnchantItem after confirmation; the core's Enchant metadata only
		// decides which warning the player sees.
		var hasEnchant = primalCoreRef.accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString()) != null;
		if (hasEnchant) {
			InitiateReplaceEnchantItem();
		}
		else {
			InitiateEnchantItem();
		}
	}

	public void InitiateEnchantItem() {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation("Consume Prime Crystal?", EnchantItem, null);
	}

	public void InitiateReplaceEnchantItem() {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation("Replace existing enchant?", EnchantItem, null);
	}

	public void EnchantItem() {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(enchantButtonGroup, "Enchanting...");
		// If the lobby does not grant the inline request for this key, nothing is sent and the
		// pending snapshot is left untouched.
		if (!lobbyController.TryBeginInlineRequest(PrimalEnchantRequestKey, busyTarget)) {
			return;
		}

		pendingPrimeCrystalRef = selectedPrimeCrystal;
		pendingPrimalCoreRef = primalCoreRef;
		APIHelper.EnchantItem(AxieSessionHelper.GetAccountWallet().id, primalCoreRef.accountItemObj.id, selectedPrimeCrystal.id, CheckEnchantItemResponseAndRefresh);
	}

	public void CheckEnchantItemResponseAndRefresh() {
		// A result code of "0" marks success; any other code goes to the error branch.
		if (APIHelper.instance.enchantItemResponse != null && APIHelper.instance.enchantItemResponse.resultCode.Equals("0")) {
			var responseData = APIHelper.instance.enchantItemResponse.data;
			LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(responseData);
			List<AccountItemObj> obtainedItems = responseData != null ? responseData.obtainedItems : null;
			if (obtainedItems != null && obtainedItems.Count > 0)
			{
				// Only the first obtained item is applied and shown.
				AccountItemObj accountItemObj = obtainedItems[0];
				AxieSessionHelper.UpdateAccountItem(accountItemObj);
				primalCoreRef.ConvertFromAccountItem(accountItemObj);
				obtainedController.ResetObtainedList();

				ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(accountItemObj.accountItemItemBaseId);

				AccountItemMetadataObj enchantAccountItemMetadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString());
				// The result panel shows the new enchant when the returned item's Enchant metadata
				// maps to a known enchant base, and otherwise falls back to showing the item
				// itself.
				if (enchantAccountItemMetadataObj != null)
				{
					PrimalEnchantBaseObj primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBaseByEnchantMetadata(enchantAccountItemMetadataObj);
					if (primalEnchantBase != null)
					{
						obtainedController.SetEnchantObtained(primalEnchantBase);
						RefreshPrimalCore();
					}
					else {
						obtainedController.SetEquipObtained(itemBase, "");
					}
				}
				else
				{
					obtainedController.SetEquipObtained(itemBase, "");
				}

				obtainedController.SetTitle("Success");
				obtainedController.ActivateShine();
				obtainedController.DisplayObtainedPanel();
			}

			if (pendingPrimeCrystalRef != null) {
				// Deducts from the crystal snapshot taken at send time, before
				// InitializePrimalEnchant below recounts it, so the owned/required text and the
				// button state reflect the spend.
				AxieSessionHelper.ReduceAccountItemQuantityByItemBase(pendingPrimeCrystalRef, PrimalEnchantHelper.GetEnchantCrystalRequired());
			}

			if (pendingPrimalCoreRef != null && pendingPrimalCoreRef.accountItemObj != null) {
				primalForgeController.upgradedAccountItemRef = pendingPrimalCoreRef.accountItemObj;
			}

			lobbyController.EndInlineRequest(PrimalEnchantRequestKey);
			InitializePrimalEnchant();
			primalForgeController.InitializeForge();
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items, false);
			lobbyController.MarkDirty(LobbyUiScope.Forge);
		}
		else {
			lobbyController.EndInlineRequest(PrimalEnchantRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.enchantItemResponse != null ? APIHelper.instance.enchantItemResponse.resultMessage : "Enchant Failed", false);
		}

		// Cleared on both branches so that a later reply cannot reuse this request's snapshot.
		pendingPrimeCrystalRef = null;
		pendingPrimalCoreRef = null;
	}

	public void PrevPrimeCrystal() {
		if (primeCrystalBases.Count > 0)
		{
			// Wraps around: with three grades, stepping back from index 0 lands on 2.
			primeCrystalIndex--;
			if (primeCrystalIndex < 0)
			{
				primeCrystalIndex = primeCrystalBases.Count-1;
			}
		}

		RefreshPrimeCrystal();
	}

	public void NextPrimeCrystal() {
		if (primeCrystalBases.Count > 0)
		{
			primeCrystalIndex++;
			if (primeCrystalIndex >= primeCrystalBases.Count)
			{
				primeCrystalIndex = 0;
			}
		}

		RefreshPrimeCrystal();
	}

    public void DisplayEnchantInfoImage() {
        infoPanelController.DisplayInfoPanel("PrimalEnchant.png");
    }
}
