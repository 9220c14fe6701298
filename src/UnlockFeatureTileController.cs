/*
 * Shows one unlock tile with an icon, a count badge and an optional click callback, and can play a
 * tween for the evolution flow.
 */
using UnityEngine;
using System.Collections;
using MisaFen;
using System;
using UnityEngine.UI;
using TMPro;


public class UnlockFeatureTileController : MonoBehaviour 
{
    [Header("Unlock Feature Tile")]
    [SerializeField]
    private LORNETIATextMeshProUGUI Stack;
    [SerializeField]
    private GameObject goStack;
    [SerializeField]
    private GameObject lvlUpIndicator;
    [SerializeField]
    private UITweenController showEvoTween;
    [SerializeField]
    private Image Icon;

    private Action mOnClick;

    public void Populate(Sprite _sp, int _count, Action _onclick = null)
    {
        Icon.sprite = _sp;
        // A null sprite hides the icon instead of showing an empty image.
        if (Icon.sprite == null)
            Icon.gameObject.SetActive(false);
        // The badge only appears for counts above 1, though its text is always updated.
        goStack.SetActive(_count > 1);
        Stack.text = _count.ToString();

        mOnClick = _onclick;
    }

    public void OnClick()
    {
        // Without a callback from Populate, clicks do nothing.
        if (mOnClick != null)
            mOnClick.Invoke();
    }

    public void ShowForEvo()
    {
        showEvoTween.Play();
    }
}
