/*
 * Boost section data holding boost entries and a stack-count flag, with its own prefab.
 */
using UnityEngine;

public class RosterInventoryBoostTitle : RosterInventorySection
{
    public BoostData[] boosts;
    public bool showStackCount = false;

    public override string GetPrefabName()
    {
        return "frontEnd_roster_inventory_boost_title";
    }
}
