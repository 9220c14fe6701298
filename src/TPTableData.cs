/*
 * Holds one TP cost row, keyed by WrestlerRarity, as per-level costs where entry n is the cost to
 * leave level n; the queries below clamp, sum and preview against that array.
 */
using System;
using System.Collections.Generic;

using MisaFen;


using UnityEngine;

using Object = UnityEngine.Object;

public class TPTableData : LoadableData
{
	private int[] _Cost;

	public TPTableData()
		:base()
	{

	}

    public int GetLevelCount()
    {
        return _Cost.Length;
    }

	public int GetCost(int _current_level)
	{
		// Past the end the last cost repeats: [10,20,30] at level 5 gives 30.
		if( _current_level >= _Cost.Length )
		{
			return _Cost[_Cost.Length - 1];
		}

		return _Cost[_current_level];
	}

	public override void Populate( Dictionary<string, System.Object> dict )
	{
        ID = TFUtils.LoadString(dict, "WrestlerRarity", "0"); ;
		List<int> cost_list = new List<int>();

        int i = 1;
		int cost = 0;

		// Reads L1, L2, ... until one is missing or negative, so a gap ends the table.
		while( cost >= 0 )
		{
			string key = string.Format( "L{0}", i );
			i++;

			cost = TFUtils.LoadInt( dict, key, -1 );

			if( cost >= 0 )
			{
				cost_list.Add( cost );
			}
		}

		_Cost = new int[cost_list.Count];

		for( i = 0; i < cost_list.Count; i++ )
		{
			_Cost[i] = cost_list[i];
		}
	}

    public int GetXPToMaxLevel(int _current_level, int _current_xp)
    {
        if (_current_level >= _Cost.Length )
        {
            return 0;
        }

        // With [10,20,30], level 1 and 5 XP: (20-5)+30 = 45.
        int _xp_out = _Cost[_current_level] - _current_xp;

        for (int i = _current_level + 1; i < _Cost.Length; ++i)
        {
            _xp_out += _Cost[i];
        }

        return _xp_out;
	}

	public bool GetPreviewLevel(int _current_level, int _current_xp, out int _out_preview_level, out int _out_preview_xp)
	{
		if( _current_level >= _Cost.Length )
		{
			_out_preview_level = _Cost.Length;
			_out_preview_xp = _Cost[_Cost.Length - 1];
            return true;
		}	

		int level = _current_level;
		int xp = _current_xp;

		// With [10,20,30], level 0 and 35 XP: 25 left at level 1, 5 left at level 2, then stops
		// with false; reaching the end returns the level count, the last cost and true.
		int xp_connect = _Cost[_current_level];

		while( true )
		{
			if( xp < xp_connect )
			{
				break;
			}

			xp -= _Cost[level]; 
			level++;

            if( level >= _Cost.Length )
            {
                _out_preview_level = _Cost.Length;
                _out_preview_xp = xp_connect;
                return true;
            }

			xp_connect = _Cost[level];
		}

        _out_preview_level = level;
        _out_preview_xp = xp;

        return false;
	}

	public int GetSpentTP(int _current_level)
	{
        // Sums the first level-1 costs, capped at the table: level 3 gives costs[0]+costs[1],
        // level 1 or less gives 0.
        int level = _current_level - 1;

		if( level >= _Cost.Length )
		{
			level = _Cost.Length;
		}

		int tp = 0;

		for( int i = 0; i < level; ++i )
		{
			tp += _Cost[i];
		}

		return tp;
	}
}
