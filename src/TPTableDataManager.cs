/*
 * Loads the TP cost table from Blueprints/db_TPTable.json and, after each load, records the
 * largest level count among its rows as MAX_LEVEL.
 */
using System;

using MisaFen;


using UnityEngine;

using Object = UnityEngine.Object;

public class TPTableDataManager : DataManager<TPTableDataManager, TPTableData>
{
	public TPTableDataManager()
		: base()
	{

	}

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_TPTable.json");
    }

	private int mMaxLevel;
	public int MAX_LEVEL
    {
        get
        {
            return mMaxLevel;
        }
    }

    protected override void PostLoad()
    {
        foreach (TPTableData data in GetDatabase())
        {
            int level = data.GetLevelCount();
            if(mMaxLevel < level)
            {
                mMaxLevel = level;
            }
        }
    }

    public override void Unload()
    {
        base.Unload();
        // PostLoad only raises the value, so it is zeroed here for a reload to recompute from
        // scratch.
        mMaxLevel = 0;
    }
}
