/*
 * Drives a menu tile that shows one fight card's title, description, art, colours, joined or new
 * state, sim availability, star progress and countdown. Populate stores the card, builds the click
 * redirect, writes each widget from the card, then runs the timer once in initializing mode.
 * Update reruns the timer every frame after that. When the time left reaches zero, the tile shows
 * the ended label, plays the end tween and reports itself through endCallback. mIsEnded makes that
 * report happen once, and Populate clears it. OnClick follows the redirect built in Populate, so
 * Populate must run before the tile can be clicked.
 */
using MisaFen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu tile for one fight card. The timer reads currentFightCard every frame and skips it while
/// it is null.
/// </summary>
public class FightCardSelectTile : ModeSelectPVETile
{
    [Header("Fight Card Tile")]
    public LORNETIATextMeshProUGUI eventTitleText;
    public LORNETIATextMeshProUGUI progressText;
    public LORNETIATextMeshProUGUI timerText;
    public LORNETIATextMeshProUGUI recPowerText;
    public LORNETIATextMeshProUGUI eventDescText;
    public LORNETIATextMeshProUGUI starCountText;

    public Image OTAImage;
    public Image skylineImage;
    public GameObject starGroup;
    public GameObject lockedGroup;
    public LORNETIATextMeshProUGUI LockedText;
    public GameObject newStackObject;
    public GameObject hexFillEffect;
    public GameObject joinedObject;
    public GameObject newJoinedFrame;
    public GameObject recPowerObj;

    public Image[] BGColor1Images;
    public Image[] BGColor2Images;
    public Image[] AccentColor1Images;
    public Image[] AccentColor2Images;
    public Image[] DarkFades;
    /// <summary>
    /// Original ChainLink colour, captured on the first Populate. It is nullable so that "not
    /// captured yet" differs from any real colour.
    /// </summary>
    private Color? chainLinkColor;
    /// <summary>
    /// Original DarkFades colours, index for index with that array. A null image gets Color.clear
    /// so the indices still line up.
    /// </summary>
    private Color[] darkFadeColors;

    public GameObject SimEventStarCountJoinedGroup;
    public GameObject SimEventAvailableObject;
    public GameObject SimAvailableCountObject;
    public GameObject SimNoProgressSpacer;
    public LORNETIATextMeshProUGUI SimsAvailableCountText;

    public Image OTAEdge1;
    public Image ChainLink;

    public UITweenController endTween;
    public AudioClip clickSound;

    /// <summary>
    /// Once set, Update stops touching the timer, so endCallback fires only once per Populate.
    /// </summary>
    private bool mIsEnded = false;
    /// <summary>
    /// Receives this tile when the card ends during a live frame. If endTween is assigned, this
    /// runs after the tween finishes.
    /// </summary>
    public Action<FightCardSelectTile> endCallback;

    public FightCard currentFightCard { get; private set; }

    Redirect redirect;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        // Any coroutines this behaviour started are stopped when the tile is disabled.
        StopAllCoroutines();
    }

    /// <summary>
    /// Fills the tile from a fight card. With a null card only the end tween and timer are reset,
    /// and the timer then skips the null card.
    /// </summary>
    public void Populate(FightCard card)
    {
        currentFightCard = card;

        // The redirect is built even for a null card, and OnClick relies on it being set.
        redirect = new RedirectToFightCard(currentFightCard);

        // Becomes true when the card is joined (and joinedObject is assigned) or when it is new
        // and not joined. It turns newJoinedFrame on and the sim/star/joined group off.
        bool recPowerObjToSet = false;

        if (currentFightCard != null)
        {
            if (eventTitleText)
                eventTitleText.text = LORNETIALocalization.Get(currentFightCard.League.Name);

            if (joinedObject != null)
            {
                joinedObject.SetActive(currentFightCard.Joined);
                // hexFillEffect follows the joined state, but only when joinedObject is assigned.
                hexFillEffect.SetActive(currentFightCard.Joined);
                recPowerObjToSet = currentFightCard.Joined;
            }

            if (eventDescText)
                eventDescText.text = LORNETIALocalization.Get(currentFightCard.League.BookDescription) ?? string.Empty;

            if (OTAEdge1 != null)
            {
                // The edge art is shown only when the card names a hub image. Otherwise it is
                // hidden, so a recycled tile does not keep the previous card's edge.
                if (!String.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA))
                {
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, OTAEdge1);
                    OTAEdge1.gameObject.SetActive(true);
                }
                else
                    OTAEdge1.gameObject.SetActive(false);
            }

            // Each of the four image arrays takes one card colour. An empty array simply skips.
            if (BGColor1Images.Length > 0)
            {
                foreach (var iter in BGColor1Images)
                {
                    iter.color = currentFightCard.Data.PrimaryColor_1;
                }
            }

            if (BGColor2Images.Length > 0)
            {
                foreach (var iter in BGColor2Images)
                {
                    iter.color = currentFightCard.Data.PrimaryColor_2;
                }
            }

            if (AccentColor1Images.Length > 0)
            {
                foreach (var iter in AccentColor1Images)
                {
                    iter.color = currentFightCard.Data.SecondaryColor_1;
                }
            }

            if (AccentColor2Images.Length > 0)
            {
                foreach (var iter in AccentColor2Images)
                {
                    iter.color = currentFightCard.Data.SecondaryColor_2;
                }
            }

            if (ChainLink != null)
            {
                // This modulates the image's own colour from before the first Populate, not a card
                // colour, so repeated Populate calls on one tile give the same result.
                chainLinkColor = chainLinkColor ?? ChainLink.color;
                ChainLink.color = HSVColorUtility.ModulateColorForGrayscale(chainLinkColor.Value, 0.5f);
            }

            // The ?? means the original colours are captured only once, on the first populated
            // card.
            darkFadeColors = darkFadeColors ?? Array.ConvertAll(DarkFades, image => image != null ? image.color : Color.clear);
            for (int i = 0; i < DarkFades.Length; i++)
            {
                if(DarkFades[i] != null)
                {
                    // This also starts from the colour before the first Populate.
                    DarkFades[i].color = HSVColorUtility.ModulateLuminanceByPercent(darkFadeColors[i], -0.72f);
                }
            }

            LeagueData league = currentFightCard.League;
            MapNodeTemplateData firstNodeData = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID, 0);

            if (OTAImage != null)
            {
                if (!String.IsNullOrEmpty(currentFightCard.Data.BattleHubTileArt))
                {
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.BattleHubTileArt, OTAImage);
                }
                else
                {
                    // Fixed fallback art used when the card has no tile art of its own.
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage("UI/FightCards/FrontEnd_Fight_Panel_FightCard_Background", OTAImage);
                }
            }

            // The lock overlay is always hidden for a populated card.
            lockedGroup.SetActive(false);
            if (currentFightCard.IsNew() && !currentFightCard.Joined)
            {
                newStackObject.SetActive(true);
                recPowerObjToSet = true;
             
                // Each time a new, unjoined card is shown, its last-seen time is logged through
                // FightCardManager.
                Singleton<FightCardManager>.Instance.LogLastSeenTime(currentFightCard);
            }
            else
                newStackObject.SetActive(false);

            newJoinedFrame.SetActive(recPowerObjToSet);
            SimEventStarCountJoinedGroup.SetActive(!recPowerObjToSet);

            {
                var data = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
                // There are three mutually exclusive sim states: "can sim" shows only the
                // available marker. Otherwise a positive count shows the count text. Otherwise the
                // spacer is shown. For example, a simcount of 2 shows the count object, with 2
                // inserted into the "!!SIM_COUNT" localized format string.
                if (data.CanSim(currentFightCard.League, currentFightCard.difficulty))
                {
                    SimEventAvailableObject.SetActive(true);
                    SimAvailableCountObject.SetActive(false);
                    SimNoProgressSpacer.SetActive(false);
                }
                else
                {
                    SimEventAvailableObject.SetActive(false);
                    int simcount = data.GetSimCount(currentFightCard.League, currentFightCard.difficulty);
                    if (simcount > 0)
                    {
                        SimAvailableCountObject.SetActive(true);
                        SimsAvailableCountText.SetText(String.Format(LORNETIALocalization.Get("!!SIM_COUNT"), simcount));
                        SimNoProgressSpacer.SetActive(false);
                    }
                    else
                    {
                        SimAvailableCountObject.SetActive(false);
                        SimNoProgressSpacer.SetActive(true);
                    }
                }

                // A throwaway CircuitTileCell carries the league into GetStarProgress, which fills
                // tmp.Progress. The second argument is true only for unjoined cards.
                CircuitTileCell tmp = new CircuitTileCell();
                tmp.League = league;
                tmp.DataPopulateCallback = null;
                MainMenuController.Instance.GetStarProgress(tmp, !currentFightCard.Joined);

                starGroup.SetActive(false);
                // Stars appear only for unjoined cards with at least one total star. For example,
                // 3 of 9 stars reads "3/9", while a total of 0 leaves the group hidden.
                if (!currentFightCard.Joined)
                {
                    int current = tmp.Progress.CurrentStars;
                    int max = tmp.Progress.TotalStars;
                    if (max >= 1)
                    {
                        starGroup.SetActive(true);
                        starCountText.text = current.ToString() + "/" + max.ToString();
                    }
                }
            }
        }

        // This reset runs even for a null card, so a reused tile always starts in the not-ended
        // state.
        if (endTween)
        {
            endTween.ResetToBeginning();
        }

        mIsEnded = false;
        // In initializing mode, a card that has already ended snaps straight to its end state
        // without firing endCallback.
        UpdateTimerDisplay(true);
    }

    public void OnClick()
    {
        redirect.Go();
        OnClicked();
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    void Update()
    {
        UpdateTimerDisplay(false);
    }

    void UpdateTimerDisplay(bool isInitializing)
    {
        // Initializing calls pass this guard even after an end, so each Populate re-evaluates the
        // timer.
        if (!isInitializing && mIsEnded)
            return;

        if (currentFightCard == null)
            return;

        var timeRemaining = currentFightCard.GetTimeRemaining();

        if (timeRemaining > 0)
        {
            // The remaining time is truncated to an int before being formatted.
            timerText.text = PlayerInfoScript.BuildSeasonDaysString((int)timeRemaining);
        }
        else
        {
            // The flag is set before any callback, so the next Update returns early even if the
            // tween is still playing.
            mIsEnded = true;
            timerText.text = LORNETIALocalization.Get("!!ENDED");

            if (!isInitializing)
            {
                if (endTween)
                {
                    // This is the live end: the callback waits for the tween to finish.
                    endTween.PlayWithCallback(new EventDelegate.Callback(() =>
                    {
                        if (endCallback != null)
                            endCallback(this);
                    }));
                }
                else
                {
                    if (endCallback != null)
                        endCallback(this);
                }
            }
            else
            {
                if (endTween)
                {
                    // Play followed at once by ForceEnd jumps the tween to its final state, with
                    // no callback.
                    endTween.Play();
                    endTween.ForceEnd();
                }
            }
        }
    }
}
