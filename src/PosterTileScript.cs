using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A poster reward tile: the poster's name and count; a duplicate poster also carries the currency
/// (shards) it converts to. Tapping runs OnClickCallback, or in DisplayOnly mode opens the poster
/// details popup.
/// </summary>
public class PosterTileScript : MonoBehaviour
{
    public delegate void CallbackDelegate(PosterTileScript tile);

    public PosterTileMode TileMode = PosterTileMode.DisplayOnly;
    public CallbackDelegate OnClickCallback;

    public LORNETIATextMeshProUGUI nameText;
    public LORNETIATextMeshProUGUI countText;
    public Image posterImage;
    public GameObject newRevealRoot;
    public GameObject shatterOverlay;

    public RewardEntry mReward { get; private set; }
    public PosterData Poster { get; private set; }

    /// <summary>
    /// The currency a duplicate poster was converted to, or null.
    /// </summary>
    public RewardEntry CurrencyReward
    {
        get { return mReward != null ? mReward.ConvertedToItem : null; }
    }

    public void Populate(RewardEntry reward)
    {
        mReward = reward;
        Show(reward != null && reward.ItemRewarded != null ? reward.ItemRewarded.Poster : null, reward != null ? reward.Amount : 0);
    }

    public void Populate(PosterData poster, int count)
    {
        mReward = poster != null ? new RewardEntry(new InventoryItem(poster), count) : null;
        Show(poster, count);
    }

    private void Show(PosterData poster, int count)
    {
        Poster = poster;
        if (nameText != null)
        {
            nameText.text = poster != null ? poster.Name : string.Empty;
        }
        if (countText != null)
        {
            countText.text = count > 1 ? "x" + count : string.Empty;
        }
        if (poster != null && posterImage != null && mReward != null)
        {
            mReward.ItemRewarded.LoadItemTextureToImage(posterImage);
        }
        SetActive(newRevealRoot, false);
        SetActive(shatterOverlay, false);
    }

    /// <summary>
    /// Hides the "new" marker before a gacha reveal shows it.
    /// </summary>
    public void PrepNewReveal()
    {
        SetActive(newRevealRoot, false);
    }

    public void ShowNewReveal()
    {
        SetActive(newRevealRoot, true);
    }

    public void ShowShatterOverlay()
    {
        SetActive(shatterOverlay, true);
    }

    /// <summary>
    /// Tap on the tile (wired to its button).
    /// </summary>
    public void OnClickTile()
    {
        if (OnClickCallback != null)
        {
            OnClickCallback(this);
        }
        else if (TileMode == PosterTileMode.DisplayOnly && Poster != null)
        {
            PosterManagementController.ShowPosterDetailsPopup(Poster);
        }
    }

    private static void SetActive(GameObject go, bool active)
    {
        if (go != null)
        {
            go.SetActive(active);
        }
    }
}
