/*
 * Drives one event tile on the mail screen. Populate fills in localized text, stops image loads
 * left from an earlier event, hides every image slot and then shows the first one, taken either
 * from the mail screen's texture cache or from an on-demand load. Pending loads are tracked by
 * texture path, and the load callback removes each finished one. Update refreshes the countdown
 * every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using MisaFen;

public class MailEventTileScript : MonoBehaviour
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public LimitedTimeEventItem EventItem;
    public Image[] TileImages;
    public LORNETIATextMeshProUGUI TitleText;
    public LORNETIATextMeshProUGUI DescText;
    public LORNETIATextMeshProUGUI TimeLimitText;
    [SerializeField]
    private GameObject mInfoBlade;

    /// <summary>
    /// Maps each texture path to the coroutine handle returned by the resource manager, so a later
    /// Populate can stop loads that are still running.
    /// </summary>
    private Dictionary<string, int> loadTileImagesInProgress = new Dictionary<string, int>();

    /// <summary>
    /// Resolved through the UI manager on every access instead of being cached.
    /// </summary>
    public MailMainController MailMain
    {
        get
        {
            return Singleton<UIManager>.Instance.TryGetScreen<MailMainController>();
        }
    }

    public void Populate(LimitedTimeEventItem _event)
    {
        EventItem = _event;

        if (EventItem != null)
        {
            TitleText.text = LORNETIALocalization.Get(EventItem.GetName());
            DescText.text = LORNETIALocalization.Get(EventItem.GetDescription());
            // The countdown text and info blade stay hidden until UpdateCountDown gets a non-empty
            // time.
            TimeLimitText.text = string.Empty;
            mInfoBlade.SetActive(false);
        }

        // Loads started for a previous event are stopped before the handles are cleared, so they
        // do not carry over to the new event.
        foreach (KeyValuePair<string, int> item in loadTileImagesInProgress)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.StopLoadResourceCoroutine(item.Value);
        }
        loadTileImagesInProgress.Clear();

        // Every slot starts hidden; only slot 0 can be shown again below.
        for (int idx = 0; idx < TileImages.Length; idx++)
        {
            if (TileImages[idx] == null)
                continue;

            TileImages[idx].gameObject.SetActive(false);
        }

        if (EventItem.EventCarousel != null)
        {
            // back up plan, use our first tile image
            if (EventItem.EventCarousel.TexturesForInbox != null)
            {
                int idx = 0;
                if(EventItem.EventCarousel.TexturesForInbox.Length > idx && TileImages[idx]!=null)
                {
                    TileImages[idx].gameObject.SetActive(false);
                    // No separator is inserted here: an entry "/Inbox/A" gives "UI/Inbox/A".
                    string texturePath = "UI" + EventItem.EventCarousel.TexturesForInbox[idx];
                    Sprite texture = null;
                    // The mail screen's cache is checked first, and a cached null sprite is
                    // handled the same as a miss.
                    if (MailMain.TextureDict.ContainsKey(texturePath))
                    {
                        texture = MailMain.TextureDict[texturePath];
                    }
                    if (texture == null)
                    {
                        // Does not start a second load when the resource manager reports one
                        // already running for this path and image.
                        if (!LORNETIASingleton<LORNETIAResourceManager>.Instance.IsODLLoading(texturePath, TileImages[idx]))
                        {
                            loadTileImagesInProgress.Add(texturePath, LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(texturePath,TileImages[idx],null,LoadTextureCallback));
                        }
                    }
                    else
                    {
                        TileImages[idx].sprite = texture;
                        TileImages[idx].gameObject.SetActive(true);
                    }
                }
            }
        }
        else if (EventItem.PvPTournament != null)
        {
            int idx = 0;
            if (TileImages[idx] != null)
            {
                TileImages[idx].gameObject.SetActive(false);
                // PvP tournament tiles use a single fixed advertisement texture instead of
                // carousel textures.
                string texturePath = "UI/Advertisements/Advert_Wide_PVP";
                Sprite texture = null;
                if (MailMain.TextureDict.ContainsKey(texturePath))
                {
                    texture = MailMain.TextureDict[texturePath];
                }
                if (texture == null)
                {
                    loadTileImagesInProgress.Add(texturePath, LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(texturePath, TileImages[idx], null, LoadTextureCallback));
                }
                else
                {
                    TileImages[idx].sprite = texture;
                    TileImages[idx].gameObject.SetActive(true);
                }
            }
        }
    }

    private void UpdateCountDown()
    {
        if (EventItem != null)
        {
            // Called every frame, so the text follows the remaining time, and the blade hides once
            // an empty string comes back.
            string timeLimit = EventItem.GetCountDownTime();
            if (string.IsNullOrEmpty(timeLimit))
            {
                TimeLimitText.text = string.Empty;
                mInfoBlade.SetActive(false);
            }
            else
            {
                TimeLimitText.text = timeLimit;
                mInfoBlade.SetActive(true);
            }
        }
    }

    private void LoadTextureCallback(string _textureName, Texture _loadedTexture, object _params)
    {
        // Removes the tracking entry by path when a load finishes; the texture and params are not
        // used.
        loadTileImagesInProgress.Remove(_textureName);
    }

    public void OnClick()
    {
        if (EventItem != null)
        {
            // An open mail screen gets Redirect(false) before the jump; the call is skipped when
            // no mail screen is open.
            if (Singleton<UIManager>.Instance.GetScreen<MailMainController>() != null)
            {
                Singleton<UIManager>.Instance.GetScreen<MailMainController>().Redirect(false);
            }

            EventItem.JumpToEvent();
        }
    }

    void Update()
    {
        UpdateCountDown();
    }

}
