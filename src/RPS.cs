/*
 * Decides rock-paper-scissors style advantage between class IDs. It uses a lookup built from the
 * RPS database, in which each entry's ID maps to the single ID it beats. Init must run before any
 * query; until then the queries return false or null. The wrestler overloads resolve each side's
 * class data and compare the IDs. For opponent data, the class is found by loading the wrestler
 * record and taking a stable whose ID starts with "Color".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class RPS{
	private static Dictionary<string, string> strongAgainstDict;
	public static void Init(){
		strongAgainstDict = new Dictionary<string, string> ();
		List<RPSData> datab = DataManager<RPSDataManager, RPSData>.Instance.GetDatabase ();
		for (int i = 0, c = datab.Count; i < c; i++) {
			// If two entries share an ID, the later one overwrites the earlier.
			strongAgainstDict [datab [i].ID] = datab [i].StrongAgainst;
		}
	}
	public static bool IsStrongAgainst(string EraAndStableColorID1, string EraAndStableColorID2){
		if (strongAgainstDict == null) return false;
		if (!strongAgainstDict.ContainsKey(EraAndStableColorID1)) return false;
		return strongAgainstDict[EraAndStableColorID1] == EraAndStableColorID2;
	}
	public static bool IsAtDisadvantage(List<string> playerClasses,List<string> opponentClasses){
		// Each player/opponent pair adds 1 if the player's class beats the opponent's and
		// subtracts 1 if the reverse holds. For example, player [A] against opponents [B, C],
		// where B beats A and A beats C, gives 1 - 1 = 0, which is not a disadvantage.
		int score = 0;
		foreach(string item in playerClasses){
			foreach(string opponentClass in opponentClasses){
				int gain = (!IsStrongAgainst(item, opponentClass)) ? 0 : 1;
				int loss = (!IsStrongAgainst(opponentClass, item)) ? 0 : -1;
				score += gain + loss;
			}
		}
		return score < 0;
	}
	public static string GetStrongAgainstColor(string EraAndStableColorID){
		if (strongAgainstDict == null) return null;
		if (!strongAgainstDict.ContainsKey(EraAndStableColorID)) return null;
		return strongAgainstDict[EraAndStableColorID];
	}
	public static string GetWeakAgainstColor(string EraAndStableColorID){
		if (strongAgainstDict == null) return null;
		// Returns the first key found whose target matches. Dictionary enumeration order is
		// unspecified, so if several keys match, which one is returned is not fixed.
		foreach(KeyValuePair<string,string> item in strongAgainstDict){
			if (item.Value == EraAndStableColorID)
				return item.Key;
		}
		// Returns an empty string when nothing matches, but null when Init has not run.
		return string.Empty;
	}
	public static bool IsStrongAgainst(WrestlerItem wrestler1, WrestlerItem wrestler2){
		if (wrestler1 != null && wrestler2 != null) {
			EraAndStableData classData = wrestler1.GetClassData ();
			EraAndStableData classData2 = wrestler2.GetClassData ();
			if (classData != null && classData2 != null)
			{
				return IsStrongAgainst(classData.ID, classData2.ID);
			}
		}
		return false;
	}
	public static bool IsStrongAgainst(WrestlerItem wrestler1, WPOpponentWrestlerData wrestler2){
		if (wrestler1 != null && wrestler2 != null) {
			EraAndStableData classData = wrestler1.GetClassData ();
			EraAndStableData classData2 = GetClass (wrestler2);
			if (classData != null && classData2 != null)
			{
				return IsStrongAgainst(classData.ID, classData2.ID);
			}
		}
		return false;
	}
	private static EraAndStableData GetClass(WPOpponentWrestlerData owd){
		if (owd != null) {
			WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData (owd.ID, true);
			if (wrestlerData!=null) {
				WrestlerItem wrestlerItem = new WrestlerItem (wrestlerData, 0);
				if (wrestlerItem != null && wrestlerItem.Form != null && wrestlerItem.Form.Stables != null) {
					int i = 0;
					int stableCount = wrestlerItem.Form.Stables.Length;
					while (i < stableCount) {
						EraAndStableData eraAndStableData = wrestlerItem.Form.Stables [i];
						// Only stables whose IDs start with "Color" count. The first one that
						// resolves in the era/stable database is returned.
						if (eraAndStableData != null && Regex.IsMatch (eraAndStableData.ID, "^Color")) {
							EraAndStableData data = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData (eraAndStableData.ID, true);
							if (data != null) {
								return data;
							}
						}
						i++;
					}
				}
			}
		}
		return null;
	}
}
