/*
 * Holds all gear tiers of one group. AddEntry appends a tier and keeps TierCount in step with the
 * list. SortEntryByTier orders the tiers by ascending Tier, then gives each tier the boosts from
 * every lower tier as its persistent boosts.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class JaegerGroupGearData: LoadableData
{
	public JaegerGroupGearData( string _id )
	{
		ID = _id;
		Tiers = new List<JaegerGearData>();
	}

	public int TierCount { get; private set; }

	/// <summary>
	/// Groups are built by the gear manager's row parsing through the constructor and AddEntry.
	/// </summary>
	override public void Populate( Dictionary< string, object> dict )
	{
		// nothing to do
	}

	public void AddEntry( JaegerGearData entry )
	{
		Tiers.Add( entry );
		TierCount = Tiers.Count;
	}

	// computes accumulated boost
	public void SortEntryByTier()
	{
		Tiers.Sort( EntrySortByTier );
		ComputeAccumulatedBoosts();
	}

	public void ComputeAccumulatedBoosts()
	{
		List<BoostItem> list = new List<BoostItem>();
		// The list keeps growing across iterations, so tier i gets the slot and base boosts of
		// tiers 0 to i-1. For example, if tier 0 yields A, B and C, tier 1 gets [A,B,C]. Tier 0
		// keeps its empty default, and boost ids with no data are skipped.
		for( int i = 0; i < TierCount; i++ )
		{
			int index = i - 1;
			if( index >= 0 )
			{
				JaegerGearData tier_data = Tiers[index];
				if( tier_data != null )
				{
					for( int j = 0; j < tier_data.Slots.Length; j++ )
					{
						if( tier_data.Slots[j] == null )
						{
							continue;
						}

						BoostData data = DataManager<BoostDataManager, BoostData>.Instance.GetData( tier_data.Slots[j].GearBoost );
						if( data == null )
						{
							continue;	
						}

						list.Add( new BoostItem( data ) );
					}

					if( tier_data.BaseBoosts != null )
					{
						for( int k = 0; k < tier_data.BaseBoosts.Length; k++ )
						{
							BoostData data = DataManager<BoostDataManager, BoostData>.Instance.GetData( tier_data.BaseBoosts[k] );
							if( data == null )
							{
								continue;
							}
							
							list.Add( new BoostItem( data ) );
						}
					}
				}
				Tiers[i].PersistentBoosts = list.ToArray();
			}
		}
	}

	public static int EntrySortByTier( JaegerGearData a1, JaegerGearData a2 )
	{
		int lhs = a1.Tier;
		int rhs = a2.Tier;
		if( lhs > rhs )
		{
			return 1;
		}
		if( lhs < rhs )
		{
			return -1;
		}
		return 0;
	}

	public List< JaegerGearData > Tiers;
}
