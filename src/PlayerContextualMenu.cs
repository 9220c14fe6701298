/*
 * Opens a popup of buttons for a player or an alliance next to a UI object. When the local
 * AllianceManager data is missing or does not match, it fetches from the server first. Show
 * chooses between showing the popup at once from cached data and sending GetAlliance and/or
 * GetPlayerData requests; their callbacks read AllianceManager and then build the buttons. The
 * popup can hold a profile button, a faction button and any buttons the caller supplies, and it
 * opens only when at least one button exists. A click leads to the player profile, or, if the
 * alliance menu is unlocked, to a deep link to the faction details.
 */
using MisaFen;
using Multiplayer;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerContextualMenu
{
	/// <summary>
	/// String form of the default Guid; it is treated like a missing alliance id.
	/// </summary>
	private static string defaultGuid = default(Guid).ToString();

	public static void Show(GameObject parent, string userId, string allianceId = null, Vector3? offset = default, System.Collections.Generic.List<SimplePopupController.NewButtonContext> customContexts = null)
	{
		// From here on, an empty id or the default Guid string counts as no alliance.
		if (!IAllianceIdValid(allianceId))
		{
			allianceId = null;
		}
		// With no user, only an alliance button and the custom buttons are possible, and the
		// alliance is always fetched before its button is built.
		if (string.IsNullOrEmpty(userId))
		{
			if (!string.IsNullOrEmpty(allianceId))
			{
				// The callback ignores its success flag and payload and looks the alliance up in
				// AllianceManager. If that finds nothing, only the custom buttons are shown.
				GetAlliance(allianceId, delegate(bool s, Dictionary<string, object> d)
				{
					List<SimplePopupController.NewButtonContext> list = new List<SimplePopupController.NewButtonContext>();
					AllianceData allianceData = AllianceManager.Instance.FindAllianceData(allianceId);
					if (allianceData != null)
					{
						list.Add(CreateFactionButtonContext(allianceData));
					}
					if (customContexts != null)
					{
						list.AddRange(customContexts);
					}
					if (list.Count > 0)
					{
						Singleton<SimplePopupController>.Instance.ShowNewContext(GetButtonPosition(parent, offset), list.ToArray());
					}
				});
			}
			else if (customContexts != null)
			{
				Singleton<SimplePopupController>.Instance.ShowNewContext(GetButtonPosition(parent, offset), customContexts.ToArray());
			}
		}
		else if (userId != PlayerInfoScript.Instance.SaveData.PlayerData.ID && (AllianceManager.Instance.GetAllianceUserData(userId) == null || AllianceManager.Instance.GetAllianceUserData(userId).AllianceID != allianceId || (allianceId != null && AllianceManager.Instance.FindAllianceData(allianceId) == null)))
		{
			// Reached for another player when the cached user is missing, belongs to a different
			// alliance than allianceId, or the named alliance is not cached. A null allianceId
			// with a cached user who has an alliance also lands here.
			if (!string.IsNullOrEmpty(allianceId))
			{
				GetAlliance(allianceId, delegate
				{
					AllianceUserData allianceUserData = AllianceManager.Instance.GetAllianceUserData(userId);
					// If the user is cached with the expected alliance after the alliance fetch,
					// no player request is made; otherwise the profile is fetched as well.
					if (allianceUserData != null && allianceUserData.AllianceID == allianceId)
					{
						ShowFromCache(parent, userId, offset, customContexts);
					}
					else
					{
						GetPlayerData(userId, delegate
						{
							ShowFromCache(parent, userId, offset, customContexts);
						});
					}
				});
			}
			else
			{
				GetPlayerData(userId, delegate
				{
					ShowFromCache(parent, userId, offset, customContexts);
				});
			}
		}
		else
		{
			// The local player, or another player whose cached data already matches, is shown
			// without any request.
			ShowFromCache(parent, userId, offset, customContexts);
		}
	}

	private static bool IAllianceIdValid(string allianceId)
	{
		return !string.IsNullOrEmpty(allianceId) && allianceId != defaultGuid;
	}

	private static void ShowFromCache(GameObject parent, string userId, Vector3? offset, System.Collections.Generic.List<SimplePopupController.NewButtonContext> customContexts)
	{
		List<SimplePopupController.NewButtonContext> list = new List<SimplePopupController.NewButtonContext>();
		AllianceUserData allianceUserData = AllianceManager.Instance.GetAllianceUserData(userId);
		if (allianceUserData != null)
		{
			// Buttons are ordered profile, then faction if the user's alliance is cached, then
			// custom. With no cached user, only the custom buttons remain.
			list.Add(CreateProfileButtonContext(allianceUserData));
			if (!string.IsNullOrEmpty(allianceUserData.AllianceID))
			{
				AllianceData allianceData = AllianceManager.Instance.FindAllianceData(allianceUserData.AllianceID);
				if (allianceData != null)
				{
					list.Add(CreateFactionButtonContext(allianceData));
				}
			}
		}
		if (customContexts != null)
		{
			list.AddRange(customContexts);
		}
		if (list.Count > 0)
		{
			Singleton<SimplePopupController>.Instance.ShowNewContext(GetButtonPosition(parent, offset), list.ToArray());
		}
	}

	private static SimplePopupController.NewButtonContext CreateProfileButtonContext(AllianceUserData userData)
	{
		return new SimplePopupController.NewButtonContext
		{
			Title = LORNETIALocalization.Get("!!BUTTON_VIEW"),
			OnClickCallback = delegate
			{
				OnPlayerProfileClicked(userData);
			},
			BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green
		};
	}

	private static SimplePopupController.NewButtonContext CreateFactionButtonContext(AllianceData allianceData)
	{
		return new SimplePopupController.NewButtonContext
		{
			Title = LORNETIALocalization.Get("!!BUTTON_ALLIANCE"),
			OnClickCallback = delegate
			{
				OnPlayerAllianceClicked(allianceData);
			},
			BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green
		};
	}

	private static Vector3 GetButtonPosition(GameObject gameObject, Vector3? offset)
	{
		// Y and Z come from the object position plus the offset. X is replaced by the pointer's
		// world X (first touch, else the mouse) through the main camera, then clamped to the range
		// -4 to 4, so a pointer at world X 6.5 gives 4.
		Vector3 result = gameObject.transform.position;
		if (offset.HasValue)
		{
			result += offset.Value;
		}
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			result.x = Camera.main.ScreenToWorldPoint(touch.position).x;
		}
		else
		{
			result.x = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
		}
		if (result.x < -4f)
		{
			result.x = -4f;
		}
		else if (4f < result.x)
		{
			result.x = 4f;
		}
		return result;
	}

	public static void ShowPlayerProfile(string userId)
	{
		AllianceUserData allianceUserData = AllianceManager.Instance.GetAllianceUserData(userId);
		if (allianceUserData != null)
		{
			OnPlayerProfileClicked(allianceUserData);
		}
	}

	public static void OnPlayerProfileClicked(AllianceUserData userData)
	{
		// Alliance data is passed only when the user has an alliance id that is found in the
		// cache; otherwise it is null.
		AllianceData allianceData = (!string.IsNullOrEmpty(userData.AllianceID)) ? AllianceManager.Instance.FindAllianceData(userData.AllianceID) : null;
		FactionPlayerProfileController.OpenPlayerProfile(userData.Id, allianceData, false);
	}

	public static void OnPlayerAllianceClicked(AllianceData allianceData)
	{
		// A locked alliance menu gets the locked-menu handling instead of the jump.
		if (!BottomMenuController.Instance.IsMenuUnlocked(MenuType.Alliance))
		{
			BottomMenuController.Instance.HandleOnClickLockedMenu(MenuType.Alliance);
			return;
		}
		// The jump target is set before the jump starts.
		Singleton<DeepLinkManager>.Instance.JumpToFactionDetails(allianceData);
		Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
	}

	private static void GetAlliance(string allianceId, MessageCallback callback)
	{
		// The wait for the GET_ALLIANCE reply is tied to this op and set up before Execute is
		// called.
		TFServerOp op = Multiplayer.Multiplayer.GetAlliance(SessionManager.Instance.theSession, allianceId, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALLIANCE, null, op);
		op.Execute();
	}

	private static void GetPlayerData(string userId, MessageCallback callback)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetPlayerProfileById(SessionManager.Instance.theSession, userId, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_PLAYER_PROFILE_BY_ID, null, op);
		op.Execute();
	}
}
