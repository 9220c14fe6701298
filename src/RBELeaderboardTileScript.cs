/*
 * Fills one leaderboard row from an RBEEntry for either an individual or an alliance-based event.
 * Individual events show the user name and hide the faction icon. Other event types show the
 * alliance name, a member count line and the alliance logo, which falls back to an on-demand load
 * when no sprite is found. RefreshOverlay runs last to set the self and non-self groups and the
 * alternating background.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RBELeaderboardTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI scoreText;
    public LORNETIATextMeshProUGUI rankText;
    public LORNETIATextMeshProUGUI primaryNameText;
    public LORNETIATextMeshProUGUI secondayNameText;

    public GameObject MySelfGroup;
    public GameObject NotSelfGroup;

    public Image TileBGImage;
    public Image factionIcon;

    private RBEEventData mEvent;
    private RBEEntry mEntry;
    private bool mIsMe;

    public void Populate(RBEEventData ev, RBEEntry entry, bool myself)
    {
        mEvent = ev;
        mEntry = entry;
        mIsMe = myself;
        this.rankText.text = entry.Rank.ToString();
        this.scoreText.text = entry.Score.ToString();

        // Visibility of the secondary line is decided here from AllianceName for every event type;
        // the non-individual branch below only replaces its text.
        if (mEntry.AllianceName != null && !string.IsNullOrEmpty(mEntry.AllianceName))
        {
            this.secondayNameText.gameObject.SetActive(true);
            this.secondayNameText.text = mEntry.AllianceName;
        }
        else
        {
            this.secondayNameText.gameObject.SetActive(false);
        }

        if (mEvent.EventType == RBEEventType.Individual)
        {
            this.primaryNameText.text = mEntry.UserName;
            this.factionIcon.gameObject.SetActive(false);
        }
        else
        {
            bool isAllianceMember = false;

            if (this.primaryNameText != null)
            {
                // The primary name is hidden when the entry has no alliance name.
                this.primaryNameText.gameObject.SetActive(!string.IsNullOrEmpty(mEntry.AllianceName));
            }

            if (!string.IsNullOrEmpty(mEntry.AllianceName))
            {
                if (this.primaryNameText != null)
                {
                    this.primaryNameText.text = mEntry.AllianceName;
                }
                if (mEntry.AllianceID == MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
                {
                    isAllianceMember = true;
                }
            }

            if (this.secondayNameText != null)
            {
                // The localized format string receives the current member count and the maximum
                // member count as its two arguments.
                this.secondayNameText.text = string.Format(LORNETIALocalization.Get("!!ALLIANCE_NUM_MEMBERS"), mEntry.AllianceMembers, mEntry.AllianceMaxCount);
            }

            this.factionIcon.gameObject.SetActive(true);

            if (null != mEntry.AllianceSymbol)
            {
                this.factionIcon.sprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSprite(mEntry.AllianceSymbol);
            }

            // Also runs when AllianceSymbol is null, because the sprite check comes after the
            // symbol check.
            if (this.factionIcon.sprite == null)
            {
                DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(mEntry.AllianceSymbol, this.factionIcon);
            }

            this.MySelfGroup.SetActive(isAllianceMember);
        }

        RefreshOverlay();
    }



    /// <summary>
    /// Runs at the end of Populate, so these two groups end up following the myself flag that was
    /// passed in.
    /// </summary>
    private void RefreshOverlay()
    {

        this.MySelfGroup.SetActive(mIsMe);
        this.NotSelfGroup.SetActive(!mIsMe);

        if (TileBGImage)
        {
            // The background shows only on even ranks, which alternates rows: rank 2 shows it and
            // rank 3 hides it.
            this.TileBGImage.gameObject.SetActive(this.mEntry.Rank % 2 == 0);
        }
    }

    public void OnClick()
    {
        // Passes both the user ID and the alliance ID, so the menu gets the alliance even on
        // individual rows.
        PlayerContextualMenu.Show(this.gameObject, this.mEntry.UserId, this.mEntry.AllianceID);
    }
}
