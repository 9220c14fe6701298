/*
 * Opens the grab bag screen for an unclaimed bag from a coroutine while holding the global input
 * lock. It first pops the inventory modal if that is on top and waits for the UI queue to settle.
 * It then pushes the grab bag screen with the bag wrapped in a GrabBagInfo. SetInputLock keeps
 * Lock and Unlock calls paired, and OnDestroy releases the lock.
 */
using System.Collections;
using MisaFen;

public class InventoryOpenController : LORNETIASingleton<InventoryOpenController>
{
	private bool mInputLock;

	public void GrabBag(GrabBag bag)
	{
		StartCoroutine(DoOpenGrabBag(bag));
	}

	private IEnumerator DoOpenGrabBag(GrabBag bag)
	{
		SetInputLock(true);
		if (Singleton<UIManager>.Instance.TopScreen().m_PrefabShortName == "frontEnd_inventory_modal")
		{
			Singleton<UIManager>.Instance.QueuePop(false);
		}
		// Waits only while the screen is busy and queued work remains, so the push goes ahead as
		// soon as either condition ends.
		while (Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount > 0)
		{
			yield return null;
		}
		GrabBagInfo grabBagInf = new GrabBagInfo();
		grabBagInf.SetUnclaimedGrabBag(bag);
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("grabbag", grabBagInf);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);
		SetInputLock(false);
	}

	/// <summary>
	/// Lock and Unlock run only on a change of state, so repeated calls with the same value never
	/// lock twice or unlock a lock this object does not hold.
	/// </summary>
	private void SetInputLock(bool _lock)
	{
		if (mInputLock != _lock)
		{
			mInputLock = _lock;
			if (mInputLock)
			{
				InputLock.Lock();
			}
			else
			{
				InputLock.Unlock();
			}
		}
	}

	/// <summary>
	/// Releases the lock if the object is destroyed before the coroutine reaches its unlock step.
	/// </summary>
	public override void OnDestroy()
	{
		SetInputLock(false);
		base.OnDestroy();
	}
}
