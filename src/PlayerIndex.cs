/// <summary>
/// Index of a player in WPGame.Players: 0 is the player, 1 the opponent.
/// </summary>
public enum PlayerIndex
{
    Player1 = 0,
    Player2 = 1
}
