using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A wrestler's portrait on the battle HUD: health bar, tag-partner cooldown, critical, deploying
/// and eliminated states, and the icons its abilities fly to. It belongs to one player of the
/// match (allPlayersIndex into WPGame.AllPlayers).
/// </summary>
public class HeroPortraitScript : MonoBehaviour
{
    public enum UseType
    {
        general,
        characterFlyout,
    }

    public Image[] abilityIcons;
    /// <summary>
    /// Where damage and heal effects fly to on this portrait.
    /// </summary>
    public RectTransform particleTarget;
    public Image healthBar;
    public LORNETIATextMeshProUGUI healthText;
    public GameObject cooldownRoot;
    public LORNETIATextMeshProUGUI cooldownText;
    public GameObject criticalRoot;
    public GameObject criticalIcon;
    public GameObject deployingRoot;
    public GameObject eliminatedRoot;
    public GameObject[] decorators;
    public BattleSuperstarInfoPopupController infoPopup;

    public int allPlayersIndex { get; private set; }
    public bool isPartner { get; private set; }
    public UseType useType { get; private set; }
    public bool isSSInfoPopupDisabled;

    private int mCurHP;
    private int mMaxHP;
    private bool[] mDecoratorsHidden;
    private bool mInfoOpen;

    public bool isEliminated
    {
        get
        {
            PlayerState player = GetPlayer();
            return player != null && player.Eliminated;
        }
    }

    public void Init(int allPlayersIndex, bool isPartner, UseType useType)
    {
        this.allPlayersIndex = allPlayersIndex;
        this.isPartner = isPartner;
        this.useType = useType;
        UpdateEliminationDisplay();
    }

    public void SetHealth(int curHP, int maxHP, bool animate)
    {
        mCurHP = Mathf.Max(curHP, 0);
        mMaxHP = maxHP;
        if (healthBar != null)
        {
            healthBar.fillAmount = GetHealthPercentage();
        }
        if (healthText != null)
        {
            healthText.text = mCurHP.ToString();
        }
    }

    /// <summary>
    /// Health left as a fraction (0..1) of the maximum.
    /// </summary>
    public float GetHealthPercentage()
    {
        return mMaxHP > 0 ? Mathf.Clamp01((float)mCurHP / mMaxHP) : 0f;
    }

    /// <summary>
    /// Shows the turns left before the partner can tag in.
    /// </summary>
    public void ShowCooldown(bool show, int turns)
    {
        SetActive(cooldownRoot, show);
        if (cooldownText != null)
        {
            cooldownText.text = turns.ToString();
        }
    }

    public void ShowCritical(bool critical, bool showIcon)
    {
        SetActive(criticalRoot, critical);
        SetActive(criticalIcon, critical && showIcon);
    }

    public void ShowDeploying(bool deploying)
    {
        SetActive(deployingRoot, deploying);
    }

    public void UpdateEliminationDisplay()
    {
        SetActive(eliminatedRoot, isEliminated);
    }

    /// <summary>
    /// Shows again the decorators hidden by HideVisibleDecorators.
    /// </summary>
    public void ShowHiddenDecorators()
    {
        if (decorators == null || mDecoratorsHidden == null)
        {
            return;
        }
        for (int i = 0; i < decorators.Length && i < mDecoratorsHidden.Length; i++)
        {
            if (mDecoratorsHidden[i])
            {
                SetActive(decorators[i], true);
            }
        }
        mDecoratorsHidden = null;
    }

    public void HideVisibleDecorators()
    {
        if (decorators == null)
        {
            return;
        }
        mDecoratorsHidden = new bool[decorators.Length];
        for (int i = 0; i < decorators.Length; i++)
        {
            if (decorators[i] != null && decorators[i].activeSelf)
            {
                mDecoratorsHidden[i] = true;
                decorators[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tap on the portrait: opens the superstar info popup of this wrestler unless it is disabled.
    /// </summary>
    public void OnClickPortrait()
    {
        PlayerState player = GetPlayer();
        if (isSSInfoPopupDisabled || mInfoOpen || useType != UseType.general || infoPopup == null || player == null)
        {
            return;
        }
        mInfoOpen = true;
        infoPopup.gameObject.SetActive(true);
        infoPopup.Show(player.Wrestler, System.Array.IndexOf(WPGame.Instance.OpponentPlayers, player) >= 0);
    }

    /// <summary>
    /// Closes the superstar info popup of this portrait (called by the popup and by the HUD).
    /// </summary>
    public void OnCloseSuperstarInfo()
    {
        if (!mInfoOpen)
        {
            return;
        }
        mInfoOpen = false;
        if (infoPopup != null)
        {
            infoPopup.gameObject.SetActive(false);
        }
    }

    private PlayerState GetPlayer()
    {
        if (!WPGame.HasInstance)
        {
            return null;
        }
        PlayerState[] players = WPGame.Instance.AllPlayers;
        return players != null && allPlayersIndex >= 0 && allPlayersIndex < players.Length ? players[allPlayersIndex] : null;
    }

    private static void SetActive(GameObject go, bool active)
    {
        if (go != null)
        {
            go.SetActive(active);
        }
    }
}
