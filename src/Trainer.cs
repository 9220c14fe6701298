/*
 * Identifies a trainer by wrestler ID and talent and resolves it to a WrestlerItem: from the
 * player's saved wrestlers by group ID, as a bare item for a PvP opponent, or from static wrestler
 * data with a group fallback. Equality and hashing use the resolved wrestlerID and talent. Trainer
 * buff description rows, localized on load, come from db_TrainerBuffDesc.json.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class Trainer
{
	private bool isPlayerOwned;
	private bool isPVPOpponent;
    private string _WrestlerID;
	private int _Talent;

	private string m_GroupID;

	public Trainer(string wrestlerID, int talent, bool isPlayerOwned, bool isPvPOpponent = false)
	{
		_WrestlerID = wrestlerID;
		_Talent = talent;

		this.isPlayerOwned = isPlayerOwned;
		this.isPVPOpponent = isPvPOpponent;

		// A PvP opponent is never treated as player-owned, whatever the caller passed.
		if (isPVPOpponent)
			this.isPlayerOwned = false;
	}

	public WrestlerItem wrestler
	{
		get
		{
			// Player-owned trainers search the saved wrestlers for this group ID on every read, so
			// wrestlerID and talent follow the current save data.
			if (isPlayerOwned)
			{
				return PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.GroupID == groupID );
			}
			else
			{
				if (isPVPOpponent)
				{
					return new WrestlerItem(_WrestlerID, 0);
				}
				else
				{
					// check itself
					var wrestlerData = WrestlerDataManager.Instance.GetData(_WrestlerID);
					if (wrestlerData != null)
						return new WrestlerItem(_WrestlerID, 0);

					// An unknown ID falls back to the ID GetLowestWrestlerIDOnSSGroup gives for
					// the group; null if that is also unknown.
					var ssID = WrestlerItem.GetLowestWrestlerIDOnSSGroup(groupID);
					wrestlerData = WrestlerDataManager.Instance.GetData(ssID);

					if (wrestlerData != null)
						return new WrestlerItem(wrestlerData, 0);
				}
			}

			return null;
		}
	}

	public string wrestlerID
	{
		get
		{
			if (isPlayerOwned)
			{
				return wrestler == null ? null : wrestler.Form.ID;
			}
			else
			{
				return _WrestlerID;
			}
		}
	}

	public int talent
	{
		get
		{
			if (isPlayerOwned)
			{
				return wrestler == null ? 0 : wrestler.Talent;
			}
			else
			{
				return _Talent;
			}
		}
	}

	public string groupID
	{
		get
		{
			// Resolved once and cached; if _WrestlerID is not itself a wrestler, it is passed as
			// is to GetLowestWrestlerIDOnSSGroup.
			if (m_GroupID == null)
			{
				var wrestlerData = WrestlerDataManager.Instance.GetData(_WrestlerID);
				if (wrestlerData == null)
				{
					var ssID = WrestlerItem.GetLowestWrestlerIDOnSSGroup(_WrestlerID);
					wrestlerData = WrestlerDataManager.Instance.GetData(ssID);
				}
				m_GroupID = wrestlerData.GroupID;
			}
			return m_GroupID;
		}
	}

	override public bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}

		Trainer o = obj as Trainer;

		return Equals( o );
	}
	
	public bool Equals( Trainer other )
	{
		// Cast to object so the null test does not call the overloaded == and recurse.
		if( (object)other == null )
		{
			return false;
		}

		// Matches on wrestler ID and talent only, not on ownership.
		return ( wrestlerID == other.wrestlerID ) && ( talent == other.talent );
	}
	
	public override int GetHashCode()
	{
		// A null wrestlerID, which happens for a player-owned trainer whose wrestler
		// is not found, contributes 0.
		string id = wrestlerID;
		return ( id == null ? 0 : id.GetHashCode() ) + talent;
	}

	public static bool operator==(Trainer a, Trainer b) 
	{
		if( ReferenceEquals( a , b ) )
		{
			return true;
		}

		if( ( (object)a == null ) || ( (object)b == null ) )
		{
			return false;
		}

		return a.Equals(b);
    }

	public static bool operator!=(Trainer a, Trainer b) 
	{
		return !( a == b );
	}
}

/// <summary>
/// Trainer buff description.
/// </summary>
public class TrainerBuffDescData : LoadableData
{
    public string desc
    {
        get;
        private set;
    }
    public string descAI
    {
        get;
        private set;
    }
	
    public override void Populate(Dictionary<string, System.Object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		// Both texts are stored already localized; missing keys load as empty strings before the
		// lookup.
		desc = LORNETIALocalization.Get(TFUtils.LoadString(dict, "Desc", string.Empty));
		descAI = LORNETIALocalization.Get(TFUtils.LoadString(dict, "DescAI", string.Empty));
    }
}

public class TrainerBuffDescDataManager : DataManager<TrainerBuffDescDataManager, TrainerBuffDescData>
{
	protected override string BuildFilePath()
	{
        return System.IO.Path.Combine("Blueprints", "db_TrainerBuffDesc.json");
	}
}
