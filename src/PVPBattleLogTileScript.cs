/*
 * Fills one battle log tile from a WPBattleLogEntry. It sets the elapsed time, the win or lose
 * group, and an opponent panel with name, talent, league icon, rank points and wrestler blades. It
 * also sets a user panel, the rank point change, and the revenge button. The revenge click sends a
 * server request, and its callback stores the revenge state in PlayerInfoScript, then swaps this
 * screen for the offensive PVP screen.
 */
using System;
using UnityEngine;
using MisaFen;
using System.Collections.Generic;
using TMPro;

public class PVPBattleLogTileScript : MonoBehaviour
{
    [Header("Battle Log")]
    public WPBattleLogEntry Entry;
    public GameObject WinGroup;
    public GameObject LoseGroup;
    public GameObject FamepointGroup;
    public GameObject WrestlerTilePrefab;
    public GameObject RevengeButton;

    public TMPro.LORNETIATextMeshProUGUI BattleDayTime;
    public TMPro.LORNETIATextMeshProUGUI FamePointDelta;

    public Color RankUpColor;
    public Color RankDownColor;

    [Header("Opponent Info")]
    public TMPro.LORNETIATextMeshProUGUI PlayerName;
    public TMPro.LORNETIATextMeshProUGUI Talent;
    public TMPro.LORNETIATextMeshProUGUI RankPoint;
    public Transform[] SpawnPoints;
    public UnityEngine.UI.Image LeagueIcon;
    public GameObject PortraitBladeGroup;

    [Header("User Info")]
    public TMPro.LORNETIATextMeshProUGUI UserTalent;
    public TMPro.LORNETIATextMeshProUGUI UserRankPoint;
    public GameObject UserTalentObject;
    public Transform[] UserSpawnPoints;
    public UnityEngine.UI.Image UserLeagueIcon;
    public GameObject OppPortraitBladeGroup;

    public AudioClip clickSound;
    public Color heroFrameBaseColor;

    public void Populate(WPBattleLogEntry entry)
    {
        Entry = entry;
        // The subtraction is unsigned, so a battle time after the server time wraps around. The
        // int cast and Math.Abs turn it back into the gap: server 100 and battle 105 give -5,
        // which shows as 5.
        uint timeDiff = TFUtils.ServerTimeUtc.UnixTimestamp() - entry.battleTime.UnixTimestamp();
        String timePassedStr = PlayerInfoScript.BuildSeasonDaysString(Math.Abs((int)timeDiff));
        if (BattleDayTime != null)
        {
            BattleDayTime.text = timePassedStr + " " + LORNETIALocalization.Get("!!AGO");
        }

        WinGroup.SetActive(entry.win);
        LoseGroup.SetActive(!entry.win);

        // opponent's info (left panel)

        PlayerName.text = entry.opponent.playerName;
        // Old blades are cleared first, so a recycled tile does not keep the previous entry's
        // wrestlers.
        OppPortraitBladeGroup.transform.DestroyAllChildren();
        // Example: wrestlers with talent 120 and 80 sum to 200, which is shown only when the
        // entry's own opponent talent is 0 or less.
        int opponentTalent = 0;
        if (entry.opponent.wrestlerData != null)
        {
            for (int i = 0; i < entry.opponent.wrestlerData.Length; i++)
            {
                WrestlerItem wrestler = new WrestlerItem(entry.opponent.wrestlerData[i], 0, false);
                opponentTalent += wrestler.Talent;
                GameObject wrestlerObject = OppPortraitBladeGroup.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_mini"));
                CharacterBladeScript wrestlerScript = wrestlerObject.GetComponent<CharacterBladeScript>();
                wrestlerScript.Populate(wrestler, true, 0);
            }
        }

        if (entry.opponent.talent > 0)
        {
            Talent.text = entry.opponent.talent.ToString();
        }
        else
        {
            Talent.text = opponentTalent.ToString();
        }

        string opponentLeagueName = entry.opponent.currentLeagueName;
        // An empty league name falls back to the "Unranked" leaderboard entry, which supplies the
        // icon.
        if (string.IsNullOrEmpty(opponentLeagueName))
        {
            opponentLeagueName = "Unranked";
        }
        PVPLeaderboardData opponentLeaderboardData = PVPLeaderboardDataManager.Instance.GetData(opponentLeagueName);
        
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(opponentLeaderboardData.IconTexture, LeagueIcon);
        RankPoint.text = entry.opponentrankpoint.ToString();


        // user's info (right panel)

        if (UserRankPoint != null)
        {
            UserRankPoint.text = entry.elosnapshot.ToString();
        }
        // The user talent is shown only when the total is positive. Otherwise UserTalentObject is
        // hidden, if it is assigned.
        if (UserTalent != null && entry.totalplayertalent > 0)
        {
            UserTalent.text = entry.totalplayertalent.ToString();
        }
        else if (UserTalentObject != null)
        {
            UserTalentObject.SetActive(false);
        }
        string userLeagueName = entry.currentLeagueName;
        if (string.IsNullOrEmpty(userLeagueName))
        {
            userLeagueName = "Unranked";
        }
        PVPLeaderboardData userLeaderboardData = PVPLeaderboardDataManager.Instance.GetData(userLeagueName);
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(userLeaderboardData.IconTexture, UserLeagueIcon);


        PortraitBladeGroup.transform.DestroyAllChildren();
        // Builds one blade per stored wrestler key, recolored with heroFrameBaseColor. Without
        // keys, each user spawn point gets an empty tile, reusing its first child or instantiating
        // WrestlerTilePrefab.
        if (entry.wrestlers != null && entry.wrestlers.Length > 0)
        {
            for (int i = 0; i < entry.wrestlers.Length; i++)
            {
                string userwrestlerkey = entry.wrestlers[i];
                WrestlerItem wrestler = new WrestlerItem(userwrestlerkey, 0);
                GameObject wrestlerObject = PortraitBladeGroup.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_mini"));
                CharacterBladeScript wrestlerScript = wrestlerObject.GetComponent<CharacterBladeScript>();
                wrestlerScript.Populate(wrestler, false, 0);
                wrestlerScript.RecolorFrame(heroFrameBaseColor);
            }
        }
        else
        {
            for (int i = 0; i < UserSpawnPoints.Length; i++)
            {
                Transform child = null;
                if (UserSpawnPoints[i].childCount >= 1)
                {
                    child = UserSpawnPoints[i].GetChild(0);
                }

                if (child == null)
                {
                    child = UserSpawnPoints[i].InstantiateAsChild(WrestlerTilePrefab).transform;
                }

                WrestlerTileScript tilescript = child.GetComponent<WrestlerTileScript>();
                tilescript.mWrestlerStatus = WrestlerDisplayStatus.Empty;
                tilescript.TileMode = WrestlerTileMode.RosterInventorySecret;
                tilescript.Populate(null); // populates an empty slot since there's no data

                tilescript.SetLockStatus(false);
            }
        }

        if (FamePointDelta != null)
        {
            // Zero counts as a loss color. 15 shows "+15" in RankUpColor, while 0 shows "0" and
            // -12 shows "-12" in RankDownColor.
            if (entry.rankpointdelta > 0)
            {
                FamePointDelta.color = RankUpColor;
                FamePointDelta.text = "+" + entry.rankpointdelta.ToString();
            }
            else
            {
                FamePointDelta.color = RankDownColor;
                FamePointDelta.text = entry.rankpointdelta.ToString();
            }
        }

        UpdateRevengeButtonStatus(entry);
    }

    private void UpdateRevengeButtonStatus(WPBattleLogEntry entry)
    {
        // The button appears only when the entry carries a revenge ID.
        RevengeButton.SetActive(!string.IsNullOrEmpty(entry.revengeId));
    }

    public void OnClickRevenge()
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        // The callback does nothing on failure or when PVPHubController has no RevengeOpponent. On
        // success it stores the entry and that opponent in the player state and clears the
        // selected opponent. It then queues a pop of the current screen and a push of the
        // offensive screen with both values.
        TFServerOp op = Multiplayer.Multiplayer.RequestRevenge(MisaFen.Singleton<SessionManager>.Instance.theSession, Entry.revengeId, new MessageCallback((bool success, Dictionary<string, object> payloadDict) =>
        {
            if (!success)
            {
                return;
            }

            if (MisaFen.Singleton<PVPHubController>.Instance.RevengeOpponent == null)
            {
                return;
            }

            MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.RevengeEntry = this.Entry;
            MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent = MisaFen.Singleton<PVPHubController>.Instance.RevengeOpponent;
            MisaFen.Singleton<PVPHubController>.Instance.SelectedOpponent = null;

            // set the revenge opp elo
            this.Entry.opponent.elo = this.Entry.opponentrankpoint;

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("opponent", MisaFen.Singleton<PVPHubController>.Instance.RevengeOpponent);
            info.Add("revenge", this.Entry);
            MisaFen.Singleton<UIManager>.Instance.QueuePop();
            MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
        }));
        // The block is registered with the operation before Execute sends it.
        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.MATCH_REVENGE, null, op);
        op.Execute();
    }

    public void OnClickBack()
    {
        MisaFen.Singleton<UIManager>.Instance.QueuePop();
    }
}
