/// @file KFFICMultiplayerPartial.cs
/// \ingroup MiniGame
/// \ingroup KFFICMultiplayer
/// \brief Intelligent Core Multiplayer
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// The coroutine acts only when team_id matches the current matchup's teamID. It then polls
	/// IsBlocked once per frame until that returns false.
	/// </summary>
	public IEnumerator QueueFeudMatchFound(string team_id)
	{
		if (team_id != null && FactionFeudManager.Instance.curAllianceMatchup != null && FactionFeudManager.Instance.curAllianceMatchup.teamID == team_id)
		{
			while (ICMultiplayer.Instance.IsBlocked())
			{
				yield return null;
			}

			if (FactionFeudManager.Instance.curFactionFeud != null && FactionFeudManager.Instance.curFactionFeud.Name != null)
			{
				WPAnalyticsManager.Instance.TrackAllianceDataJoinedWar();
			}

			// The toast is shown at most once, as soon as any member is flagged isPlayer.
			foreach (FactionFeudMember member in FactionFeudManager.Instance.curAllianceMatchup.members)
			{
				if (member != null && member.isPlayer)
				{
					ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_MATCH_FOUND"));
					break;
				}
			}

			// The coroutine is started by its name as a string, so renaming
			// QueueUnifiedUpdateAndRefresh breaks this call without a compile error. The faction
			// feud chat channel is then unsubscribed.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
			ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
		}
	}

	/// <summary>
	/// The screen check runs only once, before the wait, so closing both screens while blocked does
	/// not stop the update.
	/// </summary>
	public IEnumerator QueueJoinedMatchmaker(string team_id)
	{
		FactionHomeController factionHomeScreen = UIManager.Instance.TryGetScreen<FactionHomeController>();
		FactionFeudController feudHomeScreen = UIManager.Instance.TryGetScreen<FactionFeudController>();
		if (factionHomeScreen == null && feudHomeScreen == null)
		{
			yield break;
		}

		while (ICMultiplayer.Instance.IsBlocked())
		{
			yield return null;
		}

		// The team is checked after the wait, so a matchup change during the wait cancels the
		// refresh.
		if (team_id != null && FactionFeudManager.Instance.curAllianceMatchup != null && FactionFeudManager.Instance.curAllianceMatchup.teamID == team_id)
		{
			FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.RefreshUI);
		}
	}

	#region DownloadItemCheats
	/// <summary>
	/// Like the other skin and currency handlers, this only logs a negative error code and ignores
	/// the payload. Zero and positive codes count as success.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.SET_SKIN)]
	protected void ProcessSetSkin(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}

	[CommMessageHandler(ICMPMessageType.ADD_SKINS)]
	protected void ProcessAddSkins(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}

	[CommMessageHandler(ICMPMessageType.REMOVE_SKINS)]
	protected void ProcessRemoveSkins(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}
	#endregion

	[CommMessageHandler(ICMPMessageType.GEAR_EQUIP)]
	protected void ProcessJaegerGearEquip(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}

		// Unlike the alliance handlers, the first item here is already a dictionary and not a JSON
		// string.
		Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;
		// PvP data is recomputed only when ProcessUpdateWrestler reports a change.
		if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(data))
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData();
		}
		string transactionID = string.Empty;
		// The transaction id stays empty when no transaction is ongoing, and tracking still
		// happens.
		if (OnGoingTransaction != null)
		{
			transactionID = OnGoingTransaction.mTransactionID;
		}
		WrestlerItem character = WPAnalyticsManager.Instance.GetCharacterDataByDict(data);
		if (character != null)
		{
			WPAnalyticsManager.Instance.TrackCharacterGearEquip(character, transactionID);
		}
	}

	[CommMessageHandler(ICMPMessageType.GEAR_LEVEL_UPGRADE)]
	protected void ProcessJaegerGearUpgrade(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}

		Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;
		// Six false "GearSlots" flags are added before the update. Dictionary.Add throws if the
		// payload already has that key.
		data.Add("GearSlots", new bool[6]);
		if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(data))
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData();
		}
		string transactionID = string.Empty;
		if (OnGoingTransaction != null)
		{
			transactionID = OnGoingTransaction.mTransactionID;
		}
		WrestlerItem character = WPAnalyticsManager.Instance.GetCharacterDataByDict(data);
		if (character != null)
		{
			WPAnalyticsManager.Instance.TrackCharacterGearLevelUpgrade(character, transactionID);
		}
	}

	[CommMessageHandler(ICMPMessageType.CURRENCY_CRAFT)]
	protected void ProcessCurrencyCraft(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
	}

	[CommMessageHandler(ICMPMessageType.REFRESH_PVE_LIMIT_BY_HC)]
	protected void ProcessRefreshPVELimitByHC(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if(response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}

		// The stored callback is handed over and then cleared, so it is used for one refresh only.
		PlayerInfoScript.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(pveProgressCallbackAfterReplayRefresh);
		pveProgressCallbackAfterReplayRefresh = null;

		LootInfoController lootInfoScreen = UIManager.Instance.TryGetScreen<LootInfoController>();
		if (lootInfoScreen == null)	// close PVE event info only if loot info screen is not triggered
		{
			MapCylinderStackController MCSController = UIManager.Instance.TryGetScreen<MapCylinderStackController>();
			// When the map screen is not open, no event info is closed.
			PVEQuestInfoTileScript eventInfoScreen = MCSController != null ? MCSController.eventInfoScreen : null;
			if (eventInfoScreen != null)
			{
				eventInfoScreen.CloseEventInfo();
			}
		}
	}
}
