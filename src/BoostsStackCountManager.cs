/*
 * Tracks which boost and wrestler pairs the player has already seen, keeping a map from pair key
 * to Unix timestamp that is stored as JSON in PlayerPrefs. Start loads the map. Log rebuilds it
 * from the active boosts and the player's wrestlers and saves it. IsNew compares a boost's start
 * time with the stored timestamp, and HasNew applies it over many boosts. HasNew and Log filter
 * the same way: event type All is skipped unless the duration type is TimeLimited or Trophy, and
 * only Group and Character boosts produce keys.
 */
using MisaFen;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class BoostsStackCountManager : Singleton<BoostsStackCountManager>
{
    private const string BOOSTS_STACK_KEY = "lornetia_boosts_stack";

    /// <summary>
    /// Keyed by GenerateBoostKey; the value is the server Unix timestamp of the last Log call.
    /// </summary>
    Dictionary<string, uint> seenBoosts = new Dictionary<string, uint>();

    void Start()
    {
        string result = PlayerPrefs.GetString(BOOSTS_STACK_KEY);
        if (!string.IsNullOrEmpty(result))
        {
            var dict = (Dictionary<string, object>)Json.Deserialize(result);
            foreach(var keyValue in dict)
            {
                // JSON numbers come back as generic objects, so each one is converted to uint.
                seenBoosts.Add(keyValue.Key, System.Convert.ToUInt32(keyValue.Value));
            }
        }
    }

    /// <summary>
    /// Checks whether or not we currently have ANY new boosts
    /// </summary>
    public bool HasNew()
    {
        return HasNew(DataManager<BoostDataManager, BoostData>.Instance.GetAllActiveBoosts());
    }


    public bool HasNew(IEnumerable<BoostData> boosts)
    {
        var wrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
        foreach (BoostData boost in boosts)
        {
            // This filter matches the one in Log, so both decide the same way which pairs count.
            if (boost.EventAffectType == Boost_Event_Type.All && boost.DurationType != "TimeLimited" && boost.DurationType != "Trophy")
                continue;

            List<WrestlerItem> wrestlerItems = null;
            if (boost.CharacterType == Boost_Character_Type.Group)
            {
                // A group boost covers every owned wrestler whose form group ID is in the boost's
                // linked group set.
                var chars = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.mEraLinkGroup[boost.WrestlerGroupID];
                wrestlerItems = wrestlers.FindAll(m => chars.Contains(m.Form.GroupID));
            }
            else if (boost.CharacterType == Boost_Character_Type.Character)
            {
                wrestlerItems = new List<WrestlerItem>();
                // A character boost covers at most the first owned wrestler with that group ID.
                var foundItem = wrestlers.Find(m => m.Form.GroupID == boost.WrestlerGroupID);
                if (foundItem != null)
                {
                    wrestlerItems.Add(foundItem);
                }
            }
            else
            {
                continue;
            }

            foreach(WrestlerItem item in wrestlerItems)
            {
                // Returns at the first unseen pair without checking the rest.
                bool isNew = IsNew(boost, item);
                if (isNew)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This logs the last time you have checked these boosts
    /// </summary>
    public void Log()
    {
        // Replaces the whole map, so pairs that are no longer active drop out, and every kept pair
        // gets the same timestamp.
        seenBoosts = new Dictionary<string, uint>();
        var seenTimestamp = TFUtils.ServerTimeUtc.UnixTimestamp();

        var wrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
        var boosts = DataManager<BoostDataManager, BoostData>.Instance.GetAllActiveBoosts();
        foreach (BoostData boost in boosts)
        {
            if (boost.EventAffectType == Boost_Event_Type.All && boost.DurationType != "TimeLimited" && boost.DurationType != "Trophy")
                continue;

            List<WrestlerItem> wrestlerItems = null;
            if (boost.CharacterType == Boost_Character_Type.Group)
            {
                var chars = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.mEraLinkGroup[boost.WrestlerGroupID];
                wrestlerItems = wrestlers.FindAll(m => chars.Contains(m.Form.GroupID));
            }
            else if (boost.CharacterType == Boost_Character_Type.Character)
            {
                wrestlerItems = new List<WrestlerItem>();
                var foundItem = wrestlers.Find(m => m.Form.GroupID == boost.WrestlerGroupID);
                if (foundItem != null)
                {
                    wrestlerItems.Add(foundItem);
                }
            }
            else
            {
                continue;
            }

            foreach (var item in wrestlerItems)
            {
                string boostKey = GenerateBoostKey(boost, item);
                // Skips a key already added, for example when two wrestlers share a group ID.
                if (!seenBoosts.ContainsKey(boostKey))
                {
                    seenBoosts.Add(boostKey, seenTimestamp);
                }
            }
        }

        PlayerPrefs.SetString(BOOSTS_STACK_KEY, Json.Serialize(seenBoosts));
    }

    /// <summary>
    /// This checks the given boost with the logged time to see if it's new
    /// </summary>
    public bool IsNew(BoostData boost, WrestlerItem wrestler)
    {
        bool result = false;
        string boostKey = GenerateBoostKey(boost, wrestler);
        uint seenGift;
        // A missing key counts as new; a pair seen at 1000 whose boost starts at 1200 is new
        // again.
        if (seenBoosts.TryGetValue(boostKey, out seenGift))
        {
            // If the boost start time is later than the seen time, then it is still considered unseen
            if (seenGift < boost.StartTime.UnixTimestamp())
            {
                result = true;
            }
        }
        else
        {
            result = true;
        }
        return result;
    }

    private string GenerateBoostKey(BoostData boost, WrestlerItem wrestler)
    {
        // Boost ID 12 and group ID 7, for example, give the key "12:7".
        return boost.ID + ":" + wrestler.Form.GroupID;
    }
}
