using MisaFen;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class JaegerLevelDataManager : DataManager< JaegerLevelDataManager, JaegerLevelData >
{
	public JaegerLevelDataManager()
	{
	}
	override protected string BuildFilePath()
	{
		return Path.Combine( "Blueprints", "db_JaegerLevels.json" );
	}

	/// <summary>
	/// Running totals of XP. Entry i is the total XP needed to reach level i+2. For example, costs
	/// 10, 20, 30 give 10, 30, 60.
	/// </summary>
	override protected void PostLoad()
	{
		_XPToReachLevel.Clear();
		int working = 0;
		for( int i = 0; i < DatabaseArray.Count; i++ )
		{
			working += DatabaseArray[i].XPToNextLevel;
			_XPToReachLevel.Add( working );
		}
	}

	override public void Unload()
	{
		base.Unload();
		_XPToReachLevel.Clear();
	}

	#region Calculators

	// given target level find total xp required to get there
	public int GetXPToReachLevel( int level )
	{
		if( level < 2 )
		{
			return 0;
		}

		// Levels above the table are clamped to the last total.
		int index = Mathf.Clamp( level - 2, 0, _XPToReachLevel.Count - 1 );
		return _XPToReachLevel[index];
	}

	// given xp find (level at xp)
	public int GetLevelAtXP( int xp )
	{
		for( int i = 0; i < _XPToReachLevel.Count; i++ )
		{
			if( xp < _XPToReachLevel[i] )
			{
				return i + 1;
			}
		}
		return _XPToReachLevel.Count + 1;
	}

	public int GetCurrentLevel( WrestlerItem wrestler )
	{
		if( wrestler.Xp < 0 )
		{
			return 1;
		}
		
		int level_cap = GetLevelCap( wrestler );

		for( int i = 2; i <= level_cap; i++ )
		{
			if( wrestler.Xp < GetXPToReachLevel( i ) )
			{
				return i - 1;
			}
		}

		return level_cap;
	}

	/// <summary>
	/// The trainer's rank level caps the robot, never below the grace cap, and never above the
	/// absolute cap, the robot's MaxLevel or the table size.
	/// </summary>
	public int GetLevelCap( WrestlerItem wrestler )
	{
		int absolute_level_cap = 150; // default to abolute level cap
		List< XPTableData > xp_data = DataManager<XPTableDataManager, XPTableData>.Instance.GetDatabase();
		if( xp_data.Count > 0 )
		{
			absolute_level_cap = xp_data[0].GetMaxLevel();
		}	

		int trainer_xp_level_cap = absolute_level_cap;
		if( !wrestler.IsBot && ( PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData != null) )
		{
			trainer_xp_level_cap = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
		}


		int min_level = MiscParams.JaegerLevelGraceProgressionCap;
		int max_level = Mathf.Min( wrestler.MaxLevel, DatabaseArray.Count );
		// If the grace cap is above the upper bound, Mathf.Clamp returns the grace cap.
		int level_cap = Mathf.Clamp( trainer_xp_level_cap, min_level, Mathf.Min( absolute_level_cap, max_level ) );
		return level_cap;
	}

	public int GetMaxLevelWithCurrentInventory( WrestlerItem wrestler )
	{
		// cap can be derived from TXP for trainers and 150 for bots
		int level_cap = GetLevelCap( wrestler );
		int further_l = wrestler.Level + 1;
		if( further_l > level_cap )
		{
			// we can be in this condition if either we are maxxed, or
			// a bot, or if trainer was lowered/reset to some cap
			return level_cap;
		}

		// generate how much xp all currency xps are worth
		int inven_xp = PlayerInfoScript.Instance.SaveData.ResourcesData.GetXPValueOfAllXPCurrencies();

		// see if player can afford to jump to next level
		for( int i = further_l; i <= level_cap; i++ )
		{
			// The cost is measured from current XP to the total for level i, not per step, so the
			// affordable level is the highest i whose total cost fits.
			int xp_cost = GetXPToReachLevel( i ) - (int) wrestler.Xp;
			if( inven_xp < xp_cost )
			{
				// missing out, claim higher value till we can afford it
				return i - 1;
			}
		}
		// all good! claim max level
		return level_cap;
	}

	public int CalcLevelUpXPCost( int currentXP, int toLevel /* level to go to */ )
	{
		int xpDiff = GetXPToReachLevel( toLevel ) - currentXP;
		return Mathf.Max( 0, xpDiff );
	}

	// does the conversion of xp to sc
	public int CalcSCCostForXP( int currentXP, int xpInCurrency )
	{
		if( xpInCurrency <= 0 )
		{
			return 0;
		}

		int futureXP = currentXP + xpInCurrency;
		int from_level = GetLevelAtXP( currentXP );
		int crossed_xp = currentXP; // xp excluding the levelupXP cost
		int scCost = 0;

		// Stops at the end of the table, so XP beyond the last level costs nothing.
		while( (crossed_xp < futureXP) && ( from_level <= DatabaseArray.Count) )
		{
			JaegerLevelData from_data = JaegerLevelDataManager.Instance.DatabaseArray[Math.Max( 0, from_level-1 )];

			int cached_cross_xp = crossed_xp;

			// what does it cost to go from level "fromLevel" to "fromLevel + 1" 
			// sc = (toXP - fromXp) * xp2sc_ratio_at_that_level
			crossed_xp = Mathf.Min( futureXP, GetXPToReachLevel( from_level + 1 ) );

			// where we are now to now where we are going
			int xp_diff = crossed_xp-cached_cross_xp;
			scCost += Mathf.CeilToInt( xp_diff * from_data.SCPerXPRatio );

			from_level++;
		}

		return scCost;
	}

	public XPLevelData GetLevelData( WrestlerItem wrestler )
	{
		int level_cap = GetLevelCap( wrestler );
		
		XPLevelData level_data = new XPLevelData();
		level_data.mCurrentXP = (int) wrestler.Xp;
		level_data.mCurrentLevel = GetCurrentLevel( wrestler );
		level_data.mXPToReachCurrentLevel = GetXPToReachLevel( level_data.mCurrentLevel );
		level_data.mMaxLevel = level_cap;
		level_data.mIsAtMaxLevel = level_data.mCurrentLevel >= level_cap;

		// At the cap the bar reads full. Remaining XP is set to Int32.MaxValue, and
		// mXPToReachMaxLevel is left unset.
		if( level_data.mIsAtMaxLevel )
		{
			// convention says these are set to XP such that the percentage is full and it is the 
			// maximum for therefore the data must be setup accordingly 
			level_data.mXPToPassCurrentLevel = Int32.MaxValue;
			level_data.mRemainingXPToLevelUp = Int32.MaxValue;
			level_data.mTotalXPInCurrentLevel = level_data.mXPToReachCurrentLevel - GetXPToReachLevel( level_data.mCurrentLevel - 1 );
			level_data.mXPEarnedWithinCurrentLevel = level_data.mTotalXPInCurrentLevel;
			level_data.mPercentThroughCurrentLevel = 1.0f;
		}
		else
		{
			level_data.mXPToPassCurrentLevel = GetXPToReachLevel( level_data.mCurrentLevel + 1 );
			level_data.mTotalXPInCurrentLevel = level_data.mXPToPassCurrentLevel - level_data.mXPToReachCurrentLevel;
			level_data.mRemainingXPToLevelUp = level_data.mXPToPassCurrentLevel - level_data.mCurrentXP;
			level_data.mXPEarnedWithinCurrentLevel = level_data.mCurrentXP - level_data.mXPToReachCurrentLevel;
			// The division is done in float so partial progress is not truncated to zero.
			level_data.mPercentThroughCurrentLevel = Mathf.Clamp01( ( level_data.mCurrentXP - level_data.mXPToReachCurrentLevel ) / (float)( level_data.mTotalXPInCurrentLevel ) );
			level_data.mXPToReachMaxLevel = GetXPToReachLevel( level_data.mMaxLevel ) - level_data.mCurrentXP;
		}

		return level_data;
	}

	#endregion // Calculators

	// given the level, how much xp is required to go to next level
	private List< int > _XPToReachLevel = new List<int>();
}
