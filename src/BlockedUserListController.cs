/*
 * Shows the player's blocked users as one prefab entry per user under a scroll view, and keeps
 * that list in step while the popup is open. On push, it subscribes to the player data's block and
 * unblock events and rebuilds the list from the stored blocked users. A later block adds one
 * entry, and an unblock destroys the first entry with the matching UUID. CloseScreen removes both
 * subscriptions.
 */
using System.Collections;
using MisaFen;
using UnityEngine;

public class BlockedUserListController : PopupContentScreen
{
	public Transform ScrollView;
	public GameObject PrefabBlockedUserEntry;

	public override void Setup()
	{
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		InputLock.Unlock();
		SetTitle("!!BLOCKED_USERS", false, -1f);
		MenuShowFunc();
		return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine()
	{
		return base.PopRoutine();
	}

	public void MenuShowFunc()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser += OnBlockUser;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser += OnUnBlockUser;
		Populate();
	}

	public void Populate()
	{
		// Clearing first keeps a repeated push from duplicating entries.
		ScrollView.DestroyAllChildren();
		var enumerator = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetBlockedUsersEnumerator();
		while (enumerator.MoveNext())
		{
			var item = enumerator.Current;
			GameObject child = ScrollView.InstantiateAsChild(PrefabBlockedUserEntry);
			WLUIBlockedUserItem entry = child.GetComponent<WLUIBlockedUserItem>();
			if (entry != null)
			{
				entry.UUID = item.Key;
				entry.Name.text = item.Value;
			}
		}
	}

	public void MenuHideFunc()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser -= OnBlockUser;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser -= OnUnBlockUser;
	}

	public override void CloseScreen()
	{
		MenuHideFunc();
		base.CloseScreen();
	}

	private void OnBlockUser(string udid)
	{
		string userName;
		// An id with no stored name adds no entry.
		if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.FindBlockedUserName(udid, out userName))
		{
			GameObject child = ScrollView.InstantiateAsChild(PrefabBlockedUserEntry);
			WLUIBlockedUserItem entry = child.GetComponent<WLUIBlockedUserItem>();
			if (entry != null)
			{
				entry.UUID = udid;
				entry.Name.text = userName;
			}
		}
	}

	private void OnUnBlockUser(string udid)
	{
		foreach (WLUIBlockedUserItem item in ScrollView.GetComponentsInChildren<WLUIBlockedUserItem>())
		{
			if (item.UUID == udid)
			{
				Object.Destroy(item.gameObject);
				// Only the first match is removed, so two entries with one id need two unblock
				// events.
				break;
			}
		}
	}
}
