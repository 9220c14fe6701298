using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// A passive move: an ability whose trigger script comes from the passive table and which fires
/// by itself at its battle phase.
/// </summary>
public class PassiveAbilityData : AbilityData
{
    public AbilityBattlePhase BattlePhase { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        base.Populate(dict);
        string phase = TFUtils.LoadString(dict, "BattlePhase", "None");
        BattlePhase = Enum.IsDefined(typeof(AbilityBattlePhase), phase) ? (AbilityBattlePhase)Enum.Parse(typeof(AbilityBattlePhase), phase) : AbilityBattlePhase.None;
    }

    protected override TriggerScriptData LookupTriggerScript(string triggerScriptId)
    {
        return TriggerScriptLookup.GetTriggerScript(triggerScriptId, true, false);
    }
}
