/*
 * Loads TP modifier rows from Blueprints/db_TPModifier.json through the shared DataManager base.
 */
using System;

using MisaFen;


using UnityEngine;

using Object = UnityEngine.Object;

public class TPModifierDataManager : DataManager<TPModifierDataManager, TPModifierData>
{
	public TPModifierDataManager()
		: base()
	{

	}

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_TPModifier.json");
    }
}
