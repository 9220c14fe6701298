/*
 * Loads victory animation records from the db_VictoryAnim.json blueprint and picks victories from
 * them. FindExlusiveVictory returns the exclusive record whose WrestlerA group matches the
 * wrestler at targetIndex. SelectedVictories holds one chosen victory per slot. ResetRandomVictory
 * must run first to create two null slots, and SetRandomVictory then fills a slot with a random
 * record that is neither exclusive nor tag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// Victory Animation Data Manager class
/// </summary>
public class VictoryAnimDataManager : DataManager<VictoryAnimDataManager, VictoryAnimData>
{
    public List<VictoryAnimData> SelectedVictories = new List<VictoryAnimData>();

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_VictoryAnim.json");
    }

    /// <summary>
    /// Finds the exlusive victory, if they have one. Player group is a target finish so they're index 1.
    /// </summary>
    /// <param name="player_group">Player group.</param>
    public VictoryAnimData FindExlusiveVictory(WrestlerItem[] player_group, bool mustMatch = true, int targetIndex = 0)
    {
        // Only use exclusive when index 0 is the position
        if (targetIndex >= player_group.Length || player_group[targetIndex] == null)
            return null;

        string wrestler_1 = player_group[targetIndex].Form.GroupID;

        // Find gives the first exclusive record in database order whose WrestlerA group matches,
        // or null when none does.
        VictoryAnimData victory = GetDatabase().Find(m => { return m.Exclusive && m.WrestlerA_GroupID == wrestler_1; });
        if (victory != null)
            return victory;

        return null;
    } 

    public List<VictoryAnimData> GetVictoryLists()
    {
        List<VictoryAnimData> victories = GetDatabase().FindAll(m => { return m.Exclusive == false && m.Tag == false; });
        return victories;
    }

    public void ResetRandomVictory()
    {
        SelectedVictories.Clear();
        SelectedVictories.Add(null);
        SelectedVictories.Add(null);
    }

    public void SetRandomVictory(int i)
    {
        List<VictoryAnimData> victories = GetVictoryLists();
        if (victories.Count == 0)
            return;

        // With int bounds Random.Range excludes the maximum, so with 3 victories the index is 0, 1
        // or 2.
        int index = UnityEngine.Random.Range(0, victories.Count);
        SelectedVictories[i] = victories[index];
    }

    public void UnloadAllVictoryAssetBundles()
    {
        // Bundles are unloaded only when LoadSSFromODB reports true; otherwise this does nothing.
        if (LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            //Unload all
            foreach (VictoryAnimData data in this.DatabaseArray)
            {
                data.UnloadRosterAssetBundle();
            }
        }
    }
}
