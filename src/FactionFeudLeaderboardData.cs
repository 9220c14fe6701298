/*
 * Holds one leaderboard definition from blueprint data together with its reward tiers. The data
 * manager creates a FactionFeudLeaderboardData with just an ID and gate, then passes each of its
 * rows to AddTier, which builds a FactionFeudLeaderboardTierData. Each tier reads its minimum rank
 * and trophy reward key and turns a semicolon-separated reward string into reward entries through
 * the parent's CreateRewardEntry.
 */
using System.Collections.Generic;

/// <summary>
/// Row in the FF Leaderboard database.
/// Supplementary database designed to reward trophies and season points to the top players.
/// </summary>
public class FactionFeudLeaderboardTierData {

    /// <summary>
    /// The parent is passed in because reward entries are built through its CreateRewardEntry.
    /// </summary>
    public FactionFeudLeaderboardTierData(FactionFeudLeaderboardData parent, Dictionary<string, object> dict) {
        minimumRank = MisaFen.TFUtils.LoadInt(dict, "MinimumRank");
        trophyReward = MisaFen.TFUtils.LoadString(dict, "TrophyReward");

        name = "TROPHY NAME HERE";
        trophyImage = string.Empty;

        string seasonEndRewardString = MisaFen.TFUtils.LoadString(dict, "TierSeasonEndReward");
        seasonEndRewards = GenerateRewards(parent, seasonEndRewardString);

    }

    public int minimumRank { get; private set; }
    public string name { get; private set; }
    public string trophyImage { get; private set; }
    public string trophyReward { get; private set; }
    public RewardEntry[] seasonEndRewards { get; private set; }

    /// <param name="s">
    /// A string where each item in the list is separated by ;
    /// and every item is composed of itemType:itemQuantity
    /// </param>
    private RewardEntry[] GenerateRewards(LoadableData parent, string s) {
        // For "A:50; B" the parts become "A" with count 50 and "B" with the default count of 1; a
        // count that fails to parse becomes 0 through TryParse. The array keeps one slot per part,
        // so a null entry from CreateRewardEntry leaves a null slot.
        string[] rewards = s.Split(';');
        RewardEntry[] output = new RewardEntry[rewards.Length];
        for(int i = 0; i < rewards.Length; i++) {
            string reward = rewards[i].Trim();
            string[] itemAndCount = reward.Split(':');

            int count = 1;
            if(itemAndCount.Length > 1) {
                int.TryParse(itemAndCount[1], out count);
            }

            RewardEntry entry = parent.CreateRewardEntry(itemAndCount[0], count);
            if(entry != null) {
                output[i] = entry;
            }
        }
        return output;
    }
}

public class FactionFeudLeaderboardData : LoadableData {

    public const string IDKey = "LeaderboardID";
    public const string gateKey = "gate";

    private List<FactionFeudLeaderboardTierData> _tiers = new List<FactionFeudLeaderboardTierData>();

    public FactionFeudLeaderboardData(string aID, string aGate) {
        ID = aID;
        gate = aGate;
    }

    public string gate { get; private set; }

    public List<FactionFeudLeaderboardTierData> tiers {
        get { return _tiers; }
    }

    /// <summary>
    /// Does nothing; tiers arrive through AddTier instead.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict) {
        return;
    }

    public void AddTier(Dictionary<string, object> dict) {
        _tiers.Add(new FactionFeudLeaderboardTierData(this, dict));
    }
}
