/*
 * Builds one gear tier from a JSON row. It reads the tier number, per-slot power, base power level
 * and upgrade cost, and derives BasePower from them. It creates a GearSlot for each slot index
 * from the numbered "b", "c" and "d" keys, and splits a comma list of base boost ids. The owning
 * JaegerGroupGearData fills PersistentBoosts after sorting its tiers, and IsSlotUnlocked checks a
 * slot's lock against a wrestler.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class JaegerGearData
{
	public JaegerGearData( JaegerGroupGearData parent, Dictionary< string, object> dict )
	{
		ID = MisaFen.TFUtils.LoadString( dict, "ID", string.Empty );
		JGID = MisaFen.TFUtils.LoadString( dict, "gid", string.Empty );
		Tier = MisaFen.TFUtils.LoadInt( dict, "a0", 0 );
		PowerSlot = MisaFen.TFUtils.LoadInt( dict, "a1", 0 );
		PowerLevel = MisaFen.TFUtils.LoadInt( dict, "a2", 100 );
		UpgradeCost = new ItemDataStrings( parent, MisaFen.TFUtils.LoadString( dict, "cost", string.Empty ) );
		// This is the total power of a fully equipped tier: for example, PowerLevel 100 and
		// PowerSlot 10 with a slot count of 6 give 160.
		BasePower = PowerLevel + ( PowerSlot * MiscParams.JaegerGearSlotCount );
		MaxLevel = false;
		// A tier whose total power is zero or less counts as max level, so IsSlotUnlocked reports
		// every one of its slots as unlocked.
		if( BasePower <= 0 )
		{
			MaxLevel = true;
		}

		SSGroupData group = parent.GetData<SSGroupDataManager, SSGroupData>( JGID, false );

		Slots = new GearSlot[ MiscParams.JaegerGearSlotCount ];
		for( int i = 0; i < MiscParams.JaegerGearSlotCount; i++ )
		{
			string key = "b" + i.ToString();
			string guid = MisaFen.TFUtils.LoadString( dict, key, string.Empty );

			key = "c" + i.ToString();
			string cost = MisaFen.TFUtils.LoadString( dict, key, string.Empty );

			key = "d" + i.ToString();
			string unlock = MisaFen.TFUtils.LoadString( dict, key, string.Empty );

			GearSlot slot = new GearSlot( parent, guid, cost, unlock );
			// Inactive slot data leaves this index null, so anything reading Slots has to
			// null-check each entry.
			if( slot.IsDataActive() )
			{
				Slots[ i ] = new GearSlot( parent, guid, cost, unlock );
			}
		}

		BaseBoosts = null;
		string base_boosts = MisaFen.TFUtils.LoadString( dict, "e0", string.Empty );
		if( !string.IsNullOrEmpty( base_boosts ) )
		{
			List< string > list = new List<string>();
			// An "e0" of "a, ,b" yields ["a","b"], while an empty "e0" leaves BaseBoosts null
			// rather than empty.
			string [] split = base_boosts.Split( new char[]{ ',' } );
			foreach( string s in split )
			{
				string id = s.Trim();
				if( string.IsNullOrEmpty( id ) )
				{
					continue;
				}

				list.Add( id );
			}

			BaseBoosts = list.ToArray();
		}

		ContextualUpsellBag = MisaFen.TFUtils.LoadString( dict, "f0", string.Empty );
	}

	public string ID { get; private set; }
	public string JGID { get; private set; }
	public int Tier { get; private set; }
	public int BasePower { get; private set; }
	public ItemDataStrings UpgradeCost { get; private set; }
	public bool MaxLevel { get; private set; }

	public int PowerLevel { get; private set; }
	public int PowerSlot { get; private set; }
	public string[] BaseBoosts { get; private set; }
	/// <summary>
	/// The setter stores a shallow copy of the array, so later changes to the caller's array do not
	/// reach this tier.
	/// </summary>
	public BoostItem[] PersistentBoosts { get { return this._PersistentBoosts; } set { this._PersistentBoosts = (BoostItem[]) value.Clone(); } }
	private BoostItem[] _PersistentBoosts = new BoostItem [0];
	public string ContextualUpsellBag { get; private set; }

	public bool IsSlotUnlocked( WrestlerItem _ji, int _slot_index )
	{
		if( MaxLevel )
		{
			return true;
		}
		return Slots[ _slot_index ].Unlock.IsUnlocked( _ji );
	}

	public GearSlot[] Slots;
}
