/*
 * Holds one row of bot construction data read from a loaded data dictionary: a talent score range,
 * a rarity and two percentage modifiers. Each row registers itself with its manager under its ID,
 * so rows that share an ID form one table.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class BotConstructionData : LoadableData
{

	public int TalentScoreMin { get; private set; }

	public int TalentScoreMax { get; private set; }

	public int Rarity { get; private set; }

	public float MovePercentMod { get; private set; }

	public float GearPercentMod { get; private set; }

	/// Populate is core requirement for Loadables. Can be overloaded. //
	public override void Populate(Dictionary<string, object> paramsDict)
	{
		// Every value is read by key, and ID is set last. The row is then handed to the manager
		// keyed by that ID.
		TalentScoreMin = paramsDict.LoadInt("TalentScoreMin");
		TalentScoreMax = paramsDict.LoadInt("TalentScoreMax");
		Rarity = paramsDict.LoadInt("Rarity");
		MovePercentMod = paramsDict.LoadFloat("MovePercentMod");
		GearPercentMod = paramsDict.LoadFloat("GearPercentMod");
		ID = paramsDict.LoadString("ID");

		// Rows with the same ID are appended in load order, and that order decides lookup results
		// later.
		DataManager<BotConstructionDataManager, BotConstructionData>.Instance.AddBotConstructData(this);
	}

}
