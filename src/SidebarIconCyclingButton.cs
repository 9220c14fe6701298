/*
 * Rotates a sidebar Icon through a list of data items, showing each for IconSwitchInterval seconds
 * on MainThread's coroutine runner. StartCycle throttles restarts: within one interval of the last
 * start it stores the list and schedules one delayed retry; otherwise it stops any running cycle
 * and starts a new one. Subclasses supply the icon comparison, the icon loading and the stack
 * update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Commands;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

[Serializable]
public abstract class SidebarIconCyclingButton<T> : SidebarButton where T : LoadableData
{
	[Header("icon cycling")]
	public float IconSwitchInterval = 2f;
	public Image Icon;

	public UITweenController IconShowTween;
	public UITweenController IconHideTween;

	private bool isCycling = false;
	private bool iconShown = false;
	private float timeOfLastCycle = 0f;
	private Coroutine cycleCo;
	private Coroutine cycleDelayCo;
	private List<T> pendingDataList;
	private T currData;

	public abstract bool IsIconDifferent(T a, T b);

	public abstract void UpdateStack();

	public abstract IEnumerator UpdateIcon(T data);

	public virtual void StartCycle(List<T> dataList)
	{
		float currentTime = Time.time;

		// timeOfLastCycle starts at 0, so a first call at Time.time 1.5 with the default 2-second
		// interval also takes this delayed path.
		if ((currentTime - timeOfLastCycle) < IconSwitchInterval)
		{
			// just update the pending datalist, and schedule to start it later
			if (dataList != null && dataList.Count > 0)
			{
				// Clearing isCycling ends a running Cycle after its current command; only one
				// RestartCycle is pending at a time, and later calls just replace the pending
				// list.
				isCycling = false;

				pendingDataList = dataList;
				if (cycleDelayCo == null)
				{
					cycleDelayCo = Singleton<MainThread>.Instance.StartCoroutine(RestartCycle());
				}
			}
		}
		else
		{
			if (dataList != null && dataList.Count > 0)
			{
				timeOfLastCycle = Time.time;
				isCycling = true;

				if (cycleCo != null)
					Singleton<MainThread>.Instance.StopCoroutine(cycleCo);

				cycleCo = Singleton<MainThread>.Instance.StartCoroutine(Cycle(dataList));
			}
		}
	}

	IEnumerator RestartCycle()
	{
		yield return new WaitForSeconds(IconSwitchInterval);
		StartCycle(pendingDataList);
		cycleDelayCo = null;
	}

	IEnumerator Cycle(List<T> dataList)
	{
		List<T> mDataList = new List<T>(dataList);

		UpdateStack();

		if (mDataList != null && mDataList.Count > 0)
		{
			int listIndex = 0;
			bool isIconChanged = currData == null || IsIconDifferent(currData, mDataList[0]);

			while (isCycling)
			{
				currData = mDataList[listIndex];

				SerialCommand command = new Commands.SerialCommand();
				if (isIconChanged)
				{
					command.Add(new CoroutineCommand(()=>UpdateIcon(currData)));
					command.Add(new UITweenCommand(IconShowTween));
				}
				command.Add(new WaitCommand(IconSwitchInterval));

				// The index wraps, so three items run 0, 1, 2, 0; the hide tween, icon load and
				// show tween play only between items that IsIconDifferent reports as different.
				listIndex = (listIndex + 1) % mDataList.Count;
				T nextData = mDataList[listIndex];
				isIconChanged = IsIconDifferent(currData, nextData);

				if(isIconChanged)
				{
					command.Add(new UITweenCommand(IconHideTween));
				}

				command.Start();
				while (command.inProgress)
				{
					yield return null;
				}
			}
		}
	}
}
