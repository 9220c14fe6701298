/*
 * Drives the star marker for one quest node on the map. It shows earned stars, the quest name, and
 * a node sprite and pulse colour chosen by progression. Populate reads the star count and
 * fight-card state, fills the star images, and parks the tile off-screen. Update then keeps it at
 * the node's projected screen position. Show and Hide play tweens and track Active.
 * ShowPortraitMode is driven by MapPortraitTileScript as its portrait opens and closes.
 * ShowXPPresentation spawns a faction XP popup under FactionXP_RootNode.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MisaFen;

public class MapStarTileScript : MonoBehaviour
{
    public UITweenController     ShowTween;
    public UITweenController     HideTween;

    public UITweenController     ShowPortraitTween;
    public UITweenController     HidePortraitTween;

    public UITweenController     PulseTween;

    public Image[]               StarImages;
    public Color                 StarColorGold;
    public Color                 StarColorDark;

    public Color                 PulseColorOrange;
    public Color                 PulseColorGray;

    public Image                 NodeImg;
    public Sprite                NodeOrange;
    public Sprite                NodeGray;

    public Image                 PulseImg;

    public GameObject            QuestNameParent;
    public LORNETIATextMeshProUGUI    QuestName;

    [SerializeField]
    private GameObject FactionXP_prefab;

    [SerializeField]
    private GameObject FactionXP_RootNode;

    [SerializeField]
    private UITweenController XP_Animation;

    private MapCylinderNodeScript mMapNodeToAlign;
    public FightCard currentFightCard;

    public bool Active = true;


    private int StarCount = 0;
    private bool isFightCard = false;

    private bool isInPortraitMode;
    
    public bool ShouldFollow = false;


    /// <summary>
    /// A null argument keeps the previously bound node, so the first call must pass one.
    /// </summary>
    public void Populate(MapCylinderNodeScript nodeToAlign = null)
    {
        if (nodeToAlign != null) mMapNodeToAlign = nodeToAlign;

        if (FightCardManager.Instance != null)
        {
            currentFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID);
            isFightCard = currentFightCard != null;
        }

        int gameDifficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
        WPPVEProgressionData pveProgressionData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
        
        pveProgressionData.GetQuestStarCount(gameDifficulty, mMapNodeToAlign.MapNodeData.Quest, out StarCount);

        // A fight-card quest with no current stars falls back to its persistent star count, taking
        // the larger of the two.
        if (isFightCard && StarCount <= 0)
        {
            int persistenStarCount = 0;
            pveProgressionData.GetQuestPersistentStarCount(gameDifficulty, mMapNodeToAlign.MapNodeData.Quest, out persistenStarCount);
            StarCount = Mathf.Max(persistenStarCount, StarCount);
        }

        // The first StarCount images are gold and the rest dark. For example, 2 stars on 3 images
        // give gold, gold, dark. StarCount is expected to be at most StarImages.Length.
        int i = 0;
        for (; i < StarCount; i++)
        {
            StarImages[i].color = StarColorGold;
        }
        for (; i < StarImages.Length; i++)
        {
            StarImages[i].color = StarColorDark;
        }



        ShouldFollow = true;
		transform.position = new Vector3(5000, 5000, 5000);	

        // The quest name is shown only while the top title bar is enabled.
        QuestNameParent.SetActive(TopMenuTitleBarController.Instance.IsTitlebarEnabled());
        if (mMapNodeToAlign != null && mMapNodeToAlign.MapNodeData != null && mMapNodeToAlign.MapNodeData.Quest != null)
        {
            QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelNo);
        }

        if(isFightCard)
        {
            UpdateFightClubVisibility();
        }

        // An Open node gets the gray sprite and pulse. Every other progression status gets orange.
        if(mMapNodeToAlign.MapNodeData.ProgressionStatus == MapProgression.Open)
        {
            NodeImg.sprite = NodeGray;
            PulseImg.color = PulseColorGray;
        }
        else
        {
            NodeImg.sprite = NodeOrange;
            PulseImg.color = PulseColorOrange;
        }

        
    }


    public void Show()
    {
        // Each tween force-ends the opposite one first, so the two never play at once.
        HideTween.ForceEnd();
        ShowTween.Play();
        Active = true;
    }

    public void Hide()
    {
        ShowTween.ForceEnd();
        HideTween.Play();
        Active = false;
    }

    /// <summary>
    /// Deactivates the whole object instead of tweening. Unity does not call Update on an inactive
    /// object, so the tile stops following the node.
    /// </summary>
    public void ForceHide()
    {
        this.gameObject.SetActive(false);
        Active = false;
    }

    public void ShowXPPresentation(int _xp)
    {
        GameObject objXP = FactionXP_RootNode.transform.InstantiateAsChild(FactionXP_prefab);
        LORNETIATextMeshProUGUI txt = objXP.GetComponentInChildren<LORNETIATextMeshProUGUI>();
        if (txt != null)
        {
            // The format groups thousands and always prints at least one digit. For example, 12345
            // gives "12,345" and 0 gives "0".
            txt.text = _xp.ToString("#,###,###,###,##0");
        }

        if(XP_Animation != null)
        {
            XP_Animation.PlayWithCallback(ShowXPAnimationDoneCallback);
        }
    }

    /// <summary>
    /// Runs when XP_Animation finishes and hides the popup root.
    /// </summary>
    private void ShowXPAnimationDoneCallback()
    {
        FactionXP_RootNode.SetActive(false);
    }

    public void SetInitialStatus(PortraitShowStatus _stats)
    {
        // Only Show shows the tile. Hide, Stay, Selected and any other status hide it.
        switch (_stats)
        {
            case PortraitShowStatus.Show:
                Active = true;
                Show();
                break;
            case PortraitShowStatus.Hide:
                Active = false;
                Hide();
                break;
            default:
                Active = false;
                Hide();
                break;
        }
    }

    public void UpdateVisibility(PortraitShowStatus _stats)
    {
        // Tweens play only when Active differs from the target. Selected counts as shown, and Stay
        // leaves the tile unchanged.
        switch (_stats)
        {
            case PortraitShowStatus.Show:
                if (!Active)
                {
                    Show();
                }
                break;
            case PortraitShowStatus.Hide:
                if (Active)
                {
                    Hide();
                }
                break;
            case PortraitShowStatus.Stay:
                break;
            case PortraitShowStatus.Selected:
                if (!Active)
                {
                    Show();
                }
                break;
        }
    }

    public void Update()
    {
        if (mMapNodeToAlign != null && ShouldFollow)
        {
            Vector2 pos = mMapNodeToAlign.GetProjectedUIPos();
            pos += Singleton<MapCylinderController>.Instance.PortraitOffset;
            this.transform.position = pos;

        }
    }

    private void UpdateFightClubVisibility()
    {
        // Fight-card nodes hide the whole star row, which is the parent object of the first star
        // image.
        StarImages[0].transform.parent.gameObject.SetActive(false);



        // Nodes at or before the next unlocked index show LevelName, and later nodes show LevelNo.
        // For example, with index 2, nodes 0 to 2 show names and node 3 onward show numbers.
        int highestUnlockedIndex = currentFightCard.GetNextUnlockedQuestIndex();
        if (mMapNodeToAlign.linearIndex > highestUnlockedIndex)
        {
            QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelNo);
        }
        else
        {
           QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelName); 
        }

        
    }

    public void ShowPortraitMode(bool isOn)
    {
        // A tween plays only when the mode actually changes. isInPortraitMode starts false, so a
        // first call with false, as Hide makes, plays nothing.
        if (isOn != isInPortraitMode)
        {
            isInPortraitMode = isOn;
        }
        else
        {
            return;
        }

        if(isOn)
        {
            ShowPortraitTween.Play();
        }
        else
        {
            HidePortraitTween.Play();
        }
    }
}
