/*
 * Handles the server's replies for alliance (faction) data, rules-based events, video rewards and
 * purchase verification, as part of the ICMultiplayer singleton. Each handler is tagged with
 * CommMessageHandler for one ICMPMessageType and receives a List<object>.Enumerator over the
 * message payload. Most handlers read Current first and then call MoveNext, so they read values in
 * a fixed order. Most also look up the response with GetMessageResponse and read the payload only
 * when errorCode is 0. Alliance changes are applied to AllianceManager.PlayerAlliance only when
 * the payload's alliance ID matches it, and listeners are then notified through events. The file
 * also declares result enums, small holder classes, delegates and shared static state.
 */
using System;
using System.Collections.Generic;

using MisaFen;

using MiniJSON;

using static MisaFen.TFUtils;

using Multiplayer;

public partial class ICMultiplayer
	:Singleton<ICMultiplayer>
{
	#region //Handler Methods

	#region factions

	#region UPDATE_ALLIANCE_DATA
	/// <summary>
	/// Applies a single-field edit to the player's alliance. The payload is alliance ID, field name
	/// and value, and a "power" edit is followed by member ID and power pairs.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UPDATE_ALLIANCE_DATA)]
	protected void ProcessUpdateAllianceData( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		// A nonzero error code means the payload is never read, so nothing changes and no event is
		// raised.
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			// Every value is read as a string with Convert.ToString, including numeric fields,
			// which are parsed further down. The enumerator is a struct passed by value, so these
			// MoveNext calls move only this method's copy.
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _editedField = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _fieldValue = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			// Edits for any other alliance are dropped, and onProcessUpdateAllianceData is not
			// raised for them.
			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
				// The else-if chain handles exactly one field per message. Text fields are written
				// only when the value differs. An unrecognised field name changes nothing, but the
				// event at the end still fires.
				if (_editedField == "language" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Language)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Language = _fieldValue;
				}
				else if (_editedField == "symbol" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Symbol)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Symbol = _fieldValue;
				}
				else if (_editedField == "color" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Color)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Color = _fieldValue;
				}
				else if (_editedField == "headline" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Headline)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Headline = _fieldValue;
				}
				else if (_editedField == "description" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Description)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Description = _fieldValue;
				}
				else if (_editedField == "recruitment_status" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.RecruitmentStatus)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.RecruitmentStatus = _fieldValue;
				}
				else if (_editedField == "name" && _fieldValue != Singleton<AllianceManager>.Instance.PlayerAlliance.Name)
				{
					Singleton<AllianceManager>.Instance.PlayerAlliance.Name = _fieldValue;
				}
				else if (_editedField == "influence")
				{
					// Convert.ToInt64 throws FormatException if the influence text is not a whole
					// number, and that exception leaves the handler before the event is raised.
					long _newInfluence = System.Convert.ToInt64(_fieldValue);

					if (_newInfluence != Singleton<AllianceManager>.Instance.PlayerAlliance.TotalInfluence)
					{
						Singleton<AllianceManager>.Instance.PlayerAlliance.TotalInfluence = _newInfluence;
					}
				}
				else if (_editedField == "syndicate_faction_feud_trophy")
				{
					// The feud trophy value is assigned without the differs-check that the other
					// text fields use.
					Singleton<AllianceManager>.Instance.PlayerAlliance.FactionFeudTrophy = _fieldValue;
				}
				else if (_editedField == "power")
				{
					// The new power is parsed as Int32 and compared against the stored Power cast
					// to int.
					int _newPower = System.Convert.ToInt32(_fieldValue);

					if (_newPower != (int)Singleton<AllianceManager>.Instance.PlayerAlliance.Power)
					{
						Singleton<AllianceManager>.Instance.PlayerAlliance.Power = _newPower;
					}

					// After the power value, the payload continues as memberId, memberPower pairs.
					// For example, [id, "power", "1200", "u1", 300, "u2", 450] leaves Current on
					// "u1" here. The first pass sets u1 to 300 and reads "u2". The second pass
					// sets u2 to 450 and finds no next value, so the loop ends with the list [u1,
					// u2].
					List<string> _memberIdList = new List<string>();
					string _memberId = System.Convert.ToString(dataEnumerator.Current);

					while ( _memberId != null )
					{
						// A trailing member ID with no power value after it is skipped.
						if ( dataEnumerator.MoveNext() )
						{
							_newPower = System.Convert.ToInt32(dataEnumerator.Current);
							AllianceUserData _userData = Singleton<AllianceManager>.Instance.GetAllianceUserData(_memberId);

							// Members that AllianceManager does not know locally get no power
							// update and are left out of the rebuilt member list.
							if ( _userData != null )
							{
								_userData.PlayerPower = _newPower;
								_memberIdList.Add(_memberId);
							}
						}

						// The ID is cleared before the next read, so the loop ends as soon as
						// MoveNext finds no further value.
						_memberId = null;

						if ( dataEnumerator.MoveNext() )
						{
							_memberId = System.Convert.ToString(dataEnumerator.Current);
						}
					}

					// MemberIds is replaced only if at least one member matched. The new list
					// holds only the matched members, and MemberCount is set to that same count.
					if ( _memberIdList.Count > 0 )
					{
						Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds = _memberIdList;
						Singleton<AllianceManager>.Instance.PlayerAlliance.MemberCount = _memberIdList.Count;
					}
				}

				// The event fires for every accepted edit to the player's alliance, whether or not
				// a stored value actually changed.
				if (onProcessUpdateAllianceData != null)
				{
					onProcessUpdateAllianceData();
				}
			}
		}
	}
	#endregion

	#region TRANSFER_LEADERSHIP
	/// <summary>
	/// Applies a leadership transfer. The payload is alliance ID, old owner ID and new owner ID.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.TRANSFER_LEADERSHIP)]
	protected void ProcessTransferOwnership( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _oldOwnerID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _newOwnerID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
				// Owner is updated before any member roles or ranks change. It is set even when
				// neither member is found locally.
				Singleton<AllianceManager>.Instance.PlayerAlliance.Owner = _newOwnerID;


				string _usernameOwner = string.Empty;
				AllianceUserData _data = null;

				// There are two models. With DevFactionV2_Active, roles come from
				// FactionPermissionsDataManager and Rank is derived from the role. Otherwise the
				// numeric ranks are set directly.
				if(UIManager.Instance.DevFactionV2_Active)
				{
					// The new owner takes the highest role, and RoleToRank keeps Rank consistent
					// with it.
					string targetRole = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetHighestRole();

					_data = Singleton<AllianceManager>.Instance.GetAllianceUserData(_newOwnerID);
					if (_data != null)
					{
						_data.Role = targetRole;
						_data.Rank = AllianceUserData.RoleToRank(_data.Role);
						_usernameOwner = _data.Name;
					}

					_data = Singleton<AllianceManager>.Instance.GetAllianceUserData(_oldOwnerID);
					if (_data != null)
					{
						// The old owner takes the role that GetTargetRole returns for the highest
						// role with -1. If that returns null, the literal "Recruit" is used
						// instead.
						FactionPermissionData lowestRoleData = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetTargetRole(targetRole, -1);

						string recruitRole = "Recruit";
						if(lowestRoleData != null)
						{
							recruitRole = lowestRoleData.ID;
						}

						_data.Role = recruitRole;
						_data.Rank = AllianceUserData.RoleToRank(_data.Role);
					}
				}
				else
				{
					// In the legacy model the old owner drops to rank 4 and the new owner gets
					// rank 5.
					_data = Singleton<AllianceManager>.Instance.GetAllianceUserData(_oldOwnerID);
					if (_data != null)
					{
						_data.Rank = 4;
					}

					_data = Singleton<AllianceManager>.Instance.GetAllianceUserData(_newOwnerID);
					if (_data != null)
					{
						_data.Rank = 5;
						_usernameOwner = _data.Name;
					}
				}

				// Listeners receive both IDs even if neither member's data was found locally.
				if (onProcessTransferOwnership != null)
				{
					onProcessTransferOwnership(_oldOwnerID, _newOwnerID);
				}
			}   
		}
	}
	#endregion

	#region SET_MEMBER_RANK
	/// <summary>
	/// Applies a rank or role change for one member. On error, the status code is mapped to an
	/// AllianceProcessResult and passed to onProcessPlayerAlliance.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.SET_MEMBER_RANK)]
	protected void ProcessSetMemberRank( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
			ICMultiplayer.AllianceProcessResult _msgId = GetfactionErrorCode(_errorCode);
			if(onProcessPlayerAlliance != null)
			{
				onProcessPlayerAlliance(_msgId);
			}	
		}
		else
		{
			// The payload is the target user ID, followed by either a numeric rank or a role name.
			string _targetId = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();


			int _newRank = -1;
			string _newRole = "None";
			// The second value is first parsed as an int, and any exception makes it a role name
			// instead, so only one of the two locals carries real data. For example, 3 gives rank
			// 3 with role "None", while "Officer" throws and gives role "Officer" with rank -1. A
			// numeric string such as "3" also parses as a rank.
			try
			{
				_newRank = System.Convert.ToInt32(dataEnumerator.Current);
			}
			catch
			{
				_newRole = System.Convert.ToString(dataEnumerator.Current);
			}
			dataEnumerator.MoveNext();

			// OverwriteUserRole decides which of the two values is authoritative.
			OverwriteUserRole(_targetId, _newRole, _newRank);
		}        
	}

	/// <summary>
	/// Writes the new rank or role to a member's AllianceUserData, keeping the other in sync, and
	/// notifies listeners with the previous value. Unknown users are ignored.
	/// </summary>
	private void OverwriteUserRole(string _target_user_id, string _new_role, int _new_rank)
	{
		// If UIManager does not exist yet, the legacy rank model is used.
		bool dev_factionV2 = false;
		if(UIManager.HasInstance)
		{
			dev_factionV2 = UIManager.Instance.DevFactionV2_Active;
		}

		AllianceUserData userData = Singleton<AllianceManager>.Instance.GetAllianceUserData(_target_user_id);
		if (userData != null)
		{
			// The old role and rank are captured before the overwrite so that listeners receive
			// the previous values.
			string t_old_role = userData.Role;
			int t_old_rank = userData.Rank;

			// This is called before Rank is overwritten, so it compares the incoming rank against
			// the stored one.
			ShowRankChangeNotification(userData, _new_rank);

			// In the role model the role is authoritative and Rank is derived from it, so a rank
			// of -1 from ProcessSetMemberRank is never stored. Both the V2 and the rank events
			// fire, the V2 one first.
			if(dev_factionV2)
			{
				//ROLES
				userData.Role = _new_role;
				userData.Rank = AllianceUserData.RoleToRank(userData.Role);

				if(onProcessSetMemberRankV2 != null)
				{
					onProcessSetMemberRankV2(userData, t_old_role);
				}
				if(onProcessSetMemberRank != null)
				{
					onProcessSetMemberRank(userData, t_old_rank);
				}
			}
			else
			{
				//RANKS
				userData.Rank = _new_rank;
				// In the rank model the rank is authoritative and Role is derived with RankToRole.
				// Only the rank event fires.
				userData.Role = AllianceUserData.RankToRole(userData.Rank);

				if(onProcessSetMemberRank != null)
				{
					onProcessSetMemberRank(userData, t_old_rank);
				}
			}
		}
	}

	/// <summary>
	/// Returns at once when the rank is unchanged. Otherwise it branches on whether the rank rises
	/// or falls and on whether the member is the local player (SessionManager.PlayerID).
	/// </summary>
	private void ShowRankChangeNotification(AllianceUserData synUserData, int newRank)
	{
		if (newRank == synUserData.Rank)
		{
			return;
		}

		if (newRank > synUserData.Rank)
		{
			if (Singleton<SessionManager>.Instance.PlayerID == synUserData.Id)
			{
			}
		}
		else
		{
			if (Singleton<SessionManager>.Instance.PlayerID == synUserData.Id)
			{
			}
		}
	}
	#endregion

	#region APPLICANT_USER_DATA
	/// <summary>
	/// Adds players who asked to join. The single payload value is a JSON array of user objects
	/// parsed with MiniJSON. No error code is checked first, and a payload that is not an array of
	/// objects throws InvalidCastException.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.APPLICANT_USER_DATA)]
	protected void ProcessAllianceApplicants( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{       
		string _jsonData = Convert.ToString(dataEnumerator.Current);
		dataEnumerator.MoveNext();
		string _applicantName = string.Empty;
		int _applicantCount = 0;

		System.Collections.Generic.List<object> playerList = (System.Collections.Generic.List<object>)Json.Deserialize(_jsonData);

		foreach (object _item in playerList)
		{
			Dictionary<string, object> _dict = (Dictionary<string, object>)_item;
			// Each applicant starts from blank constructor values and is then filled in by
			// LoadFromDict.
			AllianceUserData _userData = new AllianceUserData( string.Empty, string.Empty, 1, 0, 0, 0, 0 );
			_userData.LoadFromDict(_dict);
			_applicantName = _userData.Name;
			_applicantCount++;

			Singleton<AllianceManager>.Instance.AddAllianceUserData(_userData);
		}

		// The toast is shown once per message, after all applicants are added.
		ToastController.ShowSimpleText("!!FACTION_JOIN_REQUEST_RECEIVED", "whiplash://dat.Action.alliance");
	}
	#endregion

	#region GET_PLAYERS_MATCHING_NAME
	/// <summary>
	/// Holds the result of a player-name search. InviteeUserData is replaced with a fresh list on
	/// every message, so earlier results do not carry over, and an empty JSON array leaves it
	/// empty.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_PLAYERS_MATCHING_NAME)]
	protected void ProcessPlayersMatchingName( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		string _jsonData = Convert.ToString(dataEnumerator.Current);
		dataEnumerator.MoveNext();

		Singleton<AllianceManager>.Instance.InviteeUserData = new List<AllianceUserData>();
		System.Collections.Generic.List<object> playerList = (System.Collections.Generic.List<object>)Json.Deserialize(_jsonData);

		foreach (object _item in playerList)
		{
			Dictionary<string, object> _dict = (Dictionary<string, object>)_item;
			AllianceUserData _userData = new AllianceUserData( string.Empty, string.Empty, 1, 0, 0, 0, 0 );
			_userData.LoadFromDict(_dict);

			Singleton<AllianceManager>.Instance.InviteeUserData.Add(_userData);
		}
	}
	#endregion

	#region UPDATE_ALLIANCE_FUNDS
	/// <summary>
	/// Sets the alliance funds. MoveNext runs before the first read, so the first payload value is
	/// skipped and the amount is taken from the second. No alliance ID check is made.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UPDATE_ALLIANCE_FUNDS)]
	protected void ProcessUpdateAllianceFunds(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		dataEnumerator.MoveNext();
		decimal fundsAmount = System.Convert.ToDecimal(dataEnumerator.Current);
		dataEnumerator.MoveNext();

		// The decimal is narrowed to float, so very large or very precise amounts lose precision.
		Singleton<AllianceManager>.Instance.PlayerAlliance.Funds = (float)fundsAmount;
	}
	#endregion

	#region ADD_ALLIANCE_STORE_ITEM
	[CommMessageHandler(ICMPMessageType.ADD_ALLIANCE_STORE_ITEM)]
	protected void ProcessAddAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0) // error adding
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			// After the alliance ID, two more payload values are stepped over without being read.
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			dataEnumerator.MoveNext();
			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
			}
		}
	}
	#endregion

	#region REMOVE_ALLIANCE_STORE_ITEM
	/// <summary>
	/// The payload is alliance ID, item name and one further value that is stepped over.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.REMOVE_ALLIANCE_STORE_ITEM)]
	protected void ProcessRemoveAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _itemName = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
			}
		}
	}
	#endregion

	#region UP_VOTE_ALLIANCE_CATALOG_ITEM
	/// <summary>
	/// Same payload shape as the remove handler: alliance ID, item name, then one value that is
	/// stepped over.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UP_VOTE_ALLIANCE_CATALOG_ITEM)]
	protected void ProcessUpVoteAllianceCatalogItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _itemName = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
			}
		}
	}
	#endregion

	#region DOWN_VOTE_ALLIANCE_CATALOG_ITEM
	/// <summary>
	/// Same three-value payload as the up-vote handler.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.DOWN_VOTE_ALLIANCE_CATALOG_ITEM)]
	protected void ProcessDownVoteAllianceCatalogItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _itemName = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
			}
		}
	}
	#endregion

	#region BUY_ALLIANCE_STORE_ITEM
	/// <summary>
	/// Same three-value payload as the other catalog handlers.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.BUY_ALLIANCE_STORE_ITEM)]
	protected void ProcessBuyAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _itemName = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
			}
		}
	}
	#endregion

	#region HELP_DATA
	/// <summary>
	/// Carries no CommMessageHandler attribute. It only advances its own copy of the enumerator.
	/// </summary>
	protected void ProcessHelpData(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		dataEnumerator.MoveNext();
	}
	#endregion

	#region BUY_ALLIANCE_COLOR
	/// <summary>
	/// After a successful color purchase for the player's alliance, the color name is added to
	/// AvailableColors.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.BUY_ALLIANCE_COLOR)]
	protected void ProcessBuyAllianceColor(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
			string _errorMsg = string.Empty;
			ErrorCodes.TryGetValue(_errorCode, out _errorMsg);
		}
		else
		{
			string _allianceID = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			string _colorName = Convert.ToString(dataEnumerator.Current);
			dataEnumerator.MoveNext();

			if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceID)
			{
				Singleton<AllianceManager>.Instance.PlayerAlliance.AvailableColors.Add(_colorName);
			}
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// Maps a server MPStatus code to an AllianceProcessResult, and any code not listed falls back
	/// to Error. For example, ERROR_DATABASE_QUERY_FACTION_RANK_IS_FULL becomes
	/// ErrorFactionRankFull, and 0 becomes Error.
	/// </summary>
	protected ICMultiplayer.AllianceProcessResult GetfactionErrorCode(int _result)
	{
		ICMultiplayer.AllianceProcessResult _msgId = ICMultiplayer.AllianceProcessResult.Error;
		
		switch (_result)
		{
			case (int)Multiplayer.Multiplayer.MPStatus.ERROR_DATABASE_QUERY_FACTION_IS_FULL:
			_msgId = ICMultiplayer.AllianceProcessResult.ErrorFactionIsFull;
			break;
			
		case (int)Multiplayer.Multiplayer.MPStatus.ERROR_DATABASE_QUERY_FACTION_IS_REQUEST_ONLY:
			_msgId = ICMultiplayer.AllianceProcessResult.ErrorFactionIsRequestOnly;
			break;
			
		case (int)Multiplayer.Multiplayer.MPStatus.ERROR_DATABASE_QUERY_FACTION_CANNOT_PROMOTE_TO_RANK:
			_msgId = ICMultiplayer.AllianceProcessResult.ErrorPermissionDenyed;
			break;
			
		case (int)Multiplayer.Multiplayer.MPStatus.ERROR_DATABASE_QUERY_FACTION_RANK_IS_FULL:
			_msgId = ICMultiplayer.AllianceProcessResult.ErrorFactionRankFull;
			break;
		}
		
		return ( _msgId );
	}


	#region Rules-Based Event (RBE)

	/// <summary>
	/// Each rules-based event handler logs a nonzero error with LogErrorToConsole and returns
	/// before touching the payload. Here the payload is a list of events.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS)]
	void ProcessGetRulesBasedEvents(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		List<object> _rbeEventsList = (List<object>)dataEnumerator.Current;

		// The progression already reported is loaded from player prefs before parsing, so
		// RBEManager parses against it.
		Singleton<RBEManager>.Instance.LoadReportedRBEProgressionFromPlayerPref();
		Singleton<RBEManager>.Instance.ParseRBEEvents(_rbeEventsList);
	}

	[CommMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS)]
	void ProcessGetRulesBasedEventsProgress(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// The whole progress list is passed with false as the second argument to ParseRBEProgress.
		List<object> _rbeProgressDataList = (List<object>)dataEnumerator.Current;

		Singleton<RBEManager>.Instance.LoadReportedRBEProgressionFromPlayerPref();
		Singleton<RBEManager>.Instance.ParseRBEProgress(_rbeProgressDataList, false);
	}

	[CommMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENT_PROGRESS)]
	void ProcessGetRulesBasedEventProgress(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// Using as string gives null instead of throwing when the first value is not a string.
		string _rbeID = dataEnumerator.Current as string;

		// Without a second value there is no progress dictionary, so nothing is parsed.
		if (!dataEnumerator.MoveNext())
		{
			return;
		}

		Dictionary<string, object> _rbeProgress = (Dictionary<string, object>)dataEnumerator.Current;

		Singleton<RBEManager>.Instance.LoadReportedRBEProgressionFromPlayerPref();
		Singleton<RBEManager>.Instance.ParseSingleRBEProgress(_rbeID, _rbeProgress, null);
	}

	[CommMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENT_LEADERBOARD)]
	void ProcessGetRulesBasedEventLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// Using as gives null when the value is not a dictionary, and that null is passed on to
		// ParseRBELeaderboards.
		Dictionary<string, object> _rbeLeaderboardData = dataEnumerator.Current as Dictionary<string, object>;
		Singleton<RBEManager>.Instance.ParseRBELeaderboards(_rbeLeaderboardData);
	}

	[CommMessageHandler(ICMPMessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD)]
	void ProcessClaimRulesBasedEventMilestoneReward(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// The reward data is expected as the second payload value. The handler returns when it is
		// missing or null.
		if (!dataEnumerator.MoveNext())
		{
			return;
		}

		if (dataEnumerator.Current == null)
		{
			return;
		}
	}

	[CommMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS_MISSION)]
	void ProcessGetRulesBasedEventsMission(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// Unlike GET_RULES_BASED_EVENTS, this parses events without first loading the reported
		// progression from player prefs.
		List<object> _rbeEventsList = (List<object>)dataEnumerator.Current;

		Singleton<RBEManager>.Instance.ParseRBEEvents(_rbeEventsList);
	}

	[CommMessageHandler(ICMPMessageType.SET_RULES_BASED_EVENTS_ALMOST_COMPLETION)]
	void ProcessSetRulesBasedEventsAlmostCompletion(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		//When a user has make an attempt for a rbe mission, it's possible that they came close to the goal but didn't succeed.
		//We want to inform the user about this to get them back into grinding that RBE
		//The mission will call this backend to determine if they are close to obtaining the rbe reward then make this call to get MatchMakingAlmostCompletion value
		//if it is true, this method should occur to get the RBE progress and this progress will validate later if the RBE should be displayed.
		TFServerOp _rbeProgressOp = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(Singleton<SessionManager>.Instance.theSession, null);
		// The block is registered before Execute, so it is already in place when the request goes
		// out. The reply is then handled by ProcessGetRulesBasedEventsProgress.
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, _rbeProgressOp);
		_rbeProgressOp.Execute();
	}

	[CommMessageHandler(ICMPMessageType.CLEAR_RULES_BASED_EVENTS_MISSION)]
	void ProcessClearRulesBasedEventsMissions(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

		if (_response.errorCode != 0)
		{
			LogErrorToConsole(_response, message);
			return;
		}

		// After missions are cleared, progress is fetched again through the same
		// block-then-execute sequence.
		TFServerOp _rbeProgressOp = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(Singleton<SessionManager>.Instance.theSession, null);
		// The block waits for the progress message this request sends.
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, _rbeProgressOp);
		_rbeProgressOp.Execute();
	}

	#endregion

	/// <summary>
	/// WPAdsManager.GrantVideoRewardCallback is called on both the error and success paths, so the
	/// ad flow always gets an answer.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GRANT_VIDEO_REWARD)]
	private void GrantVideoReward(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
		}
		else
		{
			Dictionary<string, object> _rewardDict = (Dictionary<string, object>)dataEnumerator.Current;
		}

		//Notify the Ad Manager that we got our response.
		WPAdsManager.Instance.GrantVideoRewardCallback();
	}

	/// <summary>
	/// Subscribing and unsubscribing go through to the bdh delegate field, which
	/// VerifyAndAwardPurchase invokes when it finishes.
	/// </summary>
	public event Action<string, OffersData, string> onVerifyAndAwardPurchase
	{
		add { bdh += value; }
		remove { bdh -= value; }
	}

	/// <summary>
	/// Completes a verified purchase by updating stock, analytics and telemetry for the current
	/// pending purchase, then invoking the subscribers. Nothing runs on error.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.VERIFY_AND_AWARD_PURCHASE)]
	private void VerifyAndAwardPurchase(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse _response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		int _errorCode = _response.errorCode;

		if (_errorCode != 0)
		{
		}
		else
		{
			Dictionary<string, object> _receiptResults = (Dictionary<string, object>)dataEnumerator.Current;

			//Grab our pending purchase and its offer
			KFFIAPManager.PendingPurchase _pendingPurchase = KFFIAPManager.Instance.getCurrentPurchase();
			// With no pending purchase, the offer ID, offer and analytics ID all stay null. Later
			// steps check for this.
			string _offerID = _pendingPurchase == null ? null : _pendingPurchase.m_OfferID;
			OffersData _offer = _offerID == null ? null : DataManager<OffersDataManager, OffersData>.Instance.GetData(_offerID, true);
			string _analyticsID = _pendingPurchase == null ? null : _pendingPurchase.m_AnalyticsId;

			// Current starts on the receipt. This step moves to the second value, which is not
			// read, and the MoveNext below reaches an optional third value holding the analytics
			// ID.
			dataEnumerator.MoveNext();

			//The backend will send the associated analytics id with the purchase request, if available. 
			//The reason being is that this is much more secure way than sending these values from the client anyways.
			if (dataEnumerator.MoveNext())
			{
				// An analytics ID from the server replaces the local one and is written back to
				// the pending purchase.
				_analyticsID = dataEnumerator.Current.ToString();

				if (_pendingPurchase != null)
				{
					_pendingPurchase.m_AnalyticsId = _analyticsID;
				}
			}

			//This offer is now successfully awarded and then we can decrement the stock. Note, we can assume that this offer is valid
			//because buying an offer that wasn't valid for purchase would've triggered a server-side error to this message.
			if (_pendingPurchase != null)
			{
				// Stock is decremented once per successful message for the pending purchase's
				// offer.
				DataManager<OffersDataManager, OffersData>.Instance.DecrementStock(_pendingPurchase.m_OfferID);
			}

			PlayerInfoScript _playerInfo = PlayerInfoScript.Instance;

			// The transaction count goes up by 1 even when there is no pending purchase.
			// total_spent is added only when the amount is known.
			WPAnalyticsManager.Instance.UpdateProperty("transactions", 1, null);
			if (_pendingPurchase != null)
			{
				WPAnalyticsManager.Instance.UpdateProperty("total_spent", _pendingPurchase.m_AmountUsd, null);
			}

			//Handle telemetry for when you've completed your purchase
			if (_offer != null)
			{
				// Offer telemetry takes priority. Store-item telemetry is used only when there is
				// no offer and the package ID exists in StoreDataManager.
				WPAnalyticsManager.Instance.TrackProposal_Offer(_offer, null, WPAnalyticsManager.ProposalActionType.complete, -1, _offer.StoreItemTagline, _offer.StoreItemDescription, -1, -1, _analyticsID);
			}
			else if (_pendingPurchase != null && !string.IsNullOrEmpty(_pendingPurchase.m_PackageID) &&
				DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(_pendingPurchase.m_PackageID))
			{
				//No offer for this purchase, fetch the store item of its package.
				StoreData _storeItem = DataManager<StoreDataManager, StoreData>.Instance.GetData(_pendingPurchase.m_PackageID, true);
				if (_storeItem != null)
				{
					WPAnalyticsManager.Instance.TrackProposal_Cash(_storeItem, null, WPAnalyticsManager.ProposalActionType.complete, -1, _storeItem.UpsellText, _storeItem.Description, null, _analyticsID);
				}
			}

			//Perform any callbacks if needed
			if (bdh != null)
			{
				// Subscribers receive the offer ID, offer and analytics ID, and any of them may be
				// null.
				bdh(_offerID, _offer, _analyticsID);
			}
		}
	}
	#endregion

	#region Multiplayer.CLASSES

	#region //enums
	/// <summary>
	/// Values are numbered explicitly. GetfactionErrorCode produces only Error and the four
	/// faction-specific errors.
	/// </summary>
	public enum AllianceProcessResult
	{
		SuccessJoin = 0,
		SuccessCreate = 1,
		SuccessJoinAlliance = 2,
		SuccessRequestJoin = 3,
		SuccessPlayerFactionInfo = 4,
		Error = 5,
		ErrorCreateAlreadyExists = 6,
		ErrorRequestJoin = 7,
		ErrorFactionIsRequestOnly = 8,
		ErrorFactionIsFull = 9,
		ErrorPermissionDenyed = 10,
		ErrorFactionRankFull = 11
	}
	#endregion



	private enum States
	{
		WAITING = 0,
		STATUS_READY = 1,
		USER_READY = 2,
		RANK_READY = 3,
		SCREEN_READY = 4,
	}

	/// <summary>
	/// Pairs a message type with the server op tied to it and a no-wait callback flag. executing
	/// always starts false.
	/// </summary>
	private class EndBlockInfo
	{
		public EndBlockInfo(ICMPMessageType inMessage, TFServerOp inOp, bool inNoWaitBlockCallback)
		{
			message = inMessage;
			op = inOp;
			noWaitBlockCallback = inNoWaitBlockCallback;
			executing = false;
		}

		public ICMPMessageType message;
		public TFServerOp op;
		public bool noWaitBlockCallback;
		public bool executing;
	}
	

	/// <summary>
	/// Holds two public-key strings that can be set only through the constructor.
	/// </summary>
	private class CertificateInfo
	{
		public CertificateInfo(string inCertPublicKey, string inCaPublicKey)
		{
			certPublicKey = inCertPublicKey;
			caPublicKey = inCaPublicKey;
		}
		public string certPublicKey{get; private set;}
		public string caPublicKey{get; private set;}
	}
	#endregion

	#region //members
	/// <summary>
	/// Takes the same parameters as the message handlers and returns a bool.
	/// </summary>
	public delegate bool OnMessageReceived( ICMPMessageType messType, List<object>.Enumerator dataEnumerator );
	public delegate bool OnShouldUnblockUI( ICMPMessageType messType );

	public delegate void OnProcessAcceptHeal( string playerId, string wrestlerId, string helperPlayerId, System.DateTime timeSubmission, int progressCurrent, int progressMax );
	public delegate void OnProcessRemoveHealRequest( string playerId, string wrestlerId, System.DateTime timeSubmission );

	/// <summary>
	/// Builds a WPNotification from a raw string-keyed dictionary.
	/// </summary>
	private delegate WPNotification NotificationCreateFn(Dictionary<string,System.Object> dataRaw);

    public enum LeaderboardType
	{
		Global = 0,
		User = 1,
		Faction = 2,
		FeudFaction = 3,
		FeudMember = 4
	}

	public static string external_ip = "0.0.0.0";

	/// <summary>
	/// Static FIFO queues, shared by every ICMultiplayer instance.
	/// </summary>
	private static Queue<MultiplayerCallback> mHandlers = new Queue<MultiplayerCallback>();
	private static Queue<ResponseCallback> mResponseCallbacks = new Queue<ResponseCallback>();

	/// <summary>
	/// The session token starts empty and its time starts at 0.
	/// </summary>
	public static string sessionToken = string.Empty;
	public static long sessionTokenTime = 0;
	#endregion
}
