/*
 * Builds the row data for a find dialogue's scrolling list, where each entry describes one place
 * in the game the player can be sent to and holds the redirect that takes them there. The abstract
 * base keeps the shared tile prefab, the description text and the redirect, and subclasses fill
 * these in their constructors, often through Populate, which builds localized text by replacing
 * angle-bracket placeholders. A tile shows an entry through UpdateTile and GetIconPath, and
 * tapping it calls OnTapGo to run the stored redirect.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;

public abstract class FindDialogueLinkData : MultiViewScrollerData
{
    public FindDialogueLinkType LinkType;
    public bool bModeLocked;
    
    protected string Description;
    
    /// <summary>
    /// Each concrete constructor assigns this, and OnTapGo does nothing while it is null.
    /// </summary>
    protected Redirect redirect;

    public override string GetPrefabName()
    {
        return "frontEnd_find_item_tile";
    }

    /// <summary>
    /// Does nothing by default; overrides set both Description and LinkType, while event and
    /// mission entries take their description as a constructor argument instead.
    /// </summary>
    public virtual void Populate() {}

    public virtual void OnTapGo()
    {
        if (redirect != null)
            redirect.Go(null);
    }

    /// <summary>
    /// Subclasses that do not override this report an empty icon path.
    /// </summary>
    public virtual string GetIconPath()
    {
        return String.Empty;
    }
    
    public virtual void UpdateTile(FindDialogueLinkTileScript _tile)
    {
        // The text is only pushed when the tile has a description component, so tiles without one
        // are left unchanged.
        if (_tile.description != null)
            _tile.description.text = Description;
    }
}

public class FindDialogueRBELinkData : FindDialogueLinkData
{
    protected RBEEventData RBEEvent;

    public FindDialogueRBELinkData(RBEEventData _e, string _desc)
    {
        RBEEvent = _e;
        redirect = new RedirectToRBE(RBEEvent);
        LinkType = FindDialogueLinkType.RBE;
        Description = _desc;
    }

    public override string GetIconPath()
    {
        return RBEEvent.EventIcon;
    }
}

public class FindDialogueMissionLinkData : FindDialogueLinkData
{
    protected RBEEventData RBEEvent;

    public FindDialogueMissionLinkData(RBEEventData _e, MissionMainController.MissionTab _tab, string _desc)
    {
        RBEEvent = _e;
        // The event is kept only to supply the icon, and the redirect opens the given missions tab
        // rather than the event itself.
        redirect = new RedirectToMissions(_tab);
        LinkType = FindDialogueLinkType.Mission;
        Description = _desc;
    }

    public override string GetIconPath()
    {
        return RBEEvent.EventIcon;
    }
}

public class FindDialogueDailyRewardLinkData : FindDialogueLinkData
{
    protected int targetDay;

    public FindDialogueDailyRewardLinkData(int _day)
    {
        targetDay = _day;
        redirect = new RedirectToDailyReward();
        Populate();
    }

    public override void Populate()
    {
        string d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_DAILY_REWARD");
        LinkType = FindDialogueLinkType.DailyReward;
        Description = d;
    }
}

public class FindDialoguePVELinkData : FindDialogueLinkData
{
    protected QuestData quest;
    protected int difficulty;
    protected string item;

    public FindDialoguePVELinkData(QuestData _q, int _diff, string _item)
    {
        quest = _q;
        difficulty = _diff;
        item = _item;
        // Populate runs after quest and difficulty are stored because every override reads them;
        // for the limited-time subclass this virtual call dispatches to its override, so it gets
        // the tour text instead.
        redirect = new RedirectToQuest(quest, difficulty, null);
        Populate();
    }

    public virtual bool CanSim()
    {
        // Delegates the sim check to the saved PVE progression for this quest and difficulty.
        WPPVEProgressionData data = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;

        return data.CanSim(quest, difficulty);
    }

    public int GetStarCount()
    {
        int numStars = 0;

        var saveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        // numStars starts at 0 and is then set through the out parameter.
        saveData.PVEProgressionData.GetQuestStarCount(difficulty, quest, out numStars);

        return numStars;
    }

    public QuestData GetQuest()
    {
        return quest;
    }
    public int GetDifficulty()
    {
        return difficulty;
    }
    public string GetItem()
    {
        return item;
    }

    public override void Populate()
    {
        string d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_THE_ROAD");
        d = d.Replace("<bookName>", LORNETIALocalization.Get(quest.League.BookName));
        d = d.Replace("<chapterName>", LORNETIALocalization.Get(quest.League.Name));
        d = d.Replace("<levelNumber>", quest.LevelNo);
        d = d.Replace("<levelName>", LORNETIALocalization.Get(quest.LevelName));
        // Appends the difficulty label in brackets, so text T with label L becomes "T [L]".
        Description = d + " [" + FindDialogueLinkTileScript.GetDifficultyModeText(difficulty) + "]";
        LinkType = FindDialogueLinkType.PVE;
    }
}

public class FindDialogueLTPVELinkData : FindDialoguePVELinkData
{
    public FindDialogueLTPVELinkData(QuestData _q, int _diff, string _item) : base(_q, _diff, _item) {}

    public override void Populate()
    {
        string d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_LT_TOURS");
        d = d.Replace("<bookName>", LORNETIALocalization.Get(quest.League.BookName));
        d = d.Replace("<chapterName>", LORNETIALocalization.Get(quest.League.Name));
        d = d.Replace("<levelNumber>", quest.LevelNo);
        d = d.Replace("<levelName>", LORNETIALocalization.Get(quest.LevelName));
        // The league's remaining time is cast to int before formatting, which drops any fractional
        // part; unlike the base text, no difficulty suffix is added.
        d = d.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)quest.League.GetTimeLeft()));
        Description = d;
        // Limited-time tour entries still report PVE, so tiles treat them the same as regular
        // quest entries.
        LinkType = FindDialogueLinkType.PVE;
    }
}

public class FindDialogueOfferLinkData : FindDialogueLinkData
{
    protected OffersData offer;

    public FindDialogueOfferLinkData(OffersData _offer)
    {
        offer = _offer;
        redirect = new RedirectToOffer(offer);
        LinkType = FindDialogueLinkType.Store;
        Populate();
    }

    public override void Populate()
    {
        string d = LORNETIALocalization.Get("!!TOKEN_REDIRECT_OFFER");
        d = d.Replace("<offerName>", LORNETIALocalization.Get(offer.StoreItemName));
        // The Store type set in the constructor is set again here, so after construction an
        // offer tile always reports Store.
        LinkType = FindDialogueLinkType.Store;
        Description = d;
    }

    public override string GetIconPath()
    {
        // Every offer uses the same currency icon, whatever the offer is.
        return "UI/Currency/UI_Currency_Offer";
    }
}
