/*
 * Drives a map tile that shows the opponent portraits and their total talent for one quest node.
 * Populate binds the tile to a node, builds one mini character blade per opponent and parks the
 * tile off-screen. Update then keeps it at the node's projected screen position plus the
 * controller's PortraitOffset. SetInitialStatus and UpdateVisibility map requested
 * PortraitShowStatus values onto Show, ShowSelected, ShowFromSelected and Hide. Those methods play
 * tweens and keep mActive, mSelectedTween and mStatus consistent. Each of them except ShowSelected
 * also toggles portrait mode on the node's StarScript.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using MisaFen;
	
using TMPro;

public class MapPortraitTileScript : MonoBehaviour
{
	public UITweenController 		ShowTween;
	public UITweenController 		HideTween;
	public UITweenController 		SelectedTween;
	public UITweenController 		UnselectedTween;
	public UITweenController 		UnselectedToNothingTween;
	public UITweenController 		SelectedToShowTween;
	public UITweenController 		ShowFadeTween;
	public UITweenController 		HideFadeTween;
	public GameObject				PortraitBladeGroup;
	public GameObject				OpponentFrameObject;
	
	public LORNETIATextMeshProUGUI		TalentLabel;
	
	public GameObject               WrestlerTilePrefab;
	public GameObject				TalentGroup;

	public AudioClip				PopupSound;

	/// <summary>
	/// Set by Populate. Every show and hide path dereferences it, so Populate must run with a node
	/// first.
	/// </summary>
	private MapCylinderNodeScript	mMapNodeToAlign;
    private bool                    mCleared = false;
	private bool					mSelectedTween = false;
	private bool					mActive = false;
	public GameObject         		CrossOffX;

	private int                     StarCount = 0;
	private bool                    isFightCard = false;
	private bool 					isCrossedOff = false;

	public bool						ShouldFollow = false;

	PortraitShowStatus          	mStatus = PortraitShowStatus.Hide;


	public bool IsCleared()
	{
		return mCleared;
	}
	
	/// <summary>
	/// A null argument keeps the previously bound node, so the first call must pass one.
	/// </summary>
	public void Populate(MapCylinderNodeScript nodeToAlign = null)
	{
		if (nodeToAlign != null) mMapNodeToAlign = nodeToAlign;

		if (FightCardManager.Instance != null && mMapNodeToAlign.MapNodeData.Quest != null)
		{
			// Quest.League is read before the null quest check below, so it is only read when
			// the node has a quest.
			isFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID) != null;
		}

		int gameDifficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
		WPPVEProgressionData pveProgressionData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

		pveProgressionData.GetQuestStarCount(gameDifficulty, mMapNodeToAlign.MapNodeData.Quest, out StarCount);

		// A tile counts as cleared only when the node's progression is Completed. SetInitialStatus
		// and UpdateVisibility use this to keep the tile hidden.
		mCleared = mMapNodeToAlign.MapNodeData.ProgressionStatus == MapProgression.Completed;

		if (mMapNodeToAlign.MapNodeData.Quest == null)
		{
			return;
		}

		int totalTalent = 0;
		

		List <WrestlerItem> opponentWrestlerItems = new List<WrestlerItem>();

		// For a normal quest, one opponent is built from each non-null loadout. For a fight card,
		// the opponent list comes from the card keyed by quest ID. If no entry exists, the list
		// stays empty and no blades are built.
		if (!mMapNodeToAlign.MapNodeData.Quest.League.IsFightCard)
		{           
			for(int i = 0; i < mMapNodeToAlign.MapNodeData.Quest.SetLoadouts.Count; i++)
			{
				if (mMapNodeToAlign.MapNodeData.Quest.SetLoadouts[i] != null)
		        {
					WrestlerItem wrestlerItem = PVEPrepScreenController.BuildOpponentWrestler(mMapNodeToAlign.MapNodeData.Quest.SetLoadouts[i]);
					opponentWrestlerItems.Add(wrestlerItem);       
		        }
			}
		}
		else
		{
			FightCard fightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID);
			QuestData questDataToTest = mMapNodeToAlign.MapNodeData.Quest;
	        
			if (fightCard != null)
			{
	            if (fightCard.Opponents != null)
		        {
			        if (fightCard.Opponents.ContainsKey(questDataToTest.ID))
			        {
				        opponentWrestlerItems = fightCard.Opponents[questDataToTest.ID];
			        }
		        }
			}
		}

		// The frame is moved out of PortraitBladeGroup while that group's children are cleared. It
		// is parented back under the group after the new blades are added.
		OpponentFrameObject.transform.SetParent(this.transform);

		PortraitBladeGroup.transform.DestroyAllChildren();
		foreach (WrestlerItem wrestlerToPopulate in opponentWrestlerItems)
		{
			GameObject prefabToSpawn;

			prefabToSpawn = UIPrefabs.GetPrefab("frontEnd_characterBlade_mini");

			GameObject wrestlerObj = PortraitBladeGroup.InstantiateAsChild(prefabToSpawn);

			CharacterBladeScript wrestlerBlade = wrestlerObj.GetComponent<CharacterBladeScript>();
			wrestlerBlade.Populate(wrestlerToPopulate, true);



            // On a fight card, a quest with any stars is shown as crossed off, and each portrait
            // is tinted to the colour (228, 6, 152)/255.
            if (isFightCard && StarCount > 0)
            {
                CrossOffX.SetActive(true);
				wrestlerBlade.CharacterPortraitImage.color = new Color(228f/255, 6f/255, 152f/255, 1);
            }

			// The blades are display only, so every button inside them is disabled.
			foreach(Button btn in wrestlerBlade.GetComponentsInChildren<Button>())
			{
				btn.interactable = false;
			}

			totalTalent += wrestlerToPopulate.Talent;
		} // foreach

		OpponentFrameObject.transform.SetParent(PortraitBladeGroup.transform);

		float charbladewidth = 56f;
		// The width grows by 22.5 per extra opponent. For example, 3 opponents give 56 + 2 × 22.5
		// = 101.
		RectTransformExtensions.SetWidth(PortraitBladeGroup.GetComponent<RectTransform> (), charbladewidth + (opponentWrestlerItems.Count - 1) * 22.5f);
		
		TalentLabel.text = totalTalent.ToString();

		ShouldFollow = true;
		// The tile starts at zero scale and far off-screen. Update moves it onto the node, and a
		// show tween or Show brings it into view.
		transform.localScale = Vector3.zero;
		transform.position = new Vector3(5000, 5000, 5000);

	}

	/// <summary>
	/// Stops and resets whichever of these six controllers is playing, so the next tween starts
	/// from its initial state. After SetInitialStatus, ShowTween and HideTween may refer to the
	/// fade controllers.
	/// </summary>
	private void StopTween()
	{
		if (ShowTween.AnyTweenPlaying())
		{
			ShowTween.StopAndReset();
		}
		if (SelectedTween.AnyTweenPlaying())
		{
			SelectedTween.StopAndReset();
		}
		
		if (HideTween.AnyTweenPlaying())
		{
			HideTween.StopAndReset();
		}
		if (UnselectedToNothingTween.AnyTweenPlaying())
		{
			UnselectedToNothingTween.StopAndReset();
		}
    
        if (ShowFadeTween.AnyTweenPlaying())
        {
            ShowFadeTween.StopAndReset();
        }

        if (HideFadeTween.AnyTweenPlaying())
        {
            HideFadeTween.StopAndReset();
        }
	}

	public void Show()
	{

		StopTween();

		// After SetInitialStatus, ShowTween is the fade tween in this case. The scale is set to
		// one directly because Populate left it at zero.
		if (isFightCard && StarCount > 0)
		{	
            this.transform.localScale = Vector3.one;
			ShowTween.Play();

		}
		else ShowTween.Play();

		Singleton<MapCylinderController>.Instance.PlayMapSound(PopupSound);
        
		mActive = true;
		mMapNodeToAlign.StarScript.ShowPortraitMode(true);
	}

	/// <summary>
	/// Used when a selected tile drops back to the normal shown state.
	/// </summary>
	public void ShowFromSelected()
	{
		StopTween();
		
		SelectedToShowTween.Play();
		Singleton<MapCylinderController>.Instance.PlayMapSound(PopupSound);
		mSelectedTween = false;
		mActive = true;
		mMapNodeToAlign.StarScript.ShowPortraitMode(true);
	}

	public void ShowSelected()
	{
		StopTween();


		// Records that the tile is in the selected pose, so Hide and UpdateVisibility pick the
		// matching exit tween.
		mSelectedTween = true;
		SelectedTween.Play();
		Singleton<MapCylinderController>.Instance.PlayMapSound(PopupSound);
		mActive = true;
	}
	
	public void Hide()
	{
		StopTween();
		
		// Tweens play only if the tile is visible. The flags and star portrait mode are reset in
		// every case.
		if (mActive)
		{
			if (mSelectedTween)
			{
				UnselectedToNothingTween.PlayWithCallback(HideTweenCallback);
			}
			else
			{
				HideTween.PlayWithCallback(HideTweenCallback);
			}
		}
		mSelectedTween = false;
		mActive = false;
		mMapNodeToAlign.StarScript.ShowPortraitMode(false);
	}
	
	
	/// <summary>
	/// Must run after Populate, because it reads mCleared, isFightCard and StarCount.
	/// </summary>
	public void SetInitialStatus(PortraitShowStatus _stats)
	{
        if(mCleared)
        {
            // A cleared tile starts hidden, but the selection check below runs later and can still
            // force it to Selected.
            _stats = PortraitShowStatus.Hide;
        }

        if (isFightCard && StarCount > 0)
        {
            // Fight-card quests with stars swap in the fade tweens for every later Show and Hide.
            ShowTween = ShowFadeTween;
            HideTween = HideFadeTween;
        }

		MapCylinderStackController stackController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();

		PVEQuestInfoTileScript pveInfoScreen = stackController != null ? stackController.eventInfoScreen : null;
		// If the info screen already has this quest selected, the tile opens in the selected pose
		// whatever status was requested.
		if (pveInfoScreen != null && pveInfoScreen.IsQuestSelected(mMapNodeToAlign.MapNodeData.qid)) 
		{
			_stats = PortraitShowStatus.Selected;
		}

		mStatus = _stats;
		
		switch (_stats)
		{
			case PortraitShowStatus.Selected:
				ShowSelected();
				break;
			case PortraitShowStatus.Show:
				Show();
				break;
			case PortraitShowStatus.Hide:
				Hide();
				break;
			// Any other status, such as Stay, hides the tile and records Hide.
			default:
				Hide();
				mStatus = PortraitShowStatus.Hide;
				break;
		}
	}
	
	private void HideTweenCallback()
	{
	}

	public void ForceHide()
	{
		Hide();
		mStatus = PortraitShowStatus.Hide;
	}
	
	public void Update()
	{
		// Runs each frame once Populate has bound a node and set ShouldFollow.
		if(mMapNodeToAlign != null && ShouldFollow)
		{
			Vector2 pos = mMapNodeToAlign.GetProjectedUIPos();
			pos += Singleton<MapCylinderController>.Instance.PortraitOffset;
			this.transform.position = pos;

		}
	}
	
	public void UpdateVisibility(PortraitShowStatus _stats)
	{

		switch (_stats)
		{
			case PortraitShowStatus.Show:
				// A cleared tile stays hidden unless it is a fight-card quest with stars. The
				// early return also leaves mStatus unchanged.
				if (mCleared)
				{
                    if(!isFightCard || StarCount <=0)
                    {
                        if (mActive)
                        {
                            Hide();
                        }
                        return;
                    }
				}

				// A hidden tile plays the normal show. A tile in the selected pose plays the
				// selected-to-show tween. A tile already shown normally is left as is.
				if (!mActive)
				{
					Show();
				}
				else if (mSelectedTween)
				{
					ShowFromSelected();
				}
				break;
			case PortraitShowStatus.Hide:
				// Only a tile whose last status was Stay, Show or Selected is hidden. A tile
				// already recorded as Hide is left alone.
				switch (mStatus)
				{
					case PortraitShowStatus.Stay:
					case PortraitShowStatus.Show:
					case PortraitShowStatus.Selected:
						Hide();
						break;
				}
				break;
			case PortraitShowStatus.Stay:
				// Stay only acts on a tile that was Selected. It drops the tile to hidden if
				// cleared, otherwise to shown.
				switch (mStatus)
				{
					case PortraitShowStatus.Selected:
				    if (mCleared)
				    {
					    Hide();
				    }
                    else
                    {
                        Show();
				    }
						break;
				}
				break;
			case PortraitShowStatus.Selected:
				// Any status other than Selected moves to the selected pose. Repeating Selected
				// does nothing.
				switch (mStatus)
				{
					case PortraitShowStatus.Stay:
					case PortraitShowStatus.Show:
					case PortraitShowStatus.Hide:
						ShowSelected();
						break;
				}
				break;
		}
        
        // The requested status is stored even when it was Stay, so the next call compares against
        // Stay.
        mStatus = _stats;
 	}
}
