// static data
//==============================================================================

public enum QuestLineEnum
{
	/// <summary>
	/// Values run from Main at 0 up to FightCard at 6.
	/// </summary>
	Main,
	Special,
	Event,
	Recurrent,
	Daily,
	Tutorial,
	FightCard,
	/// <summary>
	/// Count is 7, the number of quest lines, so keep it last.
	/// </summary>
	Count,
}
