/*
 * RBE event version of the cycling sidebar button: icons compare by EventSidebarIcon path,
 * UpdateIcon loads that texture into Icon, and UpdateStack shows RBEManager's current stack count
 * on the bubble spawner.
 */
using MisaFen;
using System.Collections;

[System.Serializable]
public class SidebarRBEEventButton : SidebarIconCyclingButton<RBEEventData>
{
	public override bool IsIconDifferent(RBEEventData a, RBEEventData b)
	{
		return a.EventSidebarIcon != b.EventSidebarIcon;
	}

	public override IEnumerator UpdateIcon(RBEEventData rbeEventData)
	{
		if(rbeEventData != null)
		{
			bool isDone = false;
			MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(rbeEventData.EventSidebarIcon, Icon, null, (string s, UnityEngine.Texture t, object o)=>
			{
				isDone = true;
			}, false, true, null, 0f);

			// Yields until the load callback sets isDone, keeping the cycling command in progress
			// until then; null data returns at once.
			while (!isDone)
			{
				yield return null;
			}
		}
	}

	public override void UpdateStack()
	{
		int count = Singleton<RBEManager>.Instance.GetCurrentRBEStackCount();
		if (stackSpawner != null)
		{
			stackSpawner.SetCount(count, false);
		}
	}
}
