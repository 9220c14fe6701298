/*
 * Reads one ability slot of a quest loadout from a dictionary row and turns it into an
 * AbilityItem. Key a3 names the ability, which is looked up first as an active ability and then as
 * a passive one. Keys a4 and a5 give the level and priority, which default to 1 and -1.
 */
using System.Collections.Generic;

public class QuestLoadoutEntry
{
    AbilityData _Ability; 
    public AbilityData Ability { get { return _Ability; } }
    
    int _AbilityLevel = 1;
    public int AbilityLevel { get { return _AbilityLevel; } }
    
    int _AbilityPriority = -1;
    public int AbilityPriority { get { return _AbilityPriority; } }

    public QuestLoadoutEntry(QuestLoadoutData loadoutData, Dictionary<string, object> dict)
    {
        foreach (KeyValuePair<string,object> pair in dict)
        {
            string key = pair.Key;
            switch (key)
            {
                case "a3":
                    string abilityId = (string) pair.Value;
                    _Ability = loadoutData.GetData<AbilityDataManager, AbilityData>(abilityId);
                    if (_Ability == null)
                    {
                        _Ability = loadoutData.GetData<PassiveAbilityDataManager, PassiveAbilityData>(abilityId, false);
                    }
                    break;
                
                case "a4":
                    // int.TryParse writes 0 into the field on failure, so a present but
                    // unparseable a4 turns the default 1 into 0.
                    int.TryParse((string) pair.Value, out _AbilityLevel);
                    break;
                
                case "a5":
                    string prio = (string) pair.Value;
                    // Empty text keeps the default -1; non-empty unparseable text sets 0.
                    if (!string.IsNullOrEmpty(prio))
                    {
                        int.TryParse(prio, out _AbilityPriority);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// True when the ability resolved to a PassiveAbilityData, which happens only through the
    /// fallback lookup.
    /// </summary>
    public bool IsPassive { get { return (this.Ability != null) && (this.Ability is PassiveAbilityData); } }

    public AbilityItem BuildAbilityItem()
    {
        AbilityItem ability = new AbilityItem(Ability, IsPassive, false);
        ability.AbilityLevel = _AbilityLevel;
        ability.AbilityPriority = _AbilityPriority;
        return ability;
    }
}
