/*
 * Holds a player's multiplayer setup: offensive and defensive wrestler lists and equipped badges.
 * LoadFromDict rebuilds all three lists from a deserialized dictionary. The two talent properties
 * sum over whatever each list holds. The slot setters change a list and then call
 * PlayerInfoScript.Instance.UpdateMultiplayerData. UpdatePvPData can save first, then sends the
 * data to PVPHubController under the player's multiplayer name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LORNETIA;
using MisaFen;

public class WPMultiplayerData
{
	private const int DEF_SS_SLOT_NOT_SPECIFIED = -1;
	public WPMultiplayerData ()
	{
	}


	public List<WrestlerItem> OffensiveSS = new List<WrestlerItem>();
	public List<WrestlerItem> DefensiveSS = new List<WrestlerItem>();
	public List<BadgeItem> EquipedBadges = new List<BadgeItem>();

	public int TotalTalentOfOffensiveSS
	{
		get
		{
			return OffensiveSS == null ? 0 : OffensiveSS.Sum( w=>w.Talent );
		}
	}

	public int TotalTalentOfDefensiveSS
	{
		get
		{
			return DefensiveSS == null ? 0 :  DefensiveSS.Sum( w=>w.Talent );
		}
	}


	public void LoadFromDict(Dictionary<string, object> dict)
	{
		// Each key must be present and hold an object[], or the indexer or cast throws. Each list
		// is cleared before it is refilled, so loading twice does not duplicate entries.
		DeserializeDefensiveSS((object[])dict ["DefensiveSS"]);
		DeserializeOffensiveSS((object[])dict ["OffensiveSS"]);
		DeserializeEquipedBadge((object[])dict ["EquipedBadges"]);
	}

	private void DeserializeDefensiveSS(object[] wrestlerArray)
	{
		DefensiveSS.Clear();
		foreach (object obj in wrestlerArray)
		{
			DefensiveSS.Add(new WrestlerItem(obj as Dictionary<string, object>));
		}
	}

	private void DeserializeOffensiveSS(object[] wrestlerArray)
	{
		OffensiveSS.Clear();
		foreach (object obj in wrestlerArray)
		{
			OffensiveSS.Add(new WrestlerItem(obj as Dictionary<string, object>));
		}
	}

	private void DeserializeEquipedBadge(object[] badgeArray)
	{
		EquipedBadges.Clear();
		foreach (object obj in badgeArray)
		{
			EquipedBadges.Add(new BadgeItem(obj as Dictionary<string, object>));
		}
	}

	//SSをセットする
	//restoreFused : 融合を戻した場合に左右に置かれたものが互いに持つ登場位置を入れ替える
	public void SetOffensiveSS(WrestlerItem wrestler, int slot = 0, bool restoreFused = false)
	{
		// Pads the list to two entries so that slot 0 and slot 1 can always be indexed; a slot of
		// 2 or more throws.
		while (OffensiveSS.Count < 2)
		{
			OffensiveSS.Add(null);
		}

		// Swap case, e.g. [A, B] with wrestler C gives [C, A], and B is dropped. Any other case
		// just overwrites the slot.
		if (restoreFused == true && slot == 0 && OffensiveSS[slot] != null)
		{
			WrestlerItem wrestlerNow = OffensiveSS[slot];
			OffensiveSS[slot] = wrestler;
			OffensiveSS[slot + 1] = wrestlerNow;
		}
		else
		{
			OffensiveSS[slot] = wrestler;
		}
		PlayerInfoScript.Instance.UpdateMultiplayerData();
		PlayerInfoScript.Instance.StateData.PlayerWrestlers[slot] = wrestler;
	}

	//SSをセットする
	public void SetDefensiveSS(WrestlerItem wrestler, int slot = DEF_SS_SLOT_NOT_SPECIFIED)
	{
		// The default slot of -1, or any slot at or past Count, appends. For example, with Count 2
		// and slot 5, the wrestler lands at index 2.
		if (DefensiveSS.Count <= slot || slot == DEF_SS_SLOT_NOT_SPECIFIED)
		{
			DefensiveSS.Add(wrestler);
		}
		else
		{
			DefensiveSS[slot] = wrestler;
		}
		PlayerInfoScript.Instance.UpdateMultiplayerData();
	}

	public bool IsWrestlerOnDefence(WrestlerItem wrestler)
	{
		foreach (WrestlerItem wrestlerItem in DefensiveSS)
		{
			// Compares Form.ID, so any defensive item sharing that form counts as a match.
			if (wrestler.Form.ID == wrestlerItem.Form.ID)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdatePvPData(bool shouldSaveData = false, MessageCallback callback = null)
	{
		if (shouldSaveData)
			PlayerInfoScript.Instance.SaveWP();
		if (!string.IsNullOrEmpty(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName))
			PVPHubController.Instance.SetPVPData(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName, callback: callback);
	}
}
