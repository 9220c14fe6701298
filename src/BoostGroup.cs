/*
 * Holds a titled group of boost data and related wrestler items.
 */
using System.Collections.Generic;

public class BoostGroup
{
	public string Title;

	public List<BoostData> Boosts = new List<BoostData>();

	public List<WrestlerItem> Characters = new List<WrestlerItem>();
}
