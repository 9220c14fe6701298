/*
 * Groups the buffs that apply at one talent value, ignoring a later buff with a BuffID already
 * present.
 */
using System.Collections.Generic;
using UnityEngine;

//Trainer buff container class
public class TrainerBuffs 
{
	public int Talent = 0;
	public List<BuffData> Buffs;
	
	public TrainerBuffs(int _talent, BuffData _d = null)
	{
        Talent = _talent;
		Buffs = new List<BuffData>();
		// The constructor's optional buff skips that check.
		if(_d != null)
			Buffs.Add(_d);
	}

	public void AddBuff(BuffData _buff)
	{
		//Avoid duplicate add
		foreach(var t in Buffs)
		{
			if(t.BuffID == _buff.BuffID)
				return;
		}
		Buffs.Add(_buff);
	}
}
