/// <summary>
/// Pairs a point method ID with its type and completion flag, and looks up the matching
/// RBEPointMethodData by that ID each time Data is read.
/// </summary>
public class RBEPointMethodEntry
{
    public int OrderInTotalBonus;
    public string PointMethodID;
    public RBEPointMethodType MethodType;
    public bool Completed;

    public RBEPointMethodEntry(string id, RBEPointMethodType type, bool completed)
    {
        PointMethodID = id;
        MethodType = type;
        Completed = completed;
    }

    public RBEPointMethodData Data => DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(PointMethodID);
}
