/*
 * Scroller row data with parallel arrays of populate callbacks and wrestlers, one entry per tile
 * slot, plus header-icon settings.
 */
using UnityEngine;

public class RosterInventoryRow : MultiViewScrollerData
{
    public string sectionName { get; set; }
    /// <summary>
    /// The row script calls each callback with a tile and the wrestler at the same index.
    /// </summary>
    public delegate void TilePopulateDelegate(WrestlerTileScript _tile, WrestlerItem _w);
    public TilePopulateDelegate[] populate;
    public WrestlerItem[] Wrestlers;
    public bool bHeaderIcon = false;
    public string strHeaderTexture;
    public string tooltipID;
    public string HeaderDescription;
    public override string GetPrefabName()
    {
        return "frontEnd_roster_inventory_row";
    }
}
