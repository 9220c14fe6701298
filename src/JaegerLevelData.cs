/*
 * One level row read from JSON: its level number, the XP needed to reach the next level,
 * SCPerXPRatio, and an optional unlock condition that IsLevelUnlocked checks for a wrestler.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class JaegerLevelData : LoadableData
{
	public JaegerLevelData()
	{
		// do nothing 
	}

	public int Level { get; private set; }
	public int XPToNextLevel { get; private set; }
	public float SCPerXPRatio { get; private set; }
	public UnlockCondition Unlock { get; private set; }
	public string ContextualUpsellBag { get; private set; }

	override public void Populate( Dictionary< string, object> dict )
	{
		ID = MisaFen.TFUtils.LoadString( dict, "lvl", int.MaxValue.ToString() );
		XPToNextLevel = MisaFen.TFUtils.LoadInt( dict, "xp", int.MaxValue );
		SCPerXPRatio = MisaFen.TFUtils.LoadFloat( dict, "r", float.MaxValue );

		// Level is parsed from the "lvl" text, which defaults to int.MaxValue when absent;
		// non-numeric text makes int.Parse throw.
		Level = int.Parse( ID );

		string condition_id = MisaFen.TFUtils.LoadString( dict, "l", string.Empty );
		if( !string.IsNullOrEmpty( condition_id ) )
		{
			Unlock = new UnlockCondition( this, condition_id );
		}

		ContextualUpsellBag = MisaFen.TFUtils.LoadString( dict, "b", string.Empty );
	}

	public bool IsLevelUnlocked( WrestlerItem _ji )
	{
		if( Unlock == null )
		{
			return true;
		}
		return Unlock.IsUnlocked( _ji );
	}
}
