/*
 * Stores the current league, read from "CurrentLeague" with String.Empty as the default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class WPTournamentData {	
	public WPTournamentData()
	{
	}

	public string CurrentLeague;

	public void LoadFromDict(Dictionary<string, object> dict)
	{
		this.CurrentLeague = TFUtils.LoadString (dict, "CurrentLeague", String.Empty);
	}
}
