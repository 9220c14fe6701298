using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class PopupContentScreen : UIScreen
{
    [Header("Popup Frame")]
    public GameObject frameRoot;
    public GameObject contentRoot;
    public bool showCloseButton;
    public PopupFrameController.Theme theme;
    public bool isWarning;

    protected PopupFrameController popupFrame;

    private bool isFocused = false;
    public bool useFrameTweens = true;
    private string titleString="";

    public float titleWidth = 400f;

    /// <summary>
    /// The frame from the previous opening is torn down; a new one is built in PostPush.
    /// </summary>
    public override void Setup()
    {
        //Setup isn't like a "reset" like it used to be, it's just called ONCE per open/close.
        // That means these things only need to run once.
        if (popupFrame != null)
        {
            //Unparent content root so it doesn't get destroyed
            contentRoot.transform.SetParent(this.transform);

            contentRoot.SetActive(false);
            //Destroy the frame, which is everything parented to frame root
            frameRoot.transform.DestroyAllChildren();
            popupFrame = null;
        }
    }

    public override void PostPush()
    {
        string prefabName = PopupFrameController.GetThemePrefabName(theme);
        // The frame is built around contentRoot using the title and width set before the push.
        popupFrame = PopupFrameController.CreatePopupScreenFrame(this, frameRoot, contentRoot, titleString, showCloseButton, prefabName, titleWidth);

        // Disable all button groups
        if (popupFrame.buttonYes != null) popupFrame.buttonYes.gameObject.SetActive(false);
        if (popupFrame.buttonNo != null) popupFrame.buttonNo.gameObject.SetActive(false);
        if (popupFrame.buttonOK != null) popupFrame.buttonOK.gameObject.SetActive(false);
        if (popupFrame.buttonPurchase != null) popupFrame.buttonPurchase.gameObject.SetActive(false);

        if (popupFrame.warningBG != null)
        {
            popupFrame.warningBG.SetActive(isWarning);
        }

        contentRoot.SetActive(true);
        // The layout is rebuilt a frame later, once the new frame objects have proper sizes.
        this.StartCoroutine(RebuildLayout());

        isFocused = true;

        base.PostPush();
    }

    public override void OnLosingFocus(EventDelegate.Callback callback = null)
    {
        // The lost-focus tween is skipped while PreventTweens is set, and the callback still runs
        // straight away without waiting for it.
        if (OutroTween != null && TweenAutomatically && !PreventTweens)
        {

            PlayFocusLostTween();
        }

        if (callback != null)
        {
            callback.Invoke();
        }
    }

    public override void OnFocus()
    {
        // Tweens are blocked during the base focus handling so only this class decides on the
        // focus tween below.
        PreventTweens = true;
        base.OnFocus();
        PreventTweens = false;

        // The focus tween plays only when returning from a focus-lost state, so it never plays
        // twice.
        if (!isFocused)
        {  
            isFocused = true;
            popupFrame.onFocusTween.Play();
        }
    }

    public void PlayOnFocusTween()
    {
        isFocused = true;
        popupFrame.onFocusTween.Play();
    }

    public void PlayFocusLostTween()
    {
        isFocused = false;
        popupFrame.focusLostTween.Play();
    }

    //This will cause the Layout Element to use a preferred height instead of us specifying it.
    // The Preferred height is based on the layout elements that are nested under contentRoot (publicized as popupFrame.contentRoot)
    //This does NOT set a full on minimum height, so the following will result in no padding:
    // 1) Popup in which the content is flex but there are no elements. Layout will have no height until the elements are there
    // 2) Popup in which the layout is tiny. This typically happens when you remove the IntroAnimation, because the
    //     intro animation is the thing that forces the Modal Dim to fit around the popup. This actually does no harm,
    //     since the anchors will still work, but just know the popup will just appear in the middle of the screen
    public void SetFlexContentOn()
    {
        SetFlexContent(true);
    }
    //This will cause the Layout Element to use a fixed height and start the popup at that fixed height.
    // The height is obtained with RectTransform.GetHeight, so it's based on the layout element component's height value.
    // This value is already reflects the preferred height when the prefab was first created. Essentially, lets us
    // re-use the actual minHeight of the value in the prefab, so you don't have to define the layout element's min height
    // for every single content screen.
    public void SetFlexContent(bool isFlex)
    {
        if (isFlex)
        {
            // A zero minimum lets the content's preferred height drive the popup size.
            popupFrame.contentRoot.GetComponent<LayoutElement>().minHeight = 0;
        }
        else
        {
            // The current height is kept as the minimum, so the popup keeps at least its prefab
            // size.
            float height = popupFrame.contentRoot.GetComponent<RectTransform>().GetHeight();
            popupFrame.contentRoot.GetComponent<LayoutElement>().minHeight = height;
        }
    }

    public void SetContentOff()
    {
        contentRoot.SetActive(false);
    }
    //This works in conjunction with the ContentSizeFitter ultimately positioned in the ModalAnimation component.
    // BE AWARE: This RELIES on the layout element settings originally written into the CONTENTROOT PROVIDED IN HTE PREFAB.
    // They don't think it does, because it actually runs once and then it stops resizing it even after you build it,
    //  sp there's a lot of confusion.
    // The way this works: Because we set the layout element's values, we keep them either minHeight for fixed values
    //  and flexibleHeight for, well, flexible! Annoying! But when you do that, the layout element never changes, so
    //  the this force rebuild doesn't do anything.
    // The easiest hack for this is simply to override whatever is already there by setting the minHeight to the height
    //  of what's in the layout element, so the layout element actually shapes itself into what is stated here.
    private IEnumerator RebuildLayout()
    {
        //Use wait for end of frame, cuz objects haven't been properly created in the first frame, so the widths are all over the place
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(frameRoot.GetComponent<RectTransform>());
    }

    public void SetTitle(string newTitle, bool asWarning = false, float newWidth = -1)
    {
        titleString = newTitle;
        isWarning = asWarning;

        // A width of -1 means keep the current width.
        if (newWidth != -1) titleWidth = newWidth;

        // Before PostPush there is no frame yet, so the values are only stored and applied when
        // the frame is created.
        if (popupFrame != null)
        {
            popupFrame.ChangeTitleText(titleString);

            if (newWidth != -1 && popupFrame.titleBarText != null)
            {
                popupFrame.titleBarText.GetComponent<RectTransform>().SetWidth(titleWidth);
            }
        }

        // The warning background follows the latest call, overriding the setting applied in
        // PostPush.
        if(popupFrame != null && popupFrame.warningBG != null)
            popupFrame.warningBG.SetActive(asWarning);
    }
}
