/*
 * Holds one row of the TP modifier table: an ID read from the Parameter key and an integer read
 * from Value.
 */
using System;
using System.Collections.Generic;

using MisaFen;


using UnityEngine;

using Object = UnityEngine.Object;

public class TPModifierData : LoadableData
{
    public int MODIFIER { get { return _Modifier; } }

	private int _Modifier;

	public TPModifierData()
		:base()
	{

	}

	public override void Populate( Dictionary<string, System.Object> dict )
	{
		ID = TFUtils.LoadString(dict, "Parameter", string.Empty); ;
        // A row without Value gets 1.
        _Modifier = TFUtils.LoadInt(dict, "Value", 1);
	}
}
