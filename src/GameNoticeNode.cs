/*
 * Abstract base for notices: subclasses supply activation, start and reward logic and serialize
 * their own fields, which SaveToDict writes after the shared ID and type name.
 */
using System;
using System.Collections.Generic;

public abstract class GameNoticeNode : IGameNotice
{
    protected bool mActive;
    public bool Active { get => mActive; set => mActive = value; }

    // Interface
    public abstract bool IsActive();
    public abstract void PopulateAndStart();
    public abstract void GiveReward();

    string _ID;
    public string ID  { get => _ID; set => _ID = value; }
    // Data
    public Dictionary<string, object> mDataDict;

    // Serialize and Deserialize
    public void SaveToDict(Dictionary<string, object> dict)
    {
        dict.Add("ID", ID);

        // MyType must be set before saving because its Name is read here; Add throws if the
        // dictionary already holds "ID" or "Type".
        dict.Add("Type", MyType.Name);

        Serialize(dict);
    }

    public Type MyType;
    public float WaitSec;

    public abstract void Serialize(Dictionary<string, object> dict);
    public abstract void Deserialize(Dictionary<string, object> dict);
}
