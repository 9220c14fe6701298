/*
 * Runs the chat screen on the UI stack, borrowing its intro and outro tweens and focus root from
 * BottomMenuController. A push reads optional screen info that says whether closing should hide
 * the bottom menu and which tab to open, and makes sure the bottom menu is shown. mIsClosing links
 * CloseScreen to PopRoutine so PopRoutine skips the outro tween once CloseScreen has run.
 */
using System.Collections;
using System.Collections.Generic;
using Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class ChatStackController : UIScreen
{
    public const string prefabName = "frontEnd_chat";

    /// <summary>
    /// Screen info keys that PushRoutine reads.
    /// </summary>
    public const string infoHideBottomOnClose = "hideBottomOnClose";
    public const string infoTab = "tab";

    bool mIsClosing = false;
    bool mIsHideBottomOnClose = false;
    BottomMenuController.ChatTab mTab;
    
    public override void Setup()
    {
        IntroTween = Singleton<BottomMenuController>.Instance.ChatMenuShowTween;
        OutroTween = Singleton<BottomMenuController>.Instance.ChatMenuHideTween;
        hideFocusRoot = Singleton<BottomMenuController>.Instance.ChatMenuRoot;
    }
    
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Reset on every push so a reused screen plays its outro again when popped.
        mIsClosing = false;
        
        // Process args
        if (info != null)
        {
            mIsHideBottomOnClose = info.TryGet<bool>(infoHideBottomOnClose);

            if (info.KeyExists(infoTab))
            {
                mTab = info.Get<BottomMenuController.ChatTab>(infoTab);
                // The switch runs as a coroutine because the chat controller may not exist or be
                // active yet.
                StartCoroutine(DoTabSwitch());
            }
        }

        if (Singleton<BottomMenuController>.Instance.CheckMenuStatus() == BottomMenuController.BottomMenuStatus.Hide)
        {
            Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
        }

        yield return null;
    }

	public override IEnumerator PopRoutine()
	{
        // Skips the tween when CloseScreen already ran or when no outro tween is set.
        if (!mIsClosing && OutroTween)
        {
            OutroTween.Play();
        }

        yield return null;
    }

	public override void CloseScreen()
    {
        if (Singleton<BottomMenuController>.Instance.CheckMenuStatus() == BottomMenuController.BottomMenuStatus.Show)
        {
            // Hides the bottom menu when requested on push, when this is the last screen or the main menu is not active.
            if (mIsHideBottomOnClose
                || UIManager.Instance.ScreenCount <= 1
                || Singleton<BottomMenuController>.Instance.ActivatedMenu != MenuType.Main)
                Singleton<BottomMenuController>.Instance.HideBottomMenuButtons();
        }

        // Set before base.CloseScreen so any PopRoutine that follows skips the outro tween.
        mIsClosing = true;
        base.CloseScreen();
    }

    /// <summary>
    /// Waits one frame at a time until the chat controller exists and is active, then switches to
    /// Global or Alliance; other tabs get no switch call.
    /// </summary>
    IEnumerator DoTabSwitch()
    {
        while (!WLUIChatController.Instance)
        {
            yield return null;
        }

        while (!WLUIChatController.Instance.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        // force switch chat tab since for first time open the tab will be closed
        // then switch back to previous tab
        WLUIChatController.Instance.ForceStopSwitchTab();
        WLUIChatController.Instance.SetForceSwitchTab(WLUIChatController.Instance.curTab == mTab);

        if (mTab == BottomMenuController.ChatTab.Global)
        {
            WLUIChatController.Instance.SwitchTabToGlobal();
        }
        else if (mTab == BottomMenuController.ChatTab.Alliance)
        {
            WLUIChatController.Instance.SwitchTabToAlliance();
        }
    }
}
