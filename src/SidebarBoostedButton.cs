/*
 * Finds which owned wrestler forms are covered by active boosts and cycles their portraits on a
 * sidebar button. UpdateCycle gathers the boosted forms and hands them to StartCycle. UpdateIcon
 * is a coroutine that shows one form's portrait. IsIconDifferent tells two forms apart by their
 * portrait texture. UpdateStack marks the button from whether the boost stack manager reports new
 * boosts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class SidebarBoostedButton : SidebarIconCyclingButton<WrestlerData>
{
    /// <summary>
    /// Ends at once for null data. A cached portrait is applied in the same frame. Otherwise the
    /// texture is loaded into Icon and the coroutine yields one frame at a time until the load
    /// callback fires, so a caller waiting on this coroutine resumes only after the load reports
    /// back.
    /// </summary>
    public override IEnumerator UpdateIcon(WrestlerData wrestlerData)
    {
        if (wrestlerData != null)
        {
            var wrestler = new WrestlerItem(wrestlerData);
            var sp = SharedSpritesHolder.Instance.GetWrestlerPortrait(wrestler);
            if (sp != null)
            {
                Icon.sprite = sp;
            }
            else
            {
                bool isDone = false;
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
                    wrestler.PortraitTextureODL,
                    Icon,
                    loadTextureCallback: (s, t, o) => { isDone = true; }
                );
                
                while (!isDone)
                {
                    yield return null;
                }
            }
        }
    }
    
    public override void UpdateStack()
    {
        var hasNewBoosts = BoostsStackCountManager.Instance.HasNew();
        if (stackSpawner != null)
        {
            // Only a new-or-none state is passed on here, not a number of boosts.
            stackSpawner.SetCount(hasNewBoosts ? -1 : 0);
        }
    }

    public bool UpdateCycle()
    {
        var activeBoosts = DataManager<BoostDataManager, BoostData>.Instance.GetAllActiveBoosts();
        // A set, so a form matched by several boosts (or by both a group boost and an entry boost)
        // is cycled only once.
        var boostedWrestlers = new HashSet<WrestlerData>();
        
        var ownedWrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;

        foreach (var boost in activeBoosts)
        {
            // Boosts that cover all events are skipped unless their duration type is TimeLimited
            // or Trophy. The boosts that remain go on to the character-type match below.
            if (boost.EventAffectType == Boost_Event_Type.All && boost.DurationType != "TimeLimited" && boost.DurationType != "Trophy")
            {
                // skip all-encompassing boosts, aside from time-limited ones
                continue;
            }
            // Character types other than Group and Entry add no wrestlers.
            switch (boost.CharacterType)
            {
                case Boost_Character_Type.Group:
                    // loop through the era links for that group and check against owned wrestlers
                    var groupIDs = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.mEraLinkGroup[boost.WrestlerGroupID];
                    foreach (var ownedWrestler in ownedWrestlers)
                    {
                        // Group boosts match any owned form whose GroupID is in the era link set
                        // for the boost's group ID. Entry boosts below need an exact GroupID match
                        // instead.
                        if (groupIDs.Contains(ownedWrestler.Form.GroupID))
                        {
                            boostedWrestlers.Add(ownedWrestler.Form);
                        }
                    }

                    break;

                case Boost_Character_Type.Entry:
                    // just use the group ID
                    foreach (var ownedWrestler in ownedWrestlers)
                    {
                        if (ownedWrestler.Form.GroupID == boost.WrestlerGroupID)
                        {
                            boostedWrestlers.Add(ownedWrestler.Form);
                        }
                    }

                    break;
            }
        }

        // The cycle is restarted even with an empty list. The return value tells the caller
        // whether any boosted form was found.
        StartCycle(boostedWrestlers.ToList());

        return boostedWrestlers.Count > 0;
    }
    
    public override bool IsIconDifferent(WrestlerData a, WrestlerData b)
    {
        // Forms that share a portrait texture count as the same icon.
        return a.PortraitTexture != b.PortraitTexture;
    }
}
