namespace Data
{
    /// <summary>
    /// The logged-in player as the server knows it (Session.ThePlayer).
    /// </summary>
    public class Player
    {
        public Player(string inPlayerId, bool inIsNew)
        {
            playerId = inPlayerId;
            isNew = inIsNew;
        }

        /// <summary>
        /// Server id of the player; chat entries and faction data compare against it.
        /// </summary>
        public string playerId { get; private set; }

        /// <summary>
        /// True when the login created the account.
        /// </summary>
        public bool isNew { get; private set; }
    }
}
