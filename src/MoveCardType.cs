/// <summary>
/// How a move card is used: shown only, or managed (selected/equipped) in the roster.
/// </summary>
public enum MoveCardType
{
    DisplayOnly,
    Manage,
}
