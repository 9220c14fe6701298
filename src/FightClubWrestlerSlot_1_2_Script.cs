/*
 * Drives one wrestler slot on a fight card or faction feud screen, showing either the wrestler
 * placed in it or, when it is empty, what the slot requires. Populate stores the slot's index,
 * requirement and context, tints the themed images, builds the requirement icons and stars, and
 * then resets the slot to empty. SetWrestler fills the slot and turns a wrestler that fails the
 * requirement into an empty slot. A click either queues a notice modal, when no owned or poster
 * wrestler qualifies, or opens the roster screen, whose selection comes back through
 * OnRosterWrestlerSelect. Update refreshes the health ring every frame while the wrestler is
 * uninjured and below full HP.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Text;
using MisaFen;
using TMPro;

public class FightClubWrestlerSlot_1_2_Script : MonoBehaviour
{
	#region org

	// Configuration
	public bool isBucket3;
	public Image wrestlerPortrait;

	public Material defaultMat;
	public Material injuredMat;

	/// <summary>
	/// Written into the copied material's _Saturation property by ShowDesatPortrait.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float desatAmount;
	/// <summary>
	/// Tint used by ShowInjuredState; SetWrestler resets the portrait to white before deciding
	/// whether a wrestler is injured.
	/// </summary>
	public Color	injuredColor;
	public GameObject injuredNoticeObject;

	/// <summary>
	/// Populate reads Length on all three arrays without a null check, so they must be assigned,
	/// even if empty; they take the theme's primary1, primary2 and secondary2 colours respectively.
	/// </summary>
	public Image[] BGColor1Images;
	public Image[] BGColor2Images;
	public Image[] AccentColor2Images;

	public GameObject slotFXPrefab;

	[Header("Slotted Wrestler Info")]
	public GameObject slottedWrestlerInfoObject;
	public Image classIcon;
	public Image[] rarityStars;
	
	public LORNETIATextMeshProUGUI wrestlerNameText;
	public LORNETIATextMeshProUGUI wrestlerTaglineText;
	public LORNETIATextMeshProUGUI talentText;

	[Header("Health Info")]
	public GameObject healthRoot;
	public Image healthFill;
	public LORNETIATextMeshProUGUI healthPercentText;

	[Header("Required Wrestler Info")]
	public GameObject requiredWrestlerInfoObject;
	// Slot State: Empty but required
	public GameObject plusIconObject;
	public Image[] reqIcons;
	public Image[] reqRarityStars;
	public GameObject reqRarityStarsGroup;
	public LORNETIATextMeshProUGUI reqText;
	public AudioClip SlotFXSound;
	/// <summary>
	/// Whichever of these two is non-null decides which modal SelectWrestler queues when no
	/// wrestler qualifies; if both are null, it falls through to the roster screen.
	/// </summary>
	private FightCard currentFightCard;
	private FactionFeudData currentFactionFeud;
	/// <summary>
	/// Set by a click and consumed once in UpdateWrestlerInfo to force a full SetWrestler refresh
	/// after the roster returns.
	/// </summary>
	private bool resetOnFocus;
	/// <summary>
	/// Entries such as "Rarity_3" or "Tier" live in EraGroupIDs too, so a rarity-only requirement
	/// still counts as a requirement here.
	/// </summary>
	public bool hasRequirements 
	{
		get 
		{
			return mReqData != null &&
				(!string.IsNullOrEmpty(mReqData.SuperStarID) 
				 || (mReqData.EraGroupIDs != null && mReqData.EraGroupIDs.Count > 0));
		}

	}

	/// <summary>
	/// Shows the slotted-wrestler panel with the injured tint and notice, hiding the requirement
	/// panel, the plus icon and the health ring.
	/// </summary>
	public void ShowInjuredState()
	{
		if(wrestlerPortrait != null)
		{
			wrestlerPortrait.color = injuredColor;
		}

		if(injuredNoticeObject != null)
			injuredNoticeObject.SetActive(true);

		if (slottedWrestlerInfoObject != null)
			slottedWrestlerInfoObject.SetActive(true);

		if (requiredWrestlerInfoObject != null)
			requiredWrestlerInfoObject.SetActive(false);

		if (plusIconObject != null)
			plusIconObject.SetActive(false);

		if (healthRoot != null)
			healthRoot.SetActive(false); //Hide HP
	}

	public void ShowHP()
	{
		if(healthRoot != null) // Set Up the HP rings
		{
			// Display health
			healthRoot.SetActive(true);

			// CurrentHP is truncated to an int before dividing, e.g. 37 of 50 HP gives 0.74 and
			// the label "74%"; this path rounds, while Update floors.
			float hpPercentage = (int) wrestlerItem.CurrentHP/ (float) wrestlerItem.HP;
			
			healthFill.fillAmount = hpPercentage;
			healthPercentText.text = Mathf.RoundToInt (hpPercentage * 100f).ToString () + "%";
		}
	}

	/// <summary>
	/// A new material is made from defaultMat on each call so that changing the saturation never
	/// alters the shared asset.
	/// </summary>
	public void ShowDesatPortrait()
	{
		if(defaultMat == null)
		{
			return;
	}

		Material mat = new Material (defaultMat);
		mat.SetFloat("_Saturation", desatAmount);
		wrestlerPortrait.material = mat;
	}

	/// <summary>
	/// Waits, spawns the effect under the portrait, and scales it by portrait height / 50, so a
	/// 150-unit-tall portrait gets scale 3; it does nothing if the prefab or the portrait is
	/// missing.
	/// </summary>
	private System.Collections.IEnumerator FireSlotFX (float delay)
	{
		if (slotFXPrefab != null && wrestlerPortrait != null)
		{
			yield return new WaitForSeconds (delay);
			GameObject fx = wrestlerPortrait.transform.InstantiateAsChild (slotFXPrefab);
			RectTransform t = wrestlerPortrait.GetComponent<Transform>() as RectTransform;
			float scaleFactor = t.GetHeight () / 50;
			fx.transform.localScale = new Vector3 (scaleFactor, scaleFactor, scaleFactor);
			LORNETIASoundPlayer.Instance.PlayOneShot(SlotFXSound);
		}
	}
	#endregion

	#region implementation

	public int index { get; private set;}

	/// <summary>
	/// The setter keeps wrestlerID and wrestlerGroupID in step with the item; clearing the item
	/// sets both to empty strings.
	/// </summary>
	public WrestlerItem wrestlerItem 
	{ 
		get { return mWrestlerItem; } 
		private set { 
			mWrestlerItem = value;
			if (mWrestlerItem != null) {
				wrestlerID = mWrestlerItem.Form.ID;
				wrestlerGroupID = mWrestlerItem.Form.GroupID;
			} else {
				wrestlerID = string.Empty;
				wrestlerGroupID = string.Empty;
			}
		} 
	}
	public string wrestlerID { get; private set; }
	public string wrestlerGroupID { get; private set;}

	/// <summary>
	/// When assigned, these replace the default handling in OnRosterWrestlerSelect and
	/// OnClickWrestler.
	/// </summary>
	public Action<FightClubWrestlerSlot_1_2_Script, WrestlerItem> wrestlerSelectOverride;
	public Action<FightClubWrestlerSlot_1_2_Script> clickOverride;

	/// <summary>
	/// Null when the template has no requirement entry for this slot.
	/// </summary>
	FightCardSlotRequirement mReqData;

	/// <summary>
	/// Filled once by DefaultInit from the prefab's initial name text and sprite so that SetToEmpty
	/// can restore them.
	/// </summary>
	bool mDefaultIsInit;
	string mDefaultWrestlerName;
	Sprite mDefaultWrestlerPortrait;

	/// <summary>
	/// The setter toggles healthRoot only when the value flips, so Update does not call SetActive
	/// every frame.
	/// </summary>
	protected bool healingActive
	{
		get { return mHealingActive; }
		private set 
		{ 
			if (mHealingActive != value) 
			{
				mHealingActive = value; 
				if (healthRoot) 
				{
					healthRoot.SetActive(mHealingActive);
				}
			}
		}
	}

	private void Update()
	{
		// The ring is shown only for an uninjured wrestler strictly below max HP; at full HP or
		// with no wrestler, it hides.
		healingActive = wrestlerItem != null && !wrestlerItem.IsInjured() && (int) wrestlerItem.CurrentHP < wrestlerItem.HP;

		if (healingActive)
		{
			float hpPercentage = Mathf.Clamp01((int) wrestlerItem.CurrentHP / (float)wrestlerItem.HP);
			// Feud wrestlers use the stored CurrentHP; all others read GetCurrentHP() instead.
			// Clamp01 keeps the fill inside 0 to 1.
			if (!wrestlerItem.InFactionFeud) {
				hpPercentage = Mathf.Clamp01(wrestlerItem.GetCurrentHP() / (float)wrestlerItem.HP);
			}

			if (healthFill)
				healthFill.fillAmount = hpPercentage;
			if (healthPercentText)
				healthPercentText.text = Mathf.FloorToInt(hpPercentage * 100f) + "%";
		}
	}

	public void Populate(int aIndex, int slotTemplateIndex, FightCardSlotTemplateData slotTemplate, bool canSelectWrestler, FightClubController.Theme theme, FightCard fightCard = null, FactionFeudData factionFeud = null)
	{
		index = aIndex;
		// This must be set before SetToEmpty runs, because SetToEmpty shows the plus icon from it.
		mCanSelectWrestler = canSelectWrestler;
		// A template with 3 requirements and slotTemplateIndex 3 gives no requirement rather than
		// an out-of-range read.
		mReqData = (slotTemplate.SlotReqs == null || slotTemplateIndex >= slotTemplate.SlotReqs.Count) ? null : slotTemplate.SlotReqs[slotTemplateIndex];
		currentFightCard = fightCard;
		currentFactionFeud = factionFeud;

		isBucket3 = (slotTemplate.Tier == 3);

		
		// Builds the requirement icons and text first; SetToEmpty then only decides whether the
		// requirement panel is visible.
		InitRequirements();
		SetToEmpty();
		
		if (BGColor1Images.Length > 0) 
		{
			
			foreach (Image BGImage1 in BGColor1Images) 
			{
				BGImage1.color = theme.primary1;
			}
		}

		if (BGColor2Images.Length > 0) 
		{
			foreach (Image BGImage2 in BGColor2Images) 
			{
				BGImage2.color = theme.primary2;
			}

		}

		if (AccentColor2Images.Length > 0) 
		{
			foreach (Image AccentColor in AccentColor2Images) 
			{
				AccentColor.color = theme.secondary2;
			}
		}


	}
	
	/// <summary>
	/// Once joined, clicks are ignored and the plus icon stays hidden, including through later
	/// SetToEmpty calls.
	/// </summary>
	public void SetAsJoined(bool joined)
	{
		mCanSelectWrestler = !joined;
		plusIconObject.SetActive(false);
	}

	public void SetToEmpty()
	{
		DefaultInit();
		if (wrestlerNameText)
		{
			// The captured default text is passed through localization as a key; an empty default
			// stays empty.
			wrestlerNameText.text = string.IsNullOrEmpty(mDefaultWrestlerName) ? string.Empty : LORNETIALocalization.Get(mDefaultWrestlerName);
		}
		
		if (wrestlerPortrait)
		{
			wrestlerPortrait.sprite = mDefaultWrestlerPortrait;
			// Clearing overrideSprite matters because a sprite left there would hide the restored
			// default.
			wrestlerPortrait.overrideSprite = null;
			
		}
		
		if (slottedWrestlerInfoObject)
		{
			slottedWrestlerInfoObject.SetActive(false);
		}
		
		if (requiredWrestlerInfoObject)
		{
			requiredWrestlerInfoObject.SetActive(false);
		}
		
		if (plusIconObject)
		{
			plusIconObject.SetActive(false);
		}

		if(injuredNoticeObject != null)
			injuredNoticeObject.SetActive(false);

		// The wrestler is cleared before the requirement panel and plus icon are re-shown below.
		wrestlerItem = null;
		if (hasRequirements && requiredWrestlerInfoObject)
		{
			requiredWrestlerInfoObject.SetActive(true);
		}
		plusIconObject.SetActive(mCanSelectWrestler);
	}

	public bool CanSetWrestler(WrestlerItem wrestler)
	{
		// A null wrestler always passes, which lets the slot be cleared even when it has a
		// requirement.
		return mReqData == null || wrestler == null || mReqData.DoesWrestlerMeetRequirements(wrestler);
	}

	/// <summary>
	/// Returns true when the slot changed or forceSet was given, and false when the same item was
	/// passed again without forcing; a rejected wrestler becomes null and empties the slot.
	/// </summary>
	public bool SetWrestler(WrestlerItem wrestler, bool forceSet)
	{
		DefaultInit();
		if (CanSetWrestler(wrestler) == false)
		{
			wrestler = null;
		}

		// Compares references, so a different WrestlerItem object for the same wrestler still
		// counts as a change.
		if (this.wrestlerItem != wrestler || forceSet)
		{
			this.wrestlerItem = wrestler;
			if (this.wrestlerItem != null)
			{

				if (slottedWrestlerInfoObject)
				{
					slottedWrestlerInfoObject.SetActive(true);
				}

				if (requiredWrestlerInfoObject)
				{
					requiredWrestlerInfoObject.SetActive(false);
				}
				
				if (plusIconObject)
				{
					plusIconObject.SetActive(false);
				}

				if (wrestlerPortrait)
				{
					if(isBucket3) // Use the small sprite for tiny portraits
					{
						Sprite thumbSprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(wrestlerItem);

						if (thumbSprite != null)
						{
							wrestlerPortrait.sprite = thumbSprite;
						}
						else
						{
							// Falls back to loading the texture on demand when the shared holder
							// has no thumbnail.
							LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(wrestlerItem.PortraitTextureODL, wrestlerPortrait);
						}

						wrestlerPortrait.color = Color.white;
						
					}
					else // this one is used for other slots
					{
						wrestlerPortrait.color = Color.white;
						LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(wrestlerItem.PortraitTextureBig, wrestlerPortrait);
					}
				}

				UpdateWrestlerInfo();
				
				if (wrestlerNameText != null)
				{
					wrestlerNameText.text = wrestler.Form.Name;
				}

				if (wrestlerTaglineText != null)
				{
					wrestlerTaglineText.text = wrestler.Form.Title;
				}

				// Added injured state
				if(wrestlerItem.IsInjured())
				{
					ShowInjuredState();
				}
				else
				{
				if (injuredNoticeObject != null)
					injuredNoticeObject.SetActive(false);
								
					// HP is shown only for partial damage; 0 HP or full HP leaves the ring as it
					// is.
					if ((int) wrestlerItem.CurrentHP > 0 && (int) wrestlerItem.CurrentHP < wrestlerItem.HP)
					{						
							ShowHP();
					}

					float delay = 0;

					UIScreen topScreen = UIManager.Instance.TopScreen();
					// The effect plays immediately on the fight card hub and after half a second
					// on any other top screen.
					if(topScreen.m_PrefabShortName != "frontEnd_fight_card_hub")
					{
						delay = 0.5f;
					}

					// StartCoroutine needs an active object, so an inactive slot simply skips the
					// effect.
					if(gameObject.activeInHierarchy)
						StartCoroutine (FireSlotFX (delay));
					}
				}
				else
				{
					// Reached for a null or rejected wrestler; the method still returns true.
					SetToEmpty();
				}

				return true;
			}
		return false;
	}

	/// <summary>
	/// Reads wrestlerItem.Talent, so callers must have a wrestler set.
	/// </summary>
	public void UpdateWrestlerInfo()
	{
		if(this.talentText != null)
		{
			talentText.text = wrestlerItem.Talent.ToString();
		}

		if (rarityStars != null)
		{
			WrestlerTileScript.SetRarityStars(wrestlerItem,rarityStars);
		}
		
		if (wrestlerItem != null && resetOnFocus) 
		{
			// The flag is cleared before the forced SetWrestler call, because that call runs
			// UpdateWrestlerInfo again and would otherwise repeat.
			resetOnFocus = false;
			SetWrestler(wrestlerItem, true);
		}
	}

	public void OnClickWrestler() 
	{
		if (!mCanSelectWrestler) 
		{
			return;
		}
		
		resetOnFocus = true;

		if (clickOverride != null)
			clickOverride(this);
		else
			SelectWrestler(null);
	}

	/// <summary>
	/// Builds a copy of the owned roster plus one fresh WrestlerItem per poster entry with a
	/// positive count; a count of 3 still adds one item.
	/// </summary>
	private List<WrestlerItem> GetWrestlerListForEntry()
	{
		List<WrestlerItem> availableWrestlers = new List<WrestlerItem>(
			PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers);

		// Add poster wresters
		foreach (var posterToWrestlerCount in PlayerInfoScript.Instance.SaveData.ResourcesData.Posters)
		{
			if (posterToWrestlerCount.Value > 0 && posterToWrestlerCount.Key.WrestlerToRecruit != null)
			{
				WrestlerItem wrestlerItemFromPoster = new WrestlerItem(posterToWrestlerCount.Key.WrestlerToRecruit.ID);
				if (wrestlerItemFromPoster != null)
				{
					availableWrestlers.Add(wrestlerItemFromPoster);
				}
			}
		}

		return availableWrestlers;
	}
	
	
	/// <summary>
	/// selectedWrestlers is forwarded to the roster screen as "currentList"; OnClickWrestler passes
	/// null.
	/// </summary>
	public void SelectWrestler(List<string> selectedWrestlers) 
	{
		if(hasRequirements)
		{
			int count = 0;
			List<WrestlerItem> availableWrestlers = GetWrestlerListForEntry();

			for(int i = 0; i < availableWrestlers.Count; i++)
			{
				if(CanSetWrestler(availableWrestlers[i]))
				{
					count++;
				}
			}

			// With zero qualifying wrestlers, the names of the required superstar or groups are
			// joined, e.g. "A, B", and sent to the matching modal instead of the roster.
			if(count == 0)
			{
				List<string> groupNames = new List<string>();

				// The superstar ID is looked up first as a wrestler, then as an era or stable.
				if(!string.IsNullOrEmpty(mReqData.SuperStarID))
				{
					// Add the superstar name
					WrestlerData ssData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(mReqData.SuperStarID);
					if(ssData != null)
					{
						groupNames.Add(LORNETIALocalization.Get(ssData.Name));
					}
					else
					{
						// Add the era name
						EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(mReqData.SuperStarID);
						if(eraData != null)
						{
							groupNames.Add(LORNETIALocalization.Get(eraData.Name));
						}
					}
				}
				else
				{
					for(int i = 0; i < mReqData.EraGroupIDs.Count; i++)
					{
						EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(mReqData.EraGroupIDs[i]);
						if(eraData != null)
						{
							groupNames.Add(LORNETIALocalization.Get(eraData.Name));
						}
					}
				}

				StringBuilder sb = new StringBuilder();

				for(int i = 0 ; i < groupNames.Count; i++)
				{
					if(i > 0)
					{
						sb.Append(", ");
					}

					sb.Append(groupNames[i]);
				}

				if(currentFightCard != null)
				{
					UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
					screenInfo.Add("modalMode", FightClubModalsScript.modalModes.lootConfirm);
					screenInfo.Add("reqString", sb.ToString());
					UIManager.Instance.QueuePush("frontEnd_fight_card_modals", screenInfo);
					return;
				}
				else if(currentFactionFeud != null)
				{
					UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
					screenInfo.Add("modalMode", FactionFeudModalsScript.modalModes.lootConfirm);
					screenInfo.Add("reqString", sb.ToString());
					UIManager.Instance.QueuePush("frontEnd_factionfeud_modals", screenInfo);
					return;
				}
			}
		}
		
		UIScreen.ScreenInfo screenInf = new UIScreen.ScreenInfo();
		screenInf.Add("Mode", RosterInventoryController.MenuMode.WrestlerSelect.ToString());
		if (mReqData != null) 
		{
			if (!string.IsNullOrEmpty(mReqData.SuperStarID)) 
			{
				screenInf.Add("RequiredSS", mReqData.SuperStarID);
			} 
			else if (mReqData.EraGroupIDs != null) 
			{
				// Sent whenever EraGroupIDs is non-null, even if it is empty.
				screenInf.Add("RequiredSSMulti", mReqData.EraGroupIDs.ToArray());
			}
		}
		
		if (wrestlerItem != null) 
		{
			screenInf.Add("Current", wrestlerItem.Form.ID);
		}
		
		screenInf.Add("wrestlerSelector", new RosterInventoryController.OnWrestlerSelect(OnRosterWrestlerSelect));
		screenInf.Add("currentList", selectedWrestlers);
		UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_default"), screenInf);
	}
	
	/// <summary>
	/// Runs its body only on the first call, from either SetToEmpty or SetWrestler, and syncs
	/// healthRoot with the current healing flag.
	/// </summary>
	void DefaultInit()
	{
		if (mDefaultIsInit == false)
		{
			if (wrestlerNameText)
			{
				mDefaultWrestlerName = wrestlerNameText.text;
			}
			if (wrestlerPortrait)
			{
				mDefaultWrestlerPortrait = wrestlerPortrait.sprite;
			}
			if (healthRoot)
			{
				healthRoot.SetActive(mHealingActive);
			}
			mDefaultIsInit = true;
		}
	}
	
	/// <summary>
	/// Returns false when index is past reqIcons or that icon is unassigned; otherwise it shows the
	/// icon and returns true.
	/// </summary>
	bool ApplyReqStableImages(EraAndStableData stable, int index)
	{
		if (index < reqIcons.Length && reqIcons[index])
		{
			Image referencedIcon = reqIcons[index];
			if (referencedIcon)
			{
				referencedIcon.gameObject.SetActive(true);
				
				// Logos under a wrestlers path are shown as portraits, keyed by the path with the
				// "UI/Wrestlers/" prefix removed; any other logo loads as a sprite resource and
				// falls back to an on-demand load if that yields null.
				if(stable.LogoTexture.Contains("Wrestlers"))
				{
					string iconID = stable.LogoTexture.Replace("UI/Wrestlers/", string.Empty);
					Sprite iconSprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(iconID);
					referencedIcon.sprite = iconSprite;
				}
				else
				{	
					Sprite iconSprite = (Sprite)LORNETIAResourceManager.Instance.LoadResource(stable.LogoTexture, typeof(Sprite));
					referencedIcon.sprite = iconSprite;
					if (iconSprite == null) 
					{
						DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(stable, referencedIcon);
					}
				}

				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A superstar requirement shows a name, or a stable icon when the ID is not a wrestler. An
	/// era-group requirement fills icons in order and lists the overflow as text.
	/// </summary>
	void InitRequirements()
	{
		if (mReqData == null) 
		{
			return;
		}

		int reqIconIndex = 0;

		int numStars = 1;
		bool usesRarity = false;
		bool usesTier = false;
		if(string.IsNullOrEmpty(mReqData.SuperStarID) == false)
		{
			if(reqText)
			{
					reqText.gameObject.SetActive(true);
			}

			WrestlerData wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(mReqData.SuperStarID);
			if(wrestler != null)
			{
				if(reqText)
					reqText.text = LORNETIALocalization.Get(wrestler.Name);
			}
			else
			{
				if(reqText)
				{
					reqText.text = string.Empty;
				}

				EraAndStableData stable = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(mReqData.SuperStarID);
				if (stable != null)
				{
					ApplyReqStableImages(stable, reqIconIndex);
					++reqIconIndex;
				}
			}
		}
		else if (mReqData.EraGroupIDs != null && mReqData.EraGroupIDs.Count > 0)
		{
			bool maxReached = false;
			List<string> names = new List<string>();
			
			for(int i = 0; i < mReqData.EraGroupIDs.Count; ++i)
			{
				// The part before the first '_' picks the case, e.g. "Rarity_4" gives the key
				// "Rarity" and 4 stars.
				string[] lookupArray = mReqData.EraGroupIDs[i].Split(new char[]{'_'});
				if(lookupArray.Length == 0)
					lookupArray = new string[] { mReqData.EraGroupIDs[i] };
				string lookupKey = lookupArray[0];
				switch(lookupKey)
				{
				case "Rarity":
					{
						// Only the first Rarity entry counts; a non-numeric suffix is swallowed
						// and leaves the default of 1 star.
						if(usesRarity == false)
						{
							usesRarity = true;
							if(lookupArray.Length > 1)
							{
								try
								{
									numStars = Convert.ToInt32(lookupArray[lookupArray.Length - 1]);
								}
								catch
								{
								}
							}
						}
					}
					break;
				case "Tier":
					{
						usesTier = true;
					}
					break;
				default:
					{
						EraAndStableData stable = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(mReqData.EraGroupIDs[i]);
						if (stable != null)
						{
							// Once every icon is used, further stables become names, e.g. 2 icons
							// and 3 stables show two icons and one name.
							if (maxReached)
							{
								names.Add(LORNETIALocalization.Get(stable.Name));
							}
							else
							{
								ApplyReqStableImages(stable, reqIconIndex);
								++reqIconIndex;
								if (reqIconIndex >= reqIcons.Length)
								{
									maxReached = true;
								}
							}
						}
					}
					break;
				}
			}
			if(reqText)
			{
				reqText.gameObject.SetActive(true);
				if (names.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < names.Count; ++i)
					{
						if (i > 0)
						{
							sb.Append(", ");
						}
						sb.Append(names[i]);
					}
					reqText.text = sb.ToString();
				}
				else
				{
					reqText.text = string.Empty;
				}
			}
		}
		
		// Hides any icons left unused by the branches above.
		for(; reqIconIndex < reqIcons.Length; ++reqIconIndex)
		{
			if(reqIcons[reqIconIndex])
			{
				reqIcons[reqIconIndex].gameObject.SetActive(false);
			}
		}
		
		if (usesRarity || usesTier)
		{
			if (reqRarityStarsGroup != null)
				reqRarityStarsGroup.SetActive (true);

			if (reqRarityStars != null)
			{
				Sprite starSprite = SharedSpritesHolder.Instance.GetRarityStarSprite(0);
				// Caps the active stars at the array size, e.g. 4 stars with 3 images lights all
				// 3.
				int numStarsToActivate = Mathf.Min(numStars, reqRarityStars.Length);
				for (int i = 0; i < numStarsToActivate; ++i)
				{
					if(reqRarityStars[i])
					{
						reqRarityStars[i].gameObject.SetActive(true);
						reqRarityStars[i].sprite = starSprite;
					}
				}
				for (int i = numStars; i < reqRarityStars.Length; ++i)
				{
					if(reqRarityStars[i])
					{
						reqRarityStars[i].gameObject.SetActive(false);
					}
				}
			}
		}
		else if (reqRarityStarsGroup != null)
		{
			reqRarityStarsGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Passed to the roster screen as its selection callback.
	/// </summary>
	void OnRosterWrestlerSelect(WrestlerItem wrestler)
	{
		if (wrestlerSelectOverride != null)
		{
			wrestlerSelectOverride(this, wrestler);
		}
		else
		{
			SetWrestler(wrestler, false);
		}
	}

	void LoadStreamedTextureCallback(string textureName, Texture loadedTexture, object param)
	{
		// param must be an Image or null; nothing changes unless the texture is a Texture2D and
		// the image exists.
		Image portraitImage = (Image)param;
		Texture2D texture = loadedTexture as Texture2D;

		if(texture != null && portraitImage != null)
		{
			//create the sprite off the texture
			Sprite sprite = Sprite.Create( texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width * 0.5f,  texture.height * 0.5f), 1f);
			portraitImage.sprite = sprite;
			portraitImage.gameObject.SetActive(true);
		}
	}

	private WrestlerItem mWrestlerItem;
	/// <summary>
	/// Set by Populate and SetAsJoined; it gates clicks and the plus icon.
	/// </summary>
	private bool mCanSelectWrestler;
	private bool mHealingActive;
	#endregion
}
