/*
 * Scroller data for a spacer entry, only naming its prefab.
 */
using UnityEngine;

public class RosterInventorySpacer : MultiViewScrollerData
{
    public override string GetPrefabName()
    {
        return "frontEnd_roster_inventory_spacer";
    }
}
