/*
 * Fills a post-match defeat tip panel with an icon, up to two prompt lines, a fight-count line and
 * an optional reward object, then starts a pulse tween on the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class PostMatchDefeatTip : MonoBehaviour
{
    [SerializeField] public Image        TipIcon;
    [SerializeField] public TMPro.LORNETIATextMeshProUGUI       Val_Prompt;
    [SerializeField] public TMPro.LORNETIATextMeshProUGUI       Val_Prompt2;
    [SerializeField] public TMPro.LORNETIATextMeshProUGUI       Val_FightCount;
    [SerializeField] public GameObject   RewardTarget;
    [SerializeField] public UITweenController ShowTween;
    [SerializeField] public UITweenController PulseIconTween;
    

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Every argument is optional, and a null sprite or reward or an empty string leaves that part
    /// as it was, so a caller can update only some fields.
    /// </summary>
    public void Populate(Sprite iconSprite = null, string promptText = "", string fightCountText = "", GameObject attachedReward = null, string promptText2 = "")
    {
        if( iconSprite != null && TipIcon != null )
        {
            TipIcon.sprite = iconSprite;
        }

        if( promptText != string.Empty && Val_Prompt != null )
            Val_Prompt.text = promptText;
        
        if (promptText2 != string.Empty && Val_Prompt2 != null)
            Val_Prompt2.text = promptText2;

        if ( fightCountText != string.Empty && Val_FightCount != null )
            Val_FightCount.text = fightCountText;

        if (attachedReward != null && RewardTarget != null)
        {
            // SetParent with no second argument keeps the reward's world position instead of
            // snapping it to the target's local origin.
            attachedReward.transform.SetParent(RewardTarget.transform);
        }

        // The pulse plays on every call, even when no field changed.
        if( PulseIconTween != null )
            PulseIconTween.Play();
    }

    public void OnClickLevelUp()
    {

    }

    public void OnClickRequestHelp()
    {

    }

    public void OnClickUsePosters()
    {

    }

}   //  End of PostMatchDefeatTip Class
