using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A move card: the ability's icon, name, level and gem colour for a wrestler; in Manage mode it
/// also shows a selected state and a locked group.
/// </summary>
public class MoveTileScript : MonoBehaviour
{
    public Image AbilityIcon;
    public Image ColorFrame;
    public LORNETIATextMeshProUGUI MoveName;
    public LORNETIATextMeshProUGUI MoveLevel;
    public GameObject SelectedRoot;
    public GameObject LockedGroup;
    public GameObject UpgradeReadyRoot;
    public GameObject LevelMaxRoot;
    public GameObject LevelRoot;

    public MoveCardType CardType = MoveCardType.DisplayOnly;
    public WrestlerItem Wrestler;

    public AbilityItem Ability { get; private set; }
    public bool IsSelected { get; private set; }
    public bool IsLocked { get; private set; }

    /// <summary>
    /// Shows the ability; levelOverride >= 0 replaces its level.
    /// </summary>
    public void Populate(AbilityItem ability, int levelOverride = -1)
    {
        Ability = ability;
        if (ability == null)
        {
            return;
        }
        if (MoveName != null)
        {
            MoveName.text = ability.Form.Name;
        }
        if (MoveLevel != null)
        {
            MoveLevel.text = (levelOverride >= 0 ? levelOverride : ability.AbilityLevel).ToString();
        }
        if (AbilityIcon != null && !string.IsNullOrEmpty(ability.Form.MoveCardIconTexture))
        {
            AbilityIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(ability.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }
        SetMoveColor(ability.Form.CType);
        SetSelectedStatus(IsSelected);
    }

    public void SetMoveColor(GemType gemType)
    {
        if (ColorFrame != null && Singleton<SharedSpritesHolder>.HasInstance)
        {
            ColorFrame.color = Singleton<SharedSpritesHolder>.Instance.GetGemColor(gemType);
        }
    }

    /// <summary>
    /// Selection shows only on managed cards.
    /// </summary>
    public void SetSelectedStatus(bool selected)
    {
        IsSelected = selected;
        if (SelectedRoot != null)
        {
            SelectedRoot.SetActive(selected && CardType == MoveCardType.Manage);
        }
    }

    public void SetLockedGroup(bool locked)
    {
        IsLocked = locked;
        if (LockedGroup != null)
        {
            LockedGroup.SetActive(locked);
        }
    }

    /// <summary>
    /// Applies the selected and locked overlays again.
    /// </summary>
    public void RefreshOverlay()
    {
        SetSelectedStatus(IsSelected);
        SetLockedGroup(IsLocked);
    }

    public void ShowUpgradeReady(bool show)
    {
        if (UpgradeReadyRoot != null)
        {
            UpgradeReadyRoot.SetActive(show);
        }
    }

    public void ShowLevelMax(bool show)
    {
        if (LevelMaxRoot != null)
        {
            LevelMaxRoot.SetActive(show);
        }
    }

    /// <summary>
    /// Shows the move's level; a locked move shows none.
    /// </summary>
    public void ShowLevel(bool unlocked, int level)
    {
        if (LevelRoot != null)
        {
            LevelRoot.SetActive(unlocked);
        }
        if (MoveLevel != null)
        {
            MoveLevel.text = level.ToString();
        }
    }

    /// <summary>
    /// Only the move's icon shows: name, level and overlays are hidden.
    /// </summary>
    public void SetIconOnly()
    {
        if (MoveName != null)
        {
            MoveName.gameObject.SetActive(false);
        }
        foreach (GameObject go in new[] { LevelRoot, UpgradeReadyRoot, LevelMaxRoot, SelectedRoot, LockedGroup })
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }
    }
}
