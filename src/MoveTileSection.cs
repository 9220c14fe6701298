/*
 * Data for a titled header row that separates groups of move entries.
 */
using UnityEngine;

using MisaFen;

public class MoveTileSection : MultiViewScrollerData
{
	public string sectionName {get;set;}

    public override string GetPrefabName()
    {
        return "frontEnd_tile_move_section";
    }
}
