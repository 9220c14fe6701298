/*
 * Base class for UI screens that a UI manager pushes, pops and refocuses. Create instantiates a
 * prefab and either runs Setup at once or leaves the instance inactive for RunSetup later.
 * PushRoutine, PostPush, the focus methods, CloseScreen and PopRoutine then drive the intro and
 * outro tweens, the title bar and the focus roots. PreventTweens, flagFromOverlay and
 * previousState are shared by SetOverlayPop and OnFocus, so a screen kept visible under an overlay
 * skips its tweens until it is focused again. ScreenInfo carries the arguments passed into a push.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public abstract class UIScreen : MonoBehaviour
{
    [HeaderAttribute ("UI Screen Generic")]
    public bool destroyOnPop = true;
    public bool TweenAutomatically = true;

    public bool hideOnFocusLost = false;	// If true, HideRoot is only inactivated and HideRoot will not inactivate in MenuAdditional.HideAll() because UIScreen is active.

    public GameObject hideFocusRoot;
    public GameObject[] hideFocusRootArray;
    public bool OverlayPopup; // TME-388  
    public bool overlapTransition; // TME-2351

    /// <summary>
    /// Set by Create or RunSetup once Setup has run; a screen created with deactivate set stays
    /// false until RunSetup is called.
    /// </summary>
    [HideInInspector]
    public bool HasBeenSetup;
    /// <summary>
    /// Written onto the prefab by Create before instantiating, so the clone inherits it and its
    /// Awake deactivates it.
    /// </summary>
    [HideInInspector]
    public bool deactivateOnAwake;

    /// <summary>
    /// When true, intro and outro tweens are skipped on focus changes, and OnLostFocus leaves the
    /// focus roots visible.
    /// </summary>
    public bool PreventTweens;

    /// <summary>
    /// When this screen is popped, the screen reported by PendingTopScreen is marked with
    /// SetOverlayPop so that it does not replay its tweens.
    /// </summary>
    public bool KeepUnderlyingScreen;

    public UITweenController IntroTween, OutroTween;

    /// <summary>
    /// Becomes true only once the title bar controller calls back to report the bar shown; this
    /// class never sets it back to false.
    /// </summary>
    public bool usesTitleBar { get; private set; }
    
    [HideInInspector]
    public string m_PrefabShortName;

    public ScreenInfo InfoParam;

    protected bool flagFromOverlay;	//Only used if OverlayPopup is set to true
    protected bool previousState;	//Only used if OverlayPopup is set to true

    protected bool closeScreenActive;
    protected bool screenClosed;

    public abstract void Setup();

    public static UIScreen Create(UIScreen screenPrefab, bool deactivate = false)
    {
        // Set on the prefab so that the instance copies the value; Awake on the clone then
        // deactivates it.
        screenPrefab.deactivateOnAwake = deactivate;
        GameObject obj = UnityEngine.Object.Instantiate(screenPrefab.gameObject);
        LORNETIAResourceManager.ApplyFastUIShaderToChildren(obj);
        UIScreen screen = obj.GetComponent<UIScreen>();
        FixCanvasLayer(obj);
        // A deactivated screen skips Setup here, so the caller must run RunSetup before it is
        // shown.
        if (!deactivate)
        {
            screen.Setup();
            screen.HasBeenSetup = true;
        }
        else
        {
            screen.HasBeenSetup = false;
        }

        return screen;
    }

    public static void FixCanvasLayer(GameObject obj)
    {
        Canvas canvas = obj.GetComponent<Canvas>();
        if (canvas != null && FrontEndCameraController.Instance != null)
        {
            canvas.worldCamera = Singleton<FrontEndCameraController>.Instance.FrontEndUICam;
            // The canvas object is moved onto the layer of the camera it is bound to; a missing
            // camera leaves the layer as it is.
            if (canvas.worldCamera && canvas.gameObject.layer != canvas.worldCamera.gameObject.layer)
            {
                canvas.gameObject.ChangeLayer(canvas.worldCamera.gameObject.layer);
            }
        }
    }

    public static void RunSetup(UIScreen screen)
    {
        screen.Setup();
        screen.HasBeenSetup = true;
    }

    protected virtual void Awake()
    {
        if (deactivateOnAwake)
        {
            gameObject.SetActive(false);
        }
    }

    public virtual IEnumerator PushRoutine(ScreenInfo info)
    {
        // Clearing screenClosed lets a reused screen be closed again after it is pushed once more.
        screenClosed = false;
        InfoParam = info;
        yield return null;
    }

    public virtual IEnumerator PopRoutine()
    {
        if (KeepUnderlyingScreen)
        {
            // The screen that will be on top after this pop is flagged so that it stays shown
            // without tweening in; a screen already marked OverlayPopup is left alone.
            UIScreen screen = Singleton<UIManager>.Instance.PendingTopScreen();
            if (screen != null && !screen.OverlayPopup)
            {
                screen.SetOverlayPop();
            }
        }
        yield return null;
    }

    // Override this function if you want to call something post tween
    public virtual void PostPush()
    {
        // PostTween runs as the intro's completion callback, so it is not called at all when there
        // is no intro tween or automatic tweening is off.
        if (TweenAutomatically && IntroTween != null)
        {
            IntroTween.PlayWithCallback(PostTween);
        }

        if (Singleton<TopMenuTitleBarController>.HasInstance == true)
        {
            Singleton<TopMenuTitleBarController>.Instance.ShowTitleBar(m_PrefabShortName, OnTitleBarShown);
        }
    }

    /// <summary>
    /// 本当に点灯したタイミングでONになる
    /// </summary>
    private void OnTitleBarShown()
    {
        usesTitleBar = true;
    }

    public virtual void PostTween()
    {
    }

    //Override this for a custom outro transition
    public virtual void OnMenuChange(EventDelegate.Callback completionCallback)
    {
        // The callback runs after the outro, or straight away when there is no outro; a null
        // callback is allowed.
        if (OutroTween != null)
        {
            OutroTween.PlayWithCallback(completionCallback);
        }
        else
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
        }
    }

    //Override this for a custom close operation
    public virtual void CloseScreen()
    {
        // The first call sets closeScreenActive, so calls made while the outro plays return here;
        // once Close sets screenClosed, calls keep returning until PushRoutine clears it.
        if (closeScreenActive || screenClosed) return;

        closeScreenActive = true;

        UIScreen screen = Singleton<UIManager>.Instance.PendingTopScreen();
        // When PendingTopScreen returns null, the top menu icon is reset to the main menu.
        if (screen != null)
        {
            // not a topmenu
        }
        else
        {
            if ( Singleton<TopMenuController>.HasInstance == true )
            {
                Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.Main);
            }
        }

        if (Singleton<TopMenuTitleBarController>.HasInstance == true)
        {
            Singleton<TopMenuTitleBarController>.Instance.HideTitleBar(true, string.Empty);
        }

        // If we'd like a custom outro tween before we go ahead and close the screen
        if (TweenAutomatically && OutroTween != null)
        {
            // Close runs when the outro ends, while the popup beneath, if there is one, starts its
            // focus tween at the same time.
            OutroTween.PlayWithCallback(Close);

            if (Singleton<UIManager>.Instance.UnderTopScreen() as PopupContentScreen)
            {
                PopupContentScreen popup = Singleton<UIManager>.Instance.UnderTopScreen() as PopupContentScreen;
                popup.PlayOnFocusTween();
            }
        }
        else
        {
            Close();
        }
    }

    //Override Back for a custom back button action
    public virtual void Back()
    {
        // fast check
        if (Singleton<UIManager>.HasInstance)
        {
            // Back presses are dropped while the manager is busy or its queue count is above zero,
            // so a press cannot close a screen in the middle of a transition.
            if (Singleton<UIManager>.Instance.isScreenBusy || 
                0 < Singleton<UIManager>.Instance.QueueCount)
            {
                return;
            }
        }

        CloseScreen();
    }

    protected void Close()
    {
        // With a bottom menu, back handling goes through its controller; otherwise the pop is
        // queued on the manager directly.
        if (Singleton<BottomMenuController>.HasInstance)
        {
            Singleton<BottomMenuController>.Instance.HandleBackButtonTransition();
            Singleton<BottomMenuController>.Instance.HandleBackButtonStack();
        }
        else
        {
            Singleton<UIManager>.Instance.QueuePop();	//SpecialMenu
        }

        // Both flags are updated after the pop is requested, so CloseScreen stays blocked from
        // then on until PushRoutine.
        closeScreenActive = false;
        screenClosed = true;
    }

    public virtual void Home()
    {
        Singleton<TopMenuController>.Instance.OnClickHome();
    }

    public virtual void OnFocus()
    {
        // The top menu always prevent tweens. Sync its state with the current screen if it from some overlay.
        if (!PreventTweens) {
            if (IntroTween != null) {
                IntroTween.PlayWithCallback (OnFocusCallback);
            } else {
                OnFocusCallback ();
            }
        } else if (flagFromOverlay) {
            RestoreTweenState ();
        }

        if (Singleton<TopMenuTitleBarController>.HasInstance == true)
        {
            Singleton<TopMenuTitleBarController>.Instance.ShowTitleBar(m_PrefabShortName, OnTitleBarShown);
        }
    }

    public virtual void FocusTweens()
    {
        if (!PreventTweens) {
            // The intro only replays for screens that hide their focus roots on losing focus;
            // other screens go straight to OnFocusCallback.
            if (hideOnFocusLost && IntroTween != null) {
                IntroTween.PlayWithCallback (OnFocusCallback);
            } else {
                OnFocusCallback ();
            }
        }
    }

    protected void OnFocusCallback()
    {
        if (hideOnFocusLost)
        {
            SetFocusRootState(true);
        }

        // PostTween here pairs with the intro played before this callback; with no intro tween, it
        // is skipped.
        if (IntroTween != null)
        {
            PostTween();
        }
    }

    /// <summary>
    /// Applies one active state to hideFocusRoot and to each non-null entry of hideFocusRootArray.
    /// </summary>
    protected void SetFocusRootState(bool _tf)
    {
        if ( hideFocusRoot != null )
        {
            hideFocusRoot.SetActive( _tf );
        }

        foreach ( GameObject go in hideFocusRootArray )
        {
            if ( go != null )
            {
                go.SetActive( _tf );
            }
        }
    }

    public virtual void OnLosingFocus(EventDelegate.Callback callback = null)
    {
        // The outro is skipped when PreventTweens is set, but the callback still runs immediately.
        if (OutroTween != null && TweenAutomatically && !PreventTweens) {
            OutroTween.PlayWithCallback (callback);
        } else {
            if (callback != null) {
                callback ();
            };
        }
    }

    //UIScreenを閉じた時、消えるのではなく裏に隠れるもののHide処理
    public virtual void OnLostFocus()
    {
        // Screens with PreventTweens set, such as one kept under an overlay, keep their focus
        // roots active.
        if (!PreventTweens)
        {
            OnLostFocusCallback();
        }
    }

    protected void OnLostFocusCallback()
    {
        if (hideOnFocusLost)
        {
            SetFocusRootState(false);
        }
    }

    /// <summary>
    /// Unlike OnFocusCallback and OnLostFocusCallback, these two toggle the focus roots regardless
    /// of hideOnFocusLost.
    /// </summary>
    public virtual void OnShowByOtherScreen()
    {
        SetFocusRootState(true);
    }
    public virtual void OnHideByOtherScreen()
    {
        SetFocusRootState(false);
    }

    public void SetOverlayPop()
    {
        // This will keep the current screen visible while an overlay is pushed
        flagFromOverlay = true;
        // The current PreventTweens value is saved so that RestoreTweenState, run from OnFocus,
        // can put it back.
        previousState = PreventTweens;
        PreventTweens = true;
    }

    protected void RestoreTweenState()
    {
        flagFromOverlay = false;
        PreventTweens = previousState;
        previousState = false;
    }

    public virtual void ManagedUpdate()
    {
    }

    public virtual void SetupFromCallback(ScreenInfo info)
    {
    }

    public virtual bool CustomClose()
    {
        return false;
    }

    public class ScreenInfo
    {
        /// <summary>
        /// Names of entries that screens pass to each other; each equals its own name.
        /// </summary>
        public static class Key
        {
            public const string panel_mode = "panel_mode";
            public const string fromGBModal = "fromGBModal";
            public const string contract_data = "contract_data";
            public const string offer_data = "offer_data";
            public const string onclick = "onclick";
            public const string onclick_param = "onclick_param";
            public const string grabbag = "grabbag";
            public const string grabbag_mode = "grabbag_mode";
            public const string grabbag_progress_description = "grabbag_progress_description";
            public const string grabbag_reward_available = "grabbag_reward_available";
            public const string custom_desc_bottom = "custom_desc_bottom";
        }

        /// <summary>
        /// Entries are keyed by the Key constants or any other string; values are stored as object
        /// and cast back on read.
        /// </summary>
        private Dictionary<string, object> dict;
        public ScreenInfo()
        {
            dict = new Dictionary<string, object>();
        }

        public ScreenInfo(int capacity)
        {
            dict = new Dictionary<string, object>(capacity);
        }

        public ScreenInfo(Dictionary<string, object> d)
        {
            dict = new Dictionary<string, object>(d);	// Obsolete: 遅くなるので、新規ScreenInfoで欲しいscreen引数は新しく作ってAddすべき。ScreenInfoのAddとReplaceの動作についても確認してほしい
        }

        public void Add(string key, object obj)
        {
            // Add throws on an existing key and Replace throws on a missing one, so callers must
            // know which case they are in; KeyExists lets them check.
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, obj);
            }
            else
            {
                throw new Exception("ScreenInfo already contains an entry with the key: " + key);
            }
        }

        public void Replace(string key, object obj)
        {
            if (dict.ContainsKey(key))
            {
                dict[key] = obj;
            }
            else
            {
                throw new Exception("ScreenInfo does not contain an entry with the key: " + key);
            }
        }

        public bool KeyExists(string key)
        {
            return dict.ContainsKey(key);
        }

        public T TryGet<T>(string key)
        {
            return Get<T>(key, false);
        }

        public T Get<T>(string key)
        {
            return Get<T>(key, true);
        }

        /// <summary>
        /// The cast happens even through TryGet: a stored int 5 read with TryGet&lt;long&gt; throws
        /// an InvalidCastException, while a missing key gives default(T), such as 0 or null.
        /// </summary>
        private T Get<T>(string key, bool assert)
        {
            if (dict.ContainsKey(key))
            {
                return (T)dict[key];
            }
            else if (assert)
            {
                throw new Exception("ScreenInfo does not contain an entry for key: " + key);
            }

            return default(T);
        }

        public void PrintContent()
        {
            foreach (KeyValuePair<string, object> pair in dict)
            {
                if (pair.Value is string)
                {
                }
                // IEnumerable の場合はリストで回したいので
                else if (pair.Value is System.Collections.IEnumerable)
                {
                    System.Collections.IEnumerable data = pair.Value as System.Collections.IEnumerable;
                    foreach (object obj in data)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unity stores enum fields by number, so these explicit values must stay fixed for saved
    /// settings to keep their meaning.
    /// </summary>
    [Serializable]
    public enum UIHudSetting
    {
        DefaultHUD = 0,		//The normal menu look.
        CollapsedHUD = 1,	//Hides the background.  The hud top bar and bottom bar remain visible.
        HiddenHUD = 2,		//Hides the hud top bar and bottom bar.
        NoHUD = 3,			//Hides the hud.  Also hides the BG since HUD nav controls aren't part of the UI screen.
        IsHUD = 4,			//Same as hide.  Placeholder for how things eventually work.
        NoEffect = 5,		//Keeps the previous setting.
    }

    /// <summary>
    /// Members take 0 to 3 in order, so inserting one before the end shifts the stored number of
    /// every later group.
    /// </summary>
    [Serializable]
    public enum UISortingGroup
    {
        DefaultGroup,
        AlwaysTopGroup,
        PriorityGroup,
        HudGroup,
    }
}
