/*
 * Plays the ability "stamp" effect in the battle HUD. The entry overloads pick target objects (a
 * player's ability icons, the pin meter handle, the pin count display, or grid cells) and wrap
 * each in a StampInfo. The core coroutine launches one flying VFX per target; iTween calls
 * SpawnStamp2 when each flight ends, which swaps the flyer for a stamp and records it in a list
 * for that run. The coroutine waits until every target is stamped, fires any stored callback, and
 * then clears stamps that have no grid cell. Grid-cell stamps stay in stampedLists until
 * DestroyStampsOnBoard removes them block by block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BattleHudAbilityEffectsController : Singleton<BattleHudAbilityEffectsController>
{
	/// <summary>
	/// Used as the duration of every flight tween and of the scale tween.
	/// </summary>
	public float MinimumFlyTime = 0.2f;
	/// <summary>
	/// Seconds waited after launching each flyer before the next, so targets are stamped one after
	/// another.
	/// </summary>
	public float FlyInterval = 0.2f;
	/// <summary>
	/// Pause after the last stamp lands, before the callback runs and stamps are cleared.
	/// </summary>
	public float DestroyDelayAfterStamp = 0.5f;

	/// <summary>
	/// Flyers tween to this scale and stamps spawn at it; z always stays 1.
	/// </summary>
	public float TargetScale = 0.67f;

	/// <summary>
	/// When set, both entry overloads yield once and return, so no callback is stored or invoked.
	/// </summary>
	public bool DisableStampEffect;

	public PZGameGemModifierIcon GemIcon;

	public GameObject ConsumableTileDestroyVFX;

	public UITweenController StampEffectStartShow;
	public UITweenController StampEffectStartHide;
	public GameObject StampEffectFlyPrefab;
	public GameObject StampEffectStampPrefab;

	public AbilityData AbilitySelected;
	public GameObject ConsumableDupTile;
	public AudioClip DestroySound;
	public AudioClip BurstSound;

	/// <summary>
	/// Set only by the dictionary overload, invoked once after every stamp lands, then cleared; the
	/// param is that overload's values dictionary.
	/// </summary>
	Action<object> mAbilityEffectDoneCallback;
	object mAbilityEffectDoneCallbackParam;

	/// <summary>
	/// Holds each run's stamped list, added once on its first stamp; a list is dropped once it
	/// becomes empty.
	/// </summary>
	List<List<StampInfo>> stampedLists = new List<List<StampInfo>>();


	/// <summary>
	/// The counter advances for every ability, not only matches, so icon indices follow positions
	/// in AbilitySet. With a charge of 0 every ability of the colour qualifies, with a positive
	/// charge only those not yet full, and with a negative charge only those holding some charge.
	/// For example, with [Red, Blue, Red], colour Red, a positive charge and the second Red full,
	/// only icon 0 is returned.
	/// </summary>
	public List<GameObject> GetAbilityTargets(MisaFen.PlayerType targetPlayer, GemType color, int abilityChargeAmount = 0)
	{
		List<GameObject> targets = new List<GameObject>();
		PlayerState targetPlayerState = Singleton<WPGame>.Instance.Players[(int)targetPlayer];
		HeroPortraitScript portrait = Singleton<BattleHudController>.Instance.GetHeroPortrait((int)targetPlayerState.allPlayersIndex);
		int abilityCounter = 0;
		foreach (AbilityState ability in targetPlayerState.AbilitySet)
		{
			if (ability.Item.Form.CType == color)
			{
				if (abilityChargeAmount == 0 || (abilityChargeAmount > 0 && ability.CostFilled < ability.GetMaxFillAmount()) || (abilityChargeAmount < 0 && ability.CostFilled > 0))
				{
					if (portrait != null && abilityCounter < portrait.abilityIcons.Length && portrait.abilityIcons[abilityCounter] != null)
					{
						targets.Add(portrait.abilityIcons[abilityCounter].gameObject);
					}
				}
			}
			++abilityCounter;
		}

		return targets;
	}
    
	List<GameObject> GetPinMeterTargets()
	{
		List<GameObject> targets = new List<GameObject>();
		// Takes the first Scrollbar found under the pin meter; its handle is the single target.
		Scrollbar verticalScrollbar = PinMeter.Instance.GetComponentInChildren<Scrollbar>();

		targets.Add(verticalScrollbar.handleRect.gameObject);
		
		return targets;
	}

	List<GameObject> GetPinCountTargets()
	{
		List<GameObject> targets = new List<GameObject>();

		targets.Add(BattleHudController.Instance.pinnedDamageModifierParent.gameObject);
		
		return targets;
	}

	void Awake()
	{
		// Each prefab reference is replaced by FixPrefab's result, and the 'as' cast yields null
		// if that result is not a GameObject.
		ConsumableTileDestroyVFX = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(ConsumableTileDestroyVFX) as GameObject;
		StampEffectFlyPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(StampEffectFlyPrefab) as GameObject;
		StampEffectStampPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(StampEffectStampPrefab) as GameObject;
	}

	/// <summary>
	/// For the Ability target, values must hold "TriggerMinVal2" as a boxed GemType, or the
	/// unboxing cast throws. The opponent's icons are targeted only when the selected ability's
	/// trigger script is the DepleteAbility name.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(Dictionary<String, object> values, Action<object> callback = null, StampTargetEnum target = StampTargetEnum.Ability, int abilityChargeAmount = 0)
	{
		if (DisableStampEffect)
			yield return null;
		else
		{
			mAbilityEffectDoneCallback = callback;
			mAbilityEffectDoneCallbackParam = values;
			
			var playerType = MisaFen.PlayerType.User;
			if (Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form.TriggerScript == E4SAbilityButtons.TriggerTypeEnum.DepleteAbility.ToString())
			{
				playerType = MisaFen.PlayerType.Opponent;
			}

			List<GameObject> targets = null;
			if (target == StampTargetEnum.PinMeter)
			{
				targets = GetPinMeterTargets();
			}
			else if (target == StampTargetEnum.Ability)
			{
				GemType color = (GemType)values["TriggerMinVal2"];
				targets = GetAbilityTargets(playerType, color, abilityChargeAmount);
			}
			else if (target == StampTargetEnum.PinCount)
			{
				targets = GetPinCountTargets();
			}

			List<StampInfo> stampList = new List<StampInfo>();
			foreach (var obj in targets)
			{
				StampInfo info = new StampInfo();
				info.stampTarget = obj;
				stampList.Add(info);
			}
			
			yield return StartCoroutine(StampEffectSequenceCo(stampList));
		}
	}

	/// <summary>
	/// In shuffle mode a single stamp is placed at the average cell position with no gc, so it is
	/// cleared after the sequence. Otherwise each cell keeps its gc, so its stamp survives until
	/// DestroyStampsOnBoard.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(List<PZGameGridCell> targets, bool forceDestroy = false, bool forceDisable = false, bool isShuffle = false)
	{
		if (DisableStampEffect || forceDisable)
			yield return null;
		else
		{
			List<StampInfo> stampList = new List<StampInfo>();
			if (isShuffle)
			{
				StampInfo info = new StampInfo();
				info.stampPos = GetShuffleCenterPoint(targets);
				stampList.Add(info);
			}
			else
			{
				foreach (PZGameGridCell cell in targets)
				{
					StampInfo info = new StampInfo();
					info.gc = cell;
					info.stampTarget = cell.gameObject;
					stampList.Add(info);
				}
			}

			yield return StartCoroutine(StampEffectSequenceCo(stampList, forceDestroy));
		}
	}

	/// <summary>
	/// The selected ability's form sets the icon sprite on the HUD, on each flyer and on each
	/// stamp, so SelectedAbility must stay set for the whole run.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(List<StampInfo> stampList, bool forceDestroy = false)
	{
		var stampedList = new List<StampInfo>();

		Transform spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;

		GemIcon.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);

		DestroyDupTile();

		StampEffectStartShow.Play();

		// Gives the show tween 0.75 seconds before the hide tween starts.
		yield return new WaitForSeconds(0.75f);

		StampEffectStartHide.Play();

		LORNETIASoundPlayer.Instance.PlayOneShot(BurstSound);

		var flyTime = MinimumFlyTime;

		// spawn animation of VFX flying towards the targets
		for (int i = 0; i < stampList.Count; ++i)
		{
			GameObject target = stampList[i].stampTarget;
			GameObject flyTile = Singleton<ParticleCanvasController>.Instance.SpawnVFX(StampEffectFlyPrefab, spawnPoint);
			stampList[i].flyObj = flyTile;
			PZGameGemModifierIcon tileIcon = flyTile.GetComponentInChildren<PZGameGemModifierIcon>(true);

			if (tileIcon != null)
			{
				tileIcon.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);
			}

			Vector3 start = flyTile.transform.position;

			// Entries without a target object, such as the shuffle centre, fly to stampPos
			// instead.
			Vector3 end = target != null ? (target.transform.position) : (stampList[i].stampPos);

			if (flyTile != null)
			{
				Vector3[] movePath = new Vector3[3];
			
				movePath[0] = start;

				// The middle waypoint sits halfway on y and z but only 30% of the way on x, which
				// bends the path. From (0,0) to (10,10) the path runs through (3,5).
				movePath[1] = Vector3.Lerp(start, end, 0.5f);
				movePath[1].x = Mathf.Lerp(start.x, end.x, 0.3f);

				movePath[2] = end;

				Hashtable flyParams = new Hashtable();
				flyParams.Add("path", movePath);
				flyParams.Add("time", flyTime);
				flyParams.Add("easeType", iTween.EaseType.linear);

				// On completion iTween sends SpawnStamp2 to this component's GameObject, passing
				// the StampInfo and this run's list.
				flyParams.Add("oncomplete", "SpawnStamp2");
				Hashtable arg = new Hashtable();
				arg.Add("stampInfo", stampList[i]);
				arg.Add("stampedList", stampedList);
				flyParams.Add("oncompleteparams", arg);
				flyParams.Add("oncompletetarget", gameObject);

				Vector3 iTweenStampScale = new Vector3(this.TargetScale, this.TargetScale, 1f);

				iTween.MoveTo(flyTile, flyParams);
				iTween.ScaleTo(flyTile, iTweenStampScale, flyTime);
			}
			
			yield return new WaitForSeconds(FlyInterval);
		}

		// Polls each frame until every flight has added its entry to this run's local list.
		while (stampedList.Count != stampList.Count)
			yield return null;

		yield return new WaitForSeconds(DestroyDelayAfterStamp);
		
		// Only the dictionary overload stores a callback; clearing it keeps a later grid-cell run
		// from firing it again.
		if (mAbilityEffectDoneCallback != null)
		{
			mAbilityEffectDoneCallback (mAbilityEffectDoneCallbackParam);
			mAbilityEffectDoneCallback = null;
			mAbilityEffectDoneCallbackParam = null;
		}

		// This walks every list in stampedLists, so stamps without a gc from earlier runs are
		// cleared too, or all stamps when forceDestroy is set.
		DestroyNonPuzzleStamps(forceDestroy);
	}

	// serving as the OnComplete in order to line up the stamp spawning with the fly animation
	void SpawnStamp2(Hashtable parameters)
	{
		StampInfo info = parameters["stampInfo"] as StampInfo;
		List<StampInfo> list = parameters["stampedList"] as List<StampInfo>;
		SpawnStamp(info, list);
	}

	/// <summary>
	/// The stamp spawns where the flyer ended, then the flyer is destroyed. The first stamp of a
	/// run registers its list in stampedLists.
	/// </summary>
	void SpawnStamp(StampInfo info, List<StampInfo> stampedList)
	{
		Transform spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
		Vector3 stampPos = info.flyObj.transform.position;
		Destroy(info.flyObj);
		GameObject stampVFX = Singleton<ParticleCanvasController>.Instance.SpawnVFX(StampEffectStampPrefab, spawnPoint);
		
		stampVFX.transform.position = stampPos;

		stampVFX.transform.localScale = new Vector3(TargetScale, TargetScale, 1f);

		info.stampObj = stampVFX;

		PZGameGemModifierIcon stampVFXImage = stampVFX.GetComponentInChildren<PZGameGemModifierIcon>(true);

		if (stampVFXImage != null)
		{
			stampVFXImage.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);
		}

		stampedList.Add(info);

		if (!stampedLists.Contains(stampedList))
		{
			stampedLists.Add(stampedList);
		}
	}

	/// <summary>
	/// Removes and destroys only the first stamp whose gc matches the block's cell, and drops its
	/// list if it is left empty. Setting i to the count ends the outer loop. A null block does
	/// nothing.
	/// </summary>
	public void DestroyStampsOnBoard(PZGameBlock block = null)
	{
		StampInfo destroyInfo = null;

		if (block != null)
		{
			for (int i = 0; i < stampedLists.Count; ++i)
			{
				var list = stampedLists[i];
				for (int j = 0; j < list.Count; ++j)
				{
					if (list[j].gc == block.gridCell)
					{
						destroyInfo = list[j];
						list.RemoveAt(j);

						if (list.Count <= 0)
						{
							stampedLists.Remove(list);
						}
						i = stampedLists.Count;
						break;
					}
				}
			}
		}

		if (destroyInfo != null)
		{
			Destroy(destroyInfo.stampObj);
			destroyInfo = null;
		}
	}

	void DestroyNonPuzzleStamps(bool forceDestroyAll = false)
	{
		// Iterating backwards keeps RemoveAt from skipping the entry that slides into the removed
		// slot.
		for (int i = stampedLists.Count - 1; i >= 0; --i)
		{
			var list = stampedLists[i];
			for (int j = list.Count - 1; j >= 0; --j)
			{
				bool destroy = false;
				if (forceDestroyAll)
				{
					destroy = true;
				}
				else if (list[j].gc == null)
				{
					destroy = true;
				}

				if (destroy)
				{
					Destroy(list[j].stampObj);
					list.RemoveAt(j);
				}
			}

			if (list.Count <= 0)
			{
				stampedLists.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Returns the plain average of the cells' world positions.
	/// </summary>
	Vector3 GetShuffleCenterPoint(List<PZGameGridCell> targets)
	{
		Vector3 center = Vector3.zero;

		foreach (PZGameGridCell cell in targets)
		{
			center += cell.transform.position;
		}

		center /= targets.Count;

		return center;
	}

	public void SpawnDestroyConsumableFX()
	{
		Transform spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
		Singleton<ParticleCanvasController>.Instance.SpawnVFX(ConsumableTileDestroyVFX, spawnPoint);

		LORNETIASoundPlayer.Instance.PlayOneShot(DestroySound);
	}

	/// <summary>
	/// Called at the start of every stamp sequence; it plays the consumable destroy VFX and sound
	/// only when a duplicate tile exists.
	/// </summary>
	public void DestroyDupTile()
	{
		if (ConsumableDupTile != null)
		{
			Destroy(ConsumableDupTile);
			Singleton<BattleHudAbilityEffectsController>.Instance.SpawnDestroyConsumableFX();
		}
	}
}
