/// <summary>
/// The move a consumable item performs; its trigger script comes from the consumable table.
/// </summary>
public class ConsumableAbilityData : AbilityData
{
    protected override TriggerScriptData LookupTriggerScript(string triggerScriptId)
    {
        return TriggerScriptLookup.GetTriggerScript(triggerScriptId, false, true);
    }
}
