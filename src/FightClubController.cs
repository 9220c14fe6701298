using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The fight card hub ("frontEnd_fight_card_hub", and "frontEnd_factionfeud_fightcard" for a
/// faction feud line-up): one character blade per slot of the card. The player fills the slots,
/// joins through the fight card modals and then goes on to the card's map. Leaving with an unjoined
/// selection asks for confirmation first; a menu change that was held back for it runs through
/// onPostLeaveActionWithType once the hub is left.
/// </summary>
public class FightClubController : UIScreen
{
    public const string INFO_FIGHT_CARD = "FightCard";
    public const string INFO_FACTION_FEUD = "FactionFeud";
    public const string INFO_FACTION_FEUD_MEMBER = "FactionFeudMember";
    public const string MODALS_PREFAB = "frontEnd_fight_card_modals";

    /// <summary>
    /// Colours of a card's slots.
    /// </summary>
    [Serializable]
    public class Theme
    {
        public Color primary1 = Color.white;
        public Color primary2 = Color.white;
        public Color secondary2 = Color.white;
    }

    public delegate void PostLeaveAction(MenuType menuType, ScreenInfo info, string screenNameToWait);

    /// <summary>
    /// Run once when the hub has been left (after a confirmed leave).
    /// </summary>
    public static PostLeaveAction onPostLeaveActionWithType;

    public CharacterBladeScript[] blades;

    public FightCard currentFightCard;
    public FactionFeudData currentFactionFeud;
    public WrestlerItem[][] ffWrestlerTeams;

    public MenuType postLeaveActionType = MenuType.None;
    public ScreenInfo postLeaveActionScreenInfo;
    public bool isLeaveAlreadyConfirmed;
    /// <summary>
    /// Set when the player leaves towards another menu (loot...), not back.
    /// </summary>
    public bool navAway;

    private bool mAutofill;

    public int CurrentRewardTier
    {
        get { return currentFightCard != null ? currentFightCard.GetCurrentTier() : 0; }
    }

    /// <summary>
    /// Total talent of the wrestlers placed in the slots.
    /// </summary>
    public int lastKnownTalent
    {
        get
        {
            int talent = 0;
            foreach (WrestlerItem wrestler in GetPlacedWrestlers())
            {
                talent += wrestler.Talent;
            }
            return talent;
        }
    }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        if (info != null)
        {
            currentFightCard = info.TryGet<FightCard>(INFO_FIGHT_CARD);
            currentFactionFeud = info.TryGet<FactionFeudData>(INFO_FACTION_FEUD);
            FactionFeudMember member = info.TryGet<FactionFeudMember>(INFO_FACTION_FEUD_MEMBER);
            ffWrestlerTeams = member != null ? member.wrestlerTeams : null;
        }
        navAway = false;
        ResetPostLeaveActions();
        PopulateBlades();
    }

    /// <summary>
    /// Back from the roster's pick: the blades show the slots as they are now.
    /// </summary>
    public override void OnFocus()
    {
        base.OnFocus();
        PopulateBlades();
    }

    public void PopulateBlades()
    {
        if (blades == null)
        {
            return;
        }
        List<WrestlerItem> slots = GetSlotWrestlers();
        for (int i = 0; i < blades.Length; i++)
        {
            if (blades[i] == null)
            {
                continue;
            }
            blades[i].Slot = i;
            blades[i].currentFactionFeud = currentFactionFeud;
            blades[i].Populate(i < slots.Count ? slots[i] : null, false, i);
        }
    }

    public void RedrawFactionFeudData()
    {
        if (Singleton<FactionFeudManager>.HasInstance)
        {
            currentFactionFeud = Singleton<FactionFeudManager>.Instance.curFactionFeud;
        }
        PopulateBlades();
    }

    public bool IsAutofill()
    {
        return mAutofill;
    }

    public void SetAutofill(bool autofill)
    {
        mAutofill = autofill;
    }

    /// <summary>
    /// IDs of the wrestlers placed in the slots.
    /// </summary>
    public List<string> GetSelectedWrestlerIdList()
    {
        List<string> ids = new List<string>();
        foreach (WrestlerItem wrestler in GetPlacedWrestlers())
        {
            ids.Add(wrestler.Form.ID);
        }
        return ids;
    }

    /// <summary>
    /// The player's wrestlers that can enter the card (not placed elsewhere in it).
    /// </summary>
    public List<WrestlerItem> GetWrestlerListForEntry()
    {
        List<WrestlerItem> result = new List<WrestlerItem>();
        List<WrestlerItem> placed = GetPlacedWrestlers();
        foreach (WrestlerItem wrestler in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
        {
            if (wrestler != null && !placed.Contains(wrestler))
            {
                result.Add(wrestler);
            }
        }
        return result;
    }

    /// <summary>
    /// Asks to heal an injured wrestler before it is placed in the blade's slot: with the health
    /// packs held that the full heal takes, or, short of packs, with those held and the hard
    /// currency that buys the rest (HealingManager's counts). It opens over the hub once the
    /// roster that picked the wrestler has closed (it closes after its pick has been handled).
    /// </summary>
    public IEnumerator OpenHealthModal(WrestlerItem wrestler, CharacterBladeScript blade)
    {
        while (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0 || Singleton<UIManager>.Instance.TopScreen() != this)
        {
            yield return null;
        }
        int packsToBuy = HealingManager.Instance.GetNumHealthPacksNeedingToBePurchasedForFullHP(wrestler);
        ScreenInfo info = new ScreenInfo();
        info.Add(FightClubModalsScript.infoModalMode, packsToBuy > 0 ? FightClubModalsScript.modalModes.healAndBuyConfirm : FightClubModalsScript.modalModes.healConfirm);
        info.Add(FightClubModalsScript.infoPackCost, HealingManager.Instance.GetTotalNumHealthPacksRequiredForFullHP(wrestler) - packsToBuy);
        info.Add(FightClubModalsScript.infoCashCost, HealingManager.Instance.GetHCAmountRequiredForFullHP(wrestler));
        info.Add(FightClubModalsScript.infoCurrentWrestler, wrestler);
        info.Add(FightClubModalsScript.infoCurrentCharBlade, blade);
        info.Add(FightClubModalsScript.infoFightCard, currentFightCard);
        Singleton<UIManager>.Instance.QueuePush(MODALS_PREFAB, info);
    }

    /// <summary>
    /// Join: the join confirmation modal joins the card with the placed wrestlers.
    /// </summary>
    public void OnClickJoin()
    {
        if (currentFightCard == null)
        {
            return;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add(FightClubModalsScript.infoModalMode, FightClubModalsScript.modalModes.joinConfirm);
        info.Add(FightClubModalsScript.infoFightCard, currentFightCard);
        info.Add(FightClubModalsScript.infoJoinWrestlers, GetSelectedWrestlerIdList());
        info.Add(FightClubModalsScript.infoIsAutofill, mAutofill);
        Singleton<UIManager>.Instance.QueuePush(MODALS_PREFAB, info);
    }

    /// <summary>
    /// The card was joined: the hub closes and the card's map opens.
    /// </summary>
    public void OnJoinCallback()
    {
        isLeaveAlreadyConfirmed = true;
        TweenAutomatically = false;
        CloseScreen();
        if (currentFightCard != null)
        {
            ModeSelectPVEController.ProceedToCylinderMap(currentFightCard.League, MenuType.PVECylinderMap, currentFightCard.difficulty);
        }
    }

    /// <summary>
    /// Shows the leave confirmation if the player placed wrestlers without joining; returns
    /// whether it was shown (the leave then waits for it).
    /// </summary>
    public bool CheckAndShowWarning(bool goHome)
    {
        if (isLeaveAlreadyConfirmed || currentFightCard == null || currentFightCard.Joined || GetPlacedWrestlers().Count == 0)
        {
            return false;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add(FightClubModalsScript.infoModalMode, FightClubModalsScript.modalModes.leaveConfirm);
        info.Add(FightClubModalsScript.infoGoHome, goHome);
        info.Add(FightClubModalsScript.infoConfirmCallback, (Action)(() => OnClickLeave(false)));
        Singleton<UIManager>.Instance.QueuePush(MODALS_PREFAB, info);
        return true;
    }

    /// <summary>
    /// Leaves the hub (after the confirmation when showWarning is set and one is needed), then runs
    /// the held-back menu change.
    /// </summary>
    public void OnClickLeave(bool showWarning)
    {
        if (showWarning && CheckAndShowWarning(false))
        {
            return;
        }
        isLeaveAlreadyConfirmed = true;
        CloseScreen();

        PostLeaveAction action = onPostLeaveActionWithType;
        MenuType menuType = postLeaveActionType;
        ScreenInfo info = postLeaveActionScreenInfo;
        ResetPostLeaveActions();
        if (action != null)
        {
            action(menuType, info, null);
        }
    }

    public void ResetPostLeaveActions()
    {
        onPostLeaveActionWithType = null;
        postLeaveActionType = MenuType.None;
        postLeaveActionScreenInfo = null;
        isLeaveAlreadyConfirmed = false;
    }

    private List<WrestlerItem> GetSlotWrestlers()
    {
        List<WrestlerItem> list = new List<WrestlerItem>();
        if (currentFightCard != null && currentFightCard.Wrestlers != null)
        {
            list.AddRange(currentFightCard.Wrestlers);
        }
        else if (ffWrestlerTeams != null)
        {
            foreach (WrestlerItem[] team in ffWrestlerTeams)
            {
                if (team != null)
                {
                    list.AddRange(team);
                }
            }
        }
        return list;
    }

    private List<WrestlerItem> GetPlacedWrestlers()
    {
        List<WrestlerItem> list = GetSlotWrestlers();
        list.RemoveAll(w => w == null);
        return list;
    }
}
