/*
 * Describes one sort choice for a wrestler list: either a SortTypeEnum or a custom compare
 * delegate, plus a reversed flag. Only the enum and the flag are stored in a dictionary and read
 * back from one, under the keys "Sort" and "Rv". Static helpers turn a sort type into its
 * localized name and into a localized direction label for the current flag. GetDirection maps a
 * type and flag to the boolean direction, flipping the flag for some types and passing it through
 * for the rest.
 */
using System.Collections.Generic;
using MisaFen;

public class SortEntry
{
    public bool Reversed;
    /// <summary>
    /// The delegate constructor leaves SortType at Count, which GetName and GetDirectionLabel both
    /// turn into an empty string.
    /// </summary>
    public WrestlerComparer.SortFunction.CompareFunction compareFunctionOverride = null;

    public SortTypeEnum SortType = SortTypeEnum.Count;

    public SortEntry( SortTypeEnum sortType, bool reversed = false )
    {
        SortType = sortType;
        Reversed = reversed;
    }

	public SortEntry(WrestlerComparer.SortFunction.CompareFunction compareFunction, bool reversed = false)
	{
		compareFunctionOverride = compareFunction;
		Reversed = reversed;
	}

    public SortEntry(Dictionary<string, object> dict)
    {
        Deserialize(dict);
    }

    /// <summary>
    /// Dictionary.Add throws if "Sort" or "Rv" is already present, so pass a dictionary without
    /// those keys; compareFunctionOverride is not written.
    /// </summary>
    public void SaveToDict( Dictionary<string, object> dict )
    {
        dict.Add("Sort", (int)SortType);
        dict.Add( "Rv", Reversed );
    }

    void Deserialize(Dictionary<string, object> dict)
    {
        // Passes 0 and false as defaults for missing keys; the stored int is cast back to the enum
        // without a range check.
        SortType = (SortTypeEnum)TFUtils.LoadInt(dict, "Sort", 0);
        Reversed = TFUtils.LoadBool(dict, "Rv", false);
    }


    public string GetName()
    {
        return GetName( SortType );
    }

    /// <summary>
    /// Any type without a case, including Count, returns an empty string instead of a localized
    /// name.
    /// </summary>
    public static string GetName( SortTypeEnum sortType )
    {
        switch (sortType)
        {
            case SortTypeEnum.Newest:
                return LORNETIALocalization.Get("!!SORT_NEWEST");
            case SortTypeEnum.Alphabetical:
                return LORNETIALocalization.Get("!!SORT_ALPHABETICAL");
            case SortTypeEnum.Level:
                return LORNETIALocalization.Get("!!SORT_LEVEL");
            case SortTypeEnum.Talent:
                return LORNETIALocalization.Get("!!SORT_TALENT");
            case SortTypeEnum.Rarity:
                return LORNETIALocalization.Get("!!SORT_RARITY");
            case SortTypeEnum.Trainer:
                return LORNETIALocalization.Get("!!SORT_TRAINER");
            case SortTypeEnum.Skin:
                return LORNETIALocalization.Get("!!SORT_SKIN");

            case SortTypeEnum.HP:
                return LORNETIALocalization.Get("!!HP");
            case SortTypeEnum.ATK:
                return LORNETIALocalization.Get("!!ATK");
            case SortTypeEnum.PWR:
                return LORNETIALocalization.Get("!!PWR");
            case SortTypeEnum.AGI:
                return LORNETIALocalization.Get("!!AGI");
            case SortTypeEnum.TEC:
                return LORNETIALocalization.Get("!!TEC");
            case SortTypeEnum.RES:
                return LORNETIALocalization.Get("!!RES");
            case SortTypeEnum.CHT:
                return LORNETIALocalization.Get("!!CHT");
            case SortTypeEnum.Favorites:
                return LORNETIALocalization.Get("!!FAVORITES");
            case SortTypeEnum.InUse:
                return LORNETIALocalization.Get("!!IN_USE");

            case SortTypeEnum.WrestlerGroup:
                return LORNETIALocalization.Get("!!SORT_SS_GROUP");
            case SortTypeEnum.Era:
                return LORNETIALocalization.Get("!!SORT_ERA");
            case SortTypeEnum.WrestlerToRecruit:
                return LORNETIALocalization.Get("!!SORT_RECRUITABLE");
            case SortTypeEnum.AbilityColor:
                return LORNETIALocalization.Get("!!SORT_ABILITY_COLOR");


            case SortTypeEnum.TrainingPoint:
                return LORNETIALocalization.Get("!!SORT_TP");
            case SortTypeEnum.SellValue:
                return LORNETIALocalization.Get("!!SORT_PRICE");
			case SortTypeEnum.GemFocus:
				return LORNETIALocalization.Get("!!SORT_GEM_FOCUS");
            case SortTypeEnum.MaxLevel:
                return LORNETIALocalization.Get("!!SORT_UPGRADE");
            case SortTypeEnum.CollectionID:
                return LORNETIALocalization.Get("!!SORT_COLLECTIONID");
        }
        return string.Empty;
    }

    public string GetDirectionLabel()
    {
        return GetDirectionLabel(SortType, Reversed );
    }

    /// <summary>
    /// Only two keys carry the up and down meanings, and they swap roles between groups: an
    /// unreversed alphabetical-style sort shows the ascending key, an unreversed numeric sort shows
    /// the descending one.
    /// </summary>
    public static string GetDirectionLabel( SortTypeEnum sortType, bool reversed )
    {
        switch (sortType)
        {
			case SortTypeEnum.GemFocus:
			case SortTypeEnum.Alphabetical:
			case SortTypeEnum.Era:
			case SortTypeEnum.WrestlerGroup:
			return reversed ? LORNETIALocalization.Get("!!SORT_DESCENDING") : LORNETIALocalization.Get("!!SORT_ASCENNDING"); //"Z-A" : "A-Z";
			// Numeric sorts such as levels, stats and prices: unreversed shows the descending
			// label, reversed shows ascending.
			case SortTypeEnum.Level:
			case SortTypeEnum.Rarity:
			case SortTypeEnum.MaxLevel:
			case SortTypeEnum.CollectionID:
			case SortTypeEnum.Trainer:
			case SortTypeEnum.HP:
			case SortTypeEnum.ATK:
			case SortTypeEnum.PWR:
			case SortTypeEnum.AGI:
			case SortTypeEnum.TEC:
			case SortTypeEnum.RES:
			case SortTypeEnum.CHT:
			case SortTypeEnum.TrainingPoint:
			case SortTypeEnum.SellValue:
				return reversed ? LORNETIALocalization.Get("!!SORT_ASCENNDING") : LORNETIALocalization.Get("!!SORT_DESCENDING"); //"Higher First" : "Lower First";
				// Skin sort type has a reverse order
			case SortTypeEnum.Skin:
				return reversed ? LORNETIALocalization.Get("!!SORT_ASCENNDING") : LORNETIALocalization.Get("!!SORT_DESCENDING"); // reversed ? "Lower First" : "Higher First";
			// Presence-based sorts show first or last rather than a numeric direction.
			case SortTypeEnum.Talent:
			case SortTypeEnum.Newest:
			case SortTypeEnum.Favorites:
			case SortTypeEnum.InUse:
			case SortTypeEnum.AbilityColor:
				return reversed ? LORNETIALocalization.Get("!!SORT_LAST") : LORNETIALocalization.Get("!!SORT_FIRST"); // "First" : "Last";
			// The only type whose label names the recruit state instead of an order.
			case SortTypeEnum.WrestlerToRecruit:
				return reversed ? LORNETIALocalization.Get("!!SORT_RECRUITED") : LORNETIALocalization.Get("!!SORT_RECRUITABLE"); //"Recruited" : "Recruitable";
        }
        return string.Empty;
    }
	
	/// <summary>
	/// Only CollectionID, MaxLevel, the seven stats, TrainingPoint and SellValue return the
	/// inverted flag; every other type, including unlisted ones through default, returns it
	/// unchanged.
	/// </summary>
	public static bool GetDirection(SortTypeEnum _sortType, bool _reverse)
	{
		switch(_sortType) 
		{
			// Talent and level is by default reversed
			case SortTypeEnum.Talent:
			case SortTypeEnum.Level:
			case SortTypeEnum.GemFocus:
			case SortTypeEnum.Rarity:
			case SortTypeEnum.Era:
			case SortTypeEnum.Trainer:
				return _reverse;
			// Skin sort type has a reverse order
			case SortTypeEnum.Skin:
				return _reverse;
			// Inverts the flag even though GetDirectionLabel groups CollectionID with Level and
			// Rarity, which pass it through here.
			case SortTypeEnum.CollectionID:
				return !_reverse;
			// Some sorts are by default ascending
			case SortTypeEnum.Alphabetical:
			case SortTypeEnum.WrestlerGroup:
				return _reverse;
			case SortTypeEnum.MaxLevel:
			case SortTypeEnum.HP:
			case SortTypeEnum.ATK:
			case SortTypeEnum.PWR:
			case SortTypeEnum.AGI:
			case SortTypeEnum.TEC:
			case SortTypeEnum.RES:
			case SortTypeEnum.CHT:
			case SortTypeEnum.TrainingPoint:
			case SortTypeEnum.SellValue:
				return !_reverse;
			// By default, feature talents on the right side of the list
			case SortTypeEnum.Newest:
			case SortTypeEnum.Favorites:
			case SortTypeEnum.InUse:
			case SortTypeEnum.AbilityColor:
				return _reverse;
			// Unlisted types, including Count from a delegate-based entry, keep the flag as given.
			default:
				return _reverse;
		}
	}

}
