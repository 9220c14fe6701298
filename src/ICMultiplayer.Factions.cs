/// @file KFFICMultiplayerFactions.cs
///
/// @ingroup KFFICMultiplayer
///
/// \brief Intelligent Core Multiplayer

using System;
using System.Collections.Generic;
using UnityEngine;

using MisaFen;
using IC.MiniJSON;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	#region Delegates
	public event Action<AllianceProcessResult> onProcessPlayerAlliance;
	public event Action onProcessUpdateAllianceData;
	public event Action<AllianceUserData, int> onProcessSetMemberRank;
	public event Action<AllianceUserData, string> onProcessSetMemberRankV2;
	public event Action<string> onProcessAllianceApplicationReceived;
	public event Action<string, string> onProcessApproveAllianceInviteSent;
	public event Action<string> onProcessRejectAllianceInviteSent;
	public event Action<string, string> onProcessAllianceJoinRequestAccepted;
	public event Action<AllianceUserData> onProcessAddAllianceMember;
	public event Action<string, string, bool> onProcessRemoveAllianceMember;
	public event Action<string, string> onProcessTransferOwnership;
	public event Action<List<AllianceData>> onProcessOtherAlliances;
	public event Action<List<AllianceData>> onProcessOpenAlliances;
	#endregion

	#region FACTION RANKS AND ROLES
	/// \name FACTIONS RANKS AND ROLES
	/// @{
	[CommMessageHandler(ICMPMessageType.UPDATE_PLAYER_ALLIANCE_DATA)]
	protected void ProcessUpdatePlayerAllianceData(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		int error = Instance.GetMessageResponse(message).errorCode;
		if (error != ERROR_NONE)
		{
			string errorText = string.Empty;
			ErrorCodes.TryGetValue(error, out errorText);
		}
		else
		{
			// Fields are read by position: alliance id, rank, display name, then three JSON-array
			// strings of blocked, pending-request and pending-invite alliance ids. Each value is
			// read before MoveNext, so the enumerator must already sit on the first item and the
			// server must send the fields in this order.
			string allianceId = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();
			object allianceRank = dataEnumerator.Current; dataEnumerator.MoveNext();
			string allianceDisplayName = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();
			string blockedAllianceIds = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();
			string pendingAllianceRequestIds = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();
			string pendingAllianceInviteIds = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();

			// The alliance is cloned before any field below changes, so analytics can compare the
			// old state with the new one.
			AllianceManager.Instance.PreUpdateAllianceDataForAnalytics = AllianceManager.Instance.PlayerAlliance.Clone();

			// A blank or whitespace-only id such as "  " clears only Name and keeps the old ID,
			// which leaves hasRealAllianceName false for the toast check below.
			if (string.IsNullOrEmpty(allianceId.Trim()))
			{
				AllianceManager.Instance.PlayerAlliance.Name = string.Empty;
			}
			else
			{
				AllianceManager.Instance.PlayerAlliance.ID = allianceId;
				AllianceManager.Instance.PlayerAlliance.Name = allianceDisplayName;	// not an error; AllianceData's Name and DisplayName are stored in one variable: Name
			}
			// If the local player has no member entry, or the rank is null, the role, the rank and
			// all three id lists stay as they were.
			AllianceUserData allianceUserData = AllianceManager.Instance.GetAllianceUserData(SessionManager.Instance.PlayerID);
			string userRoleString = string.Empty;
			int userRank = -1;
			// The rank value arrives either as a string role or as a number; a number leaves the
			// role string empty and takes the integer-rank branch further down.
			if (allianceUserData != null && null != allianceRank)
			{
				userRoleString = allianceRank as string ?? string.Empty;

				// A numeric rank gives an empty role string, so it is compared with the stored
				// role as "". The toast and analytics then run only if permission data exists for
				// both roles.
				if (allianceUserData.Role != userRoleString)
				{
					FactionPermissionData previousUserRoleData = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(allianceUserData.Role, true);
					FactionPermissionData newUserRoleData = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(userRoleString, true);
					// Only a change of FactionRank counts. Two roles with the same rank show no
					// toast and send no analytics.
					if (previousUserRoleData != null && newUserRoleData != null && previousUserRoleData.FactionRank != newUserRoleData.FactionRank)
					{
						// When RankToastDisabled is set or the alliance has no real name, only the
						// toast is skipped and the "Assign Rank" event is still tracked.
						if (!RankToastDisabled && AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
						{
							string faction_toast_message = string.Empty;
							// A lower FactionRank number means a higher standing. Going from rank
							// 3 to rank 1 shows the promoted text, and going from 1 to 3 shows the
							// demoted text.
							if (previousUserRoleData.FactionRank > newUserRoleData.FactionRank)
							{
								faction_toast_message = LORNETIALocalization.Get("!!FACTION_TOAST_PROMOTED");
								faction_toast_message = faction_toast_message.Replace("<new_role>", newUserRoleData.Name);
							}
							else
							{
								faction_toast_message = LORNETIALocalization.Get("!!FACTION_TOAST_DEMOTED");
								faction_toast_message = faction_toast_message.Replace("<new_role>", newUserRoleData.Name);
							}
							ToastController.ShowSimpleText(faction_toast_message);
						}
						WPAnalyticsManager.Instance.TrackAllianceDataV2("Assign Rank", name: null, player: null);
					}
				}

				// The dictionary carries either "role" or "rank", never both, depending on how the
				// rank arrived.
				Dictionary<string, object> userDataDict = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(userRoleString))
				{
					userDataDict["role"] = userRoleString;
				}
				else
				{
					// A boxed number such as a long 2 becomes the int 2. userRank stays -1
					// whenever a role string was given.
					userRank = Convert.ToInt32(allianceRank);
					userDataDict["rank"] = userRank;
				}
				// The literal "[]" skips JSON parsing and yields an empty list. Any other value is
				// parsed and converted to List<string>.
				userDataDict["blocked_syndicate_ids"]				= blockedAllianceIds.Equals("[]") ? new List<string>() : ((List<object>)Json.Deserialize(blockedAllianceIds)).ConvertAll<string>(Convert.ToString);
				userDataDict["pending_apply_syndicate_ids"]			= pendingAllianceRequestIds.Equals("[]") ? new List<string>() : ((List<object>)Json.Deserialize(pendingAllianceRequestIds)).ConvertAll<string>(Convert.ToString);
				userDataDict["pending_invite_syndicate_ids"]		= pendingAllianceInviteIds.Equals("[]") ? new List<string>() : ((List<object>)Json.Deserialize(pendingAllianceInviteIds)).ConvertAll<string>(Convert.ToString);
				AllianceManager.Instance.LoadPlayerDataFromDict(userDataDict);
				// OverwriteUserRole receives either a role with rank -1, or an empty role with the
				// numeric rank.
				OverwriteUserRole(PlayerInfoScript.Instance.SaveData.PlayerData.ID, userRoleString, userRank);
			}
		}
		// This runs on every path, errors included, so a suppression set before the request lasts
		// for one update message only.
		RankToastDisabled = false;
	}
	#endregion

	#region FACTION CREATE ALLIANCE
	/// \name FACTIONS
	/// @{
	[CommMessageHandler(ICMPMessageType.GET_PLAYER_ALLIANCE, ICMPMessageType.ALLIANCE_CREATED)]
	protected void ProcessPlayerAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		// The result stays Error for any failure other than -16, which is reported as
		// ErrorCreateAlreadyExists.
		AllianceProcessResult result = AllianceProcessResult.Error;
		int error = Instance.GetMessageResponse(message).errorCode;
		if (error != ERROR_NONE)
		{
			string errorText = string.Empty;
			ErrorCodes.TryGetValue(error, out errorText);

			if (error == -16)
			{
				result = AllianceProcessResult.ErrorCreateAlreadyExists;
			}
		}
		else
		{
			result = AllianceProcessResult.SuccessPlayerFactionInfo;

			//reset the last updated faction data time
			this.PlayerFactionLastUpdatedTime = TFUtils.ServerTimeUtc;

			// The first item is one JSON object string. It may be followed by a second item
			// holding a time in seconds since 1970.
			string dataString = Convert.ToString(dataEnumerator.Current);
			Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(dataString);
			object allianceID; data.TryGetValue("syndicate_id", out allianceID);
			object allianceDisplayName; data.TryGetValue("syndicate_display_name", out allianceDisplayName);
			// The "syndicate_display_name" key is used first, and "syndicate_name" only when the
			// first key is missing.
			if (allianceDisplayName == null)
			{
				data.TryGetValue("syndicate_name", out allianceDisplayName);
			}
			object allianceDescription; data.TryGetValue("syndicate_description", out allianceDescription);

			// This reads the alliance as it was before this message, so JoinAlliance runs only
			// when the player had no real alliance name yet. The time is 0.0 when no second item
			// follows.
			if (!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
			{
				double timeSince1Jan1970InS = 0.0;
				if (dataEnumerator.MoveNext())
				{
					timeSince1Jan1970InS = Convert.ToDouble(dataEnumerator.Current);
				}				
				JoinAlliance(allianceID.ToString(), allianceDisplayName.ToString(), timeSince1Jan1970InS);
			}

			// The alliance is replaced rather than updated, so any field missing from data falls
			// back to the constructor defaults. This must stay after the hasRealAllianceName check
			// above.
			AllianceManager.Instance.PlayerAlliance = new AllianceData(string.Empty, " ", 0);
			AllianceManager.Instance.PlayerAlliance.LoadFromDict(data);
			// Creating is checked first. If both flags are set, only CREATING_ALLIANCE is cleared
			// and the result is SuccessCreate.
			if (WLGlobals.CREATING_ALLIANCE)
			{
				WLGlobals.CREATING_ALLIANCE = false;
				result = AllianceProcessResult.SuccessCreate;
			}
			else if (WLGlobals.JOINING_ALLIANCE)
			{
				WLGlobals.JOINING_ALLIANCE = false;
				result = AllianceProcessResult.SuccessJoin;
			}

			// This is set only on success, so an error never marks the player alliance as loaded.
			AllianceManager.Instance.PlayerAllianceLoaded = true;
		}

		// Subscribers are notified on every path, errors included, with the result chosen above.
		if (onProcessPlayerAlliance != null)
		{
			onProcessPlayerAlliance(result);
		}
	}

	[CommMessageHandler(ICMPMessageType.GET_ALLIANCE)]
	protected void ProcessAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
	{
		int error = Instance.GetMessageResponse(message).errorCode;
		if (error != ERROR_NONE)
		{
			string errorText = string.Empty;
			ErrorCodes.TryGetValue(error, out errorText);
		}
		else
		{
			// Each successful reply appends a new AllianceData without checking for an entry with
			// the same id, so fetching one alliance twice adds it twice.
			string dataString = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();
			Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(dataString);
			AllianceData alliance = new AllianceData(string.Empty, " ", 0);
			alliance.LoadFromDict(data);
			AllianceManager.Instance.OtherAlliances.Add(alliance);
		}
	}
	#endregion
}
