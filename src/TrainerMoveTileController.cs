/*
 * Shows one innate move as a tile whose description is previewed under a change of buffs, and
 * marks whether that change raises or lowers the move. Populate and UpdateDescription render the
 * text against the new buffs only, then compute the preview state from the current and new buffs
 * together. Populate stores that state in flags. A coroutine, started once from Update, later
 * turns those flags into a +, - or +/- tween.
 */
using UnityEngine;
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class TrainerMoveTileController : MonoBehaviour
{
    [Header("Trainer Move Tile")]
    [SerializeField] MoveMiniTileScript tileScript;
    [SerializeField] LORNETIATextMeshProUGUI description;
    [SerializeField] GameObject goUp;
    [SerializeField] GameObject goDown;
    [SerializeField] Image[] colorBGSprites;
    [SerializeField] Image ChangeGlow;
    [SerializeField] LORNETIATextMeshProUGUI ChangeText;
    [SerializeField] Color IncreaseColor;
    [SerializeField] Color DecreaseColor;
    [SerializeField] Color BothColor;
    [SerializeField] UITweenController IncreaseTween;
    [SerializeField] UITweenController DecreaseTween;
    [SerializeField] UITweenController BothTween;
    [SerializeField] UITweenController ResetTween;

    /// <summary>
    /// Read by PlayAnimation; cleared at the start of Populate before the new state is known.
    /// </summary>
    private bool isPreviewUp;
    private bool isPreviewDown;
    private Color mAbilityColor;
    
    public void Populate(AbilityItem ability, IEnumerable<BuffData> _buffs_now, IEnumerable<BuffData> _buff_new, out AbilityItem.AbilityPreviewState state)
    {
        isPreviewUp = false;
        isPreviewDown = false;
        if (ResetTween != null)
            ResetTween.Play();

        // Kept for the background plates and for the glow colour the animation sets later.
        mAbilityColor = ability.Form.GetGemColorForText();

        state = AbilityItem.AbilityPreviewState.NO_CHANGE;

        tileScript.Populate(ability);

        if (_buffs_now == null && _buff_new == null)
        {
            description.text = string.Format("<color=#{0}>{1}</color> {2}", ability.Form.GetGemColorForText().ToHexString(), ability.Form.Name, ability.GetParsedDescription());
        }
        else
        {
            description.text = string.Format("<color=#{0}>{1}</color> {2}", ability.Form.GetGemColorForText().ToHexString(), ability.Form.Name, ability.GetParsedPreviewDescription(null, _buff_new, "#00FF00FF", "#FF0000FF", out state));
            // The displayed text compares against no current buffs; this second call's text is
            // discarded, and only its state, comparing current against new buffs, is kept.
            ability.GetParsedPreviewDescription(_buffs_now, _buff_new, "#00FF00FF", "#FF0000FF", out state);
        }
        
        foreach (var bg in colorBGSprites)
        {
            if (bg != null)
                bg.color = mAbilityColor;
        }

        UpdateArrowAnimation(state);
    }

    /// <summary>
    /// Refreshes the text and the up/down arrow objects for the tile's current ability, but not the
    /// animation flags, so only Populate affects the tween. With no ability, state stays NO_CHANGE
    /// and both arrows are hidden.
    /// </summary>
    public void UpdateDescription(BuffData[] _buffs_now, BuffData[] _buffs_new)
    {
        AbilityItem.AbilityPreviewState state = AbilityItem.AbilityPreviewState.NO_CHANGE;
        var _ability = tileScript.mAbility;
        if(_ability != null)
        {
            description.text = string.Format("<color=#{0}>{1}</color> {2}", _ability.Form.GetGemColorForText().ToHexString(), _ability.Form.Name, _ability.GetParsedPreviewDescription(null, _buffs_new, "#00FF00FF", "#FF0000FF", out state));
            _ability.GetParsedPreviewDescription(_buffs_now, _buffs_new, "#00FF00FF", "#FF0000FF", out state);
        }

        UpdateArrows(state);
    }

    Coroutine ArrowAnimation;
    /// <summary>
    /// The coroutine handle is never cleared, so the animation runs once per component lifetime.
    /// </summary>
    void Update()
    {
        if(ArrowAnimation == null)
            ArrowAnimation = StartCoroutine(PlayAnimation());
    }

    void UpdateArrows(AbilityItem.AbilityPreviewState state)
    {
        // State is a flag set, so UP and DOWN can both be on and show both arrows.
        goUp.SetActive((state & AbilityItem.AbilityPreviewState.UP) > 0);
        goDown.SetActive((state & AbilityItem.AbilityPreviewState.DOWN) > 0);
    }

    void UpdateArrowAnimation(AbilityItem.AbilityPreviewState state)
    {
        isPreviewUp = (state & AbilityItem.AbilityPreviewState.UP) > 0;
        isPreviewDown = (state & AbilityItem.AbilityPreviewState.DOWN) > 0;
    }
    
    IEnumerator PlayAnimation()
    {
        // Polls every 0.05 s until the trainer select screen is gone, then waits 0.25 s plus a
        // random 0.03–0.3 s so the tiles do not animate in lockstep.
        var scr = UIManager.Instance.TryGetScreen<RosterSuperstarTrainersSelectController>();

        while(scr != null)
        {
            yield return new WaitForSeconds(0.05f);
            scr = UIManager.Instance.TryGetScreen<RosterSuperstarTrainersSelectController>();
        }

        yield return new WaitForSeconds(0.25f);
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.03f, 0.3f));

        // Only one tween plays; if the tween for the matching case is missing, control falls
        // through to the reset tween.
        if (isPreviewUp && !isPreviewDown && IncreaseTween != null)
        {
            ChangeText.color = IncreaseColor;
            ChangeGlow.color = mAbilityColor;
            ChangeText.text = "+";
            IncreaseTween.Play();
        }
        else if (!isPreviewUp && isPreviewDown && DecreaseTween != null)
        {
            ChangeText.color = DecreaseColor;
            ChangeText.text = "-";
            DecreaseTween.Play();
        }
        else if (isPreviewUp && isPreviewDown && BothTween != null)
        {
            ChangeText.color = BothColor;
            ChangeGlow.color = mAbilityColor;
            ChangeText.text = "+/-";
            BothTween.Play();
        }
        else
        {
            if (ResetTween != null)
                ResetTween.Play();
        }
    }
}
