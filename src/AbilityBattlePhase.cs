/// <summary>
/// Battle phase at which a passive ability fires; the names are also used as resource path parts
/// (AbilityItem).
/// </summary>
public enum AbilityBattlePhase
{
    Invalid = -1,
    None,
    BattleStart,
    TurnStart,
    TurnEnd
}
