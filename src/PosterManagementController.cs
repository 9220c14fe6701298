using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A poster's details popup ("frontEnd_poster_detail", ScreenInfo "poster"): name, image, the
/// superstar it recruits and the shards a duplicate converts to; with "showCurrent" also how many
/// the player owns; with "loot_id" a button that opens that loot.
/// </summary>
public class PosterManagementController : UIScreen
{
    public const string prefabName = "frontEnd_poster_detail";

    public LORNETIATextMeshProUGUI posterNameText;
    public LORNETIATextMeshProUGUI wrestlerNameText;
    public LORNETIATextMeshProUGUI dupeValueText;
    public LORNETIATextMeshProUGUI ownedCountText;
    public Image posterImage;
    public GameObject lootButton;

    public PosterData Poster { get; private set; }

    private string mLootId;

    /// <summary>
    /// Opens the details popup of the poster.
    /// </summary>
    public static void ShowPosterDetailsPopup(PosterData poster)
    {
        if (poster == null)
        {
            return;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add("poster", poster);
        info.Add("showCurrent", true);
        Singleton<UIManager>.Instance.QueuePush(prefabName, info);
    }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        Poster = info != null ? info.TryGet<PosterData>("poster") : null;
        bool showCurrent = info != null && info.TryGet<bool>("showCurrent");
        mLootId = info != null ? info.TryGet<string>("loot_id") : null;

        if (Poster != null)
        {
            SetText(posterNameText, LORNETIALocalization.Get(Poster.Name));
            SetText(wrestlerNameText, Poster.WrestlerToRecruit != null ? LORNETIALocalization.Get(Poster.WrestlerToRecruit.Name) : string.Empty);
            SetText(dupeValueText, Poster.DupeValue.ToString());
            if (posterImage != null)
            {
                new InventoryItem(Poster).LoadItemTextureToImage(posterImage);
            }
        }

        int owned = 0;
        if (showCurrent && Poster != null)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters.TryGetValue(Poster, out owned);
        }
        if (ownedCountText != null)
        {
            ownedCountText.gameObject.SetActive(showCurrent);
            ownedCountText.text = owned.ToString();
        }
        if (lootButton != null)
        {
            lootButton.SetActive(!string.IsNullOrEmpty(mLootId));
        }
    }

    /// <summary>
    /// Opens the loot the poster drops from.
    /// </summary>
    public void OnClickLoot()
    {
        if (string.IsNullOrEmpty(mLootId))
        {
            return;
        }
        CloseScreen();
        new RedirectToGacha(mLootId).Go();
    }

    private static void SetText(LORNETIATextMeshProUGUI label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }
}
