/// <summary>
/// Ability button types of the battle HUD.
/// </summary>
public class E4SAbilityButtons
{
    /// <summary>
    /// Trigger script names; an ability's TriggerScript string is compared with these names.
    /// </summary>
    public enum TriggerTypeEnum
    {
        DepleteAbility
    }
}
