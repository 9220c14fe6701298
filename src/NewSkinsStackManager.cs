/*
 * Keeps a saved set of skin IDs marked as new, each with a flag that is true while its unlock
 * presentation has not yet played. The set is stored as JSON in PlayerPrefs, loaded in Start and
 * rewritten in full after every change. Add and Remove change the set and notify both the count
 * subscribers and that skin's own subscribers. GetStackType reports New for any ID in the set,
 * otherwise Unlocked if the player's save data owns the skin. SetUnlockPresentationPlayed only
 * clears the flag, so the skin stays New until Remove is called.
 */
using System.Collections.Generic;
using MisaFen;
using MiniJSON;
using UnityEngine;

public class NewSkinsStackManager : Singleton<NewSkinsStackManager>
{
    private const string NEW_SKINS_KEY = "lornetia_skin_stack";
    private System.Action<int> NewSkinCountChangedCallbacks;
    private readonly Dictionary<string, System.Action<SkinStackType>> OnChangedCallbacks = new Dictionary<string, System.Action<SkinStackType>>();
    /// <summary>
    /// Value true means the presentation is still pending and false means it has played; every
    /// entry, either way, counts toward GetNewSkinCount.
    /// </summary>
    private Dictionary<string, bool> newSkins = new Dictionary<string, bool>();    

    void Start()
    {
        // check if there are some unplayed unlock presentation
        string newSkinStr = PlayerPrefs.GetString(NEW_SKINS_KEY);
        // With nothing saved the set stays empty. Otherwise each saved value is cast to bool.
        if (!string.IsNullOrEmpty(newSkinStr))
        {
            var m_dict = Json.Deserialize(newSkinStr) as Dictionary<string, object>;
            foreach (var item in m_dict)
            {
                this.newSkins.Add(item.Key, (bool)item.Value);
            }
        }
    }

    public SkinStackType GetStackType(string skinID)
    {
        SkinStackType result = SkinStackType.None;
        if(newSkins.ContainsKey(skinID))
        {
            result = SkinStackType.New;
        }
        else
        {
            // Find returns null when the player's skin list has no entry with this ID, which gives
            // None; any match gives Unlocked.
            result = PlayerInfoScript.Instance.SaveData.ResourcesData.Skins.Find(m => m.ID == skinID) == null ? SkinStackType.None : SkinStackType.Unlocked;
        }
        return result;
    }

    public void SetUnlockPresentationPlayed(string skinID)
    {
        // Unknown IDs and already-played skins return without saving. No callbacks fire in this
        // method, because the count does not change.
        if (!newSkins.ContainsKey(skinID) || !newSkins[skinID]) return;
        newSkins[skinID] = false;
        PlayerPrefs.SetString(NEW_SKINS_KEY, Json.Serialize(this.newSkins));
    }

    public void Add(string skinID)
    {
        // Duplicate IDs are ignored, so a skin whose presentation already played is not reset to
        // pending.
        if (skinID == null || newSkins.ContainsKey(skinID)) return;
        newSkins.Add(skinID, true);
        PlayerPrefs.SetString(NEW_SKINS_KEY, Json.Serialize(this.newSkins));

        // Subscribers receive the count after the addition.
        this.NewSkinCountChangedCallbacks?.Invoke(this.newSkins.Count);

        if (OnChangedCallbacks.ContainsKey(skinID))
            OnChangedCallbacks[skinID]?.Invoke(SkinStackType.New);
    }

    public void Remove(string skinID)
    {
        if (skinID == null) return;
        // Dictionary.Remove returns false for an absent ID, so nothing is saved or announced in
        // that case.
        if (newSkins.Remove(skinID))
        {
            PlayerPrefs.SetString(NEW_SKINS_KEY, Json.Serialize(this.newSkins));

            this.NewSkinCountChangedCallbacks?.Invoke(this.newSkins.Count);

            if (OnChangedCallbacks.ContainsKey(skinID))
                OnChangedCallbacks[skinID]?.Invoke(SkinStackType.None);
        }            
    }

    public string[] GetSkinIDsForUnlockPresentation(string ssGroupID = null)
    {
        var skinIDs = new List<string>();
        foreach (var item in newSkins)
        {
            if (item.Value)
            {
                // The group filter applies only when a group ID is given. Skins with no data entry
                // are then skipped instead of included.
                if (!string.IsNullOrEmpty(ssGroupID))
                {
                    var skinData = DataManager<SkinDataManager, SkinData>.Instance.GetData(item.Key);
                    if (skinData == null || skinData.SSGroupID != ssGroupID) continue;
                }
                skinIDs.Add(item.Key);
            }
        }
        return skinIDs.ToArray();
    }

    public int GetNewSkinCount()
    {
        return newSkins.Count;
    }

    public void SubscribeToNewSkinCountChanged(System.Action<int> callback)
    {
        NewSkinCountChangedCallbacks += callback;
    }

    public void UnsubscribeFromNewSkinCountChanged(System.Action<int> callback)
    {
        NewSkinCountChangedCallbacks -= callback;
    }

    public void SubscribeToChanged(string skinID, System.Action<SkinStackType> callback) 
    {
        // Several callbacks for one skin are combined into one delegate. Unsubscribing can leave
        // the key holding null, which is why the invokes use ?.
        if (OnChangedCallbacks.ContainsKey(skinID))
            OnChangedCallbacks[skinID] += callback;
        else
            OnChangedCallbacks.Add(skinID, callback);
    }

    public void UnsubscribeFromChanged(string skinID, System.Action<SkinStackType> callback) 
    {
        if (OnChangedCallbacks.ContainsKey(skinID))
            OnChangedCallbacks[skinID] -= callback;
    }
}
