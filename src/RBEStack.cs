/*
 * Holds an event ID, its end value and a user name, built either from a dictionary or from
 * explicit values. When no user name is given, from either constructor, the local player's saved
 * name is used.
 */
using MisaFen;
using System.Collections.Generic;

public class RBEStack
{
    public string UserName;
    public string eventID;
    public string eventEnd;

    public RBEStack(Dictionary<string, object> dict)
    {
        this.eventID = MisaFen.TFUtils.LoadString(dict, "eventID", string.Empty);
        // Checks the key itself, so a present but empty "UserName" stays empty and does not fall
        // back to the local player's name.
        if(dict.ContainsKey("UserName"))
        {
            UserName = MisaFen.TFUtils.LoadString(dict, "UserName", string.Empty);
        }
        else
        {
            UserName = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
        }
        this.eventEnd = MisaFen.TFUtils.LoadString(dict, "eventEnd", string.Empty);
    }

    public RBEStack(string eventID, string eventEnd)
    {
        this.eventID = eventID;
        this.eventEnd = eventEnd;
        UserName = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
    }
}
