/*
 * Sorts WrestlerItem values by an ordered list of keys built from SortEntry objects. Each entry
 * supplies its own compare delegate or one chosen by its SortType, and types with no built-in key
 * are dropped. Compare tries the keys in order and returns the first non-zero result, with its
 * sign flipped for reversed entries. It reports a tie when all keys agree or the list is empty. A
 * key that throws counts as a tie, so the next key decides. Stat keys build a fresh PlayerState
 * for each item on every comparison.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class WrestlerComparer : IComparer<WrestlerItem>
{
	
	/// <summary>
	/// Pairs a compare delegate with a flag that negates its result.
	/// </summary>
	public class SortFunction
	{
		public delegate int CompareFunction(WrestlerItem a, WrestlerItem b);
		
		public CompareFunction Function;
		public bool Reversed;
		
		public SortFunction(CompareFunction func, bool reversed)
		{
			Function = func;
			Reversed = reversed;
		}
	}
	
	List<SortFunction> mSortFunctions = new List<SortFunction>();
	
	public WrestlerComparer(List<SortEntry> sortEntries)
	{
		foreach (SortEntry sortEntry in sortEntries)
		{
			// An override delegate takes precedence over SortType, and GetCompareFunction returns
			// null for types it does not list, which the check below skips.
			SortFunction.CompareFunction func = sortEntry.compareFunctionOverride ?? GetCompareFunction(sortEntry.SortType);
			
			if (func != null)
				mSortFunctions.Add(new SortFunction(func, sortEntry.Reversed));
		}
	}
	
    public int Compare(WrestlerItem a, WrestlerItem b)
    {
		foreach (SortFunction func in mSortFunctions)
		{
			int result = 0;
			
			// Any exception from a key, such as a null Form or a missing stable, leaves result at
			// 0 and moves on to the next key.
			try
			{
				result = func.Function(a, b);
			}
			catch (Exception)
			{
			}
			
			if (result != 0)
				return func.Reversed ? -1 * result : result;
		}
		
        return 0;
    }
	
	private int Alphabetical(WrestlerItem a, WrestlerItem b)
	{
		string regex = string.Empty;
		Regex rgx = null;
		
		string wrestlerprefabnameA = a.Form.Name;
		string wrestlerprefabnameB = b.Form.Name;
		
		// The pattern is anchored and case-sensitive, so only a leading "The " is removed: "The
		// Brute" sorts as "Brute", while "Theo" is unchanged.
		regex = "^The ";
		rgx = new Regex(regex);
		
		wrestlerprefabnameA = rgx.Replace(wrestlerprefabnameA, string.Empty);
		wrestlerprefabnameB = rgx.Replace(wrestlerprefabnameB, string.Empty);
		
		return wrestlerprefabnameA.CompareTo (wrestlerprefabnameB);
	}

    /// <summary>
    /// Talent, Level, trainer count, skin count and Favorites all compare b to a, so higher values
    /// come first before any reversal.
    /// </summary>
    private int Talent(WrestlerItem a, WrestlerItem b)
    {
        return b.Talent.CompareTo(a.Talent);
    }
	
	int TrainerSort(WrestlerItem a, WrestlerItem b)
	{
		int countA = a.GetTrainerCount();
		int countB = b.GetTrainerCount();
		
		return countB.CompareTo(countA);
	}
	
	int SkinSort(WrestlerItem a, WrestlerItem b)
	{
		int countA = a.acquiredSkinIDs.Length;
		int countB = b.acquiredSkinIDs.Length;
		
		return countB.CompareTo(countA);
	}

    private int Rarity(WrestlerItem a, WrestlerItem b)
    {
        int rarityA = a.Form.Rarity;
        int rarityB = b.Form.Rarity;
        // Packs both rarities into one key: Form.Rarity 3 with StartedRarity 2 gives 32, which
        // beats 2 with 9, giving 29. This holds only while StartedRarity stays within 0 to 9.
        rarityA = rarityA * 10 + a.StartedRarity;
        rarityB = rarityB * 10 + b.StartedRarity;
        return rarityB.CompareTo(rarityA);
    }

    private int Level(WrestlerItem a, WrestlerItem b)
    {
        return b.Level.CompareTo(a.Level);
    }

    private int MaxLevel(WrestlerItem a, WrestlerItem b)
    {
        return 0;
    }

    private int CollectionID(WrestlerItem a, WrestlerItem b)
    {
        return a.Form.SSGroup.CollectionID.CompareTo(b.Form.SSGroup.CollectionID);
    }

    private int WrestlerGroup(WrestlerItem a, WrestlerItem b)
    {
        return a.Form.WrestlerGroup.CompareTo(b.Form.WrestlerGroup);
    }
	
	private int Era(WrestlerItem a, WrestlerItem b)
	{
      // Uses the ID of the second stable; a form with fewer than two stables throws here, and
      // Compare treats the pair as tied.
      return a.Form.Stables[1].ID.CompareTo(b.Form.Stables[1].ID);
    }

    private int Favorites(WrestlerItem a, WrestlerItem b)
    {
        return b.Favorite.CompareTo(a.Favorite);
    }

    private int InUse(WrestlerItem a, WrestlerItem b)
    {
        // An item counts as in use when UniqueId is not "0"; true compares above false and b is
        // compared to a, so in-use items come first.
        return (b.UniqueId != "0").CompareTo((a.UniqueId != "0"));
    }

    private int HP(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        // HP compares b to a after a cast to int, so higher HP comes first; the other stat keys
        // compare a to b as floats, which puts lower values first.
        return ((int)ps2.HP).CompareTo((int)ps1.HP);
    }

    private int ATK(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.ATK).CompareTo((float)ps2.ATK);
    }

    private int PWR(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.PWR).CompareTo((float)ps2.PWR);
    }

    private int AGI(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.AGI).CompareTo((float)ps2.AGI);
    }

    private int TEC(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.TEC).CompareTo((float)ps2.TEC);
    }

    private int RES(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.RES).CompareTo((float)ps2.RES);
    }

    private int CHT(WrestlerItem a, WrestlerItem b)
    {
        PlayerState ps1 = GetDummyPlayerState(a);
        PlayerState ps2 = GetDummyPlayerState(b);
        return ((float)ps1.CHT).CompareTo((float)ps2.CHT);
    }

    /// <summary>
    /// Orders by the Name of the class data, with items that have none placed before those that do,
    /// and two such items tied.
    /// </summary>
    private int Gem(WrestlerItem a, WrestlerItem b)
    {
		EraAndStableData datumA = a.GetClassData();
		EraAndStableData datumB = b.GetClassData();
		
		if (datumA == null && datumB == null)
			return 0;
		
		if (datumA == null)
			return -1;
		
		if (datumB == null)
			return 1;

        return datumA.Name.CompareTo(datumB.Name);
    }
	
	/// <summary>
	/// Maps a sort type to one of the key methods above; unlisted values yield null, so the
	/// constructor leaves them out.
	/// </summary>
	SortFunction.CompareFunction GetCompareFunction(SortTypeEnum sortType)
	{
        switch (sortType)
        {
            case SortTypeEnum.Alphabetical:  return new SortFunction.CompareFunction(Alphabetical);
            case SortTypeEnum.Favorites:     return new SortFunction.CompareFunction(Favorites);
            case SortTypeEnum.InUse:         return new SortFunction.CompareFunction(InUse);
            case SortTypeEnum.Rarity:        return new SortFunction.CompareFunction(Rarity);
            case SortTypeEnum.WrestlerGroup: return new SortFunction.CompareFunction(WrestlerGroup);
            case SortTypeEnum.Talent:        return new SortFunction.CompareFunction(Talent);
            case SortTypeEnum.Level:         return new SortFunction.CompareFunction(Level);
            case SortTypeEnum.HP:            return new SortFunction.CompareFunction(HP);
            case SortTypeEnum.ATK:           return new SortFunction.CompareFunction(ATK);
            case SortTypeEnum.PWR:           return new SortFunction.CompareFunction(PWR);
            case SortTypeEnum.AGI:           return new SortFunction.CompareFunction(AGI);
            case SortTypeEnum.TEC:           return new SortFunction.CompareFunction(TEC);
            case SortTypeEnum.RES:           return new SortFunction.CompareFunction(RES);
            case SortTypeEnum.CHT:           return new SortFunction.CompareFunction(CHT);
            case SortTypeEnum.GemFocus:      return new SortFunction.CompareFunction(Gem);
            case SortTypeEnum.Era:           return new SortFunction.CompareFunction(Era);
            case SortTypeEnum.MaxLevel:      return new SortFunction.CompareFunction(MaxLevel);
            case SortTypeEnum.CollectionID:  return new SortFunction.CompareFunction(CollectionID);
            case SortTypeEnum.Trainer:       return new SortFunction.CompareFunction(TrainerSort);
            case SortTypeEnum.Skin:          return new SortFunction.CompareFunction(SkinSort);
            default:                         return null;
        }
    }

    /// <summary>
    /// Builds a new PlayerState initialised as a User for the item, so stat keys compare the values
    /// Init derives for it.
    /// </summary>
    private PlayerState GetDummyPlayerState(WrestlerItem w)
    {
        var newObj = new PlayerState();
        newObj.Init(MisaFen.PlayerType.User, w);
        return newObj;
    }
}
