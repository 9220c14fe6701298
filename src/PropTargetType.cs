/// <summary>
/// What a character prop is shown for (db_CharacterProp "PropTargetType", "None" by default).
/// </summary>
public enum PropTargetType
{
    None,
    Strike,
    Ability,
    FinisherMove
}
