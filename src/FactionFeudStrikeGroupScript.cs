/*
 * Populate records the member and the side. When teamRoot and jaegerListPrefab are set, it
 * rebuilds one squad tile per wrestler team. It then populates every tracked tile with the member
 * and that tile's team index. Refresh later pushes newer member data to the same tiles without
 * rebuilding them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One faction feud member's strike group on the brawl screen: the member's name and one squad tile
/// (FactionFeudBrawlJaegerListScript) per team, created from jaegerListPrefab under teamRoot.
/// </summary>
public class FactionFeudStrikeGroupScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI memberNameText;
    public Transform teamRoot;
    public GameObject jaegerListPrefab;

    public List<FactionFeudBrawlJaegerListScript> teams = new List<FactionFeudBrawlJaegerListScript>();

    public FactionFeudMember member { get; private set; }
    public bool isOpponent { get; private set; }

    public void Populate(FactionFeudMember aMember, bool aIsOpponent)
    {
        member = aMember;
        isOpponent = aIsOpponent;
        if (memberNameText != null)
        {
            memberNameText.text = member != null ? member.name : string.Empty;
        }

        if (teamRoot != null && jaegerListPrefab != null)
        {
            // Old tiles are destroyed and forgotten first, so a repeat Populate does not stack
            // tiles.
            teamRoot.DestroyAllChildren();
            teams.Clear();
            // A null member or a null team list builds no tiles.
            int teamCount = member != null && member.wrestlerTeams != null ? member.wrestlerTeams.Length : 0;
            for (int i = 0; i < teamCount; i++)
            {
                GameObject go = teamRoot.InstantiateAsChild(jaegerListPrefab);
                go.SetActive(true);
                FactionFeudBrawlJaegerListScript squad = go.GetComponent<FactionFeudBrawlJaegerListScript>();
                // Instances without the component stay under teamRoot but are neither tracked nor
                // populated.
                if (squad != null)
                {
                    teams.Add(squad);
                }
            }
        }

        // Without teamRoot or the prefab, the tiles from an earlier build are repopulated for the
        // new member.
        for (int i = 0; i < teams.Count; i++)
        {
            if (teams[i] != null)
            {
                teams[i].Populate(member, i, isOpponent);
            }
        }
    }

    /// <summary>
    /// Shows the member's latest data (claims, defeated squads).
    /// </summary>
    public void Refresh(FactionFeudMember aMember)
    {
        if (aMember == null)
        {
            return;
        }
        member = aMember;
        foreach (FactionFeudBrawlJaegerListScript squad in teams)
        {
            if (squad != null)
            {
                squad.Refresh(aMember);
            }
        }
    }
}
