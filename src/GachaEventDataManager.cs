/*
 * Loads gacha event definitions from a JSON blueprint and turns them into timed statuses for the
 * UI. GetCurrentEvents filters the database by tutorial progress, then classifies each entry as
 * permanent, running or upcoming by comparing its start and end with server UTC time. The
 * time-left, active and free-pull helpers work on those statuses or on raw entries. An entry whose
 * start and end both equal DateTime.MinValue is treated as always running.
 */
using MisaFen;
using System.Collections.Generic;
using System;
using System.IO;

public class GachaEventDataManager : DataManager<GachaEventDataManager, GachaEventData>
{
	public GachaEventDataManager()
	{
		// Event entries refer to currencies (Event.Currency) and weight tables
		// (Event.WeightTable), so those managers are registered as dependencies of this one.
		AddDependency(CurrencyDataManager.Instance);
		AddDependency(GachaWeightDataManager.Instance);
	}

	override protected string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_GachaEvents.json");
	}

	public uint GetEventGachaTimeLeft(GachaEventStatus _gachastatus)
	{
		uint activeTimeLeft;

		if (_gachastatus == null)
		{
			return 0;
		}

		// Non-limited events have no countdown, so they report zero.
		if (!_gachastatus.LimitedTimeGacha)
		{
			return 0;
		}

		// All three times are unsigned, so a subtraction would wrap around when the later time
		// is already past.
		uint currentTime = TFUtils.ServerTimeUtc.UnixTimestamp();
		uint startTime = _gachastatus.Event.StartTime.UnixTimestamp();
		uint endTime = _gachastatus.Event.EndTime.UnixTimestamp();

		// This value is read only in the before-start branch, where startTime is greater than
		// currentTime and the difference cannot wrap.
		uint startSecondsLeft = startTime - currentTime;
		// Zero once the end has passed, so callers get zero for an ended event.
		uint endSecondsLeft = endTime > currentTime ? endTime - currentTime : 0;

		// Example: with start 1000 and end 5000, the result is 600 at time 400 (seconds until
		// start), 3000 at time 2000 (seconds until end), and 0 at time 6000.
		if (currentTime < startTime) // countdown to the event is starting
		{
			activeTimeLeft = startSecondsLeft;
		}
		else // countdown to the event is ending
		{
			activeTimeLeft = endSecondsLeft;
		}

		return activeTimeLeft;
	}

	public bool IsEventActive(GachaEventData eventData)
	{
		DateTime currentTime = TFUtils.ServerTimeUtc;

		if (eventData != null)
		{
			// These are fractional minutes, and they turn negative once that moment has passed.
			float startMinutesLeft = (float)(eventData.StartTime - currentTime).TotalMinutes;
			float endMinutesLeft = (float)(eventData.EndTime - currentTime).TotalMinutes;

			// A start and end both at DateTime.MinValue mark an always-on event.
			if (eventData.StartTime == eventData.EndTime && eventData.StartTime == DateTime.MinValue)
			{
				return true;
			}
			else if (startMinutesLeft <= 0 && endMinutesLeft >= 0)
			{
				// Both bounds are inclusive, so the event counts as active from exactly its start
				// through exactly its end.
				return true;
			}
		}
		return false;
	}

    static public int GetFreeLootCount(GachaEventStatus _e)
    {
        if(_e == null)
        {
            return 0;
        }
        
        // Integer division gives the number of whole pulls the balance pays for: for example, 250
        // held at a cost of 100 gives 2. The Cost > 0 check keeps a zero cost from dividing by
        // zero, and an event with no currency yields 0.
        if (_e.Event.Currency != null && _e.Event.Cost > 0)
	    {
        return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(_e.Event.Currency.ID) / _e.Event.Cost;
	    }

        return 0;
    }

	public List<GachaEventStatus> GetCurrentEvents()
	{
		List<GachaEventStatus> eventList = new List<GachaEventStatus>();
		DateTime currentTime = TFUtils.ServerTimeUtc;
		foreach (var eventData in GetDatabase())
		{
			// Once the tutorial is complete, every entry except GachaBase_Premium_00 is
			// considered; before that, only the three listed IDs are.
			if(Singleton<TutorialController>.Instance.IsFTUEComplete())
			{
				if(eventData.ID == "GachaBase_Premium_00")
                {
                    continue;
                }
			}
			else
			{
				switch(eventData.ID)
				{
					case "GachaBase_Premium_00":
					case "GachaEvent_Loot":
					case "VictoryGacha":
					break;
					
					default:
					continue;
				}
			}

			float minutesBeforeStart = (float)(eventData.StartTime - currentTime).TotalMinutes;
			float minutesBeforeEnd = (float)(eventData.EndTime - currentTime).TotalMinutes;

			if (eventData.StartTime == eventData.EndTime && eventData.StartTime == DateTime.MinValue)
			{
				GachaEventStatus gachaEvent = new GachaEventStatus();
				gachaEvent.Event = eventData;
				gachaEvent.Active = true;
				gachaEvent.LimitedTimeGacha = false;
				gachaEvent.DisplayText = eventData.Name;
				eventList.Add(gachaEvent);
			}
			else if (minutesBeforeStart <= 0 && minutesBeforeEnd >= 0)
			{
				GachaEventStatus gachaEvent = new GachaEventStatus();
				gachaEvent.Event = eventData;
				gachaEvent.Active = true;
				gachaEvent.LimitedTimeGacha = true;
				// minutesBeforeEnd is truncated to whole minutes for the display text.
				gachaEvent.DisplayText = eventData.Name + " for " + LeagueData.FormatTimeString((int)minutesBeforeEnd);
				eventList.Add(gachaEvent);
			}
			else if (minutesBeforeStart > 0)
			{
				// An upcoming entry is skipped if an earlier entry with the same ID already
				// produced a status in this pass.
				GachaEventStatus gachaEvent = eventList.Find((GachaEventStatus m) => { return m.Event.ID == eventData.ID; });

				if (gachaEvent != null)
					continue;

				// Upcoming events appear only inside the preview window. With
				// SpecialQuestPreviewHours at 24, the window is 1440 minutes, so an event starting
				// in 2000 minutes is left out. Entries already past their end match no branch and
				// are dropped.
				if (minutesBeforeStart > MiscParams.SpecialQuestPreviewHours * 60)
					continue;

				gachaEvent = new GachaEventStatus();
				gachaEvent.Event = eventData;
				gachaEvent.Active = false;
				gachaEvent.LimitedTimeGacha = true;
				gachaEvent.DisplayText = eventData.Name + " in " + LeagueData.FormatTimeString((int)minutesBeforeStart);
				eventList.Add(gachaEvent);
			}
		}
		return eventList;
	}
}
