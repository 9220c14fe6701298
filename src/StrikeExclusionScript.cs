using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// One excluded strike variation, matched by tier and var and limited to the idle context given by
/// type.
/// </summary>
[Serializable]
public class StrikeVariationItem
{
    [SerializeField]
    public string name;
    [SerializeField]
    public int tier;
    [SerializeField]
    public int var;
    [SerializeField]
    public exclusion_type type;
}

public class StrikeExclusionScript : MonoBehaviour {

    [SerializeField]
    public List<StrikeVariationItem> exclusion_list;

    /// <summary>
    /// Maps idle_state to a context: 0-1 combo, 2-3 corner, 4 and up ground; negative means no
    /// context and never matches. index must be a valid position in exclusion_list.
    /// </summary>
    public bool isExclusionTypeValid(int index, int idle_state )
    {

        if (idle_state < 0)
        {
            return false;
        }

        if (exclusion_list.Count > 0)
        {
            if (idle_state < 2)
            {
                if (exclusion_list[index].type == exclusion_type.combo)
                    return true;
            }
            else if (idle_state > 1 && idle_state < 4)
            {
                if (exclusion_list[index].type == exclusion_type.corner)
                    return true;
            }
            else if (idle_state > 3)
            {
                if (exclusion_list[index].type == exclusion_type.ground)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only when an entry matches tier and var and its type fits idle_state; with the default
    /// of -1 nothing is ever excluded.
    /// </summary>
    public bool isVarInExclusionList(int tier, int var, int idle_state = -1)
    {
        for (int i = 0; i < exclusion_list.Count; i++)
        {
            if (exclusion_list[i].tier == tier && exclusion_list[i].var == var
                && isExclusionTypeValid(i, idle_state))
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Checks variations 1 to count-1 only, so variation 0 is never tested; counts are read from
    /// the P1 table for either side.
    /// </summary>
    public bool isExclusionListFull(int tier, int var, int idle_state = -1)
    {
        // If count is 1 or less the loop does not run and the list is reported full.
        int count = Singleton<WrestlerFightController>.Instance.ComboVariationCount_P1[tier];

        for (int i = 1; i < count; i++)
        {
            if (!isVarInExclusionList(tier, i, idle_state))
                return false;
        }
        return true;
    }

    /// <summary>
    /// This function analyzes the variation to make sure it is not in the exclusion list
    /// if the variation is in the exclusion list, it will choose the next variation in order
    /// that is not excluded
    /// </summary>
    /// <param name="tier"></param>
    /// <param name="var"></param>
    /// <returns></returns>
    public int ProcessExclusionList(int tier, int var, int idle_state = -1)
    {
        int count = Singleton<WrestlerFightController>.Instance.ComboVariationCount_P1[tier];

        // if var is skipped, find the next in order
        if (isVarInExclusionList(tier, var, idle_state))
        {
            // Starts at 1, so variation 0 is never chosen as a replacement.
            for (int i = 1; i < count; i++)
            {
                if (!isVarInExclusionList(tier, i, idle_state))
                {
                    return i;
                }
            }
        }

        return var;
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
