/// <summary>
/// Ties the main menu into the UIManager screen stack. Setup borrows the first show and hide tweens
/// and the root object from the MenuBaseScript on the MainMenuController. PushRoutine subscribes
/// OnScreenPopped to UIManager and PopRoutine unsubscribes it. OnFocus refreshes the main menu, the
/// notices and the bottom and top menus each time this screen regains focus, and Back opens a quit
/// prompt.
/// </summary>
public class MainMenuStackRoot : UIScreen
{
	public MainMenuStackRoot()
	{
	}

	public static bool isTop {
		// True only while UIManager's top screen is an instance of this class.
		get { return MisaFen.Singleton<UIManager>.Instance.TopScreen() is MainMenuStackRoot; }
	}

	public override void Setup()
	{
		// Only index 0 of each tween array is used; a null or empty array leaves IntroTween or
		// OutroTween unchanged.
		var menuBaseScript = MisaFen.Singleton<MainMenuController>.Instance.gameObject.GetComponent<MenuBaseScript>();
		if (menuBaseScript != null)
		{
			if(menuBaseScript.ShowTweens != null && menuBaseScript.ShowTweens.Length>0)
			{
				IntroTween = menuBaseScript.ShowTweens[0];
			}
			if(menuBaseScript.HideTweens != null && menuBaseScript.HideTweens.Length >0)
			{
				OutroTween = menuBaseScript.HideTweens[0];
			}
			hideFocusRoot = menuBaseScript.RootGameObject;
		}
	}
	public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		MisaFen.Singleton<UIManager>.Instance.onScreenPopped += OnScreenPopped;
		yield return null;
	}

	public override void PostPush()
	{
		base.PostPush();
		MisaFen.Singleton<MainMenuController>.Instance.UpdateBoosted();
	}

	public override System.Collections.IEnumerator PopRoutine()
	{
		// Removing a handler that is not subscribed does nothing, so this unsubscribe and the one
		// in OnDestroy can both run without error.
		MisaFen.Singleton<UIManager>.Instance.onScreenPopped -= OnScreenPopped;
		yield return null;
	}

	private void OnDestroy()
	{
		if(MisaFen.Singleton<UIManager>.HasInstance)
		{
			MisaFen.Singleton<UIManager>.Instance.onScreenPopped -= OnScreenPopped;
		}
	}

	public override void OnFocus()
	{
		base.OnFocus();
		MisaFen.Singleton<MainMenuController>.Instance.MenuShowFunc();
		MisaFen.Singleton<MainMenuController>.Instance.OnEndDragAndRefresh();
		MisaFen.Singleton<GameNoticeManager>.Instance.RefreshQue();
		MisaFen.Singleton<MainMenuController>.Instance.UpdateBoosted();
		MisaFen.Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
		MisaFen.Singleton<BottomMenuController>.Instance.ActivatedMenu = MenuType.Main;
		// ActivatedMenu was just set to Main, but the main MenuBaseScript is shown only when
		// GetCurrentMenu also reports Main and the menu is not already active, so its show tweens
		// are not replayed.
		if (MisaFen.Singleton<BottomMenuController>.Instance.GetCurrentMenu() == MenuType.Main)
		{
			var menuBaseScript = MisaFen.Singleton<MainMenuController>.Instance.gameObject.GetComponent<MenuBaseScript>();
			if (menuBaseScript != null && !menuBaseScript.IsActive)
			{
				menuBaseScript.ShowMenuWithLayerDepth(0);
			}
		}
		MisaFen.Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.Main);
	}

	public override void OnLostFocus()
	{
		MisaFen.Singleton<MainMenuController>.Instance.StopScrollCoroutine();
		base.OnLostFocus();
	}

	public override void CloseScreen()
	{

	}

	private static SimplePopupController.PopupButtonCallback quitCallback;

	public override void Back()
	{
		SimplePopupController popupController = MisaFen.Singleton<SimplePopupController>.Instance;
		string title = MisaFen.LORNETIALocalization.Get("!!QUIT_GAME_TITLE");
		string message = MisaFen.LORNETIALocalization.Get("!!QUIT_GAME_MESSAGE");


		// The Application.Quit delegate is created once and kept in the static field, so every
		// Back reuses it, passed as the first button callback with null as the second.
		if (quitCallback == null)
			quitCallback = new SimplePopupController.PopupButtonCallback(UnityEngine.Application.Quit);

		popupController.ShowPrompt(title, message, quitCallback, null, SimplePopupController.PopupPriority.Normal);
	}

	private void OnScreenPopped(UIScreen screen)
	{
		if (screen is StackBaseController)
		{
			MisaFen.Singleton<BottomMenuController>.Instance.RevertCurrentFocusedToMain();
		}
	}
}
