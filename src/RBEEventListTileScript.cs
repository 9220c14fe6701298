/*
 * Fills one event tile in an event list and keeps its countdown running. Populate stores an event,
 * builds a redirect to it and fills in the name, the player's rank and score, the faction marker,
 * the stack badge and the icon and banner images from the RBE manager and resource manager. Start
 * launches a coroutine that rewrites the timer each second while an event is set, and OnDestroy
 * stops it. A click follows the stored redirect and plays the click sound.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RBEEventListTileScript : MonoBehaviour
{
    public Image eventIconImage;
    public Image EventBannerImage;
    public LORNETIATextMeshProUGUI eventNameText;
    public LORNETIATextMeshProUGUI eventRankText;
    public LORNETIATextMeshProUGUI eventScoreText;
    public LORNETIATextMeshProUGUI timerText;
    public GameObject factionIcon;
    public StackBubbleSpawner stackSpawner;
    public AudioClip clickSound;

    private RBEEventData mEvent;
    private RedirectToRBE redirect;
    private Coroutine timerCo;

    public string EventID => mEvent.ID;

    /// <summary>
    /// Passing null keeps the event stored by an earlier call, so Populate() with no argument
    /// refreshes the same tile from current manager data. With no event stored at all, only the
    /// redirect is cleared and the texts are left as they were.
    /// </summary>
    public void Populate(RBEEventData data = null)
    {
        if (data != null)
        {
            mEvent = data;
        }

        if (mEvent != null)
        {
            this.redirect = new RedirectToRBE(mEvent);
            this.eventNameText.text = LORNETIALocalization.Get(mEvent.EventName);

            RBEUser m = Singleton<RBEManager>.Instance.GetRBEUser(mEvent.ID);

            // A missing user record shows "-" as the score and the unranked label as the rank.
            this.eventScoreText.text =  m == null ? "-" : m.Score.ToString();

            if(m != null)
            {
                // A rank of zero or below counts as unranked, so rank 0 shows the unranked label
                // and rank 3 shows the rank label followed by "3".
                if (m.Rank <= 0)
                {
                    this.eventRankText.text = LORNETIALocalization.Get("!!PVP_UNRANKED");
                }
                else
                {
                    this.eventRankText.text = LORNETIALocalization.Get("!!RANK") + " " + m.Rank.ToString();
                }
            }
            else
            {
                this.eventRankText.text = LORNETIALocalization.Get("!!PVP_UNRANKED");
            }
            

            this.factionIcon.gameObject.SetActive(mEvent.EventType == RBEEventType.Faction);

            int stackCount = Singleton<RBEManager>.Instance.GetRBEStackCountForEvent(mEvent.ID);
            // A count of -1 shows "!" in place of a number, a positive count is shown as it is,
            // and any other value, such as 0 or -2, shows 0.
            if (stackCount > 0 || stackCount == -1)
            {
                if (stackCount == -1)
                {
                    this.stackSpawner.SetCountString("!");
                }
                else
                {
                    this.stackSpawner.SetCount(stackCount);
                }
            }
            else
            {
                this.stackSpawner.SetCount(0);
            }

            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(this.mEvent.EventIcon, this.eventIconImage);
            // The banner is optional: it loads only when the image is assigned and the event names
            // a banner texture.
            if (this.EventBannerImage != null && !string.IsNullOrEmpty(this.mEvent.EventHubBannerTexture))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(this.mEvent.EventHubBannerTexture, this.EventBannerImage);
            }
        }
        else
        {
            this.redirect = null;
        }
    }

    void Start()
    {
        timerCo = StartCoroutine(UpdateEventTimer());
    }

    /// <summary>
    /// The loop checks mEvent on every pass, so it runs only while an event is set; if none is set
    /// when Start runs, it ends at once. A remaining time of zero or less shows the ended label.
    /// </summary>
    public System.Collections.IEnumerator UpdateEventTimer()
    {
        while (mEvent != null)
        {
            int seconds = DataManager<RBEEventDataManager, RBEEventData>.Instance.SecondsUntilEventEnd(mEvent);
            string text = (seconds <= 0) ? LORNETIALocalization.Get("!!ENDED") : PlayerInfoScript.BuildSeasonDaysString(seconds);
            this.timerText.text = text;
            yield return new WaitForSeconds(1);
        }
    }

    public void OnDestroy()
    {
        if (timerCo != null)
        {
            StopCoroutine(timerCo);
        }
    }

    public void OnClickEventTile()
    {
        // With no event, the redirect is null and the click only plays the sound.
        this.redirect?.Go();
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
    }
}
