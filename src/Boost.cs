/// <summary>
/// Holds the data for one boost (icon name, benefit text and rarity), and ToString returns the
/// benefit text.
/// </summary>
public class Boost
{
	public string IconName;

	public string BoostBenefit;

	public int Rarity;

	public Boost(string icon, string benefit, int rarity = 0)
	{
		IconName = icon;
		BoostBenefit = benefit;
		Rarity = rarity;
	}

	public override string ToString()
	{
		return BoostBenefit;
	}
}
