/*
 * Builds and runs the trainer picker popup. On push it reads the slot tile and the hub's current
 * superstar, creates one dropdown button per filter and two saturation variants of the tile
 * material, then builds the tile list. RefreshTrainerList gathers owned trainers and unowned
 * superstars shown as grayscale previews, applies the current filter, orders the tiles by state
 * and hands them to the scroller. Filter, order and dropdown clicks change the static state,
 * refresh at once, then rebuild again after the hide tween. A trainer click passes through up to
 * two warning popups before PerformSelectTrainer hands the wrestler to the slot tile and goes
 * back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MisaFen;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections.Generic;
using TMPro;

public partial class RosterSuperstarTrainersSelectController : PopupContentScreen {
    public override void Setup() {
        // Swaps the serialized prefab for the one returned by the prefab manager before base setup
        // runs.
        tilePrefab = LORNETIAPrefabManager.Instance.FixPrefab(tilePrefab) as GameObject;
        
        base.Setup();
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info) {
        // The caller passes the slot tile under the key "trainerTile"; RefreshTrainerList reads
        // trainerTile.trainerCtrl, so the push is expected to supply it.
        trainerTile = info.Get<RosterSuperstarTrainerTileController>("trainerTile");
        if (trainerTile != null) {
        	mTrainer = trainerTile.selectedTrainer;
        }
        
        RosterSuperstarHubController ssHubCtrl = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
        if (ssHubCtrl != null) {
        	mWrestler = ssHubCtrl.CURRENT_WRESTLER;
        }
        
        // Materials are created here, before the list is built, so both exist when tile cells are
        // populated through TrainerTileDataPopulateCallback.
        PopulateDropdownMenu();
        PopulateMaterials();
        RefreshFilter();
        RefreshTrainerList();
        trainerScrollerController.Reset();
        
        SetTitle("!!TRAINERS_SELECT");

        return base.PushRoutine(info);
    }
    
    public override void PostPush() {
		base.PostPush();
	}
	
	public override IEnumerator PopRoutine() {
        return base.PopRoutine();
    }

	public override void OnFocus() {
        if (IntroTween != null) {
            IntroTween.Play();
        }
        base.OnFocus();
    }
    
    void PopulateMaterials() {
    	// The two copies differ only in _Saturation: 1 gives the full-colour material for owned
    	// tiles, 0 the grayscale one for previews.
    	mMatRegular = new Material(mMatSource);
    	mMatRegular.SetFloat("_Saturation", 1f);
    	mMatGrayscale = new Material(mMatSource);
    	mMatGrayscale.SetFloat("_Saturation", 0f);
    }
    
    void PopulateDropdownMenu() {
		// Clears old buttons and creates eight, one per FilterType below Count, each storing its
		// index so OnClickSortType can cast it back.
		goSortDropdownRoot.transform.DestroyAllChildren();
		for (int i = 0; i < (int)FilterType.Count; ++i) {
			GameObject goSortButton = goSortDropdownRoot.InstantiateAsChild(prefabSortButton);
			SortTypeTileScript goTileScript = goSortButton.GetComponent<SortTypeTileScript>();
			if (goTileScript != null) {
				goTileScript.ButtonIndex = i;

				FilterType type = (FilterType)i;
				// The key is built from the enum name, for example Move_Generate gives
				// "!!TRAINER_SORT_MOVE_GENERATE".
				goTileScript.SortName.text = LORNETIALocalization.Get("!!TRAINER_SORT_" + type.ToString().ToUpper());
				
				goTileScript.OnClickCallback = OnClickSortType;
				goTileScript.OnClickAudioCallback = OnAudioPlay;
				
				goTileScript.SetSelected((int)mFilterType == i);
			}
 		}
    }
    
    /// <summary>
    /// Rebuilds the list and updates the filter label and the order arrow to match the static
    /// filter and sort state.
    /// </summary>
    public void RefreshFilter() {
    	RefreshTrainerList();
    
    	if (mFilterTypeText != null) {
    		string strFilterTypeText = "!!TRAINER_SORT_" + mFilterType.ToString().ToUpper();
    		mFilterTypeText.text = LORNETIALocalization.Get(strFilterTypeText);
    	}
    	
    	if (trsSortOrder != null) {
    		Vector3 euler = trsSortOrder.eulerAngles;
    		
    		// The arrow is turned to 90 degrees on z when reversed and 270 otherwise; the other
    		// axes keep their current values.
    		if (mReverseSort == true) {
    			euler.z = 90f;
    		} else {
    			euler.z = 270f;
    		}
    		
    		trsSortOrder.eulerAngles = euler;
    	}
    }
    
    public void RefreshTrainerList() {
    	// A new list is built on each call, so old tile data and its callbacks are dropped.
    	trainerTileList = new List<TrainerTileData>();

    	// pull owned SSs
    	List<WrestlerItem> ws = new List<WrestlerItem>();
    	// Only owned wrestlers with at least one trainer buff enter the candidate list; this list
    	// is also what GetNotOwnedSSList checks groups against.
    	foreach (WrestlerItem w in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers) {
    		List<TrainerBuffs> list = DataManager<TrainerDataManager, TrainerData>.Instance.GetTrainerBuffList(w);
			if (list.Count > 0) {
				ws.Add(w);
			}
    	}
    	
    	// sort by superstar talent
    	List<SortEntry> ls = new List<SortEntry>();
    	// A single talent sort key whose direction follows mReverseSort; the same comparer later
    	// sorts the unowned previews.
    	ls.Add(new SortEntry(SortTypeEnum.Talent, false) {
			Reversed = mReverseSort,
		});
    	WrestlerComparer wc = new WrestlerComparer(ls);
		ws.Sort(wc);
    	
    	// The slot's own wrestler is skipped by form ID, as are wrestlers that are not trainers.
    	WrestlerItem trainer = trainerTile.trainerCtrl.wrestler;
    	foreach (WrestlerItem w in ws) {
    		if (w.isTrainer == false) continue;
    		if (trainer.Form.ID == w.Form.ID) continue;
    		
    		bool bIsCurrentTrainer = false;
    		// The currently assigned trainer bypasses the filter, so it stays listed even when
    		// none of its buffs match the chosen category.
    		if (mTrainer != null && w.Form.ID == mTrainer.Form.ID) {
				bIsCurrentTrainer = true;
			} else {
				switch (mFilterType) {
					case FilterType.All: 			break;
					default:
						if (IsBuffAvailable(w, mFilterType) == false) {
							continue;
						}
						break;
				}
			}
    		
    		TrainerTileData tile = new TrainerTileData(w);
    		tile.DataPopulateCallback += TrainerTileDataPopulateCallback;
    		tile.onClick += OnClickTrainerTile;
    		// target_ss is the superstar this trainer already trains, looked up by TraineeID.
    		tile.target_ss = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(w.TraineeID);
			// The state set from mWrestler is then overridden: Current (targeting mWrestler) for
			// the assigned trainer, or SetInAnotherSlot when the trainer already trains this
			// superstar.
			tile.UpdateStateAndBuffList(mWrestler);
			
			if (bIsCurrentTrainer == true) {
				tile.state = TrainerData.TrainerState.Current;
				tile.target_ss = mWrestler;
			} else if (w.TraineeID == mWrestler.Form.ID) {
				tile.state = TrainerData.TrainerState.SetInAnotherSlot;
			}

			trainerTileList.Add(tile);
		}
		
		// Unowned superstars with trainer buffs, created at max level for preview.
		List<WrestlerItem> wes = GetNotOwnedSSList(ws);
		wes.Sort(wc);
		if (wes != null) {
			
			// Loot data comes from the inventory screen when it is open; otherwise it is rebuilt
			// here, adding a lowest-ID wrestler for each loot group the player does not own.
			List<WrestlerItem> getInLootWrestlerList = null;
			Dictionary<string,string> getInLootListsDict = null;
			RosterInventoryController roster_inventory_controller = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
			if (roster_inventory_controller != null) {
				getInLootWrestlerList = roster_inventory_controller.GET_IN_LOOT_SS_LIST;
				getInLootListsDict = roster_inventory_controller.GET_LOOT_SS_DICT;
			}
			
			if (getInLootWrestlerList == null) {
				getInLootWrestlerList = new List<WrestlerItem>();
				getInLootListsDict = RosterInventoryController.GetAvailableWrestlerListInLoot();
				
				foreach (KeyValuePair<string,string> kvp in getInLootListsDict) {
					WrestlerItem getInWrestlerItem = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(kvp.Key);
		            
		            // if player not own the wrestler yet
		            if (getInWrestlerItem == null) {
		                string getInWrestlerID = WrestlerItem.GetLowestWrestlerIDOnSSGroup(kvp.Key);
		                getInLootWrestlerList.Add(new WrestlerItem(getInWrestlerID, 0));
		            }
				}
			}
			
    		foreach (WrestlerItem w in wes) {
    			switch (mFilterType) {
					case FilterType.All: 			break;
					default:
						if (IsBuffAvailable(w, mFilterType) == false) {
							continue;
						}
						break;
				}
				
				TrainerTileData tile = new TrainerTileData(w);
				// Preview tiles use the grayscale material and get no click handler unless they
				// can be obtained from loot.
				tile.bPreview = true;
				tile.DataPopulateCallback += TrainerTileDataPopulateCallback;
				tile.UpdateStateAndBuffList(mWrestler);
				if (getInLootWrestlerList != null) {
					WrestlerItem getInItem = getInLootWrestlerList.Find(delegate(WrestlerItem o) {
						return o.Form.GroupID == tile.wrestler.Form.GroupID;
					});
					// A preview found in the loot list becomes a Loot tile with its loot ID and a
					// click handler that redirects to the gacha.
					if (getInItem != null) {
						tile.state = TrainerData.TrainerState.Loot;
						tile.LootID = RosterInventoryController.GetLootIDForGetInLoot(getInItem.Form.GroupID, getInLootListsDict);
						tile.onClick += OnClickGetInLoot;
					}
				}
    			trainerTileList.Add(tile);
			}
		}

		// Effectiveness is computed before ordering, because Available tiles with zero
		// effectiveness turn into NoEffect and Loot tiles without effect are dropped.
		UpdateBuffEffectiveness();

		// Final order is Current, Available, Set, InTrain, Loot, NoEffect, SetInAnotherSlot,
		// keeping the talent order within each state; tiles in any other state are not pulled and
		// so are left out.
		List<TrainerTileData> list_trainer_tiles = new List<TrainerTileData>();
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.Current);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.Available);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.Set);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.InTrain);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.Loot);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.NoEffect);
		PullTrainers(list_trainer_tiles, trainerTileList, TrainerData.TrainerState.SetInAnotherSlot);
		trainerTileList = list_trainer_tiles;
		
		// move tutorial trainer tiles to top
		if (TutorialController.Instance.IsBlockActive(ON_BOARDING_BLOCK_ID)) {
			TrainerTileData reigns_tile = trainerTileList.Find(delegate(TrainerTileData o) {
				return (o.wrestler.Form.GroupID == "SS_RReigns_NXT");
			});
			if (reigns_tile != null) {
				trainerTileList.Remove(reigns_tile);
				trainerTileList.Insert(0, reigns_tile);
			}
			
			reigns_tile = trainerTileList.Find(delegate(TrainerTileData o) {
				return (o.wrestler.Form.GroupID == "SS_JohnCena_Tshirt");
			});
			if (reigns_tile != null) {
				trainerTileList.Remove(reigns_tile);
				trainerTileList.Insert(0, reigns_tile);
			}
		}

		trainerScrollerController.SetData(trainerTileList.ToArray());

        // The empty-state text shows only when no tile survived filtering and ordering.
        goEmptyText.SetActive(trainerTileList.Count <= 0);
    }
    
    /// <summary>
    /// Moves the tiles of one state from _base to _result in their existing order. They are
    /// collected first so _base is not changed while being enumerated. Loot tiles with
    /// effectiveness of 0 or less are removed from _base but not added.
    /// </summary>
    void PullTrainers(List<TrainerTileData> _result, List<TrainerTileData> _base, TrainerData.TrainerState _state) {
    	List<TrainerTileData> data_list = new List<TrainerTileData>();
    	foreach (TrainerTileData data in _base) {
    		if (data.state == _state)
    			data_list.Add(data);
    	}
    	
    	foreach (TrainerTileData data in data_list) {
    		TrainerData.TrainerState state = data.state;
    		if (state == TrainerData.TrainerState.Loot)
    		{
    			if (data.fEffectiveness > 0f)
    				_result.Add(data);
    		} else {
				_result.Add(data);
    		}
			
			_base.Remove(data);
    	}
    }
    
    void UpdateBuffEffectiveness() {
    	foreach (TrainerTileData tile in trainerTileList) {
    		tile.fEffectiveness = 0f;
    		// Effectiveness is measured against the superstar being trained; with a value of 0, an
    		// Available tile is demoted to NoEffect.
    		tile.fEffectiveness = DataManager<TrainerDataManager, TrainerData>.Instance.GetBuffEffectiveness(tile.wrestler, mWrestler);

    		if (tile.state == TrainerData.TrainerState.Available && tile.fEffectiveness <= 0f) {
    			tile.state = TrainerData.TrainerState.NoEffect;
    		}
    	}
    }
    
    /// <summary>
    /// For each SS group not excluded from the inventory portraits and not already in
    /// _current_list, checks whether it has filtered trainer buffs at the maximum player trainer
    /// talent. If so, it creates a maxed-out wrestler from that group's poster. Groups without a
    /// poster or poster wrestler ID are skipped.
    /// </summary>
    public List<WrestlerItem> GetNotOwnedSSList(List<WrestlerItem> _current_list) {
    	List<WrestlerItem> ssList = new List<WrestlerItem>();

		foreach (SSGroupData ss in DataManager<SSGroupDataManager, SSGroupData>.Instance.GetDatabase()) {
			if (ss.InventoryPortraitState == SSGroupData.PortraitState.Excluded) continue;
			WrestlerItem wi = _current_list.Find(delegate(WrestlerItem m) {
				return m.Form.SSGroup.ID == ss.ID;
			});

			if (wi != null) continue;

			List<BuffData> list = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffsAsTrainer(ss.ID, MiscParams.PlayerSideTrainerTalentMax, true);
			list = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(list);
			if (list.Count > 0) {
				PosterData poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterBySSGroupId(ss.ID);
				if (poster != null && String.IsNullOrEmpty(poster.WrestlerID) == false) {
					WrestlerItem wNew = new WrestlerItem(poster.WrestlerID);
					if (wNew != null) {
						wNew.MaxOutWrestler();
						ssList.Add(wNew);
					}
				}
			}
		}
		
		return ssList;
    }
    
    public void Update() {
    	// While any tutorial is active the scroll rect is disabled each frame; nothing in this
    	// class turns it back on.
    	if (TutorialController.Instance.IsAnyTutorialActive()) {
			ScrollRect scroll = trainerScrollerController.myScroller.GetComponent<ScrollRect>();
			if (scroll != null) {
				scroll.enabled = false;
			}
		}
    }
    
    /// <summary>
    /// _target holds group IDs separated by colons, tried in order; the first ID that matches a
    /// tile currently instantiated under the scroller wins and returns its button and wrestler
    /// name. The method returns null with a null name when nothing matches.
    /// </summary>
    public GameObject GetOnBoardingTrainerTarget(string _target, out string _ss_name) {
    	_ss_name = null;

    	string[] step = _target.Split(':');
    	
    	TrainerTileController[] childTiles = trainerScrollerController.GetContainerRoot.GetComponentsInChildren<TrainerTileController>();
    	
    	for (int i = 0; i < step.Length; ++i) {
    		foreach (TrainerTileController tile in childTiles) {
    			TrainerTileData data = tile.GetTrainerData;
    			if (data.wrestler != null && data.wrestler.Form.GroupID == step[i]) {
    				_ss_name = data.wrestler.Form.Name;
	    			return tile.GetButtonObject;
	    		}
    		}
    	}
    	
    	return null;
    }
    
    /// <summary>
    /// Returns true at the first active trainer buff that fits the category, and false when there
    /// are no buffs. Most categories need a Buff, Gem_Defense needs a Debuff, and Gem_Modifier
    /// checks no type. For example, a Buff with MoveEffectImprove on the Rainbow gem fails
    /// Move_Damage.
    /// </summary>
    public bool IsBuffAvailable (WrestlerItem _w, FilterType _type) {
    	List<BuffData> buff_list = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffAsTrainer(_w);
    	if (buff_list.Count <= 0) return false;	
    		
    	foreach (BuffData data in buff_list) {
    		switch (_type) {
    			case FilterType.All:
    				return true;
    			case FilterType.Move_Generate:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.Generate:
							if (data.Type == BuffData.BuffType.Buff) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Move_Destroy:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.GemDestroy:
							if (data.Type == BuffData.BuffType.Buff) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Move_Damage:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.MoveHealImprove:
						case BuffData.BuffEffectType.MoveStealImprove:
						case BuffData.BuffEffectType.MoveBleedImprove:
						case BuffData.BuffEffectType.MoveSubmissionDamage:
						case BuffData.BuffEffectType.MoveSubmissionTurn:
						case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
							if (data.Type == BuffData.BuffType.Buff) {
								return true;
							}
							break;
						case BuffData.BuffEffectType.MoveEffectImprove:
							if (data.Type == BuffData.BuffType.Buff && data.Gem != GemType.Rainbow) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Move_Charge:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.StartCharge:
							if (data.Type == BuffData.BuffType.Buff) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Gem_Modifier:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.MoveStealGemImprove:
							return true;
						case BuffData.BuffEffectType.GemEffectImprove:
							switch (data.ModGemType) {
								case GemModifier.Strike:
								case GemModifier.Block:
								case GemModifier.Heal:
								case GemModifier.Multiplier:
									return true;
								default: break;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Gem_Defense:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.GemDamage:
						case BuffData.BuffEffectType.MoveEffectImprove:
						case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
							if (data.Type == BuffData.BuffType.Debuff && data.Gem != GemType.Rainbow) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    			case FilterType.Gem_Damage:
    				switch (data.Effect) {
						case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
						case BuffData.BuffEffectType.GemDamage:
							if (data.Type == BuffData.BuffType.Buff && data.Gem != GemType.Rainbow) {
								return true;
							} else if (data.Type == BuffData.BuffType.Buff && data.ModGemType != GemModifier.None) {
								return true;
							}
							break;
						default: break;
					}
    				break;
    		}
    	}
    	
    	return false;
    }
    
    /// <summary>
    /// Chooses the grayscale material for preview tiles and the regular one otherwise; data that is
    /// not TrainerTileData is ignored.
    /// </summary>
    void TrainerTileDataPopulateCallback(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go) {
		TrainerTileController trainerTileController = go.GetComponent<TrainerTileController>();
		if (trainerTileController != null && data != null) {
			var tileData = data as TrainerTileData;
			if (tileData != null) {
				if (tileData.bPreview == true) {
					trainerTileController.Populate(data as TrainerTileData, mMatGrayscale);
				} else {
					trainerTileController.Populate(data as TrainerTileData, mMatRegular);
				}
			}
		}
	}
	
	/// <summary>
	/// A Set trainer already training the hub's current superstar goes straight to confirmation.
	/// Otherwise Set and NoBuff tiles show a warning unless the player disabled it, and the popup's
	/// confirm or cancel then continues the flow.
	/// </summary>
	void OnClickTrainerTile(TrainerTileData tileData) {
		if (selectedTile != null) {
			return;
		}
		
		selectedTile = tileData;

		if (tileData.state == TrainerData.TrainerState.Set) {
			RosterSuperstarHubController ssHubCtrl = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
        	if (ssHubCtrl != null && tileData.target_ss != null && tileData.target_ss.Form.ID == ssHubCtrl.CURRENT_WRESTLER.Form.ID) {
        		ConfirmSelectTrainer();
	            return;
        	}

			if (PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerInTrain] == false) {
				SimplePopupController popup = Singleton<SimplePopupController>.Instance;
				popup.ShowWarning(LORNETIALocalization.Get("!!TRAINER_WARNING_IN_TRAIN"),
					LORNETIALocalization.Get("!!TRAINER_WARNING_IN_TRAIN_DESC"),
					ConfirmSelectTrainer,
					CancelSelectTrainer,
					ToggleDisableWarningSelectTrainer);
				
				return;
			}
		} else {
			if (tileData.state == TrainerData.TrainerState.NoBuff) {
				if (PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerNoBuff] == false) {
					SimplePopupController popup = Singleton<SimplePopupController>.Instance;
					popup.ShowWarning(LORNETIALocalization.Get("!!TRAINER_WARNING_IN_TRAIN"),
						LORNETIALocalization.Get("!!TRAINER_WARNING_IN_TRAIN_DESC"),
						ConfirmSelectTrainer,
						CancelSelectTrainer,
						ToggleDisableWarningSelectNoBuffTrainer);
					
					return;
				}
			}
		}

		ConfirmSelectTrainer();
	}
	
	/// <summary>
	/// Builds an active, non-limited gacha status for the tile's loot ID and redirects there,
	/// playing the outro tween only on success; selectedTile is only checked here, never set.
	/// </summary>
	void OnClickGetInLoot(TrainerTileData tileData) {
		if (selectedTile != null) {
			return;
		}
		
		string gachaID = tileData.LootID;
		if (String.IsNullOrEmpty(gachaID) == false) {
			GachaEventData data = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData(gachaID);
			
			if (data != null) {
				GachaEventStatus status = new GachaEventStatus();
				status.Event = data;
				status.Active = true;
				status.LimitedTimeGacha = false;
				
				Redirect redirect = new RedirectToGacha(gachaID, status);
				redirect.Go((bool isSuccess) => {
					if (isSuccess == true) {
						if (OutroTween != null) {
							OutroTween.Play();
						}
					}
				});
			}
		}
    }
	
	/// <summary>
	/// When the tile already has a target superstar and the active-contract warning is enabled,
	/// shows a popup naming the slot's wrestler as &lt;ss1&gt; and the current target as
	/// &lt;ss2&gt;; PerformSelectTrainer then runs only on confirm.
	/// </summary>
	void ConfirmSelectTrainer() {
		bool bExecute = true;
		
		string ss_id = selectedTile.target_ss == null ? null : selectedTile.target_ss.Form.ID;
		if (PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerActiveContract] == false && !String.IsNullOrEmpty(ss_id)) {
			SimplePopupController popup = Singleton<SimplePopupController>.Instance;
			
			string strDetails = LORNETIALocalization.Get("!!TRAINER_ACTIVE_CONTRACT_DESC");
			strDetails = strDetails.Replace("<ss1>", LORNETIALocalization.Get(trainerTile.trainerCtrl.wrestler.Form.Name));
			strDetails = strDetails.Replace("<ss2>", LORNETIALocalization.Get(selectedTile.target_ss.Form.Name));
			
			popup.ShowWarning(LORNETIALocalization.Get("!!TRAINER_ACTIVE_CONTRACT_TITLE"),
				strDetails,
				PerformSelectTrainer,
				CancelSelectTrainer,
				ToggleDisableWarningActiveTrainerContract);
				
			bExecute = false;
		}
		
		if (bExecute) {
			PerformSelectTrainer();
		}
	}
	
	/// <summary>
	/// Hands the chosen wrestler to the slot tile and leaves the popup, then clears the selection
	/// so later clicks are accepted again.
	/// </summary>
	void PerformSelectTrainer() {
		trainerTile.OnTrainerSelected(selectedTile.wrestler);
		Back();
		
		selectedTile = null;
	}
	
	void CancelSelectTrainer() {
		selectedTile = null;
	}

	/// <summary>
	/// mFilterInTransition blocks filter and order clicks until ScrollerHideTweenCallback clears
	/// it. The dropdown closes, the new filter is applied at once, and the list is rebuilt again
	/// when the hide tween ends.
	/// </summary>
	public void OnClickSortType(int _index) {
		if (mFilterInTransition) {
			return;
		}
		mFilterInTransition = true;

		SortDropdown_Hide.PlayWithCallback(OnClickSortCloseCallback, true);
		
		mFilterType = (FilterType)_index;

		RefreshFilter();

		FilterRefresh_Hide.PlayWithCallback(ScrollerHideTweenCallback, true);
	}

	public void OnAudioPlay() {
		audioSortButton.Play();
	}

	/// <summary>
	/// Toggles the dropdown; mSortInTransition is set after starting the tween and cleared by the
	/// open or close callback, which also records the new open state.
	/// </summary>
	public void OnClickFilterDropdownOpen() {
		if (mSortInTransition) {
			return;
		}
		
		if (mSortDropDown_Open) {
			SortDropdown_Hide.PlayWithCallback(OnClickSortCloseCallback, true);
		} else {
			SortDropdown_Show.PlayWithCallback(OnClickSortOpenCallback, true);
			RefreshSortButtonsSelected();
		}
		mSortInTransition = true;
	}

	/// <summary>
	/// Highlights only the button whose stored index matches the current filter.
	/// </summary>
	void RefreshSortButtonsSelected() {
		SortTypeTileScript[] children = goSortDropdownRoot.transform.GetComponentsInChildren<SortTypeTileScript>();
		foreach (SortTypeTileScript child in children) {
			child.SetSelected(child.ButtonIndex == (int)mFilterType);
		}
	}

	void OnClickSortOpenCallback() {
		mSortInTransition = false;
		mSortDropDown_Open = true;
	}

	void OnClickSortCloseCallback() {
		mSortInTransition = false;
		mSortDropDown_Open = false;
	}
	
	/// <summary>
	/// These three callbacks save the player's choice to stop showing a warning, indexed by warning
	/// type.
	/// </summary>
	void ToggleDisableWarningSelectTrainer(bool isToggledOn) {
		PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerInTrain] = isToggledOn;
	}
	
	void ToggleDisableWarningSelectNoBuffTrainer(bool isToggledOn) {
		PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerNoBuff] = isToggledOn;
	}
	
	void ToggleDisableWarningActiveTrainerContract(bool isToggledOn) {
		PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)SimplePopupController.eWarningType.TrainerActiveContract] = isToggledOn;
	}
	
	public void OnClickFilter() {
		if (mFilterInTransition) {
			return;
		}
		mFilterInTransition = true;

		// Cycles through the filters, for example Gem_Damage (7) plus one reaches Count (8) and
		// wraps to All.
		mFilterType = mFilterType + 1;
		if (mFilterType >= FilterType.Count) {
			mFilterType = FilterType.All;
		}

		RefreshFilter();
		FilterRefresh_Hide.PlayWithCallback(ScrollerHideTweenCallback, true);
	}

	public void OnClickOrder() {
		if (mFilterInTransition) {
			return;
		}
		mFilterInTransition = true;

		// Flips the talent order used by the comparer in RefreshTrainerList.
		mReverseSort = !mReverseSort;

		RefreshFilter();
		FilterRefresh_Hide.PlayWithCallback(ScrollerHideTweenCallback, true);
	}

	/// <summary>
	/// Runs once the list has hidden: clears the click lock, rebuilds the list, returns the
	/// scroller to the top and plays the show tween.
	/// </summary>
	void ScrollerHideTweenCallback() {
		mFilterInTransition = false;

		RefreshTrainerList();
		trainerScrollerController.Reset();
		trainerScrollerController.SetScrollerPos(0);
		
		FilterRefresh_Show.PlayWithCallback(ScrollerShowTweenCallback, true);
	}

	void ScrollerShowTweenCallback() {
		
	}
}
