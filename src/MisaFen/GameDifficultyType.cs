namespace MisaFen
{
    /// <summary>
    /// The player's selected game difficulty (PlayerData.SelectedDifficulty); 0 is the default
    /// difficulty.
    /// </summary>
    public enum GameDifficultyType
    {
        Hard = 1,
        Elite = 2,
    }
}
