/*
 * Fills a reusable auction bid popup from one marketplace listing and lets the player step a bid
 * up or down before confirming it. SetItem is the entry point. It opens the bid history, binds the
 * art, seller, latest bid and starting price, then picks a stat, mana, meta-trait or skill panel
 * by comparing the item type string. It also decides whether bidding is allowed from the end time
 * and wallet ownership, and rebuilds the layout. selectedPrice is the shared state: SetItem seeds
 * it, AddPrice and MinusPrice move it by the minimum price delta, and AttemptBidItem confirms it
 * before BidItem passes it to the buy controller. Layout is rebuilt at once and again one frame
 * later, so fitted text settles.
 */
using com.dortenix.core;
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceAuctionItemBidController : MonoBehaviour {

	public MarketplaceBuyController marketplaceBuyController;
	public MarketplaceBidHistoryController marketplaceBidHistoryController;
	public ConfirmationController confirmationController;

	public GameObject mainPopup;
	public GameObject subPopup;
	public Image itemRankBorder;
	public Image itemImage;
	public TextMeshProUGUI itemNameText;
	public TextMeshProUGUI itemQuantityText;
	public TextMeshProUGUI priceText;
	public TextMeshProUGUI sellerText;
	public TextMeshProUGUI bidStatusText;
	public GameObject timerRoot;
	public TextMeshProUGUI timerText;
	public GameObject statGroupRoot;
	public MarketplaceManaCoreStatsView manaStatsView;
	public GameObject[] statRoots;
	public TextMeshProUGUI[] statNameTexts;
	public TextMeshProUGUI[] statValueTexts;
	public Image[] statImages;
	public GameObject metaStatGroupRoot;
	public List<GameObject> traitRoots;
	public List<Image> traitBorderImages;
	public List<TextMeshProUGUI> traitTypeTexts;
	public List<TextMeshProUGUI> traitValueTexts;
	public List<GameObject> specialRoots;
	public List<Image> specialBorderImages;
	public List<TextMeshProUGUI> specialTypeTexts;
	public List<TextMeshProUGUI> specialValueTexts;
	public GameObject skillRoot;
	public TextMeshProUGUI skillPartNameText;
	public GameObject skillResourceRoot;
	public Image skillResourceImage;
	public TextMeshProUGUI skillResourceText;
	public GameObject[] skillRoots;
	public TextMeshProUGUI[] skillTypeTexts;
	public TextMeshProUGUI[] skillDescTexts;
	public LayoutGroup layoutGroup;
	public ContentSizeFitter contentSizeFitter;
	public CanvasGroup bidButtonGroup;

	public Color baseColor;
	public Color specialColor;
	public Sprite baseBorder;
	public Sprite specialBorder;

	public CanvasGroup refreshButtonGroup;

	public Sprite moonSprite;
	public Sprite sunSprite;
	public Sprite starSprite;

	public MarketplaceItemObj marketplaceItemRef;
	public AccountItemObj accountItemRef;
	public ItemBaseObj itemBaseRef;

	/// <summary>
	/// Bid amount in gems shown in priceText and sent by BidItem. Within this class, only SetItem,
	/// AddPrice and MinusPrice change it.
	/// </summary>
	public int selectedPrice;

	/// <summary>
	/// Pending next-frame layout pass. A new ForceContentCalculate stops it instead of stacking
	/// another, and the pass sets it back to null when done.
	/// </summary>
	private Coroutine forceContentCalculateCoroutine;

	/// <summary>
	/// Both popup objects are activated before layout runs, because RebuildSkillLayout skips an
	/// inactive skill root and ForceContentCalculate only schedules its next-frame pass while this
	/// component is active. The refresh button is then locked for 30 seconds.
	/// </summary>
	public void DisplayPopup()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		mainPopup.SetActive(true);
		subPopup.SetActive(true);
		ForceContentCalculate();
		DelayRefreshButton(30);
	}

	public void ClosePopup()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		HidePopup();
	}

	/// <summary>
	/// Only mainPopup is deactivated; subPopup is left as it is.
	/// </summary>
	public void HidePopup()
	{
		mainPopup.SetActive(false);
	}

	/// <summary>
	/// Uses the same dimmed, non-interactive look that SetItem applies when the auction has ended
	/// or the player owns the listing or the top bid. Only SetItem's final branch turns bidding
	/// back on.
	/// </summary>
	public void DisableBid()
	{
		bidButtonGroup.alpha = 0.8f;
		bidButtonGroup.interactable = false;
	}

    public void DelayRefreshButton(float seconds)
    {
		refreshButtonGroup.alpha = 0.8f;
		refreshButtonGroup.interactable = false;

        StartCoroutineDelayRefreshButton(seconds);
    }

    public void StartCoroutineDelayRefreshButton(float seconds)
	{
        base.StartCoroutine(CallDelayRefreshButton(seconds));
	}

	/// <summary>
	/// WaitForSecondsRealtime ignores Time.timeScale, so the lock still expires while the game is
	/// paused.
	/// </summary>
	private IEnumerator CallDelayRefreshButton(float seconds)
	{
		yield return new WaitForSecondsRealtime(seconds);

		refreshButtonGroup.alpha = 1f;
		refreshButtonGroup.interactable = true;
	}

	/// <summary>
	/// Assumes the listing, its AccountItem, ItemBase and AccountWallet are all non-null; they are
	/// dereferenced without checks. Bid history is shown first, independent of the item binding
	/// below.
	/// </summary>
	public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemObj marketplaceItemRef, List<MarketplaceItemBidObj> bidHistoryList)
	{
		marketplaceBidHistoryController.DisplayPopup(bidHistoryList, marketplaceItemRef);

		this.marketplaceBuyController = marketplaceBuyController;
		this.marketplaceItemRef = marketplaceItemRef;

		accountItemRef = marketplaceItemRef.AccountItem;
		itemBaseRef = accountItemRef.ItemBase;

		// When a profile icon base is found, it supplies the display name, and the quantity is
		// read from the listing instead of the account item.
		var profileIcon = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);

		MarketplaceHelper.SetAuctionItemArt(itemRankBorder, itemImage, itemBaseRef, profileIcon);

		sellerText.text = "Seller: " + marketplaceItemRef.AccountWallet.nickname;

		// A bid counts only if latestBid exists with a non-empty id. Example: a latest bid of 100
		// with a delta of 10 seeds 110. With no bid, the listing price itself is seeded, so a
		// first bid may equal it.
		if (marketplaceItemRef.latestBid != null && !marketplaceItemRef.latestBid.id.IsNullOrEmpty() && !marketplaceItemRef.latestBid.id.Equals(""))
		{
			bidStatusText.text = "[Latest Bid: " + marketplaceItemRef.latestBid.price + " Gem by " + marketplaceItemRef.latestBid.AccountWallet.nickname + "]";
			selectedPrice = marketplaceItemRef.latestBid.price + AxieDatabaseHelper.GetMinPriceDelta();
			priceText.text = selectedPrice.ToString();
		}
		else
		{
            bidStatusText.text = "[No Bids Yet]";
			selectedPrice = marketplaceItemRef.price;
            priceText.text = selectedPrice.ToString();
        }

		// Types are matched by exact, case-sensitive comparison with the enum names.
		if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
		{
			int primalCoreGrade = MarketplaceHelper.GetPrimalCoreGrade(accountItemRef);
			itemQuantityText.text = MarketplaceHelper.FormatGrade(primalCoreGrade);
		}
		else if (itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
		{
			int manaCoreGrade = GetManaCoreGrade(accountItemRef);
			itemQuantityText.text = MarketplaceHelper.FormatGrade(manaCoreGrade);
		}
		else
		{
			var quantity = profileIcon != null ? marketplaceItemRef.quantity : accountItemRef.quantity;
			itemQuantityText.text = quantity.ToString();
		}

		itemNameText.text = (profileIcon != null ? profileIcon.name : null) ?? itemBaseRef.name;

		// The popup is reused across items, so old skill rows are cleared before the MorphScroll
		// check can repopulate them.
		ResetSkillDisplay();
        TryDisplayScrollSkill();

		// All stat panels start hidden and each branch below re-enables only its own, so types
		// with no branch show no stats.
		statGroupRoot.SetActive(false);
		metaStatGroupRoot.SetActive(false);
		if (manaStatsView != null)
		{
			manaStatsView.Clear();
		}

		if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
		{
			// The primal core group is shown only when at least one effect row was bound.
			int boundCount = MarketplaceHelper.BindPrimalCoreEffects(itemBaseRef.name, MarketplaceHelper.GetPrimalCoreGrade(accountItemRef), statRoots, statNameTexts, statValueTexts, statImages);
			statGroupRoot.SetActive(boundCount > 0);
		}
		else if (itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
		{
			// displayCount counts only shown rows, so a Feature entry is written into the next
			// free slot, hidden, and then overwritten. Example: [Part, Feature, X] puts Part in
			// row 0, writes then hides Feature in row 1, and X reuses row 1.
			for (int i = 0; i < statRoots.Length; i++)
			{
				statRoots[i].SetActive(false);
			}

			var metadatas = itemBaseRef.metadatas.items;
			int displayCount = 0;
			for(int i=0; i<metadatas.Length; i++)
			{
				var metadata = metadatas[i];
				if(metadata != null)
				{
					// Stops at the shortest of the four row arrays.
					if (displayCount >= statRoots.Length || displayCount >= statImages.Length || displayCount >= statNameTexts.Length || displayCount >= statValueTexts.Length)
					{
						break;
					}

					statImages[displayCount].sprite = ResourceHelper.LoadStatSprite(metadata.imageUrl);
					statNameTexts[displayCount].text = metadata.name;

					// A Part row defaults to the raw metadata value, then shows the part's name
					// and image when the account item carries a Part metadata.
					if (metadata.name.Equals(ItemMetadataName.Part.ToString()))
					{
						var part = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
						statValueTexts[displayCount].text = metadata.value;
						if (part != null)
						{
							var partBase = AxieDatabaseHelper.GetPartBase(part.value);
							statValueTexts[displayCount].text = partBase.partName;
							statImages[displayCount].sprite = partBase.image;
						}
					}
					else
					{
						statValueTexts[displayCount].text = metadata.value;
					}

					if (metadata.name.Equals(ItemMetadataName.Feature.ToString()))
					{
						statRoots[displayCount].SetActive(false);
					}
					else
					{
						statRoots[displayCount].SetActive(true);
						displayCount++;
					}

				}
			}

			// The group is shown even when every metadata entry was null or a Feature.
			statGroupRoot.SetActive(true);
			metaStatGroupRoot.SetActive(false);
		}
		else if (itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
		{
			if (manaStatsView != null)
			{
				manaStatsView.Bind(accountItemRef);
			}
		}
		else if (itemBaseRef.type.Equals(ItemBaseType.MetaCrystal.ToString()))
		{
			statGroupRoot.SetActive(false);
			metaStatGroupRoot.SetActive(true);

			var metaObj = new MetaObj(accountItemRef);
			if (metaObj != null)
			{
				var metaBaseObj = metaObj.metaBaseObj;

				//traits
				for (int i = 0; i < traitRoots.Count; i++)
				{
					traitRoots[i].SetActive(false);
				}

				//specials
				for (int i = 0; i < specialRoots.Count; i++)
				{
					specialRoots[i].SetActive(false);
				}

				if (metaObj.traits != null && metaObj.traits.Count > 0)
				{
					for (int i = 0; i < metaObj.traits.Count; i++)
					{
						var trait = metaObj.traits[i];
						var metaType = trait.GetMetaTraitType();
                        var metaTraitBaseObj = metaBaseObj.FindMetaTraitBase(metaType);

                        traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaType);
						traitTypeTexts[i].color = baseColor;
						// The description format receives the factor, minFactor and maxFactor as
						// placeholders 0, 1 and 2.
						traitValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaType),
                            trait.factor,
                            metaTraitBaseObj.minFactor, metaTraitBaseObj.maxFactor);
						traitValueTexts[i].color = baseColor;
						traitBorderImages[i].sprite = baseBorder;
						traitRoots[i].SetActive(true);
					}
				}

				if (metaObj.specials != null && metaObj.specials.Count > 0)
				{
					for (int i = 0; i < metaObj.specials.Count; i++)
					{
						var trait = metaObj.specials[i];
						var metaType = trait.GetMetaTraitType();
						var metaTraitBaseObj = metaBaseObj.FindMetaTraitBase(metaType);

						specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaType);
						// Specials are laid out like traits, but use the special color and border
						// so they stand apart.
						specialTypeTexts[i].color = specialColor;
						specialValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaType),
							trait.factor,
							metaTraitBaseObj.minFactor, metaTraitBaseObj.maxFactor);
						specialValueTexts[i].color = specialColor;
						specialBorderImages[i].sprite = specialBorder;
						specialRoots[i].SetActive(true);
					}
				}
			}
		}

		// The auction is treated as over only when status is 1 and the current Unix time has
		// reached endDate. In that case the timer hides and bidding is disabled; in all other
		// cases the remaining time is shown.
		long nowTs = DateUtil.GetCurrentUnixTimestamp();
		long endDateTs = marketplaceItemRef.endDate;

		if (marketplaceItemRef.status == 1 && nowTs >= endDateTs)
		{
			timerRoot.SetActive(false);
			bidButtonGroup.alpha = 0.8f;
			bidButtonGroup.interactable = false;
		}
		else
		{
			var endDate = endDateTs.UnixTimeStampToDateTime();
			var nowDate = DateTime.Now;
			var remainingTime = endDate - nowDate;

			timerText.text = remainingTime.GetDurationShort();
			timerRoot.SetActive(true);

			//my highest
			if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.accountWalletId != null && marketplaceItemRef.latestBid.accountWalletId.Equals(AxieSessionHelper.GetAccountWallet().id))
			{
				bidButtonGroup.alpha = 0.8f;
				bidButtonGroup.interactable = false;
			}
			else if (marketplaceItemRef.AccountWallet.id.Equals(AxieSessionHelper.GetAccountWallet().id))
			{
				bidButtonGroup.alpha = 0.8f;
				bidButtonGroup.interactable = false;
			}
			else
			{
                bidButtonGroup.alpha = 1;
                bidButtonGroup.interactable = true;
            }
        }

        ForceContentCalculate();
    }

    /// <summary>
    /// The immediate pass runs even when inactive, but the follow-up pass needs a coroutine, which
    /// cannot start on an inactive object. The follow-up covers sizes that only settle after a
    /// frame.
    /// </summary>
    public void ForceContentCalculate()
    {
        ForceContentCalculateImmediate();

        if (!isActiveAndEnabled)
        {
            return;
        }

        if (forceContentCalculateCoroutine != null)
        {
            StopCoroutine(forceContentCalculateCoroutine);
        }

        forceContentCalculateCoroutine = StartCoroutine(ForceContentCalculateNextFrame());
    }

	private IEnumerator ForceContentCalculateNextFrame()
	{
		yield return null;
		ForceContentCalculateImmediate();
		forceContentCalculateCoroutine = null;
	}

	/// <summary>
	/// Skill rows are sized first so the outer chain measures their final height. The chain starts
	/// at layoutGroup, falls back to contentSizeFitter, and is skipped if neither is set.
	/// </summary>
	private void ForceContentCalculateImmediate()
	{
		RebuildSkillLayout();
		Canvas.ForceUpdateCanvases();

		RectTransform startTransform = layoutGroup != null
			? layoutGroup.transform as RectTransform
			: contentSizeFitter != null
				? contentSizeFitter.transform as RectTransform
				: null;

		RebuildLayoutChain(startTransform);
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Includes fitters on inactive children. Each fitter is sized and rebuilt before the skill
	/// root itself.
	/// </summary>
	private void RebuildSkillLayout()
	{
		if (skillRoot == null || !skillRoot.activeInHierarchy)
		{
			return;
		}

		var skillFitters = skillRoot.GetComponentsInChildren<ContentSizeFitter>(true);
		for (int i = 0; i < skillFitters.Length; i++)
		{
			if (skillFitters[i] == null)
			{
				continue;
			}

			skillFitters[i].SetLayoutHorizontal();
			skillFitters[i].SetLayoutVertical();
			RebuildLayout(skillFitters[i].transform as RectTransform);
		}

		RebuildLayout(skillRoot.transform as RectTransform);
	}

	/// <summary>
	/// Walks up from the start transform to mainPopup's parent, which is excluded, or to the root.
	/// At each level, the layout group inputs are calculated before they are applied, then the
	/// fitter runs, so every parent sizes after its children.
	/// </summary>
	private void RebuildLayoutChain(RectTransform startTransform)
	{
		if (startTransform == null)
		{
			return;
		}

		Transform stopTransform = mainPopup != null ? mainPopup.transform.parent : null;
		RectTransform current = startTransform;
		while (current != null && current.transform != stopTransform)
		{
			var currentLayoutGroup = current.GetComponent<LayoutGroup>();
			if (currentLayoutGroup != null)
			{
				currentLayoutGroup.CalculateLayoutInputHorizontal();
				currentLayoutGroup.CalculateLayoutInputVertical();
				currentLayoutGroup.SetLayoutHorizontal();
				currentLayoutGroup.SetLayoutVertical();
			}

			var currentContentSizeFitter = current.GetComponent<ContentSizeFitter>();
			if (currentContentSizeFitter != null)
			{
				currentContentSizeFitter.SetLayoutHorizontal();
				currentContentSizeFitter.SetLayoutVertical();
			}

			RebuildLayout(current);
			current = current.parent as RectTransform;
		}
	}

	/// <summary>
	/// The grade is the rounded factor. A result of 0 or less falls back to parsing the value,
	/// where a failed parse gives 0, and the result is clamped at 0. Examples: factor 2.6 gives 3;
	/// factor 0 with value "4" gives 4; value "x" gives 0.
	/// </summary>
	private static int GetManaCoreGrade(AccountItemObj accountItem)
	{
		if (accountItem == null || accountItem.ItemMetadatas == null)
		{
			return 0;
		}

		var metadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
		if (metadata == null)
		{
			return 0;
		}

		int grade = Mathf.RoundToInt(metadata.factor);
		if (grade <= 0 && !string.IsNullOrEmpty(metadata.value))
		{
			int.TryParse(metadata.value, out grade);
		}

		return Mathf.Max(0, grade);
	}

	private void RebuildLayout(RectTransform rectTransform)
	{
		if (rectTransform != null)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
		}
	}

	//on-click
	public void AttemptBidItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation("Place bid with " + selectedPrice + " Rainbow Gems?", BidItem);
	}

	/// <summary>
	/// Closes this popup and asks the buy controller to show the bid popup for the same listing
	/// again.
	/// </summary>
	public void RefreshPlaceBid()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		ClosePopup();
		if (marketplaceBuyController != null)
		{
			marketplaceBuyController.InitiateDisplayPlaceBid(marketplaceItemRef);
		}
	}

	/// <summary>
	/// Passes the current price and the bid button group, prepared with a "Bidding..." label. Does
	/// nothing when no buy controller is set.
	/// </summary>
	public void BidItem()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (marketplaceBuyController != null)
		{
			marketplaceBuyController.BidItem(
				marketplaceItemRef,
				selectedPrice,
				LobbyBusyButtonUtility.Prepare(bidButtonGroup, "Bidding...")
			);
		}
	}

	/// <summary>
	/// Steps up only while the result stays within the gem balance. Example: with a balance of 120,
	/// price 110 and delta 10, the step to 120 is accepted and the next, 130, is refused. The text
	/// is refreshed either way.
	/// </summary>
	public void AddPrice()
	{
		var myAccountWallet = AxieSessionHelper.GetAccountWallet();
		var newSelectedPrice = selectedPrice + AxieDatabaseHelper.GetMinPriceDelta();
		if (newSelectedPrice <= myAccountWallet.gemAmount)
		{
			selectedPrice = newSelectedPrice;
        }

        priceText.text = selectedPrice.ToString();
    }

    /// <summary>
    /// With a bid present, the price must stay strictly above the latest bid; without one, it may
    /// fall to the listing price inclusive. Example: latest 100, delta 10, price 110 refuses 100;
    /// listing 50, price 60 accepts 50.
    /// </summary>
    public void MinusPrice()
    {
        if (marketplaceItemRef.latestBid != null && !marketplaceItemRef.latestBid.id.IsNullOrEmpty() && !marketplaceItemRef.latestBid.id.Equals(""))
        {
			var latestPrice = marketplaceItemRef.latestBid.price;
			var newSelectedPrice = selectedPrice - AxieDatabaseHelper.GetMinPriceDelta();
			if (newSelectedPrice > latestPrice)
			{
				selectedPrice = newSelectedPrice;
            }

            priceText.text = selectedPrice.ToString();
        }
        else
		{
			var minPrice = marketplaceItemRef.price;
			var newSelectedPrice = selectedPrice - AxieDatabaseHelper.GetMinPriceDelta();
			if (newSelectedPrice >= minPrice)
			{
				selectedPrice = newSelectedPrice;
            }

            priceText.text = selectedPrice.ToString();
        }
    }

    /// <summary>
    /// Every reference is null-checked, so any skill UI element may be left unassigned.
    /// </summary>
    private void ResetSkillDisplay()
	{
		if (skillRoot != null)
		{
			skillRoot.SetActive(false);
		}

		if (skillPartNameText != null)
		{
			skillPartNameText.text = "";
		}

		if (skillResourceText != null)
		{
			skillResourceText.text = "";
		}

		if (skillResourceRoot != null)
		{
			skillResourceRoot.SetActive(false);
		}

		if (skillResourceImage != null)
		{
			skillResourceImage.sprite = null;
			skillResourceImage.gameObject.SetActive(false);
		}

		if (skillRoots != null)
		{
			for (int i = 0; i < skillRoots.Length; i++)
			{
				if (skillRoots[i] != null)
				{
					skillRoots[i].SetActive(false);
				}
			}
		}

		if (skillTypeTexts != null)
		{
			for (int i = 0; i < skillTypeTexts.Length; i++)
			{
				if (skillTypeTexts[i] != null)
				{
					skillTypeTexts[i].text = "";
				}
			}
		}

		if (skillDescTexts != null)
		{
			for (int i = 0; i < skillDescTexts.Length; i++)
			{
				if (skillDescTexts[i] != null)
				{
					skillDescTexts[i].text = "";
				}
			}
		}
	}

	/// <summary>
	/// Shows skills only for a MorphScroll with a Part metadata, using the skill at the maximum
	/// part level. Any missing link leaves the panel hidden. The name and requirement are set
	/// before the rows, so the root stays hidden if no row fills.
	/// </summary>
	private void TryDisplayScrollSkill()
	{
		if (skillRoot == null || itemBaseRef == null || accountItemRef == null || accountItemRef.ItemMetadatas == null)
		{
			return;
		}

		if (!ItemBaseType.MorphScroll.ToString().Equals(itemBaseRef.type))
		{
			return;
		}

		var partMetadata = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
		if (partMetadata == null || string.IsNullOrEmpty(partMetadata.value))
		{
			return;
		}

		var partBase = AxieDatabaseHelper.GetPartBase(partMetadata.value);
		if (partBase == null)
		{
			return;
		}

		int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
		var skillBase = AxieDatabaseHelper.GetAxieSkillBase(partBase, maxPartLevel);
		if (skillBase == null)
		{
			return;
		}

		if (skillPartNameText != null)
		{
			skillPartNameText.text = partBase.partName + " (Level " + maxPartLevel + ")";
		}

		SetSkillRequirementDisplay(skillBase.GetSkillRequirement());

		if (!PopulateSkillEffectRows(skillBase))
		{
			return;
		}

		skillRoot.SetActive(true);
	}

	/// <summary>
	/// Checks gem modifier slots 0, 1, 2 and 3 in order, mapped to the moon, star, sun and Power gem
	/// sprites, and the first positive slot wins. If none is positive, the requirement is hidden.
	/// Needs at least three entries.
	/// </summary>
	private void SetSkillRequirementDisplay(BoardModifier skillReq)
	{
		if (skillResourceRoot == null || skillResourceImage == null || skillResourceText == null || skillReq == null)
		{
			return;
		}

		if (skillReq.gemModifiers[0] > 0)
		{
			SetSkillRequirementDisplay(moonSprite, skillReq.gemModifiers[0].ToString());
			return;
		}

		if (skillReq.gemModifiers[1] > 0)
		{
			SetSkillRequirementDisplay(starSprite, skillReq.gemModifiers[1].ToString());
			return;
		}

		if (skillReq.gemModifiers[2] > 0)
		{
			SetSkillRequirementDisplay(sunSprite, skillReq.gemModifiers[2].ToString());
			return;
		}

		if (skillReq.gemModifiers.Length > 3 && skillReq.gemModifiers[3] > 0)
		{
			SetSkillRequirementDisplay(ResourceHelper.LoadGemSprite(AxieGemType.Power.ToString()), skillReq.gemModifiers[3].ToString());
			return;
		}

		skillResourceText.text = "";
		skillResourceImage.gameObject.SetActive(false);
		skillResourceRoot.SetActive(false);
	}

	/// <summary>
	/// The amount stays visible even when the sprite is null; only the image hides.
	/// </summary>
	private void SetSkillRequirementDisplay(Sprite sprite, string amount)
	{
		skillResourceImage.sprite = sprite;
		skillResourceText.text = amount;
		skillResourceImage.gameObject.SetActive(sprite != null);
		skillResourceRoot.SetActive(true);
	}

	/// <summary>
	/// Capacity is the smallest of the three row arrays. Rows fill in the order active, passive,
	/// trigger, and every non-None effect is counted even when it gets no row. Example: 3 rows with
	/// 2 active and 2 passive effects shows 3, drops the last passive and warns that 4 exceeds 3.
	/// Returns true if any row filled.
	/// </summary>
	private bool PopulateSkillEffectRows(AxieSkillBase skillBase)
	{
		if (skillRoots == null || skillTypeTexts == null || skillDescTexts == null || skillBase == null)
		{
			return false;
		}

		int displayCount = Mathf.Min(skillRoots.Length, Mathf.Min(skillTypeTexts.Length, skillDescTexts.Length));
		int rowIndex = 0;
		int totalEffectCount = 0;

		AddActiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
		AddPassiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
		AddTriggerEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);

		if (totalEffectCount > displayCount)
		{
			Debug.LogWarning("PopupMarketBid skill display has " + totalEffectCount + " effects but only " + displayCount + " rows for " + skillBase.skillName + ".");
		}

		return rowIndex > 0;
	}

	private void AddActiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
	{
		if (skillBase.activeEffects == null)
		{
			return;
		}

		for (int i = 0; i < skillBase.activeEffects.Count; i++)
		{
			var effect = skillBase.activeEffects[i];
			if (effect == null || effect.activeEffectType == ActiveSkillEffectType.None)
			{
				continue;
			}

			totalEffectCount++;
			TrySetSkillEffectRow(ref rowIndex, displayCount, "Active", SkillDescHelper.GetActiveSkillDesc(effect.activeEffectType, effect.factor));
		}
	}

	private void AddPassiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
	{
		if (skillBase.passiveEffects == null)
		{
			return;
		}

		for (int i = 0; i < skillBase.passiveEffects.Count; i++)
		{
			var effect = skillBase.passiveEffects[i];
			if (effect == null || effect.passiveEffectType == PassiveSkillEffectType.None)
			{
				continue;
			}

			totalEffectCount++;
			TrySetSkillEffectRow(ref rowIndex, displayCount, "Passive", SkillDescHelper.GetPassiveSkillDesc(effect.passiveEffectType, effect.factor));
		}
	}

	private void AddTriggerEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
	{
		if (skillBase.triggerEffects == null)
		{
			return;
		}

		for (int i = 0; i < skillBase.triggerEffects.Count; i++)
		{
			var effect = skillBase.triggerEffects[i];
			// A trigger needs both its event and its effect set. Its text is the event
			// description, a space, then the effect description.
			if (effect == null || effect.triggerEventType == TriggerEventType.None || effect.triggerEffectType == ActiveSkillEffectType.None)
			{
				continue;
			}

			totalEffectCount++;
			string triggerDesc = SkillDescHelper.GetTriggerSkillDesc(effect.triggerEventType) + " " +
				SkillDescHelper.GetActiveSkillDesc(effect.triggerEffectType, effect.factor);

			TrySetSkillEffectRow(ref rowIndex, displayCount, "Trigger", triggerDesc);
		}
	}

	/// <summary>
	/// rowIndex advances only when a row is written, so a full table, an empty description or
	/// "None" leaves no gap.
	/// </summary>
	private void TrySetSkillEffectRow(ref int rowIndex, int displayCount, string skillType, string desc)
	{
		if (rowIndex >= displayCount || string.IsNullOrEmpty(desc) || desc.Equals("None"))
		{
			return;
		}

		if (skillRoots[rowIndex] != null)
		{
			skillRoots[rowIndex].SetActive(true);
		}

		if (skillTypeTexts[rowIndex] != null)
		{
			skillTypeTexts[rowIndex].text = skillType;
		}

		if (skillDescTexts[rowIndex] != null)
		{
			skillDescTexts[rowIndex].text = desc;
		}

		rowIndex++;
	}
}
