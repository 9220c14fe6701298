/*
 * Data for a roster section header: title, count and section type, plus the link portrait id, info
 * description, tooltip id and optional end time that the section script reads.
 */
using System;
using UnityEngine;

public class RosterInventorySection : MultiViewScrollerData
{
    public string sectionName { get; set; }
    public string Title;
    public int Count;

    public enum sectionType
    {
        Owned,
        Loot,
        Find,
        Coming,
        Available,
        RequirementMet,
        RequirementNotMet,
        Boost,
        Link,
        Section
    }

    public sectionType Section = sectionType.Owned;

    public string LinkBaseSSID;

    public string HeaderDescription;

    public string tooltipID;

    public DateTime? endTime;

    public override string GetPrefabName()
    {
        return "frontEnd_roster_inventory_section";
    }
}
