/*
 * Drives one reward tile in a gacha or post-match loot grid. Populate clears the spawn point,
 * builds an item tile through ItemTileScript, and sets the container sprite, rarity stars and lock
 * overlay. Later calls move the tile through its reveal: Unlock, RevealNew or ShowContentAfterNew,
 * then RevealContent, which plays the tween, effects and sound. The built tile is kept in
 * mTileObj, so Populate must run before any method that spawns effects on it or reads its
 * components.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

/* 
 * 
 * DESCRIPTION : For the gacha container prefabs, generic poster tile, currency and tokens
 * 
 * 
 */

public class GachaContainerTileScript : MonoBehaviour
{
    public Image GachaRarityHolder;

    public Transform TileSpawnPoint;

    public UITweenController BeginRevealTween;
    public UITweenController RevealTween;
    [HideInInspector]
    public RewardEntry Entry;

    public GameObject NewObject;
    public GameObject IconHolderObject;
    public GameObject UnlockLootOnGridVFX;
    public GameObject RevealOnGridVFX;
    public GachaContainerTileMode TileMode;
    public GameObject RarityStarParent;
    public GameObject[] RarityStars;
    public GameObject LockedGroup;
    public GameObject RecruitedGroup;
    public GameObject SoldGroup;

    //Prefab to populate
    public GameObject PosterTilePrefab;
    public GameObject TokenTilePrefab;
    public GameObject BadgeTilePrefab;
    public GameObject CurrencyTilePrefab;
    public AudioClip LootRevealSound;
    public AudioClip LootRevealSoundGacha;
    public AudioClip LootUnlockSound;

    /// <summary>
    /// The item tile built by PopulateGachaRevealTile; Unlock, the reveal methods and the click and
    /// skin helpers all act on it.
    /// </summary>
    private GameObject mTileObj;

    /// <summary>
    /// Read only by RefreshOverlay, which turns them into the sold and recruited overlays.
    /// </summary>
    public bool IsSold = false;
    public bool IsRecruited = false;
    public int Slot = 0;

    /// <summary>
    /// Starts true, so the first Unlock call always runs; Unlock clears it so its effect and sound
    /// play only once.
    /// </summary>
    private bool Locked = true;

    public void Populate(RewardEntry entry, PosterTileMode posterTileMode = PosterTileMode.DisplayOnly, bool displayStar = false)
    {
        Entry = entry;

        ResetContainer();

        PopulateGachaRevealTile(entry, showCurrencyAmount: TileSpawnPoint, posterTileMode: posterTileMode);
        // Must follow the line above, because mTileObj is only assigned inside
        // PopulateGachaRevealTile.
        mTileObj.ChangeLayer(TileSpawnPoint.gameObject.layer);

        NewObject.gameObject.SetActive(false);
        // The lock overlay starts visible only in PostMatch mode, where Unlock later removes it.
        LockedGroup.gameObject.SetActive(TileMode == GachaContainerTileMode.PostMatch);
        // Moving the spawn point to first sibling draws the tile behind the container's other UI
        // children, such as the overlays.
        TileSpawnPoint.GetComponent<RectTransform>().SetAsFirstSibling();       
        GachaRarityHolder.sprite = SharedSpritesHolder.Instance.GetTierContainerIconSprite(entry);
        Sprite starSprite = SharedSpritesHolder.Instance.NoTierRarityStarSprite;

        // Non-wrestler entries keep the no-tier star sprite; wrestler posters use the sprite at
        // index 0 on every star.
        if (entry.ItemRewarded.Poster != null && entry.ItemRewarded.Poster.WrestlerToRecruit != null)
        {
            // if wrestler, the star can be 1 to 3
            starSprite = SharedSpritesHolder.Instance.GetRarityStarSprite(0);
        }

        // A star is shown only when Rarity exceeds its index, so Rarity 2 with three stars shows
        // stars 0 and 1 and hides star 2, and Rarity 0 hides all of them.
        for (int i = 0; i < RarityStars.Length; i++)
        {
            RarityStars[i].SetActive(entry.ItemRewarded.Rarity > i);
            foreach (Image img in RarityStars[i].GetComponentsInChildren<Image>())
            {
                img.sprite = starSprite;
            }
        }

        RarityStarParent.SetActive(displayStar);
    }

    public void RevealContent(bool onGrid = true)
    {
        RevealTween.Play();

        if (onGrid)
        {
            // In the battle scene the effect is scaled up 200 times.
            var revealVFX = UnityExtensions.InstantiateAsChild(mTileObj.transform, RevealOnGridVFX);
            if( MisaFen.LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene()){
                revealVFX.transform.localScale = Vector3.one * 200;
            }
            revealVFX.ChangeLayer(mTileObj.layer);

            if(TileMode == GachaContainerTileMode.PostMatch)
            {
                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LootRevealSound);
            }
            else{
                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LootRevealSoundGacha);
            }
        }

        // Currency tiles hide their amount until the reveal shows it.
        var currencyContainer = mTileObj.GetComponent<CurrencyTileScript>();
        if (currencyContainer != null)
        {
            currencyContainer.ShowCurrencyText(true);
        }

        // In a PVP battle each call adds Entry.Amount to the fame bonus again, unless
        // DevR16_Active is set.
        if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene() && Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            if (!Singleton<UIManager>.Instance.DevR16_Active)
            {
                Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().AddFameBonusFromGrid(Entry.Amount);
            }
        }

        // After the reveal only the item tile is left: the New marker, icon holder and stars are
        // hidden.
        NewObject.gameObject.SetActive(false);
        IconHolderObject.SetActive(false);
        RarityStarParent.SetActive(false);
    }

    public void ShowContentAfterNew()
    {
        NewObject.gameObject.SetActive(false);
        // Needs a CanvasGroup on the spawn point; setting alpha to 1 makes the tile fully visible.
        TileSpawnPoint.GetComponent<CanvasGroup>().alpha = 1;
        IconHolderObject.SetActive(false);
        RarityStarParent.SetActive(false);
    }

    public void RevealNew()
    {
        NewObject.gameObject.SetActive(true);
        var revealVFX = UnityExtensions.InstantiateAsChild(mTileObj.transform, RevealOnGridVFX);
        // The scale here depends on the gacha mode, not on the scene check that RevealContent
        // uses.
        if( Singleton<GachaSequenceController>.Instance.GachaMode == GachaModeEnum.PostMatch){
            revealVFX.transform.localScale = Vector3.one * 200;
        }       
        revealVFX.ChangeLayer(mTileObj.layer);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LootRevealSound);
    }

    public void Unlock()
    {
        if (Locked)
        {
            IconHolderObject.SetActive(true);
            LockedGroup.SetActive(false);

            var unlockVFX = UnityExtensions.InstantiateAsChild(mTileObj.transform, UnlockLootOnGridVFX);
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LootUnlockSound);
            unlockVFX.ChangeLayer(mTileObj.layer);                

            Locked = false;
        }
    }

    /// <summary>
    /// Locked is not changed here.
    /// </summary>
    public void LockLoot()
    {
        IconHolderObject.SetActive(false);
        RarityStarParent.SetActive(false);
        // The lock overlay is shown in their place, so the tile shows only the lock.
        LockedGroup.SetActive(true);
    }

    public void PopulateGachaRevealTile(RewardEntry entry,bool showCurrencyAmount = true, PosterTileMode posterTileMode = PosterTileMode.DisplayOnly)
    {

        // Shrinks the spawned tile to 40% in x and y.
        TileSpawnPoint.localScale = new Vector3(0.4f,0.4f,1);
        ItemTileScript item = ItemTileScript.CreateItemTile(TileSpawnPoint.transform);
        item.Populate(entry, ItemNumberOrientation.Overlapping);
        mTileObj = item.gameObject;
        // The tile sits in a grid for display only, so its button is disabled.
        mTileObj.GetComponent<Button>().interactable = false;
    }

    public void SetPosterTileOnClickCallback(PosterTileScript.CallbackDelegate _callback)
    {
        // Does nothing if no tile is built yet or the tile has no PosterTileScript.
        if (mTileObj != null)
        {
            PosterTileScript poster = mTileObj.GetComponent<PosterTileScript>();

            if (poster != null)
            {
                poster.OnClickCallback = _callback;
            }
        }
    }

    public void OnClickPoster(PosterTileScript _p)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("poster", _p.Poster);
        info.Add("showCurrent", true);

        GachaDetailController ctrl = Singleton<UIManager>.Instance.GetScreen<GachaDetailController>();
        // loot_id is added only when the detail screen has a selected gacha that has an event.
        if (ctrl != null && ctrl.GetSelectedGacha() != null && ctrl.GetSelectedGacha().Event != null)
        {
            info.Add("loot_id", ctrl.GetSelectedGacha().Event.ID);
        }

        Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", info); 
    }

    public void OnClickToken(TokenTileScript _t)
    {
    }

    public GameObject GetRevealTileObj()
    {
        return mTileObj;
    }

    public void ResetContainer()
    {
        // Removes the previous tile, but mTileObj keeps pointing at it until
        // PopulateGachaRevealTile builds a new one.
        TileSpawnPoint.DestroyAllChildren();
        IconHolderObject.SetActive(true);
    }

    public void RefreshOverlay()
    {
        // RecruitedGroup may be left unassigned, but SoldGroup must be set.
        if (RecruitedGroup != null)
        {
            RecruitedGroup.SetActive(IsRecruited);
        }

        SoldGroup.SetActive(IsSold);
    }

    public void ShowSkinConvertedToCurrency()
    {
        // Only skin rewards have a converted state, and those tiles are expected to carry a
        // SkinTileScript.
        if(Entry.ItemRewarded.Skin == null)
        {
            return;
        }

        SkinTileScript skinTile = mTileObj.GetComponent<SkinTileScript>();
        skinTile.ShowConvertedToCurrency();
    }

}
