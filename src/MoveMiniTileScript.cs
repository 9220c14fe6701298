/*
 * Shows a small move card that has a selection highlight, an equip marker, a locked overlay and
 * upgrade and unlock tweens. `Populate` stores the ability, picks a frame sprite by gem type and
 * loads its icon. The selected and equipped flags are shown through `RefreshOverlay`. A click only
 * ever sets selection, so the owner must call `SetSelectStatus(false)` to clear it.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class MoveMiniTileScript : MonoBehaviour
{
    public UITweenController ShowHighlightTween;
    public UITweenController UpgradeTween;
    public UITweenController UnlockTween;

    [SerializeField] private Image mImage;
    [SerializeField] private Image mAbilityIcon;
    [SerializeField] private Image mMoveImage;
    
    public MoveCardType CardType;

    public AbilityData Ability;

    public GameObject Highlight;
    public GameObject Equip;
    public GameObject LockedGroup;
    
    public string LockedDescription;

    private bool mSelected;
    private bool mEquip;
    public AbilityItem mAbility;

    public delegate void OnClickDelegate(MoveMiniTileScript tile);

    /// <summary>
    /// Holds one callback. `SetOnClickCallback` replaces any earlier one rather than adding to it.
    /// </summary>
    private OnClickDelegate OnClickRefresh;

    // Use this for initialization
    private void Start()
    {
        RefreshOverlay();
    }

    public bool EquipStatus
    {
        get { return mEquip; }
    }

    public void OnClick()
    {
        // Selection is set and drawn before the callback runs, so the callback sees `IsSelected()`
        // as true.
        mSelected = true;
        RefreshOverlay();
        if (OnClickRefresh != null)
        {
            OnClickRefresh(this);
        }
    }

    public bool IsSelected()
    {
        return mSelected;
    }

    public void SetSelectStatus(bool select)
    {
        mSelected = select;
        RefreshOverlay();
    }
    
    /// <summary>
    /// Toggles the locked overlay directly; `RefreshOverlay` does not touch it.
    /// </summary>
    public void SetLockedStatus(bool locked)
    {
        LockedGroup.SetActive(locked);
    }

    public void SetEquipStatus(bool eq)
    {
        mEquip = eq;
        RefreshOverlay();
    }

    public void RefreshOverlay()
    {
        Equip.SetActive(mEquip);
        Highlight.SetActive(mSelected);
    }

    public void SetOnClickCallback(OnClickDelegate callback)
    {
        OnClickRefresh = callback;
    }

    public void PlayUpgradeTween()
    {
        // Activates the tile first so a hidden tile becomes visible while its tween plays.
        gameObject.SetActive(true);
        UpgradeTween.Play();
    }

    public void PlayUnlockTween()
    {
        gameObject.SetActive(true);
        UnlockTween.Play();
    }
    
    public void Populate(AbilityItem _ability)
    {
        mAbility = _ability;
        
        // Frame indices follow gem order from Black at 0 to Purple at 5. Any other gem type leaves
        // the current frame sprite unchanged.
        switch(mAbility.Form.CType)
        {
            case GemType.Black:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[0];
                break;
            case GemType.Red:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[1];
                break;
            case GemType.Blue:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[2];
                break;
            case GemType.Green:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[3];
                break;
            case GemType.Yellow:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[4];
                break;
            case GemType.Purple:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[5];
                break;
        }
        // With an empty texture name, the icon keeps whatever sprite it already had.
        if(!string.IsNullOrEmpty(mAbility.Form.MoveCardIconTexture))
		{
			mAbilityIcon.sprite = MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadResource(mAbility.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;			
		}
    }
}
