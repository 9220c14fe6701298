// static data
//==============================================================================

public enum QuestLineEnum
{
	/// <summary>
	/// A league outside every quest line; below Main so Count stays the number of quest lines.
	/// </summary>
	None = -1,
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
