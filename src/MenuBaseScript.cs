/*
 * Drives one menu panel within a menu tree that BottomMenuController coordinates. It finds the
 * panel's root object, plays its show and hide tween arrays and sends MenuInitializeFunc,
 * MenuShowFunc and MenuHideFunc through SendMessage. Sub-menus and tab menus are registered by
 * MenuType through BottomMenuController.GetMenuBase. Showing recurses one level per depth into the
 * sub-menu matching CurrentMenu, while hiding recurses into every registered sub-menu and tab
 * menu. mActive records the logical shown state alongside the root's activeInHierarchy.
 */
using System.Text.RegularExpressions;

public class MenuBaseScript : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private MenuType Type;

	[UnityEngine.SerializeField]
	private bool mForceHideBottomMenu;

	/// <summary>
	/// Selects which registered sub-menu the depth-based show methods recurse into; the first
	/// successful AddSubMenu sets it.
	/// </summary>
	private MenuType CurrentMenu = MenuType.Main;

	[UnityEngine.SerializeField]
	public UnityEngine.GameObject mRootAssigned;

	/// <summary>
	/// Logical shown state: set by the show methods and by Start for Main, cleared by Hide and
	/// HideWithCallback before any tween runs.
	/// </summary>
	private bool mActive;

	private UnityEngine.GameObject mRoot;

	public MenuType MenuType
	{
		get
		{
			return this.Type;
		}
	}

	public bool ForceHideBottomMenu
	{
		get
		{
			return this.mForceHideBottomMenu;
		}
	}

	public bool IsTabMenu
	{
		get
		{
			return this.mTab;
		}
	}

	/// <summary>
	/// Resolves the root lazily, then is true only when the root exists, is active in the hierarchy
	/// and mActive is set; a root still visible while its hide tween plays reads false once Hide
	/// has run.
	/// </summary>
	public bool IsActive
	{
		get
		{
			if (this.mRoot == null)
			{
				if (this.mRootAssigned != null)
				{
					this.mRoot = this.mRootAssigned;
				}
				else
				{
					this.GetRootGameObject();
				}
			}
			if(this.mRoot == null)
			{
				return false;
			}
			if(this.mRoot.activeInHierarchy && !this.mActive)
			{
				return false;
			}
			return this.mRoot.activeInHierarchy;
		}
	}

	public bool AutoHide
	{
		get
		{
			return this.mAutoHideWhenParentHide;
		}
		set
		{
			this.mAutoHideWhenParentHide = value;
		}
	}

	private int mShowInheritedCount = -1;

	public int InheritedCount
	{
		get
		{
			return this.mShowInheritedCount;
		}
		set
		{
			this.mShowInheritedCount = value;
		}
	}

	/// <summary>
	/// When true, Hide and HideWithCallback send MenuHideFunc, play hide tweens and disable the
	/// raycaster even if the root is missing or already inactive.
	/// </summary>
	private bool mAlwaysPlayShowTween;

	public bool AlwaysPlayShowTween
	{
		get
		{
			return this.mAlwaysPlayShowTween;
		}
		set
		{
			this.mAlwaysPlayShowTween = value;
		}
	}

	public void SetRootGameObject(UnityEngine.GameObject _go)
	{
		this.mRoot = _go;
	}

	public MenuType MenuParent
	{
		get
		{
			return this.ParentType;
		}
		set
		{
			this.ParentType = value;
		}
	}

	public UnityEngine.GameObject RootGameObject
	{
		get
		{
			if (this.mRoot != null)
			{
				return this.mRoot;
			}
			if (this.mRootAssigned != null)
			{
				this.mRoot = this.mRootAssigned;
			}
			if (this.mRoot == null)
			{
				this.GetRootGameObject();
			}
			return this.mRoot;
		}
	}

	public MenuType GetCurrentTabMenu
	{
		get
		{
			return this.CurrentTabMenu;
		}
	}

	private bool mNeedInitialize = true;

	private bool mAutoHideWhenParentHide = true;

	public UITweenController[] HideTweens;

	public UITweenController[] ShowTweens;

	private bool mTab;

	private System.Collections.Generic.List<MenuBaseScript> mSubMenues;

	private System.Collections.Generic.List<MenuBaseScript> mTabMenues;

	private MenuType ParentType;

	private MenuType CurrentTabMenu;

	public bool isShowing
	{
		get
		{
			if (this.ShowTweens != null)
			{
				int i = 0;
				while (i < this.ShowTweens.Length)
				{
					if (this.ShowTweens[i].AnyTweenPlaying())
					{
						return true;
					}
					i++;
				}
			}
			return false;
		}
	}

	private void Start()
	{
		// Back-button handling is wired only for types outside this list and only when both tween
		// arrays are non-empty: finishing the first show tween registers OnBackButton with
		// BackButtonManager, and finishing the first hide tween removes it.
		if(MenuType != MenuType.Main &&
			MenuType != MenuType.Home &&
			MenuType != MenuType.Alliance_Chat_InBottomMenu &&
			MenuType != MenuType.More &&
			MenuType != MenuType.Roster_SS &&
			MenuType != MenuType.Mailbox &&
			MenuType != MenuType.PVECylinderMap &&
			ShowTweens != null && ShowTweens.Length > 0 && HideTweens != null && HideTweens.Length > 0)
		{
			ShowTweens[0].OnFinished.Add(new EventDelegate(delegate()
			{
				MisaFen.Singleton<BackButtonManager>.Instance.AddBackCall(OnBackButton);
			}));

			HideTweens[0].OnFinished.Add(new EventDelegate(delegate()
			{
				MisaFen.Singleton<BackButtonManager>.Instance.RemoveBackCall(OnBackButton);
			}));
		}

		if(MenuType == MenuType.Main)
		{
			this.mActive = true;
		}
	}

	/// <summary>
	/// Only direct children are searched, and the first whose name ends with "_Root" wins, e.g.
	/// "Shop_Root" matches but "Shop_RootPanel" does not; failing that, this GameObject is used if
	/// its own name ends that way, otherwise mRoot stays null.
	/// </summary>
	private void GetRootGameObject()
	{
		if (this.mRootAssigned != null)
		{
			this.mRoot = this.mRootAssigned;
			return;
		}
		for (int i = 0; i < base.gameObject.transform.childCount; i++)
		{
			UnityEngine.Transform child = base.gameObject.transform.GetChild(i);
			if (child != null)
			{
				UnityEngine.GameObject childObject = child.gameObject;
				if (Regex.IsMatch(childObject.name, "_Root$"))
				{
					this.mRoot = childObject;
					break;
				}
			}
		}
		if (this.mRoot == null && Regex.IsMatch(this.gameObject.name, "_Root$"))
		{
			this.mRoot = this.gameObject;
		}
	}

	/// <summary>
	/// Returns false when BottomMenuController has no menu for _type or it is already registered;
	/// otherwise sets the child's AutoHide, which decides whether its Hide plays HideTweens, and
	/// its MenuParent, then adds it.
	/// </summary>
	public bool AddSubMenu(MenuType _type, bool _auto_hide = true)
	{
		MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if (menuBase == null)
		{
			return false;
		}
		if (this.mSubMenues == null)
		{
			this.mSubMenues = new System.Collections.Generic.List<MenuBaseScript>();
		}
		if (this.mSubMenues.Contains(menuBase))
		{
			return false;
		}
		// Checked before the Add, so only the first registered sub-menu becomes CurrentMenu and
		// later ones leave it unchanged.
		if (this.mSubMenues.Count < 1)
		{
			this.CurrentMenu = _type;
		}
		menuBase.AutoHide = _auto_hide;
		menuBase.MenuParent = this.Type;
		this.mSubMenues.Add(menuBase);
		if (this.CurrentMenu == MenuType.None)
		{
			this.CurrentMenu = menuBase.Type;
		}
		return true;
	}

	public bool RemoveSubMenu(MenuType _type)
	{
		MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if (menuBase == null)
		{
			return false;
		}
		if (this.mSubMenues.Contains(menuBase))
		{
			this.mSubMenues.Remove(menuBase);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks the child as a tab through mTab; CurrentTabMenu changes only when _set_as_default_tab
	/// is true, and a set value makes depth-0 shows of this menu open that tab.
	/// </summary>
	public bool AddTabMenu(MenuType _type, bool _set_as_default_tab = false)
	{
		MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if (menuBase == null)
		{
			return false;
		}
		if (this.mTabMenues == null)
		{
			this.mTabMenues = new System.Collections.Generic.List<MenuBaseScript>();
		}
		if (this.mTabMenues.Contains(menuBase))
		{
			return false;
		}
		menuBase.MenuParent = this.Type;
		menuBase.mTab = true;
		this.mTabMenues.Add(menuBase);
		if (_set_as_default_tab)
		{
			this.CurrentTabMenu = menuBase.Type;
		}
		return true;
	}

	public bool RemoveTabMenu(MenuType _type)
	{
		MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(_type);
		if (menuBase == null)
		{
			return false;
		}
		if (this.mTabMenues.Contains(menuBase))
		{
			menuBase.mTab = false;
			this.mTabMenues.Remove(menuBase);
			return true;
		}
		return false;
	}

	public void ShowMenuWithLayerDepth(int _depth = 0)
	{
		EnableRaycaster(true);
		this.mActive = true;
		if (this.mRoot == null)
		{
			this.GetRootGameObject();
		}
		if (this.mNeedInitialize)
		{
			base.gameObject.SendMessage("MenuInitializeFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			this.mNeedInitialize = false;
		}
		bool rootVisible = false;
		if (this.mRoot != null && this.mRoot.activeInHierarchy)
		{
			rootVisible = true;
		}
		// Show tweens and MenuShowFunc are skipped when the root is already active in the
		// hierarchy or _depth is negative, so showing a visible menu again does not replay its
		// tweens; MenuShowFunc reaches this GameObject and its direct children only.
		if (_depth >= 0 && !rootVisible)
		{
			if (this.ShowTweens != null)
			{
				UITweenController[] showTweens = this.ShowTweens;
				for (int i = 0; i < showTweens.Length; i++)
				{
					UITweenController tween = showTweens[i];
					if (tween != null)
					{
						tween.Play();
					}
				}
				if (this.ShowTweens.Length > 0)
				{
					MisaFen.Singleton<BottomMenuController>.Instance.AddMenuToActiveMenuList(this);
				}
			}
			base.gameObject.SendMessage("MenuShowFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			foreach (UnityEngine.Transform child in base.gameObject.transform)
			{
				child.gameObject.SendMessage("MenuShowFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			}
		}
		// Recursion follows only the sub-menu whose Type equals CurrentMenu: depth 2 on A shows A,
		// then A's current sub-menu B with depth 1, then B's current sub-menu C with depth 0, the
		// level that records history.
		if (_depth > 0 && this.mSubMenues != null)
		{
			foreach (MenuBaseScript subMenu in this.mSubMenues)
			{
				if(subMenu != null && subMenu.Type == CurrentMenu)
				{
					subMenu.ShowMenuWithLayerDepth(_depth - 1);
				}
			}
		}
		// Only the bottom level records history; when a current tab is set and resolvable, that
		// tab is shown and recorded in place of this menu.
		if (_depth == 0)
		{
			bool recordThisMenu = true;
			if (this.mTabMenues != null && this.CurrentTabMenu != MenuType.None)
			{
				MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(this.CurrentTabMenu);
				if (menuBase != null)
				{
					menuBase.ShowTabMenu();
					MisaFen.Singleton<BottomMenuController>.Instance.SetMenuHistory(menuBase, false);
					recordThisMenu = false;
				}
			}
			if (recordThisMenu)
			{
				MisaFen.Singleton<BottomMenuController>.Instance.SetMenuHistory(this, false);
			}
			if (this.ForceHideBottomMenu)
			{
				MisaFen.Singleton<BottomMenuController>.Instance.HideMenuIfShowing();
			}
		}
	}

	/// <summary>
	/// Enum.Parse is case-sensitive and throws for null, empty or unknown names, and any exception
	/// makes this return without recording; a numeric string parses even when it names no member.
	/// </summary>
	public void SetMenuHistory(string _type)
	{
		MenuType type = MenuType.None;
		try
		{
			type = (MenuType)System.Enum.Parse(typeof(MenuType), _type);
		}
		catch
		{
			return;
		}
		MisaFen.Singleton<BottomMenuController>.Instance.SetMenuHistory(type, false);
	}

	/// <summary>
	/// Returns at once if already active; otherwise hides every other active tab of the parent
	/// before showing this one at depth 0.
	/// </summary>
	public void ShowTabMenu()
	{
		if (this.IsActive)
		{
			return;
		}
		this.EnableRaycaster(true);
		MenuBaseScript menuBase = MisaFen.Singleton<BottomMenuController>.Instance.GetMenuBase(this.MenuParent);
		if (menuBase != null && menuBase.mTabMenues != null)
		{
			foreach (MenuBaseScript tabMenu in menuBase.mTabMenues)
			{
				if (this.MenuType != tabMenu.MenuType && tabMenu.IsActive)
				{
					tabMenu.Hide();
				}
			}
			if (menuBase.CurrentTabMenu != MenuType.None)
			{
				menuBase.CurrentTabMenu = this.MenuType;
			}
		}
		this.ShowMenuWithLayerDepth(0);
	}

	/// <summary>
	/// Plays the show tweens without touching mActive, the raycaster, SendMessage calls or menu
	/// history; ForceHide does the same with HideTweens.
	/// </summary>
	public void ForceShow()
	{
		if (this.ShowTweens != null)
		{
			UITweenController[] showTweens = this.ShowTweens;
			for (int i = 0; i < showTweens.Length; i++)
			{
				UITweenController tween = showTweens[i];
				if (tween != null)
				{
					tween.Play();
				}
			}
		}
	}

	public void ForceHide()
	{
		if (this.HideTweens != null)
		{
			UITweenController[] hideTweens = this.HideTweens;
			for (int i = 0; i < hideTweens.Length; i++)
			{
				UITweenController tween = hideTweens[i];
				if (tween != null)
				{
					tween.Play();
				}
			}
		}
	}

	/// <summary>
	/// Unlike ShowMenuWithLayerDepth, it neither enables the raycaster nor checks root visibility,
	/// so tweens replay on a visible menu; MenuShowFunc reaches only this GameObject, and depth 0
	/// always records this menu, ignoring tabs.
	/// </summary>
	public void ShowMenuWithLayerDepthForceTween(int _depth = 0)
	{
		this.mActive = true;
		if (this.mRoot == null)
		{
			this.GetRootGameObject();
		}
		if (this.mNeedInitialize)
		{
			base.gameObject.SendMessage("MenuInitializeFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			this.mNeedInitialize = false;
		}
		if (Type == MenuType.Main && _depth == 0)
		{
			MisaFen.Singleton<BottomMenuController>.Instance.ShowBottomMenuButtons();
		}
		if (_depth >= 0)
		{
			if (this.ShowTweens != null)
			{
				UITweenController[] showTweens = this.ShowTweens;
				for (int i = 0; i < showTweens.Length; i++)
				{
					UITweenController tween = showTweens[i];
					if (tween != null)
					{
						tween.Play();
					}
				}
			}
			base.gameObject.SendMessage("MenuShowFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		if (_depth > 0 && this.mSubMenues != null)
		{
			foreach (MenuBaseScript subMenu in this.mSubMenues)
			{
				if (subMenu != null && subMenu.Type == CurrentMenu)
				{
					subMenu.ShowMenuWithLayerDepthForceTween(_depth - 1);
				}
			}
		}
		if (_depth == 0)
		{
			MisaFen.Singleton<BottomMenuController>.Instance.SetMenuHistory(this, false);
			if (this.ForceHideBottomMenu)
			{
				MisaFen.Singleton<BottomMenuController>.Instance.HideMenuIfShowing();
			}
		}
	}

	public void HideChildren()
	{
		if (this.mSubMenues != null)
		{
			foreach (MenuBaseScript subMenu in this.mSubMenues)
			{
				if (subMenu != null)
				{
					subMenu.Hide();
				}
			}
		}
		if (this.mTabMenues != null)
		{
			foreach (MenuBaseScript tabMenu in this.mTabMenues)
			{
				if (tabMenu != null)
				{
					tabMenu.Hide();
				}
			}
		}
	}

	public void Hide()
	{
		this.mActive = false;
		if (this.mRoot == null)
		{
			this.GetRootGameObject();
		}
		// Hide effects run only when the root exists and is active in the hierarchy, unless
		// AlwaysPlayShowTween forces them.
		bool playHideEffects = true;
		if (this.mRoot == null)
		{
			playHideEffects = false;
		}
		else
		{
			if (!this.mRoot.activeInHierarchy)
			{
				playHideEffects = false;
			}
		}
		if (this.AlwaysPlayShowTween)
		{
			playHideEffects = true;
		}
		if (playHideEffects)
		{
			base.gameObject.SendMessage("MenuHideFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			if (this.mAutoHideWhenParentHide && this.HideTweens != null)
			{
				UITweenController[] hideTweens = this.HideTweens;
				for (int i = 0; i < hideTweens.Length; i++)
				{
					UITweenController tween = hideTweens[i];
					if (tween != null)
					{
						tween.Play();
					}
				}
			}
			this.EnableRaycaster(false);
		}
		// Children are hidden whatever playHideEffects is, so hiding an already invisible parent
		// still hides every registered sub-menu and tab menu.
		if (this.mSubMenues != null)
		{
			foreach (MenuBaseScript subMenu in this.mSubMenues)
			{
				if (subMenu != null)
				{
					subMenu.Hide();
				}
			}
		}
		if (this.mTabMenues != null)
		{
			foreach (MenuBaseScript tabMenu in this.mTabMenues)
			{
				if (tabMenu != null)
				{
					tabMenu.Hide();
				}
			}
		}
	}

	/// <summary>
	/// Follows Hide, but the callback goes to the tween only when exactly one HideTweens entry
	/// exists and hide effects run; otherwise it is invoked directly after the children are hidden,
	/// e.g. with two hide tweens none play here and the callback runs at the end.
	/// </summary>
	public void HideWithCallback(EventDelegate.Callback callback)
	{
		bool flag_deligator_with_tween = false;
		this.mActive = false;
		if (this.mRoot == null)
			this.GetRootGameObject();

		bool playHideEffects = true;
		if (this.mRoot == null)
		{
			playHideEffects = false;
		}
		else
		{
			if (!this.mRoot.activeInHierarchy)
			{
				playHideEffects = false;
			}
		}
		if (this.AlwaysPlayShowTween)
			playHideEffects = true;

		if (playHideEffects)
		{
			base.gameObject.SendMessage("MenuHideFunc", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			if (this.mAutoHideWhenParentHide && this.HideTweens != null)
			{
				if(this.HideTweens.Length == 1)
				{
					this.HideTweens[0].PlayWithCallback(callback, true);
					flag_deligator_with_tween = true;
				}
			}
			this.EnableRaycaster(false);
		}

		if (this.mSubMenues != null)
		{
			foreach (MenuBaseScript subMenu in this.mSubMenues)
			{
				if (subMenu != null)
				{
					subMenu.Hide();
				}
			}
		}
		if (this.mTabMenues != null)
		{
			foreach (MenuBaseScript tabMenu in this.mTabMenues)
			{
				if (tabMenu != null)
				{
					tabMenu.Hide();
				}
			}
		}
		if(!flag_deligator_with_tween)
		{
			if (callback != null)
				callback();
		}
	}

	public void ShowSingleMenuAndHideCurrentMenu(string _type)
	{
		MisaFen.Singleton<BottomMenuController>.Instance.ShowSingleMenu(_type, true, false);
	}

	/// <summary>
	/// Same call as ShowSingleMenuAndHideCurrentMenu except the second argument is false, after
	/// which this menu's raycaster is enabled again.
	/// </summary>
	public void ShowSingleMenuOverlapOnExistingMenu(string _type)
	{
		MisaFen.Singleton<BottomMenuController>.Instance.ShowSingleMenu(_type, false, false);
		this.EnableRaycaster(true);
	}

	/// <summary>
	/// Does nothing when this GameObject has no GraphicRaycaster.
	/// </summary>
	public void EnableRaycaster(bool show)
	{
		UnityEngine.UI.GraphicRaycaster raycaster = base.GetComponent<UnityEngine.UI.GraphicRaycaster>();
		if (raycaster != null)
		{
			raycaster.enabled = show;
		}
	}

	public void BackToAboveLayerMenu()
	{
		MisaFen.Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
	}

	public void BackToPreviousMenu()
	{
		MisaFen.Singleton<BottomMenuController>.Instance.BackToPreviousMenu();
	}

	/// <summary>
	/// Registered with BackButtonManager from Start; when onBackButtonOverride is set, it replaces
	/// the default BackToAboveLayerMenu.
	/// </summary>
	private void OnBackButton()
	{
		if(onBackButtonOverride != null)
		{
			onBackButtonOverride();
		}
		else
		{
			MisaFen.Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
		}
	}

	public void ShowSingleTabMenu(string _type)
	{
		MisaFen.Singleton<BottomMenuController>.Instance.ShowTabMenu(_type);
	}

	public void ShowIndependentMenu(string _type)
	{
		MisaFen.Singleton<BottomMenuController>.Instance.ShowIndependentMenu(_type);
	}

	/// <summary>
	/// Neither tween array nor its entries are checked for null here.
	/// </summary>
	public bool CheckMenuTweenActivity()
	{
		UITweenController[] tweens = this.ShowTweens;
		for (int i = 0; i < tweens.Length; i++)
		{
			if (tweens[i].AnyTweenPlaying())
			{
				return true;
			}
		}
		tweens = this.HideTweens;
		for (int i = 0; i < tweens.Length; i++)
		{
			if (tweens[i].AnyTweenPlaying())
			{
				return true;
			}
		}
		return false;
	}

	public void OnClickButton(string _type)
	{
		MisaFen.Singleton<BottomMenuController>.Instance.OnClickButton(_type);
	}

	public System.Action onBackButtonOverride;
}
