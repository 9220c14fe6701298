using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// A ranked event's details ("frontEnd_rbe_event_details", ScreenInfo "event"): its name and
/// description, and the reward section with the player's score and rank in it. The reward lists
/// open in the RBE rewards screen.
/// </summary>
public class RBEEventDetailsController : UIScreen
{
    public const string prefabName = "frontEnd_rbe_event_details";
    public const string REWARDS_PREFAB = "frontEnd_rbe_rewards";

    public LORNETIATextMeshProUGUI eventNameText;
    public LORNETIATextMeshProUGUI descriptionText;
    public LORNETIATextMeshProUGUI scoreText;
    public LORNETIATextMeshProUGUI rankText;

    public RBEEventData SelectedEvent { get; private set; }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        SelectedEvent = info != null ? info.TryGet<RBEEventData>("event") : null;
        if (SelectedEvent != null)
        {
            if (eventNameText != null)
            {
                eventNameText.text = LORNETIALocalization.Get(SelectedEvent.EventName);
            }
            if (descriptionText != null)
            {
                descriptionText.text = LORNETIALocalization.Get(SelectedEvent.Description);
            }
        }
        PopulateRewardSection();
    }

    /// <summary>
    /// Shows the player's score and rank in the selected event.
    /// </summary>
    public void PopulateRewardSection()
    {
        RBEUser user = GetUser();
        if (scoreText != null)
        {
            scoreText.text = user != null ? user.Score.ToString() : "0";
        }
        if (rankText != null)
        {
            rankText.text = user != null && user.Rank > 0 ? user.Rank.ToString() : "-";
        }
    }

    /// <summary>
    /// Opens the milestone or leaderboard rewards of the player's segment.
    /// </summary>
    public void OnClickRewards(int panelMode)
    {
        RBEUser user = GetUser();
        if (SelectedEvent == null)
        {
            return;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add("Event", SelectedEvent);
        info.Add("Segment", user != null ? user.Segment : null);
        info.Add("PanelMode", (RBEPanelMode)panelMode);
        Singleton<UIManager>.Instance.QueuePush(REWARDS_PREFAB, info);
    }

    private RBEUser GetUser()
    {
        if (SelectedEvent == null || !Singleton<RBEManager>.HasInstance)
        {
            return null;
        }
        return Singleton<RBEManager>.Instance.GetRBEUser(SelectedEvent.ID);
    }
}
