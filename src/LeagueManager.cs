/*
 * Builds three lookup tables, one for each index of a league's MapNodeTemplateIDs, that map each
 * league ID to a map node template. Update polls every frame until the session is ready, then runs
 * Initiate once. A plain ID is used directly, and a weighted list is resolved by a random roll.
 * Lookups pick a table by difficulty and return null or an empty ID when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using UnityEngine;
using TMPro;

public class LeagueManager : Singleton<LeagueManager>
{
    /// <summary>
    /// One parsed option of a weighted entry: a template ID and its relative weight.
    /// </summary>
    protected struct WeightedTemplate
    {
        public string ID;
        public int Weight;
    }

    /// <summary>
    /// Set in Update before Initiate runs, so the tables are filled only once; a second run would
    /// throw on Dictionary.Add with keys that already exist.
    /// </summary>
    private bool m_InitDone = false;
    public void Initiate()
    {
        foreach (var item in DataManager<LeagueDataManager, LeagueData>.Instance.GetDatabase())
        {
            for (int i = 0; i < item.MapNodeTemplateIDs.Length; i++)
            {
                // An entry without '|' is a single template ID; otherwise it is a weighted list
                // such as "A;3|B;1".
                if (!item.MapNodeTemplateIDs[i].Contains("|"))
                {
                    if (i == 0)
                        mapTemplate_0.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(item.MapNodeTemplateIDs[i], true));
                    if (i == 1)
                        mapTemplate_1.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(item.MapNodeTemplateIDs[i], true));
                    if (i == 2)
                        mapTemplate_2.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(item.MapNodeTemplateIDs[i], true));
                }
                else
                {
                    List<WeightedTemplate> weightedTemplates = new List<WeightedTemplate>();
                    string[] weightedTemplateString = item.MapNodeTemplateIDs[i].Split('|');

                    int totalWeight = 0;
                    foreach (var t in weightedTemplateString)
                    {
                        WeightedTemplate wT;
                        // Each option is "ID;weight". A missing ';' throws
                        // IndexOutOfRangeException, and a non-numeric weight throws from
                        // int.Parse.
                        string[] weightedTemplateElements = t.Split(';');
                        wT.ID = weightedTemplateElements[0].Trim();
                        wT.Weight = int.Parse(weightedTemplateElements[1].Trim());
                        totalWeight += wT.Weight;
                        weightedTemplates.Add(wT);
                    }

                    // Shuffle can change the list order, and the order decides which option the
                    // subtraction walk below reaches first.
                    weightedTemplates.Shuffle();

                    int selectedTemplateIndex = 0;
                    string selectedTemplateID = string.Empty;
                    // Rolls a value from 1 to the total weight, then subtracts weights in list
                    // order and picks the entry that brings the remainder to zero or below. If
                    // every weight is zero the loop never runs and the empty ID is looked up.
                    if (totalWeight > 0)
                        totalWeight = UnityEngine.Random.Range(1, totalWeight + 1);
                    // With A;3 then B;1 the total is 4. A roll of 3 gives 3-3=0 and picks A. A
                    // roll of 4 gives 1 after A, then 0 after B, and picks B, so A wins three
                    // times in four.
                    while (totalWeight > 0)
                    {
                        totalWeight -= weightedTemplates[selectedTemplateIndex].Weight;

                        if (totalWeight <= 0)
                        {
                            selectedTemplateID = weightedTemplates[selectedTemplateIndex].ID;
                            break;
                        }
                        else
                        {
                            selectedTemplateIndex++;

                            if (selectedTemplateIndex >= weightedTemplates.Count)
                                selectedTemplateIndex = 0;
                        }
                    }

                    // Only indices 0 to 2 are stored; any further entries in MapNodeTemplateIDs
                    // are parsed and then dropped.
                    if (i == 0)
                        mapTemplate_0.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(selectedTemplateID, true));
                    if (i == 1)
                        mapTemplate_1.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(selectedTemplateID, true));
                    if (i == 2)
                        mapTemplate_2.Add(item.ID, DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(selectedTemplateID, true));
                }
            }
        }
    }

    /// <summary>
    /// Index 0 of each league's template list, read for MapNodeDifficulty.Easy.
    /// </summary>
    Dictionary<string, MapNodeTemplateData> mapTemplate_0 = new Dictionary<string, MapNodeTemplateData>();
    Dictionary<string, MapNodeTemplateData> mapTemplate_1 = new Dictionary<string, MapNodeTemplateData>();
    Dictionary<string, MapNodeTemplateData> mapTemplate_2 = new Dictionary<string, MapNodeTemplateData>();

    /// <summary>
    /// Returns an empty string rather than null when the league or difficulty has no template.
    /// </summary>
    public string GetLeagueMapTemplateID(string leagueID, int difficulty)
    {
        var mapNodeTemplateData = GetLeagueMapTemplateData(leagueID, difficulty);
        return mapNodeTemplateData == null ? string.Empty : mapNodeTemplateData.ID;
    }

    public MapNodeTemplateData GetLeagueMapTemplateData(string leagueID, int difficulty = 0)
    {
        MapNodeTemplateData mapTemplate = null;

        Dictionary<string, MapNodeTemplateData> mapTemplateDict = null;
        if (difficulty == (int)MapNodeDifficulty.Easy)
            mapTemplateDict = mapTemplate_0;
        else if (difficulty == (int)MapNodeDifficulty.Normal)
            mapTemplateDict = mapTemplate_1;
        else if (difficulty == (int)MapNodeDifficulty.Hard)
            mapTemplateDict = mapTemplate_2;

        // A difficulty that matches none of the three enum values, or an unknown league ID,
        // returns null.
        if (mapTemplateDict != null && mapTemplateDict.ContainsKey(leagueID))
            mapTemplate = mapTemplateDict[leagueID];

        return mapTemplate;
    }

    void Update()
    {
        if (!m_InitDone && Singleton<SessionManager>.Instance.IsReady())
        {
            m_InitDone = true;
            Initiate();
        }
    }
}
