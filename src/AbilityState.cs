/*
 * Tracks the battle state of one ability owned by a player: how full its cost meter is, its
 * cooldown, and a cached priority used by the AI. Create or Init must run first, since the other
 * members read Item, Owner and OwnerGroupId. The meter fills through FillAbilityMeter up to the
 * boost-reduced cost. CanBeUsed and Use form a check-then-spend pair. CallScriptFunction applies
 * the ability's damage, extra turns and finisher effects through the WPGame singleton. It then
 * calls a static AbilityTriggerScript method, found by name through reflection, with a dictionary
 * built by BuildParameterDict.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using MisaFen;
using System.Reflection;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class AbilityState
{
	public PlayerType Owner
	{
		get;
		set;
	}

	public string OwnerGroupId
	{
		get;
		private set;
	}
	public AbilityItem Item;
	/// <summary>
	/// Obscured types are anti-cheat wrappers that hold the value in memory-masked form. Use is
	/// blocked until this reaches zero or less.
	/// </summary>
	public ObscuredFloat CurrentCooldown;
	/// <summary>
	/// FillAbilityMeter keeps this between 0 and GetMaxFillAmount. Use subtracts the full cost, so
	/// a full meter drops to 0.
	/// </summary>
	public ObscuredInt CostFilled;

	public int Index
	{
		get;
		set;
	}

	public int Priority
	{
		get;
		private set;
	}

	public int AbilityPriorityOrdinal
	{
		get;
		set;
	}

	/// <summary>
	/// Builds the single argument passed to every reflected script. It holds the six trigger values
	/// worked out by Item, the raw min/max ranges, localized texts, this state, the trigger type
	/// and the secondly flag.
	/// </summary>
	private Dictionary<string, object> BuildParameterDict(ScriptTriggerType triggerType, TriggerScriptData triggerScriptData, Dictionary<string, object> extraParams, string AbilityName = null, string Instructions = null)
	{
		int val1 = Item.GetTriggerVal1(triggerScriptData);
		int val2 = Item.GetTriggerVal2(triggerScriptData);
		int val3 = Item.GetTriggerVal3(triggerScriptData);
		int val4 = Item.GetTriggerVal4(triggerScriptData);
		int val5 = Item.GetTriggerVal5(triggerScriptData);
		int val6 = Item.GetTriggerVal6(triggerScriptData);

		object minVal1 = triggerScriptData.TriggerVal1.MinVal;
		object maxVal1 = triggerScriptData.TriggerVal1.MaxVal;
		object minVal2 = triggerScriptData.TriggerVal2.MinVal;
		object maxVal2 = triggerScriptData.TriggerVal2.MaxVal;
		object minVal3 = triggerScriptData.TriggerVal3.MinVal;
		object maxVal3 = triggerScriptData.TriggerVal3.MaxVal;
		object minVal4 = triggerScriptData.TriggerVal4.MinVal;
		object maxVal4 = triggerScriptData.TriggerVal4.MaxVal;
		object minVal5 = triggerScriptData.TriggerVal5.MinVal;
		object maxVal5 = triggerScriptData.TriggerVal5.MaxVal;
		object minVal6 = triggerScriptData.TriggerVal6.MinVal;
		object maxVal6 = triggerScriptData.TriggerVal6.MaxVal;

		Dictionary<string, object> dict;
		dict = new Dictionary<string, object>
		{
			{ "val1", val1 },
			{ "val2", val2 },
			{ "val3", val3 },
			{ "val4", val4 },
			{ "val5", val5 },
			{ "val6", val6 },
			{ "TriggerMinVal1", minVal1 },
			{ "TriggerMaxVal1", maxVal1 },
			{ "TriggerMinVal2", minVal2 },
			{ "TriggerMaxVal2", maxVal2 },
			{ "TriggerMinVal3", minVal3 },
			{ "TriggerMaxVal3", maxVal3 },
			{ "TriggerMinVal4", minVal4 },
			{ "TriggerMaxVal4", maxVal4 },
			{ "TriggerMinVal5", minVal5 },
			{ "TriggerMaxVal5", maxVal5 },
			{ "TriggerMinVal6", minVal6 },
			{ "TriggerMaxVal6", maxVal6 },

			{ "AbilityName", AbilityName == null ? null : LORNETIALocalization.Get(AbilityName) },
			{ "Instructions", Instructions == null ? null : LORNETIALocalization.Get(Instructions) },
			{ "AbilityState", this },
			{ "TriggerType", triggerType },
			{ "Secondly", triggerScriptData.SecondlyEffect }
		};

		if (extraParams != null)
		{
			foreach (string key in extraParams.Keys)
			{
				// Indexer assignment rather than Add, so an extra key such as "val1" replaces the
				// computed value instead of throwing on a duplicate.
				dict[key] = extraParams[key];
			}
		}
		return dict;
	}

	/// <summary>
	/// The cost after the owner's boosts are applied. This is also the capacity of the meter.
	/// </summary>
	public int GetLinkBasedCost()
	{
		return BoostController.Instance.ApplyAbilityCostReduce(Owner, OwnerGroupId, Item.Cost1);
	}

	/// <summary>
	/// Builds instructions from the buffs now active for the owner, then runs the item's own
	/// trigger data under its own name.
	/// </summary>
	public void CallScriptFunction(ScriptTriggerType triggerType, Dictionary<string, object> extraParams = null)
	{
		string instructions = String.Empty;
		IEnumerable<BuffData> relevantBuffs = BoostController.Instance.GetCurrentBuffsInBattle((int)Owner, OwnerGroupId);
		instructions = Item.GetParsedInstructions15(relevantBuffs);
		CallScriptFunction(triggerType, Item.Form.triggerScriptData, extraParams, Item.Form.Name, instructions);
	}

	public void CallScriptFunction(ScriptTriggerType triggerType, TriggerScriptData triggerScriptData, Dictionary<string, object> extraParams = null, string AbilityName = null, string Instructions = null)
	{
		// Set before damage and the script run so both can read the acting ability from WPGame.
		// Unlike CanBeUsed, this method leaves it set afterwards.
		Singleton<WPGame>.Instance.currentAbilityState = this;

		if (Item != null) {
			int damage = Item.CalcDamage (triggerScriptData);
			// Zero or negative computed damage skips ApplyDamage entirely.
			if (damage > 0) {
				PlayerState target = Singleton<WPGame>.Instance.currentAbilityTarget;
				int damageToApply = Singleton<WPGame> .Instance.ApplyDamage (target, damage, triggerScriptData.SecondlyEffect, false, true, false, Item.Form.CType, Item.Type);
			}
			if(Item.Form.ExtraTurn){
				Singleton<WPGame>.Instance.IncrementExtraTurnCount (1);
			}
			// An automatic pin ends the match as a finisher. With the pin meter it forces a pin on
			// the target; otherwise it deals damage equal to the target's current HP.
			if (Item.Form.AutomaticPin) {
				Singleton<WPGame>.Instance.outcomeTrigger = WPGame.OutcomeTrigger.finisher;
				if (Singleton<WPGame>.Instance.IsUsingPinMeter ()) {
					PlayerState target = Singleton<WPGame>.Instance.currentAbilityTarget;
					PinMeter.Instance.ForcePin (target.Type.IntValue);
				} else {
					PlayerState target = Singleton<WPGame>.Instance.currentAbilityTarget;
					Singleton<WPGame> .Instance.ApplyDamage (target, (int)target.HP, false, true, false, false, GemType.None, AbilityType.None);
				}
			}
		}

		// GetMethod finds only a public method with exactly this name. If none exists, no script
		// runs and the destroy-block counter is not touched.
		MethodInfo mi = typeof(AbilityTriggerScript).GetMethod(triggerScriptData.TriggerScript);
		if (mi != null)
		{
			// Called to increment the destruction count. Will be decremented in DecrementDestroyBlockCountCoroutine
			PZGame.Instance.IncrementDestroyBlockCount();
			Dictionary<string, object> dict = BuildParameterDict(triggerType, triggerScriptData, extraParams, AbilityName, Instructions);
			// The script is static, so the target is null and the dictionary is the only argument.
			mi.Invoke(null, new object[] { dict });
			PZGame.Instance.StartCoroutine(DecrementDestroyBlockCountCoroutine());
        }
	}
	IEnumerator DecrementDestroyBlockCountCoroutine()
	{
		// Wait an extra frame since there's one frame of delay between Destroy and Destroyed
		yield return null;
		yield return null;
		PZGame.Instance.DecrementDestroyBlockCount();
	}

	/// <summary>
	/// An ability with no meter cost (Cost1 of zero or less) starts on its full cooldown. A metered
	/// ability is instead gated by its meter.
	/// </summary>
	public static AbilityState Create(PlayerType player, string charGroupId, AbilityItem item, bool isConsumable, Func<GemType, int> getAbilityLevelBonusCallback = null)
	{
		AbilityState state = new AbilityState();
		state.Init(player, charGroupId, item, isConsumable);

		if(item.Cost1 <= 0)
		{
			state.CurrentCooldown = item.CoolDown;
		}

		item.SetAbilityLevelBonusCallback(getAbilityLevelBonusCallback);

		return state;
	}

	public void Init(PlayerType player, string charGroupId, AbilityItem item, bool isConsumable = false)
	{
		Owner = player;
		OwnerGroupId = charGroupId;
		Item = item;
		CostFilled = 0;

		// Consumables skip the starting fill. Extra MP beyond the cost is lost to clamping; for
		// example, a cost of 10 with 15 extra MP gives CostFilled 10.
		if(item != null && item.Form != null && !isConsumable)
		{
			int extraMP = BoostController.Instance.GetExtraMP(Owner, OwnerGroupId, Item.Form.CType);
			FillAbilityMeter(extraMP);
		}
	}

	/// <summary>
	/// Repeats Init's starting fill, but with no null or consumable checks on Item and Form.
	/// </summary>
	public void Reset()
	{
		CostFilled = 0;
		int extraMP = BoostController.Instance.GetExtraMP(Owner, OwnerGroupId, Item.Form.CType);
		FillAbilityMeter(extraMP);
	}

	/// <summary>
	/// Recomputed from 0 on every call. A lethal finisher scores 30,000,000 plus damage plus any
	/// script bonus. A non-lethal finisher returns with 0 while any other non-finisher ability is
	/// usable.
	/// </summary>
	public void CacheAIAbilityPriority()
	{
		Priority = 0;

		if (Item != null &&
			Item.Form != null &&
			Item.Form.triggerScriptData != null)
		{
			// Prefer to use finishers when the foe is close to being eliminated.
			if (Item.Form.AutomaticPin)
			{
				// First check if the finisher would take the opponent below 0 HP.
				PlayerState foe = Singleton<WPGame>.Instance.Players[Owner.IntValue != 0 ? 0 : 1];
				// The foe is player 1 when the owner is 0, otherwise player 0. For example, foe HP
				// 40 and damage 50 gives -10, which counts as lethal.
				if (foe.HP - Item.Damage <= 0)
				{
					// If so, prioritize this above all other abilities.
					Priority += 30000000;
				}
				else
				{
					// Otherwise, only prioritize this finisher if all remaining abilities cannot be used.
					PlayerState player = Singleton<WPGame>.Instance.Players[Owner.IntValue];
					for (var i = 0; i < player.AbilitySet.Count; i++)
					{
						var abilityState = player.AbilitySet[i];
						if (abilityState != this &&
							!abilityState.Item.Form.AutomaticPin &&
							abilityState.CanBeUsed())
						{
							return;
						}
					}
				}
			}

			Priority += Item.Damage;

			// For a trigger script named X, this looks up CalcPriorityForX; a missing method adds
			// nothing.
			string methodName = "CalcPriorityFor" + Item.Form.triggerScriptData.TriggerScript;
			MethodInfo mi = typeof(AbilityTriggerScriptPriorities).GetMethod(methodName);
			if (mi != null)
			{
				Dictionary<string, object> dict = BuildParameterDict(ScriptTriggerType.Ability, Item.Form.triggerScriptData, null, Item.Form.Name, Item.Form.triggerScriptData.Instructions);
				object result = mi.Invoke(null, new object[] { dict });

				// If the result is a priority, add it to the base priority value.
				if (result != null && result.GetType() == typeof(int))
				{
					Priority += (int)result;
				}
			}
		}
	}

	// the max this CostFilled can be filled by when a match is found (read-only)
	public int GetMaxFillAmount()
	{
		return GetLinkBasedCost();
	}

	public void FillAbilityMeter(int fillAmount)
	{
		CostFilled = CostFilled + fillAmount;
		CostFilled = ClampCostFilled(CostFilled);
	}

	/// <summary>
	/// With a maximum of 10, an input of 13 becomes 10 and -2 becomes 0.
	/// </summary>
	public int ClampCostFilled(int costFilled)
	{
		// make sure costFilled is between 0 and GetMaxFillAmount()
		if (costFilled > GetMaxFillAmount()) costFilled = GetMaxFillAmount();
		else if (costFilled < 0) costFilled = 0;

		return costFilled;
	}

	/// <summary>
	/// This is zero when the meter is full.
	/// </summary>
	public int CalcRemainingFillAmount()
	{
		return GetMaxFillAmount() - CostFilled;
	}

	public bool CanBeUsed()
	{
		// Consumables can always be used.
		if ((bool)Item.isConsumable)
		{
			return true;
		}

		if (CurrentCooldown <= 0 && (int)CostFilled >= GetMaxFillAmount())
		{
			// Do additional checks for CanUse triggers before considering this to be used at any time.
			if (Item.Form.triggerScriptData != null && !string.IsNullOrEmpty(Item.Form.triggerScriptData.TriggerScript))
			{
				string methodName = "CanUse" + Item.Form.triggerScriptData.TriggerScript;
				MethodInfo mi = typeof(AbilityTriggerScript).GetMethod(methodName);
				if (mi != null)
				{
					// The previous state is saved and restored, so this check does not change
					// which ability WPGame treats as acting.
					AbilityState prevState = Singleton<WPGame>.Instance.currentAbilityState;
					Singleton<WPGame>.Instance.currentAbilityState = this;

					Dictionary<string, object> dict = BuildParameterDict(ScriptTriggerType.Ability, Item.Form.triggerScriptData, null, Item.Form.Name, Item.Form.triggerScriptData.Instructions);
					object result = mi.Invoke(null, new object[] { dict });

					Singleton<WPGame>.Instance.currentAbilityState = prevState;

					// A null or non-bool result falls through to true, so a CanUse script can only
					// veto by returning false.
					if (result != null && result.GetType() == typeof(bool))
					{
						return (bool)result;
					}
				}
			}

			return true;
		}
		
		return false;
	}

	public void Use()
	{
		if (CanBeUsed())
		{
			// Subtracting rather than zeroing keeps the difference; a filled meter equal to the
			// cost lands on 0.
			CostFilled = (CostFilled - GetMaxFillAmount());

			CurrentCooldown = Item.CoolDown;

			if (Item.Form.FreezePinMeter)
			{
				PinMeter.Instance.FreezeForAbilityUsage();
			}
		}
	}

	public void DecrementCooldown()
	{
		if (CurrentCooldown > 0)
		{
			// Counts down by one per call and stops once it is zero or less.
			CurrentCooldown--;
		}
	}

	public bool IsFinisher()
	{
		// Type is a flag set, so an item may also be submission or defensive.
		return (Item.Type & AbilityType.Finisher) > 0;
	}

	/// <summary>
	/// Compares the boost-adjusted damage against the current target's HP. It returns true only for
	/// a finisher; for example, 30 damage against 30 HP qualifies.
	/// </summary>
	public bool ShouldEliminateTargetWithFinisher()
	{
		// Check for finishers that are guaranteed to eliminate the target.
		int damage = Item.CalcDamage(Item.Form.triggerScriptData);
		PlayerState target = Singleton<WPGame>.Instance.currentAbilityTarget;
		damage = Singleton<WPGame>.Instance.GetBoostAdjustedDamage(target,
			damage, Item.Form.triggerScriptData.SecondlyEffect, false, true, false, Item.Form.CType, Item.Type);

		if (IsFinisher() && damage >= target.HP)
		{
			return true;
		}

		return false;
	}

	public bool IsSubmission()
	{
		return (Item.Type & AbilityType.Submission) > 0;
	}

	public bool IsDefensive()
	{
		return (Item.Type & AbilityType.Defensive) > 0;
	}
}
