/*
 * Loads gear tier rows from the JaegerGear blueprint and groups consecutive rows by group id into
 * JaegerGroupGearData objects, each sorted by tier and given accumulated boosts. The static
 * helpers find a wrestler's group and current tier, which is GearLevel minus one. They use these
 * to classify a slot's state, count actionable slots and sum gear power, checking the player's
 * currency balance and whether a recipe can be crafted.
 */
using MisaFen;
using System.Collections.Generic;

public class JaegerGearDataDataManager : DataManager< JaegerGearDataDataManager, JaegerGroupGearData >
{
	public JaegerGearDataDataManager()
	{
		// ComputeAccumulatedBoosts runs during parsing and reads BoostDataManager data, which is
		// one of the managers registered as dependencies here.
		AddDependency( WrestlerDataManager.Instance );

		AddDependency( DataManager<SSGroupDataManager, SSGroupData>.Instance );

		AddDependency( DataManager<BoostDataManager, BoostData>.Instance );
	}
	override protected string BuildFilePath()
	{
		return System.IO.Path.Combine( "Blueprints", "db_JaegerGear.json" );
	}

	/// <summary>
	/// Rows must arrive grouped by gid, because a gid that reappears after a different one starts a
	/// second group object with the same ID. Each group is sorted when the next one starts, and the
	/// last group is sorted after the loop.
	/// </summary>
	override protected void ParseRows( List<object> jlist )
	{
		JaegerGroupGearData _group = null;
		foreach( object o in jlist )
		{
			Dictionary<string, object> dict = (Dictionary<string, object>)o;
			string gid = MisaFen.TFUtils.LoadString( dict, "gid", string.Empty );
			
			if( _group == null )
			{
				_group = PopulateNewJaegerGroup( gid );
			}
			else if( _group.ID != gid )
			{
				_group.SortEntryByTier();
				_group = PopulateNewJaegerGroup( gid );
			}
			_group.AddEntry( new JaegerGearData( _group, dict ) );
		}

		if( _group != null )
		{
			_group.SortEntryByTier();
		}
	}

	// get count of slots the player can equip or craft now, including a level up
	public int GetGearStackCount( WrestlerItem _w )
	{
		int stack_count = 0;

		if( _w == null )
		{
			return stack_count;
		}

		JaegerGroupGearData data = GetData( _w.Form.GroupID );
		if( data != null )
		{
			int tier_index = _w.GearLevel-1; // tier index, gear level is 1 based
			// A slot counts only if it exists, is unlocked and is not yet done, and the player
			// either holds enough of its currency or can craft that currency now.
			for( int i = 0; i < _w.GearSlotState.Length; i++ )
			{
				if( data.Tiers[tier_index].Slots[i] == null || !data.Tiers[tier_index].IsSlotUnlocked( _w, i ) )
				{
					continue;
				}

				// skip if its already marked as done (no point in checking again)
				if( _w.GearSlotState[i] )
				{
					continue;
				}

				if( data.Tiers[tier_index].Slots[i] == null )
				{
					continue;
				}

				string currency_id = data.Tiers[tier_index].Slots[i].GearCurrency.CurrencyID;
				int owned_amount = 0;
				owned_amount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount( currency_id );

				if( owned_amount >= data.Tiers[tier_index].Slots[i].GearCurrency.CurrencyAmount )
				{
					stack_count++;
				}
				else if( DataManager<RecipeDataManager, RecipeData>.Instance.CanCraftNow( currency_id ) )
				{
					stack_count++;
				}
			}	
		}

		// A pending gear upgrade adds one more, so two affordable slots plus an available upgrade
		// give 3.
		if( _w.CanUpgradeGear() )
		{ 
			stack_count ++;
		}

		return stack_count;
	}

	private JaegerGroupGearData PopulateNewJaegerGroup( string _id )
	{
		JaegerGroupGearData new_group;
		new_group = new JaegerGroupGearData( _id );
		AddToDatabase( new_group );
		return new_group;
	}

	public static GearSlotState GetGearSlotState( WrestlerItem _w, int _slot_index, GearSlot _gear_slot = null /* optional */ )
	{
		// The checks run in order: a null wrestler or an out-of-range index gives GEAR_FIND, a
		// slot already marked done gives GEAR_EQUIPPED, and only after that is affordability
		// tested.
		if( _w == null )
		{
			return GearSlotState.GEAR_FIND;
		}

		if( _slot_index < 0 || _slot_index >= MiscParams.JaegerGearSlotCount )
		{
			return GearSlotState.GEAR_FIND;
		}

		// has this bot already unlocked the boost in this slot?
		if( _w.GearSlotState[_slot_index] )
		{
			return GearSlotState.GEAR_EQUIPPED;
		}

		// not unlocked, must be something to do for it
		GearSlotState state = GearSlotState.GEAR_EQUIP;
		// A slot passed in by the caller skips the group and tier lookup, so its tier is not
		// validated here.
		GearSlot gear_slot = _gear_slot;
		if( gear_slot == null )
		{
			// no gear slot passed, must query for gear slot itself
			JaegerGroupGearData gear_data = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData( _w.Form.GroupID );
			int tier_index = _w.GearLevel - 1; // tier index is gear level-1
			if( gear_data == null || tier_index < 0 || tier_index >= gear_data.TierCount )
			{
				return GearSlotState.GEAR_FIND;
			}
			
			gear_slot = gear_data.Tiers[ tier_index ].Slots[ _slot_index ];
			// A tier with no slot at this index has nothing to pay for, so the slot is reported as
			// equipped.
			if( gear_slot == null )
			{
				return GearSlotState.GEAR_EQUIPPED;
			}
		}

		// is player capable of paying directly for it?
		string currency_id = gear_slot.GearCurrency.CurrencyID;
		int owned_amount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount( currency_id );
		// Holding enough currency means equip; otherwise a craftable currency means craft;
		// otherwise find.
		if( owned_amount >= gear_slot.GearCurrency.CurrencyAmount )
		{
			state = GearSlotState.GEAR_EQUIP;
		}
		else if( DataManager<RecipeDataManager, RecipeData>.Instance.CanCraftNow( currency_id ) )
		{
			state = GearSlotState.GEAR_CRAFT;
		}
		else
		{
			state = GearSlotState.GEAR_FIND;
		}

		// does the player have any unlocking logic to complete?
		if( !gear_slot.Unlock.IsUnlocked( _w ) )
		{
			// as per original ss2 code, unlock status only impacts the above 3 states
			switch( state )
			{
			// A lock only swaps each payment state for its locked counterpart, so a locked slot
			// still shows whether it could be paid for, crafted or found.
			case GearSlotState.GEAR_EQUIP: state = GearSlotState.GEAR_LOCKED_EQUIP; break;
			case GearSlotState.GEAR_FIND: state = GearSlotState.GEAR_LOCKED_FIND; break;
			case GearSlotState.GEAR_CRAFT: state = GearSlotState.GEAR_LOCKED_CRAFT; break;
			}
		}

		return state;
	}

	/// <summary>
	/// When slot is not -1, returns the current tier's PowerSlot alone. Otherwise it sums PowerSlot
	/// for each done slot in the current tier, plus the BasePower of every earlier tier. For
	/// example, GearLevel 3 with earlier tiers at 160 each, and PowerSlot 10 with two done slots,
	/// gives 340. A null wrestler or an unknown group gives 0.
	/// </summary>
	public static int GetPower( WrestlerItem _j, int slot = -1 )
	{
		int _power_shift = 0;
		if( _j != null )
		{
			JaegerGroupGearData _gear_group_data = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData( _j.Form.GroupID );

			bool slot_determined = ( slot != -1 );
			if( _gear_group_data != null )
			{
				int tier_index = _j.GearLevel - 1;
				if( tier_index >= 0 && tier_index < _gear_group_data.TierCount )
				{
					if( slot_determined )
					{
						_power_shift += _gear_group_data.Tiers[tier_index].PowerSlot;
					}
					else
					{
						int slot_count = _gear_group_data.Tiers[ tier_index ].Slots.Length;
						for( int i = 0; i < slot_count; i++ )
						{
							if( _j.GearSlotState[i] == true )
							{
								_power_shift += _gear_group_data.Tiers[ tier_index ].PowerSlot;
							}
						}
					}
				}

				if( !slot_determined )
				{
					for( int key = 0; key < tier_index; key++ )
					{
						_power_shift += _gear_group_data.Tiers[ key ].BasePower;
					}
				}
			}
		}
		return _power_shift;
	}
}
