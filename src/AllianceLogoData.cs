/*
 * Holds one faction logo definition loaded from a data dictionary: its index, display name, file
 * name, optional currency cost and unlock requirements. Requirements come from a
 * semicolon-separated string in which each "Level:N" entry becomes a LevelRequirement, and other
 * entries are dropped. IsUnlocked passes only when every parsed requirement is fulfilled, and
 * GetRequirements lists their localized descriptions one per line.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using MisaFen;

[Serializable]
public class AllianceLogoData : LoadableData
{
    public int Index { get; protected set; }
    public string Name { get; protected set; }
    public string Filename { get; protected set; }
    public CurrencyData CostCurrency { get; protected set; }
    public int CostAmount { get; protected set; }

    private Requirement[] requirements;

    public override void Populate( Dictionary<string, object> dict )
    {
        ID              = TFUtils.LoadString( dict, "Id", string.Empty );
        Index           = TFUtils.LoadInt( dict, "Index", 0 );
        Name            = TFUtils.LoadString( dict, "Name", string.Empty );
        Filename        = TFUtils.LoadString( dict, "Filename", string.Empty );
        requirements    = ParseRequirements( TFUtils.LoadString( dict, "Requirement", string.Empty ) );

        // Cost is "currency:amount", for example "X:250" gives amount 250, while a bare "X" costs
        // 1. A missing or empty value means no currency and amount 0.
        string costParam = TFUtils.LoadNullableString( dict, "Cost" );
        if ( string.IsNullOrEmpty( costParam ) )
        {
            CostCurrency    = null;
            CostAmount      = 0;
        }
        else
        {
            // Only really parse if there's data
            string[] kvPair = costParam.Split( ':' );
            if ( kvPair.Length > 0 )
            {
                CostCurrency    = GetData<CurrencyDataManager,CurrencyData>( kvPair[0], false );
                // int.Parse throws if the text after the colon is not an integer.
                CostAmount      = kvPair.Length <= 1 ? 1 : int.Parse(kvPair[1]);
            }
            else
            {
                CostCurrency    = GetData<CurrencyDataManager,CurrencyData>( costParam, false );
                CostAmount      = 1;
            }
        }
    }

    /// <summary>
    /// Entries are split on ';'. For example, "Level:5;Level:3" yields two level requirements,
    /// while entries that Requirement.Parse does not recognize add nothing.
    /// </summary>
    private Requirement[] ParseRequirements( string requirementsStr )
    {
        List<Requirement> requirementsList = new List<Requirement>();

        if ( !string.IsNullOrEmpty( requirementsStr ) )
        {
            string[] reqs = requirementsStr.Split(';');

            foreach ( string req in reqs )
            {
                Requirement parsedReq = Requirement.Parse(req);
                if ( parsedReq != null )
                {
                    requirementsList.Add( parsedReq );
                }
            }
        }

        // An empty result becomes null, which IsUnlocked treats as unlocked; GetRequirements then
        // returns an empty string.
        return requirementsList.Count == 0 ? null : requirementsList.ToArray();
    }

    /// <summary>
    /// Stops at the first unmet requirement; with "Level:5;Level:3" and an alliance at level 4, the
    /// first check already fails.
    /// </summary>
    public bool IsUnlocked()
    {
        if ( requirements == null )
        {
            return true;
        }

        bool isUnlocked = true;
        foreach ( Requirement req in requirements )
        {
            if ( !req.IsFullfilled() )
            {
                isUnlocked = false;
                break;
            }
        }

        return isUnlocked;
    }

    public string GetRequirements()
    {
        StringBuilder sb = new StringBuilder();

        foreach ( Requirement req in requirements ?? new Requirement[0] )
        {
            sb.Append( req.ToString() );
            sb.Append( '\n' );
        }

        return sb.ToString();
    }

    public abstract class Requirement
    {
        /// <summary>
        /// Only the "Level" prefix with a value after the colon is recognized; anything else
        /// returns null and is skipped by ParseRequirements.
        /// </summary>
        public static Requirement Parse( string requirementStr )
        {
            string[] split = requirementStr.Split(':');

            if ( split.Length > 1 && split[0] == "Level" )
            {
                return new LevelRequirement( split[1] );
            }

            return null;
        }

        public abstract bool IsFullfilled();
        public abstract string ToString();
    }

    public class LevelRequirement : Requirement
    {
        int minimumLevel = 1;

        public LevelRequirement( string param )
        {
            // Throws on non-numeric text, which makes the whole Populate call throw.
            minimumLevel = int.Parse( param );
        }

        public override bool IsFullfilled()
        {
            // A player without a real alliance name never meets a level requirement, whatever the
            // stored level.
            if ( !MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() )
            {
                return false;
            }

            return minimumLevel <= MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.Level;
        }

        public override string ToString()
        {
            return string.Format( LORNETIALocalization.Get("!!FACTION_LOGO_REQUIREMENT_LEVEL_DESC"), minimumLevel );
        }
    }
}
