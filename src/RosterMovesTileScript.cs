/*
 * A tile for one wrestler move. Populate tints images with the move's gem colour and spawns a
 * MoveTileScript card for the ability. A click raises onClicked or onReplaceClicked with this
 * tile, and plays a sound only when a handler is attached. ShowSelected keeps isSelected in step
 * with the shown state, tweening between states when the tile is active and toggling SelectedRoot
 * directly otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MisaFen;

public class RosterMovesTileScript : MonoBehaviour
{
    public GameObject MoveTilePrefab;

    public GameObject MoveAttachPoint;

    public GameObject SelectedRoot;

    public GameObject UpgradableRoot;

    public Button ReplaceButton;

    public TMPro.LORNETIATextMeshProUGUI val_MoveLevel;

    public TMPro.LORNETIATextMeshProUGUI val_GemFillCost;

    /// <summary>
    /// Colorize these images to the gem color of the move
    /// </summary>
    public Image[] colorizeToMoveColor;

    public int ability_unlock_rarity;

    public event Action<RosterMovesTileScript> onClicked;
    public event Action<RosterMovesTileScript> onReplaceClicked;

    /// <summary>
    /// Read during Populate to set the card's locked group, so it must be set before Populate is
    /// called.
    /// </summary>
    public bool unlocked = true;

    bool isSelected = false;

    public UITweenController SelectTween;

    public UITweenController DeselectTween;

    public UITweenController PullDownTween;
    public UITweenController PushUpTween;

    public AbilityItem mAbility;

    public WrestlerItem mWrestler;

    public void Populate(AbilityItem ability, WrestlerItem wrestler, bool startSelected = false)
    {
        mAbility = ability;
        mWrestler = wrestler;

        Color formColor = mAbility.Form.GetGemColor();

        foreach (var img in colorizeToMoveColor)
        {
            img.color = formColor;
        }

        // Each call adds a new card under MoveAttachPoint.
        GameObject work = MoveAttachPoint.InstantiateAsChild(MoveTilePrefab);
        {
            MoveTileScript script = work.GetComponent<MoveTileScript>();

            script.Wrestler = wrestler;
            script.CardType = MoveCardType.Manage;
            script.Populate(ability);
            script.SetLockedGroup(!unlocked);
            // startSelected can only turn selection on; a tile that is already selected stays
            // selected and is redrawn instantly.
            if (startSelected == true)
            {
                isSelected = true;
            }

            if (isSelected == true)
            {
                ShowSelected(true, true);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnButtonClick()
    {
        if (onClicked != null)
        {
            onClicked(this);
            Singleton<LORNETIASoundPlayer>.Instance.PlayClickSound2();
        }
    }

    public void OnReplaceClick()
    {
        if (onReplaceClicked != null)
        {
            onReplaceClicked(this);
            Singleton<LORNETIASoundPlayer>.Instance.PlayClickSound1();
        }
    }

    public void ShowSelected(bool isOn, bool instant = false)
    {
        // When the tile is not active in the hierarchy, the change is applied directly rather than
        // tweened.
        if (!gameObject.activeInHierarchy) instant = true;

        // Tweens play only on a real change, selecting when unselected or deselecting when
        // selected. Repeating the current state only rewrites isSelected.
        if (instant == true)
        {
            SelectedRoot.SetActive(isOn);
        }
        else if (isSelected == false && isOn == true)
        {
            SelectTween.Play();
        }
        else if (isSelected == true && isOn == false)
        {
            DeselectTween.Play();
        }

        isSelected = isOn;
    }
}
