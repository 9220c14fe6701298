/*
 * Builds the link bonuses each team earns from the group IDs of its wrestlers and picks one active
 * link per side. LinkBonusItem turns a stable data row into display values: a localized name and
 * description, parsed result values, a category and a time window. UpdateLinkBonuses clears both
 * lists and runs MatchWrestlerLinks for every non-null wrestler of each team against the link
 * table. It then selects the active links, raises onActiveLinkUpdate and refreshes the PVE prep
 * screen if it is open. Every addition goes through AddLinkToList, which drops missing, duplicate
 * and out-of-window event links. The lists are created in Start, so Start must run before
 * UpdateLinkBonuses.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LinkBonusItem
{
    public string link_ID;
    public string link_name;
    /// <summary>
    /// Each value holds whatever ParseValData produced: an int, an enum value or the raw string.
    /// </summary>
    public object link_value1;
    public object link_value2;
    public string link_logo;
    public string link_description;
    public Link_Category link_category;
    public System.DateTime link_start;
    public System.DateTime link_end;

    public LinkBonusItem() 
    {
    }
    

    /// <summary>
    /// Copies one stable row into the item. The name and both values are set before the
    /// description, so that ParseKeyWords can substitute them. The category is parsed only when the
    /// string is an exact Link_Category name; otherwise it keeps its previous value, which for a
    /// new item is the enum's zero value.
    /// </summary>
    public void RegisterData(EraAndStableData data)
    {

        link_ID = data.ID;
        link_name = LORNETIALocalization.Get(data.Name);
        link_value1 = ParseValData(data.LinkResultValue1);
        link_value2 = ParseValData(data.LinkResultValue2);
        link_logo = data.LogoTexture;
        link_description = LORNETIALocalization.Get(data.Description);
        link_description = ParseKeyWords(link_description);
        if (Enum.IsDefined(typeof(Link_Category), data.LinkCategory))
        {
            link_category = (Link_Category)Enum.Parse(typeof(Link_Category), data.LinkCategory);        
        }
        link_start = data.StartTime;
        link_end = data.EndTime;        
    }

    /// <summary>
    /// Tries the input as an int first, then as a name in GemType, GemModifier, AffectedPlayer and
    /// GemSelectionType in that order, and returns the first match, so a name defined in more than
    /// one enum resolves to the earliest. Example: "5" returns the int 5, and text matching none of
    /// these comes back unchanged as a string.
    /// </summary>
    public static object ParseValData(string input)
    {
        int attempted_convert = 0;

        // Determine whether or not the string input is a valid param.
        if (int.TryParse(input, out attempted_convert))
        {
            return attempted_convert;
        }
        if (Enum.IsDefined(typeof(GemType), input))
        {
            return Enum.Parse(typeof(GemType), input);
        }
        if (Enum.IsDefined(typeof(GemModifier), input))
        {
            return Enum.Parse(typeof(GemModifier), input);
        }
        if (Enum.IsDefined(typeof(GemModifierData.AffectedPlayer), input))
        {
            return Enum.Parse(typeof(GemModifierData.AffectedPlayer), input);
        }
        if (Enum.IsDefined(typeof(GemSelectionType), input))
        {
            return Enum.Parse(typeof(GemSelectionType), input);
        }
        return input;
    }
    /// <summary>
    /// Replaces the placeholder tags in the description: the group tag with the localized name, the
    /// first value tag with link_value1's ToString, and the second with
    /// GemModifierData.ConvertToString of link_value2.
    /// </summary>
    public string ParseKeyWords(string target_string)
    {
        string output = target_string;

        output = output.Replace("<GroupName>", link_name);
        output = output.Replace("<Val1>", link_value1.ToString());
        output = output.Replace("<Val2>", GemModifierData.ConvertToString(link_value2));

        return output;
    }
}
public class LinkBonusController : Singleton<LinkBonusController>
{

    /// <summary>
    /// Links earned by each team, rebuilt from empty on every UpdateLinkBonuses; entries are unique
    /// by link_ID because AddLinkToList skips repeats.
    /// </summary>
    public List<LinkBonusItem> p1_link_bonuses;
    public List<LinkBonusItem> p2_link_bonuses;
    public GameObject LinkTilePrefab;
    public GameObject LinkTilePrefab_P2;

    public LinkBonusItem p1_active_link { get; private set; }
    public LinkBonusItem p2_active_link { get; private set; }

    /// <summary>
    /// Raised after each full rebuild with the new player and opponent active links, either of
    /// which may be null.
    /// </summary>
    public event Action<LinkBonusItem, LinkBonusItem> onActiveLinkUpdate;

    void Start()
    {
        p1_link_bonuses = new List<LinkBonusItem>();
        p2_link_bonuses = new List<LinkBonusItem>();
    }

    /// <summary>
    /// Picks the link with the lowest Link_Category value; because the comparison is strict, a tie
    /// goes to the earliest entry in the list. An empty list yields null.
    /// </summary>
    LinkBonusItem DefaultActiveLink(List<LinkBonusItem> target_list)
    {
        if (target_list.Count == 0)
        {
            return null;
        }
        
        var highlight_link = target_list[0];
        for (int i = 0; i < target_list.Count; i++)
        {
            if (target_list[i].link_category < highlight_link.link_category)
            {
                highlight_link = target_list[i];
            }
        }

        return highlight_link;
    }

    /// <summary>
    /// True when any link table row whose LinkID equals link_name lists the wrestler's group on
    /// either side; the table is scanned linearly on every call.
    /// </summary>
    public bool DoesWrestlerHaveLink(WrestlerData data, string link_name)
    {
        for (int i = 0; i < DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetDataCount(); i++)
        {
            var link_data = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(i);
            if (link_data.LinkID == link_name)
            {
                if (data.GroupID == link_data.SS1 || data.GroupID == link_data.SS2)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void UpdateLinkBonuses(WrestlerItem[] p1_team, WrestlerItem[] p2_team)
    {
        // Guard: Ignore checking links during battle
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle)
        {
            return;
        }

        p1_link_bonuses.Clear();
        p2_link_bonuses.Clear();

        p1_active_link = null;
        p2_active_link = null;

        // For a quest with a 1-vs-1 match type, the rebuild stops here unless the PVP offense
        // screen is open. The lists and active links have already been cleared, so both links stay
        // null and no event is raised.
        PVPOffensiveSSController offense_screen = Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();
        QuestData active_quest_data = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
        
        if (active_quest_data != null)
        {
            XvYMatchType current_match_type = active_quest_data.GetXvYMatchType();
            if (current_match_type.Is(1, 1))
            {
                if (offense_screen == null)
                {
                    return;
                }
            }
        }

        // Each non-null wrestler is matched as the target against its whole team; a link found
        // from both directions is still added only once, because AddLinkToList skips duplicate
        // IDs.
        for (int i = 0; i < p1_team.Length; i++)
        {
            if (p1_team[i] != null)
            {
                MatchWrestlerLinks(p1_team[i], p1_team, p1_link_bonuses);
            }
        }

        for (int i = 0; i < p2_team.Length; i++)
        {
            if (p2_team[i] != null)
            {
                MatchWrestlerLinks(p2_team[i], p2_team, p2_link_bonuses);
            }
        }

        p1_active_link = DefaultActiveLink(p1_link_bonuses);
        p2_active_link = DefaultActiveLink(p2_link_bonuses);

        // After calculating the new links, inform listeners that link bonuses
        // have changed as well as the current active link.
        if (onActiveLinkUpdate != null)
        {
            onActiveLinkUpdate(p1_active_link, p2_active_link);
        }

        var prep_screen = Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>();
        var offense = Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();

        if (prep_screen != null)
        {
            prep_screen.UpdateLinks();
        }
    }

    /// <summary>
    /// Linear search of the stable table by ID; returns null when no row matches, and AddLinkToList
    /// then ignores it.
    /// </summary>
    EraAndStableData FindStableData(string link_id)
    {
        for (int i = 0; i < DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetDataCount(); i++)
        {
            if (link_id == DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(i).ID)
            {
                return DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(i);
            }
        }

        return null;
    }

    /// <summary>
    /// A row is non-exclusive for a wrestler when the wrestler's group fills one side and the other
    /// side is the empty string. Example: SS1 "X" with SS2 "" matches group "X", while SS1 "X" with
    /// SS2 "Y" does not.
    /// </summary>
    bool DoesWrestlerHaveNonExclusiveLink(WrestlerData wrestler_1, WrestlerLinksData data)
    {
        bool match_1 = wrestler_1.GroupID == data.SS1 && data.SS2 == string.Empty;
        bool match_2 = wrestler_1.GroupID == data.SS2 && data.SS1 == string.Empty;
        
        if (match_1 || match_2)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    
    // Responsible for finding any exclusive matches for all wrestlers 
    // on target team, then finds non-exclusive matches.
    public void MatchWrestlerLinks(WrestlerItem target_wrestler, WrestlerItem[] wrestler_list, List<LinkBonusItem> link_list)
    {
        // has_exclusive_match and both index lists are declared outside the teammate loop, so they
        // build up across teammates: once any teammate forms an exclusive pair, the non-exclusive
        // pass is skipped for every teammate after it.
        bool has_exclusive_match = false;
        var current_wrestler_indexes = new List<short>();
        var other_wrestler_indexes = new List<short>();

        // Find match for this wrestler within the list
        for (int i = 0; i < wrestler_list.Length; i++)
        {
            // A null slot is skipped, so teammates after the gap are still checked.
            // The callers only skip a null target.
            if (wrestler_list[i] == null)
            {
                continue;
            }
            else if (target_wrestler == wrestler_list[i])
            {
                continue;
            }

            for (int j = 0; j < DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetDataCount(); j++)
            {
                // EXCLUSIVE LINK COMPARISON: target_wrestler is the 1st wrestler of the link, wrestler_list[i]
                // is the 2nd wrestler of the link.
                if (target_wrestler.Form.GroupID == DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(j).SS1
                 && wrestler_list[i].Form.GroupID == DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(j).SS2)
                {
                    // An exclusive row needs the target's group as SS1 and the teammate's group as
                    // SS2; the reverse pairing is found when the teammate is the target in its own
                    // call.
                    AddLinkToList(FindStableData(DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(j).LinkID), link_list);
                    has_exclusive_match = true;
                }
                else
                {
                    // NON-EXCLUSIVE LINK COMPARISON: If both wrestlers are encountered to have a matching non-exclusive
                    // link, then add the link to the match. Only add one instance of the match.

                    // Store whenever target_wrestler and current wrestler arg belong to the same link
                    if (DoesWrestlerHaveNonExclusiveLink(target_wrestler.Form, DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(j)))
                    {
                        // Records rows where the target's group stands alone; the same row index
                        // is added again for each teammate examined.
                        current_wrestler_indexes.Add((short)j);
                    }
                    if (DoesWrestlerHaveNonExclusiveLink(wrestler_list[i].Form, DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(j)))
                    {
                        other_wrestler_indexes.Add((short)j);
                    }
                }
            }
            if (!has_exclusive_match)
            {
                // Pairs every stored target row with every stored teammate row and adds the link
                // when their LinkIDs agree. Example: rows SS1 "A" / SS2 "" and SS1 "B" / SS2 ""
                // that both carry LinkID "L" give a target in group A with a teammate in group B
                // the link L.
                for (int m = 0; m < current_wrestler_indexes.Count; m++)
                {
                    for (int n = 0; n < other_wrestler_indexes.Count; n++)
                    {
                        // Add link if both wrestlers have a link that corresponds with each other.
                        string target_wrestler_link = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(current_wrestler_indexes[m]).LinkID;
                        string wrestler_link = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(other_wrestler_indexes[n]).LinkID;

                        if (target_wrestler_link == wrestler_link)
                        {
                            AddLinkToList(FindStableData(DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(other_wrestler_indexes[n]).LinkID), link_list);
                        }
                    }
                }
            }
        }
    }

    // Responsible for tying a link to an individual wrestler for READ USE ONLY purposes.
    // Cannot check for duplicate links between wrestlers in isolation and must compare
    // multiple wrestlers at once to prevent duplicates.
    public void GetWrestlerLinks(WrestlerItem wrestler_item, List<LinkBonusItem> link_list)
    {
        // Find link for this wrestler within the list
        for (int i = 0; i < DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetDataCount(); i++)
        {
            // Collects every link whose row names the wrestler's group on either side, without
            // checking whether a partner is on the team.
            if (wrestler_item.Form.GroupID == DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(i).SS1
                || wrestler_item.Form.GroupID == DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(i).SS2)
            {
                AddLinkToList(FindStableData(DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(i).LinkID), link_list);
            }
        }
    }

    // Checks for duplicate link data, adds none duplicate link bonuses to link_bonuses list
    void AddLinkToList(EraAndStableData target_data, List<LinkBonusItem> link_list)
    {

        // Null rows are ignored. The duplicate check runs before the item is built and compares
        // stable IDs with link_ID. Event links are kept only while server UTC time lies between
        // the row's start and end times, with both ends included.
        if (target_data == null)
        {
            return;
        }

        for (int i = 0; i < link_list.Count; i++)
        {
            if (target_data.ID == link_list[i].link_ID)
            {
                return;
            }
        }

        LinkBonusItem bonus_item = new LinkBonusItem();
        bonus_item.RegisterData(target_data);

        if (bonus_item.link_category == Link_Category.EVENT)
        {
            if (TFUtils.ServerTimeUtc < target_data.StartTime || TFUtils.ServerTimeUtc > target_data.EndTime)
            {
                return;
            }
        }

        link_list.Add(bonus_item);
    }

    public Boost ConvertLinkToBoost(LinkBonusItem bonus_item)
    {
        if (bonus_item != null)
        {
            Sprite src_icon = null;
            // The portrait cache is keyed by the logo path without its wrestler folder prefix, so
            // "UI/Wrestlers/abc" looks up "abc"; if no portrait is cached, the full path is loaded
            // as a Sprite resource.
            var parsed_logo_string = bonus_item.link_logo.Replace("UI/Wrestlers/", string.Empty);

            if (!string.IsNullOrEmpty(parsed_logo_string))
            {
                var new_src_icon = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(parsed_logo_string);
                if (new_src_icon == null)
                {
                    new_src_icon = LORNETIAResourceManager.Instance.LoadResource(bonus_item.link_logo, typeof(Sprite)) as Sprite;
                }
                src_icon = new_src_icon;
            }

            // The sprite only decides whether a boost is made: the Boost receives the logo path
            // and description, so a link whose logo yields no sprite gives null.
            if (src_icon != null)
            {
                Boost boost = new Boost(bonus_item.link_logo, bonus_item.link_description, 0);
                return boost;
            }
        }

        return null;
    }

    // Returns boost 
    public Boost GetLinkBoostWithWrestler(WrestlerItem wrestler, bool isOpponent)
    {
        // Returns the player's active link as a boost when isOpponent is false and the opponent's
        // otherwise; the result is null when that link is null or its logo has no sprite.
        if (!isOpponent)
        {
            return ConvertLinkToBoost(p1_active_link);
        }
        else
        {
            return ConvertLinkToBoost(p2_active_link);
        }
    }

    public void VerifyLinkBonusData()
    {
        for (int i = 0; i < DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetDataCount(); i++)
        {
            WrestlerLinksData data = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetData(i);

            if (FindStableData(data.LinkID) == null)
            {
            }
        }
    }

    void Update()
    {

    }
}
