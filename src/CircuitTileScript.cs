/*
 * A tile that shows one league in the PVE circuit select screen and turns clicks into a selection
 * on its controller. Populate fills it from a CircuitTileCell: name and description, star
 * progress, book art through the controller, lock and completed groups, recommended talent range
 * for the selected difficulty, and reward tiles. Reward tiles are created once per slot, kept in
 * mPosterTiles and mItemTiles, and hidden then reused when Populate runs again. OnClick goes
 * through several gates before it selects the tile and sets the controller's shared SelectActiated
 * flag. The unlock and complete sequences keep UNLOCKING true until they finish, and Update
 * refreshes the countdown every frame for timed leagues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class CircuitTileScript : MonoBehaviour
{
	public UITweenController ShowTween;
	public UITweenController HideTween;
	public UITweenController CompleteTween;
	public UITweenController BookShowTween;
	public CircuitTileCell Cell;
	public Button RewardButton;
	public LORNETIATextMeshProUGUI NameText;
	public LORNETIATextMeshProUGUI ProgressText;
	public RawImage BookImage;
	public Image BookTitle;
    public LORNETIATextMeshProUGUI LeagueDesc;
	public LORNETIATextMeshProUGUI TimeLimitText;
	public GameObject TimerObject;
	public StackBubbleSpawner stackSpawner;
	public Button SelectButton;
	public GameObject LockedGroup;
	public GameObject CompletedGroup;
	public GameObject BookUnlockVFX;
	public GameObject VFXRootNode;
	public AudioClip CircuitSelectSound;
    public GameObject RecommendedTalentObject;
    public GameObject LootObject;
    public GameObject[] PosterParents = null;
    public GameObject[] ItemParents = null;
    public GameObject PosterLootPrefab;
    public GameObject ItemLootPrefab;
    public AudioClip UnlockSound;
    public LORNETIATextMeshProUGUI TalentMinText;
    public LORNETIATextMeshProUGUI TalentMaxText;
    public string TPPosterDescription = "!!OFFERS_MOVEUPGRADE_100_TAGLINE";
	public float VFXSpawnDelay = 1.0f;
	/// <summary>
	/// Set by Populate, and OnClick uses it without a null check, so Populate must run before the
	/// tile can be clicked.
	/// </summary>
	PVECircuitSelectController circuitSelectController;
	/// <summary>
	/// Cached from the league in Populate; it decides whether UpdateCountDown does anything.
	/// </summary>
	bool isTimed;

    /// <summary>
    /// Allocated on the first Populate that has rewards, with one slot per parent, then kept so
    /// later Populate calls reuse the tiles already created.
    /// </summary>
    ItemTileScript[] mPosterTiles = null;
    ItemTileScript[] mItemTiles = null;

    public void Populate(PVECircuitSelectController controller, CircuitTileCell _cell)
    {
		circuitSelectController = controller;
		Cell = _cell;
		RewardButton.gameObject.SetActive(false);
		// The timer object is shown only for limited-time leagues, matching the isTimed gate that
		// Update uses.
		isTimed = Cell.League.LimitedTimeLeague;
		TimerObject.SetActive(Cell.League.LimitedTimeLeague);
        if (Cell.League.IsBook)
        {
            NameText.text = LORNETIALocalization.Get(Cell.League.BookName);
            // A book with no description hides the description field instead of showing an empty
            // localized string.
            if (Cell.League.BookDescription != null)
            {
                LeagueDesc.gameObject.SetActive(true);
                LeagueDesc.text = LORNETIALocalization.Get(Cell.League.BookDescription);
            } else
            {
                LeagueDesc.gameObject.SetActive(false);
            }
        }
        else
        {

            NameText.text = LORNETIALocalization.Get(Cell.League.Name);
            LeagueDesc.gameObject.SetActive(false);
        }

		ProgressText.text = string.Format("{0} / {1}", Cell.Progress.CurrentStars, Cell.Progress.TotalStars);
		CompletedGroup.SetActive(false);
		// The completed group starts hidden and is shown again only for a complete Daily league;
		// other quest lines rely on BookCompleteSequence to show it.
		if(Cell.League.QuestLine == QuestLineEnum.Daily)
        {
			CompletedGroup.SetActive(Cell.Complete);
		}

        // Children left from an earlier Populate are removed and the image is disabled before the
        // controller is handed this RawImage for the new cell's texture.
        UnityExtensions.DestroyAllChildren(BookImage.transform);
		BookImage.enabled = false;
		circuitSelectController.LoadTexture(Cell.League.BookTexture, BookImage);
		
		BookTitle.color = Cell.League.BookTitleColor;
		UpdateNewQuestStackCount();
		SelectButton.interactable = true;
		LockedGroup.SetActive(!Cell.Unlocked);

        CircuitTileInfo circuitTileInfo = Cell.info;
        // The selected difficulty is used directly as an index into talentMin and talentMax, so it
        // must lie within both arrays.
        int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

        // int.MaxValue in talentMin or int.MinValue in talentMax marks "no range", and that hides
        // the block. For example, talentMin[1]=40 and talentMax[1]=60 at difficulty 1 show "40"
        // and "60".
        if (circuitTileInfo != null && circuitTileInfo.talentMin[difficulty] != int.MaxValue && circuitTileInfo.talentMax[difficulty] != int.MinValue)
        {
            // Each optional object is null-checked so that prefab variants without these fields
            // still populate.
            if (RecommendedTalentObject)
            {
                RecommendedTalentObject.SetActive(true);
            }

            if (TalentMinText)
            {
                TalentMinText.text = circuitTileInfo.talentMin[difficulty].ToString();
            }

            if (TalentMaxText)
            {
                TalentMaxText.text = circuitTileInfo.talentMax[difficulty].ToString();
            }
        }
        else if (RecommendedTalentObject)
        {
            RecommendedTalentObject.SetActive(false);
        }

        // Rewards need tile info, both parent arrays and at least one reward; otherwise the whole
        // loot object is hidden.
        if (circuitTileInfo != null && PosterParents != null && ItemParents != null && circuitTileInfo.rewards.Length > 0)
        {
            // First setup our arrays to track the Posters
            if (mPosterTiles == null)
            {
                mPosterTiles = new ItemTileScript[PosterParents.Length];
            }
            else
            {
                // Disable the ones not Populated by the dungeon
                for (int count = 0; count < mPosterTiles.Length; ++count)
                {
                    if (mPosterTiles[count])
                    {
                        mPosterTiles[count].gameObject.SetActive(false);

                    }
                }
            }

            // Then setup our array to track the Items
            if (mItemTiles == null)
            {
                mItemTiles = new ItemTileScript[ItemParents.Length];
            }
            else
            {
                // Disable the ones not Populated by the dungeon
                for (int count = 0; count < mItemTiles.Length; ++count)
                {
                    if (mItemTiles[count])
                    {
                        mItemTiles[count].gameObject.SetActive(false);

                    }
                }
            }

            // Turn on the parent for the rewards
            if (LootObject)
            {
                LootObject.SetActive(true);
            }

            // Finally, populate the rewards
            int numberToDo = Mathf.Min(new int[] { PosterParents.Length, ItemParents.Length, circuitTileInfo.rewards.Length });
            for (int i = 0; i < numberToDo; ++i)
            {
                AddFeatureItem(i, circuitTileInfo.rewards[i]);
            }
        }
        else if(LootObject)
        {
           // No rewards for this league
            LootObject.SetActive(false);
        }

    }

    /// <summary>
    /// Puts reward number index into the poster row or the item row by type. A null reward leaves
    /// both slots at that index hidden.
    /// </summary>
    void AddFeatureItem(int index, RewardEntry reward)
    {
        if (reward == null)
        {
            return;
        }

        // Anything that is not a poster goes to the item row, including a reward whose
        // ItemRewarded is null.
        if (reward.ItemRewarded != null && reward.ItemRewarded.ItemType == InventoryItemType.Poster)
        {
            // Grab our poster parent
            GameObject posterParentObj = PosterParents[index];
            // A missing parent at this index or an unassigned PosterLootPrefab leaves the slot
            // empty.
            if(!posterParentObj || !PosterLootPrefab)
            {
                return;
            }

            // Setup our poster tile
            ItemTileScript posterTile = mPosterTiles[index];
            // The tile is created once per slot and cached, and on later calls it is only
            // reactivated and repopulated.
            if(!posterTile)
            {
                GameObject posterTileObj = posterParentObj.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
                RectTransform rectTransform = posterTileObj.transform as RectTransform;
                if(rectTransform)
                {
                   // Be explicit, so we don't get upset that our position is off.
                    rectTransform.anchoredPosition = Vector2.zero;
                }

                // The check below guards against a created object that has no ItemTileScript.
                posterTile = mPosterTiles[index] = posterTileObj.GetComponent<ItemTileScript>();
            }
            else
            {
                posterTile.gameObject.SetActive(true);
            }

           // If the poster tile exists, populate it
            if(posterTile)
            {
                // Posters show their count below the tile, while item tiles overlay it.
                posterTile.Populate(reward, ItemNumberOrientation.Below, -1, null, null);
            }
        }
        else
        {
            // Grab our parent
            GameObject ItemParentObj = ItemParents[index];
            if (!ItemParentObj || !ItemLootPrefab)
            {
                return;
            }

            // Setup our item tile
            ItemTileScript itemTile = mItemTiles[index];
            if (!itemTile)
            {
                GameObject posterTileObj = ItemParentObj.InstantiateAsChild(ItemLootPrefab);
                RectTransform rectTransform = posterTileObj.transform as RectTransform;
                if (rectTransform)
                {
                    // Be explicit, so we don't get upset that our position is off.
                    rectTransform.anchoredPosition = Vector2.zero;
                }

                itemTile = mItemTiles[index] = posterTileObj.GetComponent<ItemTileScript>();
            }
            else
            {
                itemTile.gameObject.SetActive(true);
            }

            // If the item tile exists, populate it
            if (itemTile)
            {
                itemTile.Populate(reward, ItemNumberOrientation.Overlapping, -1, null, null);
            }
        }
    }
    /// <summary>
    /// True from the start of either book sequence until it ends, so other code can poll it and
    /// wait.
    /// </summary>
    public bool UNLOCKING
    {
        get
        {
            return mUnlocking;
        }
    }

    bool mUnlocking;
    public void StartBookUnlockSequence()
    {
        mUnlocking = true;
        StartCoroutine(BookUnlockSequence());
    }

    /// <summary>
    /// With the default delay the lock group appears, the VFX and unlock sound fire after 1.0 s,
    /// and the lock hides and the flag clears at about 1.1 s.
    /// </summary>
    IEnumerator BookUnlockSequence()
    {
        // Show what's locked
        LockedGroup.SetActive(true);

        // Pause for VFX go
        yield return new WaitForSeconds(VFXSpawnDelay);

        // Spawn VFX
        Singleton<ParticleCanvasController>.Instance.SpawnVFX(BookUnlockVFX, VFXRootNode.transform);

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(UnlockSound, false);

        yield return new WaitForSeconds(0.1f);
        LockedGroup.SetActive(false);
        mUnlocking = false;
    }

    public void StartBookCompleteSequence()
    {
        mUnlocking = true;
        StartCoroutine(BookCompleteSequence());
    }

    /// <summary>
    /// The flag is not cleared here; CompleteTweenDoneCallback clears it once the complete tween
    /// reports that it has finished.
    /// </summary>
    IEnumerator BookCompleteSequence()
    {
        CompletedGroup.SetActive(false);

        // Pause for Bookshow tween to play out.
        yield return new WaitForSeconds(2f);

        CompletedGroup.SetActive(true);
        CompleteTween.PlayWithCallback(CompleteTweenDoneCallback, true);
    }

    void CompleteTweenDoneCallback()
    {
        mUnlocking = false;
    }

    /// <summary>
    /// Public so the count can be refreshed without a full Populate. For Recurrent, Daily and Event
    /// lines the numeric count is set first and then replaced by "!".
    /// </summary>
    public void UpdateNewQuestStackCount()
    {
		int count = Cell.TotalNewQuestStackCount;
		stackSpawner.SetCount(count);

        // Only sets a non-number string for the league types specified in the 'if' below
        if (Cell.League.QuestLine == QuestLineEnum.Recurrent || Cell.League.QuestLine == QuestLineEnum.Daily || Cell.League.QuestLine == QuestLineEnum.Event)
        {
            stackSpawner.SetCountString("!");
        }
	}

    /// <summary>
    /// Runs every frame from Update. The remaining availability value is cast to int for the days
    /// string, and a null or empty string clears the text.
    /// </summary>
    void UpdateCountDown()
    {
		if (isTimed)
        {
            uint time = Cell.League.CheckLeagueAvailability();
            string daysString = PlayerInfoScript.BuildSeasonDaysString((int)time);
            if (string.IsNullOrEmpty(daysString))
            {
                TimeLimitText.text = string.Empty;
            }
            else
            {
                TimeLimitText.text = daysString;
            }
        }
	}

	/// <summary>
	/// Order matters: daily-complete popup, tutorial currency patch, double-select guard, league
	/// availability, then selection.
	/// </summary>
	public void OnClick()
    {
		// The daily-complete popup is skipped while a deep link jump is active, so the jump can go
		// on to select the tile.
		if (!Singleton<DeepLinkManager>.Instance.JumpActive)
        {
            switch (Cell.League.QuestLine)
            {
                case QuestLineEnum.Daily:
                    if(Cell.Complete)
                    {
                        string header = LORNETIALocalization.Get("!!DAILY_LEAGUE_NOT_ACCESSIBLE");
                        string body = LORNETIALocalization.Get("!!DAILY_LEAGUE_NOT_ACCESSIBLE_BODY");
                        Singleton<SimplePopupController>.Instance.ShowMessage(header, body);
                        return;
                    }
                    break;
                default:
                    break;
            }
		}

        // Backstage 3 tutorial patch
        if(Singleton<TutorialController>.Instance.IsBlockComplete("Fight3") && !Singleton<TutorialController>.Instance.IsBlockComplete("Backstage3"))
        {
            var count = 0;
            foreach(var w in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
            {
                if (w != null) count++;
            }
            if(count < 3 && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("HardCurrency") != 190)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal("HardCurrency", 190, WPAnalyticsTransaction.IGNORE);
            }
        }

        // The flag lives on the shared controller, so once any tile using this controller selects,
        // further clicks return here; nothing in this class resets it.
        if (circuitSelectController.SelectActiated)
        {
			return;
		}

        // CHeck to see if the current league is actually open
        if (Cell.League != null)
        {
            // The value this call returns is discarded, and IsLeagueActive then decides whether
            // the league can be entered.
            Cell.League.CheckLeagueAvailability();

            if (!LeagueDataManager.IsLeagueActive(Cell.League))
            {
                // Start a very nice transition to kick them back to the RTSMode Select screen
                PVECircuitSelectController circuitSelect = Singleton<UIManager>.Instance.GetScreen<PVECircuitSelectController>();
                if (circuitSelect != null)
                {
                    circuitSelect.StartLeagueNotActiveSequence();
                }

                return;
            }
        }

        // The flag is set before SelectCircuitTile so that a click arriving during selection is
        // rejected.
        circuitSelectController.SelectActiated = true;

        circuitSelectController.SelectCircuitTile(Cell);
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CircuitSelectSound, false);
	}

    private void Update()
    {
		UpdateCountDown();
	}

    /// <summary>
    /// Clears hideOnFocusLost on the PVE screen, if it exists, before a popup opens over it.
    /// </summary>
    private void _UnflagHideFocusLost()
    {
        PVECircuitSelectController pveScreenController = Singleton<UIManager>.Instance.TryGetScreen<PVECircuitSelectController>();
        if (pveScreenController)
        {
            // Unflag it so we don't auto-hide when we go to the posters popup
            pveScreenController.hideOnFocusLost = false;
        }
    }

    private void OnPosterTileClick(PosterTileScript _p)
    {
        _UnflagHideFocusLost();

        // Assumes the tile's reward has a non-null ItemRewarded with a poster.
        PosterManagementController.ShowPosterDetailsPopup(_p.mReward.ItemRewarded.Poster);
    }

    /// <summary>
    /// Rewards with no item are ignored. The focus flag is cleared only for poster rewards, after
    /// ShowReward has been called.
    /// </summary>
    public void OnClickRewardTile(RewardEntry entry)
    {
        if (entry.ItemRewarded == null)
        {
            return;
        }

        InventoryModalsScript.ShowReward(entry, true);

        if (entry.ItemRewarded.Poster != null)
        {
            _UnflagHideFocusLost();
        }
    }

    /// <summary>
    /// Only currency rewards open a loot popup; other item types do nothing here.
    /// </summary>
    private void OnItemTileClick(CurrencyTileScript _p)
    {
        RewardEntry reward = _p.CurrencyReward;

        switch (reward.ItemRewarded.ItemType)
        {
            case InventoryItemType.Currency:
                _UnflagHideFocusLost();

                InventoryModalsScript.ShowLoot(reward.ItemRewarded.Currency, 0, true, false, null);
                break;
        }
    }
}
