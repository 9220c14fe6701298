/*
 * Loads WrestlerData records from Blueprints/db_Wrestler.json through the DataManager base, and
 * computes a power score for a WrestlerItem. The score is level power plus move power. Each part
 * picks a min/max range by the item's form rarity and interpolates within it by a normalized
 * level. The ranges are copied from MiscParams the first time either power method runs.
 */
using UnityEngine;

public class WrestlerDataManager : DataManager<WrestlerDataManager, WrestlerData>
{
    protected MinMaxVal[] PowerRange_Level;
    protected MinMaxVal[] PowerRange_Move;

	public WrestlerDataManager()
	{
        // WrestlerData.Populate looks up abilities, stables and SS groups, so these managers are
        // registered as dependencies.
        AddDependency( AbilityDataManager.Instance );
        AddDependency( EraAndStableDataManager.Instance );
        AddDependency( SSGroupDataManager.Instance );
	}

	protected override string BuildFilePath()
	{
		return System.IO.Path.Combine ( "Blueprints", "db_Wrestler.json" );
	}

    protected void InitializePowerParameters()
    {
        // Both arrays take their length from the level ranges, so Power_RangeForMove needs at
        // least that many entries.
        int count = MiscParams.Power_RangeForCharacterLevel.Length;
        PowerRange_Level = new MinMaxVal[count];
        PowerRange_Move = new MinMaxVal[count];

        for( int i=0; i<count; i++ )
        {
            MinMaxVal minMax = MiscParams.Power_RangeForCharacterLevel[i];
            PowerRange_Level[i] = new MinMaxVal( minMax.Min, minMax.Max );

            minMax = MiscParams.Power_RangeForMove[i];
            PowerRange_Move[i] = new MinMaxVal( minMax.Min, minMax.Max );
        }
    }

    // _j = WrestlerItem type;
    public int GetPower(WrestlerItem _j)
    {
        int power = GetLevelPower( _j ) + GetMovePower( _j );
        return power;
    }

    // _j = WrestlerItem type;
    public int GetLevelPower(WrestlerItem _j)
    {
        if( PowerRange_Level == null )
        {
            InitializePowerParameters();
        }

        // Normalizes level to 0..1; with Power_MaxLevelForCalc 50, level 1 gives 0 and level 50
        // gives 1. Rarity 1 uses range 0, and out-of-range rarities are clamped to the first or
        // last range.
        float a = ( _j.Level - 1 ) / (float)( MiscParams.Power_MaxLevelForCalc - 1 );
        int idx = _j.Form.Rarity - 1;

        int power = Mathf.RoundToInt( PowerRange_Level[ Mathf.Clamp( idx, 0, PowerRange_Level.Length - 1 ) ].GetInterpolatedParamsValue( a ) );
        return power;
    }

    // _j = WrestlerItem type;
    public int GetMovePower(WrestlerItem _j)
    {
        // Both range arrays are built together, so the level-range null check also covers
        // PowerRange_Move.
        if( PowerRange_Level == null )
        {
            InitializePowerParameters();
        }

        float a = 0.0f;
        int power = 0;

        int idx = Mathf.Clamp( _j.Form.Rarity - 1, 0, PowerRange_Move.Length - 1 );
        // Each non-null ability adds its own rounded, interpolated value, normalized by
        // Power_MaxMoveLevelForCalc, so empty slots add nothing.
        for( int i=0; i< _j.AbilitySet.Length; i++ )
        {
            if( _j.AbilitySet[i] == null )
                continue;

            a = ( _j.AbilitySet[ i ].AbilityLevel - 1 ) / (float)( MiscParams.Power_MaxMoveLevelForCalc - 1 );

            power += Mathf.RoundToInt( PowerRange_Move[ idx ].GetInterpolatedParamsValue( a ) );
        }

        return power;
    }
}
