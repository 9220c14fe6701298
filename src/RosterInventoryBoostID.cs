/*
 * Section data that only selects the frontEnd_roster_inventory_boost_id prefab for display.
 */
using UnityEngine;

public class RosterInventoryBoostID : RosterInventorySection
{
    public override string GetPrefabName()
    {
        return "frontEnd_roster_inventory_boost_id";
    }
}
