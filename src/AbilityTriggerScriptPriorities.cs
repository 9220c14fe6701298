/// <summary>
/// AI priority bonuses per ability trigger script. AbilityState looks up a public static
/// "CalcPriorityFor" + TriggerScript method here by reflection and adds its int result; a script
/// without such a method adds nothing. No trigger script in the code has a priority method.
/// </summary>
public static class AbilityTriggerScriptPriorities
{
}
