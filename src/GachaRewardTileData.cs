/// <summary>
/// Sort key and display data for one merged reward tile: its type, the first item seen for it, and
/// the min/max range built during merging. CompareTo orders tiles first by the integer value of
/// type, then within a type by a per-type rule. Wrestler comparisons read
/// GachaLootTableController's static featured-order cache, so that cache must be filled before
/// sorting. GetMarkNumberFromName extracts the number used to order gear.
/// </summary>
public class GachaRewardTileData : ScrollerDataBase, System.IComparable<GachaRewardTileData>
{
	public GachaRewardType type;
	public InventoryItem itemRewarded;
	public int min;
	public int max;

	public int CompareTo(GachaRewardTileData otherReward)
	{
		if (otherReward == null)
		{
			// A null other sorts before this tile.
			return 1;
		}

		if (this.type == otherReward.type)
		{
			switch (this.type)
			{
				case GachaRewardType.Wrestler:
					int thisFeaturedOrder = GachaLootTableController.GetFeaturedWrestlerOrder(this.itemRewarded.Poster.WrestlerToRecruit.GroupID);
					int thatFeaturedOrder = GachaLootTableController.GetFeaturedWrestlerOrder(otherReward.itemRewarded.Poster.WrestlerToRecruit.GroupID);

					// Featured wrestlers come first, in featured order. For two unfeatured
					// wrestlers, a higher max (rarity) sorts earlier, so max 5 comes before max 3;
					// an equal max falls back to comparing group IDs.
					if (thisFeaturedOrder >= 0 && thatFeaturedOrder >= 0)
					{
						return thisFeaturedOrder.CompareTo(thatFeaturedOrder);
					}
					else if (thisFeaturedOrder >= 0 && thatFeaturedOrder == -1)
					{
						return -1;
					}
					else if (thisFeaturedOrder == -1 && thatFeaturedOrder >= 0)
					{
						return 1;
					}
					else
					{
						if (this.max != otherReward.max)
						{
							return otherReward.max - this.max;
						}
						return this.itemRewarded.Poster.WrestlerToRecruit.GroupID.CompareTo(otherReward.itemRewarded.Poster.WrestlerToRecruit.GroupID);
					}

				case GachaRewardType.Shard:
					return this.itemRewarded.Currency.CurrencyName.CompareTo(otherReward.itemRewarded.Currency.CurrencyName);
				case GachaRewardType.Firmware:
					return this.itemRewarded.Currency.CurrencyName.CompareTo(otherReward.itemRewarded.Currency.CurrencyName);
				case GachaRewardType.ResearchToken:
					return this.itemRewarded.Currency.CurrencyName.CompareTo(otherReward.itemRewarded.Currency.CurrencyName);
				case GachaRewardType.Gear:
					// Gear sorts by the extracted mark number rather than the name text, so mark 9
					// comes before mark 10.
					return GetMarkNumberFromName(this.itemRewarded.Currency.CurrencyName).CompareTo(GetMarkNumberFromName(otherReward.itemRewarded.Currency.CurrencyName));
			}
		}
		// Same-type tiles of any type not handled above reach this line and compare as equal.
		return ((int)this.type).CompareTo((int)otherReward.type);
	}

	public static int GetMarkNumberFromName(string GearName)
	{
		int toRet = 0;

		// The checks run from 20 down so a two-digit mark matches before its single digits: "Mk12"
		// gives 12, not 1 or 2. A name containing none of these digits gives 0.
		if (GearName.Contains("20"))
			toRet = 20;
		else if (GearName.Contains("19"))
			toRet = 19;
		else if (GearName.Contains("18"))
			toRet = 18;
		else if (GearName.Contains("17"))
			toRet = 17;
		else if (GearName.Contains("16"))
			toRet = 16;
		else if (GearName.Contains("15"))
			toRet = 15;
		else if (GearName.Contains("14"))
			toRet = 14;
		else if (GearName.Contains("13"))
			toRet = 13;
		else if (GearName.Contains("12"))
			toRet = 12;
		else if (GearName.Contains("11"))
			toRet = 11;
		else if (GearName.Contains("10"))
			toRet = 10;
		else if (GearName.Contains("9"))
			toRet = 9;
		else if (GearName.Contains("8"))
			toRet = 8;
		else if (GearName.Contains("7"))
			toRet = 7;
		else if (GearName.Contains("6"))
			toRet = 6;
		else if (GearName.Contains("5"))
			toRet = 5;
		else if (GearName.Contains("4"))
			toRet = 4;
		else if (GearName.Contains("3"))
			toRet = 3;
		else if (GearName.Contains("2"))
			toRet = 2;
		else if (GearName.Contains("1"))
			toRet = 1;

		return toRet;
	}
}
