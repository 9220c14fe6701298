/*
 * Turns a deep-link URI into a Redirect object whose Go method queues a front-end screen and
 * reports through a bool callback whether it could. CreateFromUri requires a host of at least
 * three dot-separated labels starting "dat.action". It picks a subclass by the third label and
 * hands the URI's local path, with one leading slash removed, to the parsers or constructors.
 * ParseLeagueQuestDifficulty and ParseRequirementWrestlerId split that path on '/' into key=value
 * segments and bare ids. Each subclass overrides Go, and some override IsAvailableForRBE, which
 * defaults to true; results go out through the protected Invoke helper. Gacha, RBE, grab bag and
 * faction feud paths can finish after a server request or coroutine, so callers must wait for the
 * callback rather than act when the call returns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////////////
public abstract class Redirect
{
    /// <summary>
    /// Implementations report through the optional callback, which may run after Go has returned
    /// when a server round trip is needed.
    /// </summary>
    public abstract void Go(Action<bool> callback = null);

    /// <summary>
    /// Returns null when the host doesn't match or its third label is unknown. Example: host
    /// "dat.action.quests" with local path "/quest=q1/difficulty=2" selects the quests case and
    /// parses "quest=q1/difficulty=2".
    /// </summary>
    public static Redirect CreateFromUri(System.Uri uri)
    {
        Redirect redirect = null;

        // Labels past the third are ignored, so "dat.action.store.x" still routes as "store".
        string[] parts = uri.Host.Split('.');

        // make sure the uri is the correct type
        if (parts.Length < 3 || parts[0] != "dat" || parts[1] != "action")
        {
            return redirect;
        }

        // get the local path
        string localPath = uri.LocalPath;
        // Only one leading slash is removed; without this, constructors that take the path whole
        // (gacha id, offer id, mission tab name) would get a value starting with '/'.
        if (localPath[0] == '/')
        {
            localPath = localPath.Substring(1);
        }

        // An unmatched label leaves redirect null.
        switch(parts[2])
        {
            // Both labels open the battle hub and ignore the path.
            case "book":
            case "fight":
                redirect = new RedirectToBattleHub();
                break;

            case "rivalries":
                redirect = new RedirectToPVP();
                break;

            case "road":
                // Opens mode select fixed on PVE with no league focus.
                redirect = new RedirectToModeSelect(ModeSelectPVEController.Mode.PVE);
                break;

            case "quests":
                {
                    LeagueData league;
                    QuestData quest;
                    int difficulty;
                    // With no quest resolved (no quest= key, or an unknown id or difficulty), it
                    // falls back to mode select for whatever league was found; a null league there
                    // gives mode select with no mode.
                    ParseLeagueQuestDifficulty(localPath, out league, out quest, out difficulty);
                    if (quest == null)
                        redirect = new RedirectToModeSelect(league); // no quest for this user
                    else
                        redirect = new RedirectToQuest(quest, difficulty, league);
                }   break;

            case "fightcard":
                {
                    LeagueData league;
                    QuestData quest;
                    int difficulty;
                    // Only the league from the parse is used; quest and difficulty are discarded.
                    // With no league, the fight card search looks for a null league id.
                    ParseLeagueQuestDifficulty(localPath, out league, out quest, out difficulty);
                    redirect = new RedirectToFightCard(false, league);
                }   break;

            case "mission":
                // Singular "mission" goes to mode select in LTE mode, while plural "missions"
                // opens the missions screen with the path as tab name.
                redirect = new RedirectToModeSelect(ModeSelectPVEController.Mode.LTE);
                break;

            case "missions":
                redirect = new RedirectToMissions(localPath);
                break;

            case "pvedaily":
                // The daily flag makes the fight card's league come from the current daily PvE
                // event at the time Go or IsAvailableForRBE runs.
                redirect = new RedirectToFightCard(true);
                break;

            case "roster":
                {
                    string requirement, wrestlerId;
                    // A segment without required= is an id: with none, the roster opens, filtered
                    // by the requirement when one is given; with one, the character hub opens.
                    ParseRequirementWrestlerId(localPath, out requirement, out wrestlerId);
                    if (string.IsNullOrEmpty(wrestlerId))
                        redirect = new RedirectToRoster(requirement);
                    else
                        redirect = new RedirectToCharacterHub(wrestlerId);
                } break;

            case "alliance":
                redirect = new RedirectToAlliance();
                break;

            case "gacha":
            case "gachamain":
                // The path is the gacha id; an empty path later opens the gacha main screen.
                redirect = new RedirectToGacha(localPath);
                break;

            case "store":
                // The store always opens on the Offers tab; the path is ignored.
                redirect = new RedirectToStore(StoreMain.TabType.Offers);
                break;

            case "factionwar":
                redirect = new RedirectToFactionFeud();
                break;

            case "offer":
                // The path is the offer id, looked up once in the constructor.
                redirect = new RedirectToOffer(localPath);
                break;

            case "grabbag":
                redirect = new RedirectToGrabBag(localPath);
                break;

            // The local path holds the event id.
            case "rbe":
                // An empty path or an unknown event id leaves redirect null, so the method returns
                // null for this label.
                if (!string.IsNullOrEmpty(localPath))
                {
                    RBEEventData rbeEvent = DataManager<RBEEventDataManager, RBEEventData>.Instance.GetData(localPath, true);
                    if (rbeEvent != null)
                    {
                        redirect = new RedirectToRBE(rbeEvent);
                    }
                }
                break;

            case "dailyreward":
                redirect = new RedirectToDailyReward();
                break;
        }

        return redirect;
    }

    /// <summary>
    /// string.Replace removes every occurrence of the key, not only a prefix, and only "%20" is
    /// decoded; other percent escapes stay. Example: "quest=my%20quest" gives "my quest".
    /// </summary>
    private static string StripKey(string input, string key)
    {
        string ret = input.Replace(key, string.Empty);
        ret = ret.Replace("%20", " ");
        return ret;
    }

    // parses the local path for quest, league, and difficulty
    public static void ParseLeagueQuestDifficulty(string localPath, out LeagueData league, out QuestData quest, out int difficulty)
    {
        // Segments are matched by containment in the order quest=, league=, book=, difficulty=;
        // bare segments are then tried as a league, a fight card and a book. Example:
        // "quest=q7/difficulty=3" yields questId "q7" and difficulty 2.
        difficulty = 0;
        string leagueId = null;
        string questId = null;
        string bookId = null;

        string[] splits = localPath.Split(new char[] { '/' });
        LeagueData leagueData = null;
        string keyToStrip = string.Empty;
        foreach (string split in splits)
        {
            if (string.IsNullOrEmpty(split)) continue;
            keyToStrip = "quest=";
            if (split.IndexOf(keyToStrip) >= 0)
            {
                questId = StripKey(split, keyToStrip);
                continue;
            }
            keyToStrip = "league=";
            if (split.IndexOf(keyToStrip) >= 0)
            {
                leagueId = StripKey(split, keyToStrip);
                // An explicit book= wins in any order: if it came earlier, bookId is already set
                // and kept; if it comes later, it overwrites this value.
                if (string.IsNullOrEmpty(bookId))
                    bookId = leagueId;
                continue;
            }
            keyToStrip = "book=";
            if (split.IndexOf(keyToStrip) >= 0)
            {
                bookId = StripKey(split, keyToStrip);
                continue;
            }
            keyToStrip = "difficulty=";
            if (split.IndexOf(keyToStrip) >= 0)
            {
                string s = StripKey(split, keyToStrip);
                // The path difficulty is 1-based and the result 0-based, clamped at 0:
                // "difficulty=1" gives 0, "difficulty=3" gives 2, and a non-numeric value parses
                // to 0 and stays 0.
                if (!string.IsNullOrEmpty(s)) int.TryParse(s, out difficulty);
                difficulty = System.Math.Max(difficulty - 1, 0);
                continue;
            }
            // A bare league id is recorded as leagueId and resolved again after the loop.
            leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(split, true);
            if (leagueData != null)
            {
                leagueId = split;
                continue;
            }
            // try seeing if is a fight card instead of a league book
            FightCardData fightCard = DataManager<FightCardDataManager, FightCardData>.Instance.GetData(split, true);
            if (fightCard != null)
            {
                leagueId = split;
                continue;
            }
            // Any non-null list, even an empty one, marks the segment as a book id; a segment
            // matching nothing is ignored.
            List<LeagueData> leagues = LeagueDataManager.GetLeagueListByBookID(split);
            if (leagues != null)
            {
                bookId = split;
                continue;
            }
        }

        // Resolution order: the quest's own league, then leagueId, then the first league of the
        // book. A found quest's league overrides any league= in the path.
        quest = null;
        league = null;
        if (!string.IsNullOrEmpty(questId))
        {
            // The lookup uses the 0-based difficulty parsed above.
            quest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(questId, difficulty);
            if (quest != null) league = quest.League;
        }
        if (league == null && !string.IsNullOrEmpty(leagueId))
        {
            league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(leagueId, true);
        }

        if (league == null && !string.IsNullOrEmpty(bookId))
        {
            // An unknown book id or an empty league list leaves the league null.
            List<LeagueData> bookLeagues = LeagueDataManager.GetLeagueListByBookID(bookId);
            if (bookLeagues != null && bookLeagues.Count > 0)
                league = bookLeagues[0];
        }
    }

    public static void ParseRequirementWrestlerId(string localPath, out string requirement, out string wrestlerOrGroupId)
    {
        // Every segment without required= overwrites the id, so the last one wins. Example:
        // "required=abc/w12" gives requirement "abc" and id "w12".
        requirement = wrestlerOrGroupId = null;

        string[] splits = localPath.Split(new char[] { '/' });
        
        string keyToStrip;
        foreach (string split in splits)
        {
            if (string.IsNullOrEmpty(split)) continue;
            keyToStrip = "required=";
            if (split.IndexOf(keyToStrip) >= 0)
            {
                requirement = StripKey(split, keyToStrip);
                continue;
            }

            wrestlerOrGroupId = split;
        }
    }

    /// <summary>
    /// The base version reports true at once; overrides check whether their target can currently be
    /// reached, and some answer asynchronously.
    /// </summary>
    public virtual void IsAvailableForRBE(Action<bool> callback)
    {
        Invoke(callback, true);
    }

    /// <summary>
    /// Skipping a null callback lets callers use Go() with no argument.
    /// </summary>
    protected void Invoke(Action<bool> callback, bool isSuccess)
    {
        if (callback != null)
            callback(isSuccess);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToFactionFeud : Redirect
{
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        // Redirect is not a MonoBehaviour, so the coroutine runs on the MisaFen main-thread
        // singleton; the callback comes at least one frame later only if the wait loop yields.
        MisaFen.Singleton<MisaFen.MainThread>.Instance.StartCoroutine(IsAvailableCoroutine(callback));
    }

    private IEnumerator IsAvailableCoroutine(Action<bool> callback)
    {
        // This update passes no routing flag; the state is read only once ICMultiplayer.IsBlocked
        // returns false. The feud counts as available in every state except None and Upcoming.
        FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.None);

        while (ICMultiplayer.Instance.IsBlocked())
            yield return null;

        FactionFeudManager.State state = FactionFeudManager.Instance.curState;
        Invoke(callback, state != FactionFeudManager.State.None && state != FactionFeudManager.State.Upcoming);
    }

    public override void Go(Action<bool> callback = null)
    {
        // The routing flag goes with the update, and success is reported at once without waiting
        // for the update to finish.
        FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.Routing_FeudHub);

        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToGacha : Redirect
{
    /// <summary>
    /// Null until found through GachaManager.Exist; Go refreshes it on each call.
    /// </summary>
    private string gachaId;
    private GachaDetailInfo gachaInfo;
    /// <summary>
    /// When set, it replaces the current-events search in GetEventStatus.
    /// </summary>
    private GachaEventStatus eventStatusOverride;

    public RedirectToGacha(string gachaId, GachaEventStatus eventStatus = null)
    {
        this.gachaId = gachaId;
        this.eventStatusOverride = eventStatus;
    }

    /// <summary>
    /// Returns the first current event whose Event.ID equals gachaId, or the override if one was
    /// given.
    /// </summary>
    private GachaEventStatus GetEventStatus()
    {
        if (eventStatusOverride != null)
            return eventStatusOverride;

        return DataManager<GachaEventDataManager, GachaEventData>.Instance.GetCurrentEvents().Find((GachaEventStatus m) => { return m.Event.ID == gachaId; });
    }

    /// <summary>
    /// An empty id counts as available because Go then opens the main screen. A missing current
    /// event gives false. Otherwise the details must exist, fetched from the server when not
    /// cached, which makes the answer asynchronous.
    /// </summary>
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        if (string.IsNullOrEmpty(gachaId))
        {
            Invoke(callback, true);
            return;
        }

        if (GetEventStatus() == null)
        {
            Invoke(callback, false);
            return;
        }

        if (gachaInfo == null)
        {
            gachaInfo = GachaManager.Instance.Exist(gachaId);
            if (gachaInfo == null)
            {
                // After the fetch, Exist is checked again; a failed fetch or a still-missing id
                // gives false.
                GachaManager.Instance.GetGachaDetails(delegate(bool success, Dictionary<string, object> dict)
                {
                    if (success)
                        gachaInfo = GachaManager.Instance.Exist(gachaId);
                    Invoke(callback, gachaInfo != null);
                });
                return;
            }
        }

        Invoke(callback, true);
    }

    /// <summary>
    /// Go re-reads Exist instead of trusting the value cached by IsAvailableForRBE, and fetches the
    /// details only when they are still missing.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        if (string.IsNullOrEmpty(gachaId))
        {
            UIManager.Instance.QueuePush("frontEnd_gacha_main", new UIScreen.ScreenInfo());
            Invoke(callback, true);
            return;
        }

        gachaInfo = GachaManager.Instance.Exist(gachaId);
        if (gachaInfo == null)
        {
            GachaManager.Instance.GetGachaDetails(delegate(bool success, Dictionary<string, object> dict)
            {
                if (success)
                {
                    gachaInfo = GachaManager.Instance.Exist(gachaId);
                    Invoke(callback, GoImpl());
                }
                else
                    Invoke(callback, false);
            });
        }
        else
            Invoke(callback, GoImpl());
    }

    /// <summary>
    /// It needs both the current event status and the details; if either is missing, no screen is
    /// pushed and it returns false.
    /// </summary>
    private bool GoImpl()
    {
        GachaEventStatus eventStatus = GetEventStatus();
        if (eventStatus == null || gachaInfo == null)
            return false;

        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
        dock.Add("eventStatus", eventStatus);
        dock.Add("eventInfo", gachaInfo);
        UIManager.Instance.QueuePush("frontEnd_gacha_details", dock);
        return true;
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToRBE : Redirect
{
    RBEEventData rbeEvent;

    public RedirectToRBE(RBEEventData rbeEvent)
    {
        this.rbeEvent = rbeEvent;
    }

    /// <summary>
    /// The details screen is pushed after the progress response; the callback receives true
    /// whatever success value the request returns. The block on the progress message is set up
    /// before Execute starts the request.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        if (this.rbeEvent != null)
        {
            TFServerOp request = Multiplayer.Multiplayer.GetRulesBasedEventProgress(SessionManager.Instance.theSession, rbeEvent.ID, delegate(bool success, Dictionary<string, object> dict)
            {
                GoImpl();
                Invoke(callback, true);
            });
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, request);
            request.Execute();
        }
    }

    private void GoImpl()
    {
        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("event", rbeEvent);
        UIManager.Instance.QueuePush("frontEnd_rbe_event_details", screenInfo);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToMissions:Redirect
{
    /// <summary>
    /// None when the path is empty or names no tab.
    /// </summary>
    private MissionMainController.MissionTab tab;

    /// <summary>
    /// The path is parsed as a tab name in any letter case; Enum.Parse throws ArgumentException for
    /// an unknown name, which the catch turns into None.
    /// </summary>
    public RedirectToMissions(string localPath)
    {
        tab = MissionMainController.MissionTab.None;
        if (!string.IsNullOrEmpty(localPath))
        {
            // Case-insensitive enum parse; an unknown name falls back to None.
            try
            {
                tab = (MissionMainController.MissionTab)System.Enum.Parse(typeof(MissionMainController.MissionTab), localPath, true);
            }
            catch (ArgumentException)
            {
                tab = MissionMainController.MissionTab.None;
            }
        }
    }

    public RedirectToMissions(MissionMainController.MissionTab tab = MissionMainController.MissionTab.None)
    {
        this.tab = tab;
    }

    /// <summary>
    /// The tab, None included, is passed as the screen's starting tab.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
        dock.Add("startTabType", tab);
        UIManager.Instance.QueuePush("frontEnd_mission_main", dock);

        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToDailyReward : Redirect
{
    public override void Go(Action<bool> callback = null)
    {
        // This screen is pushed as a prefab fetched from UIPrefabs rather than by prefab name,
        // with no screen info.
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_daily_reward"), null);
        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToQuest : Redirect
{
    private QuestData quest;
    private LeagueData league;
    private int difficulty;

    /// <summary>
    /// When no league is given, the quest's own league is used, and it stays null only if both are
    /// null.
    /// </summary>
    public RedirectToQuest(QuestData quest, int difficulty, LeagueData league = null)
    {
        this.quest = quest;
        this.difficulty = difficulty;
        this.league = (league == null && quest != null) ? quest.League : league;
    }

    /// <summary>
    /// Only the league is checked: it must exist and be Active. A null quest still counts as
    /// available here, but Go then reports false.
    /// </summary>
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        Invoke(callback, league != null && league.Active);
    }

    /// <summary>
    /// The difficulty passed on is the 0-based value from the parser.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        if (this.league != null && this.quest != null)
        {
            UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
            dock.Add("MenuType", MenuType.PVECylinderMap);
            dock.Add("League", this.league);
            dock.Add("TargetQuest", this.quest);
            dock.Add("Difficulty", difficulty);
            UIManager.Instance.QueuePush("frontEnd_cylinder", dock);

            Invoke(callback, true);
        }
        else
        {
            Invoke(callback, false);
        }
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToFightCard : Redirect
{
    private LeagueData league;
    private bool isDaily;
    /// <summary>
    /// When set, it bypasses the league search in GetFightCard.
    /// </summary>
    private FightCard fightCardOverride;

    public RedirectToFightCard(bool isDaily, LeagueData league = null)
    {
        this.isDaily = isDaily;
        this.league = league;
    }

    public RedirectToFightCard(FightCard fightCard)
    {
        this.fightCardOverride = fightCard;
    }

    /// <summary>
    /// The league id comes from the daily PvE event when isDaily is set, or from the given league
    /// otherwise. The result is the first current fight card for that league.
    /// </summary>
    private FightCard GetFightCard()
    {
        if (fightCardOverride != null)
            return fightCardOverride;

        string leagueId = null;
        if (isDaily)
        {
            LeagueData dailyLeague = LeagueDataManager.GetCurrentDailyPvEEvent();
            if (dailyLeague != null) leagueId = dailyLeague.ID;
        }
        else if (league != null)
        {
            leagueId = league.ID;
        }

        return FightCardManager.Instance.GetCurrentFightCards(false)
            .Find((FightCard c) => { return c.League.ID == leagueId; });
    }

    /// <summary>
    /// Available exactly when a matching fight card exists at the time of the call.
    /// </summary>
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        Invoke(callback, GetFightCard() != null);
    }

    public override void Go(Action<bool> callback = null)
    {
        FightCard fightCard = GetFightCard();
        if (fightCard != null)
        {
            UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
            dock.Add("FightCard", fightCard);
            UIManager.Instance.QueuePush("frontEnd_fight_card_hub", dock);
            Invoke(callback, true);
        }
        else
        {
            Invoke(callback, false);
        }
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToPVP : Redirect
{
    public override void Go(Action<bool> callback = null)
    {
        UIManager.Instance.QueuePush("frontEnd_pvp_hub", null);
        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToOffer : Redirect
{
    private OffersData offer;

    /// <summary>
    /// allowNull lets an unknown id leave offer null, so Go reports false instead of the
    /// constructor failing.
    /// </summary>
    public RedirectToOffer(string offerId)
    {
        this.offer = DataManager<OffersDataManager, OffersData>.Instance.GetData(offerId, true);
    }

    public RedirectToOffer(OffersData offer)
    {
        this.offer = offer;
    }

    public override void Go(Action<bool> callback = null)
    {
        if (offer != null)
        {
            StoreMain.OpenOfferModal(offer.ID);
            Invoke(callback, true);
        }
        else
            Invoke(callback, false);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToGrabBag : Redirect
{
    private string grabBagId;
    private bool refreshGrabBags;
    /// <summary>
    /// A prebuilt info that Go uses directly; FindGrabBagAndGo sets it only while pushing the
    /// screen.
    /// </summary>
    private GrabBagInfo grabBagInfo;

    public RedirectToGrabBag(string grabBagId, bool refreshGrabBags = true)
    {
        this.grabBagId = grabBagId;
        this.refreshGrabBags = refreshGrabBags;
    }

    public RedirectToGrabBag(GrabBagInfo grabBagInfo)
    {
        this.grabBagInfo = grabBagInfo;
    }

    /// <summary>
    /// Checks run in order: prebuilt info, then an id, then an optional server refresh of
    /// currency-filtered purchasable bags. After a refresh, the lookup result, not the request's
    /// success flag, decides the reported value.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        if (grabBagInfo != null)
        {
            GoImpl();
            Invoke(callback, true);
        }
        else if (string.IsNullOrEmpty(grabBagId))
        {
            Invoke(callback, false);
        }
        else if (refreshGrabBags)
        {
            GrabBagManager.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, delegate(bool success)
            {
                Invoke(callback, FindGrabBagAndGo(grabBagId));
            }, false);
        }
        else
        {
            Invoke(callback, FindGrabBagAndGo(grabBagId));
        }
    }

    /// <summary>
    /// It builds a temporary info from the purchasable bag with this id and pushes the screen. It
    /// then clears the field so a later Go on the same instance searches again instead of reusing
    /// the info as prebuilt.
    /// </summary>
    private bool FindGrabBagAndGo(string grabBagId)
    {
        Dictionary<string, GrabBag> bags = GrabBagManager.Instance.purchaseableGrabBags;
        if (bags != null)
        {
            GrabBag grabBag;
            if (bags.TryGetValue(grabBagId, out grabBag))
            {
                // Call back into grab bag controller to go to BEGIN OPENING phase.
                grabBagInfo = new GrabBagInfo();
                grabBagInfo.SetAvailableGrabBag(grabBag);
                grabBagInfo.GeneratePool(-1);
                GoImpl();
                grabBagInfo = null;
                return true;
            }
        }
        return false;
    }

    private void GoImpl()
    {
        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();

        dock.Add("grabbag", this.grabBagInfo);
        dock.Add("isTest", false);

        UIManager.Instance.QueuePush("frontEnd_grabBag", dock);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToBattleHub : Redirect
{
    public override void Go(Action<bool> callback = null)
    {
        UIManager.Instance.QueuePush("frontEnd_battle", null);
        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToModeSelect : Redirect
{
    /// <summary>
    /// Null means no mode is passed, so the screen opens on its default.
    /// </summary>
    private ModeSelectPVEController.Mode? mode;
    private LeagueData league;

    /// <summary>
    /// A Main quest-line league maps to PVE and any other league to LTE; a null league leaves both
    /// the mode and the focus null.
    /// </summary>
    public RedirectToModeSelect(LeagueData league = null)
    {
        this.league = league;
        this.mode = league == null ? null : (ModeSelectPVEController.Mode?)((league.QuestLine == QuestLineEnum.Main) ? ModeSelectPVEController.Mode.PVE : ModeSelectPVEController.Mode.LTE);
    }

    public RedirectToModeSelect(ModeSelectPVEController.Mode mode)
    {
        this.mode = mode;
    }

    /// <summary>
    /// Available only when a mode is known, meaning a league was given or the mode constructor was
    /// used.
    /// </summary>
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        Invoke(callback, mode.HasValue);
    }

    public override void Go(Action<bool> callback = null)
    {
        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();

        // With no mode (no league found) the screen opens on its default mode.
        if (mode.HasValue)
            dock.Add("mode", mode);
        // The focus league is added even when null.
        dock.Add("focusLeague", league);

        UIManager.Instance.QueuePush("frontEnd_battle_pve", dock);
        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToRoster : Redirect
{
    private string requirement;

    public RedirectToRoster(string requirement = null)
    {
        this.requirement = requirement;
    }

    /// <summary>
    /// Without a requirement, the roster opens with an empty screen info; with one, it switches to
    /// the inventory-with-requirements mode.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
        if (!string.IsNullOrEmpty(requirement))
        {
            dock.Add("RequiredSS", requirement);
            dock.Add("Mode", RosterInventoryController.MenuMode.InventoryWithRequirements.ToString());
        }
        UIManager.Instance.QueuePush("frontEnd_roster_default", dock);
        Invoke(callback, true);
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToCharacterHub : Redirect
{
    private string groupId;

    /// <summary>
    /// A group id is used as is. Otherwise the id is taken as a wrestler and mapped to its GroupID.
    /// An unknown id leaves groupId null, and Go then reports false.
    /// </summary>
    public RedirectToCharacterHub(string wrestlerOrGroupId)
    {
        // find if this is a group.
        if (DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(wrestlerOrGroupId, true) == null)
        {
            WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerOrGroupId, true);
            groupId = data == null ? null : data.GroupID;
        }
        else
        {
            groupId = wrestlerOrGroupId;
        }
    }

    /// <summary>
    /// The first branch that matches wins: an owned group member opens the roster screen, an owned
    /// poster opens poster activation, enough shards open activation, and a catalogue poster opens
    /// its detail screen. If none matches, it reports false.
    /// </summary>
    public override void Go(Action<bool> callback = null)
    {
        SSGroupData group = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(groupId, true);
        if (group == null)
        {
            Invoke(callback, false);
            return;
        }

        WrestlerData baseWrestler = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(groupId, true).BaseWrestler;

        WrestlerItem groupMember;
        PosterData poster;
        if ((groupMember = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(groupId)) != null)
        {
            PlayerInfoScript.Instance.SaveData.ResourcesData.SetCurrentWrestler(groupMember, 0);
            UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
            dock.Add("wrestler", groupMember);
            UIManager.Instance.QueuePush("frontEnd_roster_ss", dock);
            GlobalBGScreenFadeController.Instance.DarkenPanel(null, .5f);
            Invoke(callback, true);
        }
        else if ((poster = PlayerInfoScript.Instance.SaveData.ResourcesData.GetPosterDataByGroupId(groupId)) != null)
        {
            ActivatePromoteController.Show(ActivatePromoteController.Mode.PosterActivate, poster.WrestlerID);
            Invoke(callback, true);
        }
        else if (PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(baseWrestler.ShardType.ID) >= baseWrestler.UnlockShardCost)
        {
            ActivatePromoteController.Show(ActivatePromoteController.Mode.Activate, baseWrestler.ID);
            Invoke(callback, true);
        }
        else if ((poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterBySSGroupId(groupId)) != null)
        {
            UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
            dock.Add("poster", poster);
            UIManager.Instance.QueuePush("frontEnd_poster_detail", dock);
            Invoke(callback, true);
        }
        else
        {
            Invoke(callback, false);
        }
    }
}
///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToAlliance : Redirect
{
    public override void IsAvailableForRBE(Action<bool> callback)
    {
        // Availability is the same unlock check that Go makes first.
        Invoke(callback, BottomMenuController.Instance.IsMenuUnlocked(MenuType.Alliance));
    }

    public override void Go(Action<bool> callback = null)
    {
        if (!BottomMenuController.Instance.IsMenuUnlocked(MenuType.Alliance))
        {
            Invoke(callback, false);
            return;
        }

        UIScreen.ScreenInfo dock = new UIScreen.ScreenInfo();
        // A player without a real alliance name gets the no-alliance screen.
        string prefab = AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() == false ? "frontEnd_allianceNoAlliance" : "frontEnd_allianceMain";
        UIManager.Instance.QueuePush(prefab, dock);
        Invoke(callback, true);
    }
}

///////////////////////////////////////////////////////////////////////////////////////
public class RedirectToStore : Redirect
{
    private StoreMain.TabType tabType;

    public RedirectToStore(StoreMain.TabType tabType = StoreMain.TabType.Offers)
    {
        this.tabType = tabType;
    }

    public override void Go(Action<bool> callback = null)
    {
        StoreMain.Show(tabType);
        Invoke(callback, true);
    }
}
