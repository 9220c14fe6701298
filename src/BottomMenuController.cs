/*
 * Drives the game's bottom navigation bar and the menus it opens. Scene menus are collected in
 * Awake into a table indexed by menu type, and each menu change goes through
 * OnClickButtonScreenInfo into the DoMenuChange coroutine and then HandleButtonNavigation, which
 * either shows an in-scene menu or pushes a prefab screen through UIManager. mChangeMenuRout,
 * mMenuLocked and InputLock together gate new requests, and Update releases mMenuLocked once no
 * tracked menu is still tweening in. Unlock state is rebuilt from player rank data once loading
 * finishes, and badge counts arrive through StackCountManager subscriptions made in Start. A
 * history of focused-menu chains and a stack of overlap menus drive the two back-navigation
 * methods.
 */
using LORNETIA;
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most public entry points return early while mChangeMenuRout is non-null, mMenuLocked is true or
/// InputLock is locked. A caller that is refused gets false or nothing and must try again later.
/// </summary>
public class BottomMenuController : Singleton<BottomMenuController>
{
	public enum BottomMenuStatus
	{
		Show,
		Hide,
		HideAll,
		/// <summary>
		/// ShowExpanded is declared equal to Show, so both names hold 0, and any switch or
		/// comparison treats them as the same status.
		/// </summary>
		ShowExpanded = Show,
		/// <summary>
		/// START has no initializer and follows ShowExpanded (0), so it takes 1, the same value as
		/// Hide; passing START to SetMenuStatus plays the hide tween.
		/// </summary>
		START
	}

	public enum ChatTab
	{
		Global,
		Alliance,
		None
	}

	/// <summary>
	/// The values (FactionXP 0, Inventory 1) are used as indexes into nodeMapExperienceTargetRoot,
	/// showMapExperienceTweens and hideMapExperienceTweens, so those serialized arrays need this
	/// order and at least two entries.
	/// </summary>
	public enum MapExperienceType
	{
		FactionXP,
		Inventory
	}

	/// <summary>
	/// Maps a menu type to the prefab ID that HandleButtonNavigation pushes through UIManager when
	/// that menu has no in-scene script, or is the Store.
	/// </summary>
	[Serializable]
	public struct MenuTypePrefabs
	{
		public MenuType menuType;

		public string prefabID;
	}

	/// <summary>
	/// Inspector pairs that InitStackSpawnerDict copies into stackSpawnerDict. Each menuType may
	/// appear only once, because Dictionary.Add throws on a duplicate key.
	/// </summary>
	[Serializable]
	private struct MenuTypeToStackSpawner
	{
		public MenuType menuType;

		public StackBubbleSpawner stackSpawner;
	}

	/// <summary>
	/// SetMenuHistory enforces its cap with a literal 20, so changing this constant alone does not
	/// change the cap.
	/// </summary>
	public const int MENU_HISTORY_RECORD_MAX = 20;

	/// <summary>
	/// Bottom bar visibility. After Awake only ShowBottomMenuButtons and HideBottomMenuButtons
	/// write it, so tweens played through SetMenuStatus leave it unchanged.
	/// </summary>
	private BottomMenuStatus mStatus;

	/// <summary>
	/// Set by HandleButtonNavigation for any in-scene non-Store menu, and by MenuForceOpen for
	/// top-layer menus only.
	/// </summary>
	private MenuType CurrentTopMenu = MenuType.Main;

	public UITweenController HideTween;

	public UITweenController ShowTween;

	public UITweenController HideAllTween;

	private float lastHelpNotificationCountUpdate = -1f;

	public UITweenController ChatMenuShowTween;

	public UITweenController ChatMenuHideTween;

	public GameObject ChatMenuRoot;

	public GameObject helpNotificationCountBadge;

	public LORNETIATextMeshProUGUI helpNotificationCountBadgeLabel;

	public const string INITIALIZE_FUNC_NAME = "MenuInitializeFunc";

	public const string SHOW_FUNC_NAME = "MenuShowFunc";

	public const string HIDE_FUNC_NAME = "MenuHideFunc";

	/// <summary>
	/// Menu scripts indexed by (int)MenuType in a fixed array of 100 slots filled in Awake. A slot
	/// with no script stays null, so most lookups null-check the result.
	/// </summary>
	private MenuBaseScript[] mMenus;

	/// <summary>
	/// Built in Awake by AddTopLayerMenu, which also adds null when a menu is absent from the
	/// scene; every loop over it skips nulls.
	/// </summary>
	private List<MenuBaseScript> TopLayerMenues;

	/// <summary>
	/// Newest entry at index 0. Each entry is a root-first chain of menu types, and Awake seeds the
	/// list with a single-element chain for Main.
	/// </summary>
	private List<MenuType[]> MenuHistory;

	/// <summary>
	/// Incremented whenever SetMenuHistory records a non-empty chain; BackToPreviousMenu compares a
	/// snapshot of it to see whether a new entry was recorded meanwhile.
	/// </summary>
	private int MenuHistoryID;

	/// <summary>
	/// Becomes the last element of each non-empty chain that SetMenuHistory records, and is reset
	/// to Main by RevertCurrentFocusedToMain.
	/// </summary>
	private MenuType CurrentForcusedMenu = MenuType.Main;

	/// <summary>
	/// On each UpdateMenuUnlockStatus pass these five start locked, and only a rank-reward row
	/// naming one of them, at or below the player's level, unlocks it again.
	/// </summary>
	private MenuType[] mLockedMenus = new MenuType[5]
	{
		MenuType.Alliance,
		MenuType.PVPHub,
		MenuType.News,
		MenuType.PVECircuitSelect_Missions,
		MenuType.FightCard
	};

	public ColorBlock ColButtonNormal;

	public ColorBlock ColButtonSelected;

	public LORNETIATextMeshProUGUI ChatStack;

	/// <summary>
	/// Stack of menus opened by ShowIndependentMenu, topmost last. GetCurrentMenu reports its top,
	/// and both back methods pop it before anything else.
	/// </summary>
	private List<MenuType> OverlapMenus = new List<MenuType>();

	public bool OverrideCurrentFocusedMenuForTopIcon;

	[SerializeField]
	private MenuTypeToStackSpawner[] stackSpawners;

	/// <summary>
	/// Built once in Awake from stackSpawners; GetStackIndexFromMenuType returns null for menu
	/// types it lacks, so those badge updates are skipped.
	/// </summary>
	private Dictionary<MenuType, StackBubbleSpawner> stackSpawnerDict;

	[SerializeField]
	private GameObject ButtonStackVfxPrefab;

	[SerializeField]
	private StackBubbleSpawner factionFeudStackSpawner;

	private bool mMenuLocked;

	/// <summary>
	/// One flag per mMenus slot. UpdateMenuUnlockStatus creates it lazily, so it stays null until
	/// player data, loading and the session are all ready.
	/// </summary>
	private bool[] mMenuUnlocked;

	/// <summary>
	/// Per-slot unlock label copied from a rank-reward row's ID; an empty string means the menu has
	/// no rank requirement.
	/// </summary>
	private string[] mMenuUnlockLevel;

	/// <summary>
	/// Handle of the running DoMenuChange. While it is non-null, OnClickButtonScreenInfo refuses
	/// every click; each exit of DoMenuChange and OnDisable clear it.
	/// </summary>
	private Coroutine mChangeMenuRout;

	[Header("Earned Items Presentation on Map")]
	[SerializeField]
	private GameObject FactionXP_prefab;

	[SerializeField]
	private GameObject FactionXP_RootNode;

	[SerializeField]
	private GameObject[] nodeMapExperienceTargetRoot;

	[SerializeField]
	private UITweenController[] showMapExperienceTweens;

	[SerializeField]
	private UITweenController[] hideMapExperienceTweens;

	[Header("UI Stack System References")]
	public MenuTypePrefabs[] DynamicPrefabs;

	private Coroutine mAllianceHelpRout;

	[Header("Global Chat")]
	public LORNETIATextMeshProUGUI MiniChatText;

	[SerializeField]
	private ChatScrollerController chatScrollerController;

	[SerializeField]
	private GameObject Spinner_Root;

	/// <summary>
	/// Cached counts: the battle badge combines the PVE and PVP values, and the refresh methods
	/// replay these cached values.
	/// </summary>
	private int lastKnownLTEcount;

	private int lastKnownPVEcount;

	private int lastKnownPVPcount;

	/// <summary>
	/// Target of BackToHomeMenu and of the fallbacks in BackToAboveLayerMenu; BackToPreviousMenu
	/// also starts from it before reading history.
	/// </summary>
	private MenuType mHOME_MENU = MenuType.Main;

	public MenuType ActivatedMenu = MenuType.Main;

	/// <summary>
	/// Menus registered by AddMenuToActiveMenuList. CheckActivatedMenuActivity keeps mMenuLocked
	/// true while any of them remain.
	/// </summary>
	private List<MenuBaseScript> mActivatedMenus = new List<MenuBaseScript>();

	private bool app_quit;

	private bool mInitialized;

	public bool SelectActivated;

	public MenuType temp_menu_type;

	/// <summary>
	/// Written by DoMenuChange along with temp_menu_type just before HandleButtonNavigation reads
	/// both, so HandleButtonNavigation depends on that call order.
	/// </summary>
	private bool usingStackFlag;

	/// <summary>
	/// Countdown in seconds. It starts at 0, so the first Update refreshes the loot count at once
	/// and then every 60 seconds.
	/// </summary>
	private float timeTillUpdateLootStackCount;

	/// <summary>
	/// Entry shown in the mini chat, kept so UpdateMiniChatOnBlockChange can redraw it when its
	/// sender is blocked or unblocked.
	/// </summary>
	private ChatEntryInfo miniChatEntry;

	/// <summary>
	/// When true, ShowBottomMenuButtons and the parameterless ShowChatMenu do nothing;
	/// LockExpandButton sets it.
	/// </summary>
	public bool isExpandLocked { get; private set; }

	/// <summary>
	/// Returns the most recently opened overlap menu if there is one, otherwise the focused menu
	/// from history.
	/// </summary>
	public MenuType GetCurrentMenu()
	{
		if (OverlapMenus.Count > 0)
		{
			return OverlapMenus[OverlapMenus.Count - 1];
		}
		return CurrentForcusedMenu;
	}

	public MenuType GetCurrentTopMenu()
	{
		return CurrentTopMenu;
	}

	public bool MenuLocked => mMenuLocked;

	public bool IsMenuChanging => mChangeMenuRout != null;

	/// <summary>
	/// A flag once set to true is cached and stays true until UpdateMenuUnlockStatus runs again
	/// after RefreshMenuUnlockStatus.
	/// </summary>
	public bool IsMenuUnlocked(MenuType type)
	{
		if (mMenuUnlocked == null)
		{
			UpdateMenuUnlockStatus();
		}
		int menuIndex = (int)type;
		if (mMenuUnlocked[menuIndex])
		{
			return true;
		}
		// An empty label means no rank requirement, so the menu is marked unlocked and cached.
		if (string.IsNullOrEmpty(mMenuUnlockLevel[menuIndex]))
		{
			mMenuUnlocked[menuIndex] = true;
			return true;
		}
		// Rank gate: with label "12", a rank of 15 unlocks and caches the flag, while a rank of 10
		// returns false and is checked again on the next call.
		int requiredRank = int.MaxValue;
		int.TryParse(mMenuUnlockLevel[menuIndex], out requiredRank);
		if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetPlayerRank() >= requiredRank)
		{
			mMenuUnlocked[menuIndex] = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the raw label from mMenuUnlockLevel, or "---" when the menu type lies beyond the
	/// array.
	/// </summary>
	public string GetMenuUnlockLevel(MenuType type)
	{
		if (mMenuUnlockLevel.Length <= (int)type)
		{
			return "---";
		}
		return mMenuUnlockLevel[(int)type];
	}

	/// <summary>
	/// Builds the menu table, the history seed and the top-layer list. Start and the navigation
	/// methods read these without further setup.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		int menuIndex = 0;
		isExpandLocked = false;
		List<MenuBaseScript> menus = new List<MenuBaseScript>();
		// Collects every active MenuBaseScript in the scene, then adds their children, including
		// inactive ones, so nested menus that are disabled also get a slot.
		MenuBaseScript[] foundMenus = UnityEngine.Object.FindObjectsOfType<MenuBaseScript>();
		for (int i = 0; i < foundMenus.Length; i++)
		{
			// The Contains checks keep each script once, even when it is found both by the scene
			// search and as a child of another menu.
			if (!menus.Contains(foundMenus[i]))
			{
				menus.Add(foundMenus[i]);
			}
			MenuBaseScript[] componentsInChildren = foundMenus[i].gameObject.GetComponentsInChildren<MenuBaseScript>(includeInactive: true);
			for (int j = 0; j < componentsInChildren.Length; j++)
			{
				if (!menus.Contains(componentsInChildren[j]))
				{
					menus.Add(componentsInChildren[j]);
				}
			}
		}
		mMenus = new MenuBaseScript[100];
		foreach (MenuBaseScript item in menus)
		{
			// When two scripts share a MenuType, the one later in list order takes the slot.
			if (mMenus[(int)item.MenuType] != null)
			{
				string warning = $"You are overwriting existing menu. May be there is double somewhere.\n\tmenu name [{item.MenuType}]\tobject name[{item.gameObject.name}]\tother object name[{mMenus[(int)item.MenuType].gameObject.name}]";
			}
			mMenus[(int)item.MenuType] = item;
			// Only Main and Home keep their raycasters; the others are switched on by
			// HandleButtonNavigation when they become the target.
			if (item != null && item.MenuType != MenuType.Main && item.MenuType != MenuType.Home)
			{
				item.EnableRaycaster(show: false);
			}
		}
		MenuHistory = new List<MenuType[]>();
		// Seeds the history so BackToPreviousMenu always has a base entry and never reads an empty
		// list.
		MenuHistory.Insert(0, new MenuType[1]
		{
			MenuType.Main
		});
		TopLayerMenues = new List<MenuBaseScript>();
		// Registration order sets the order in which HandleButtonNavigation and MenuForceOpen hide
		// the top-layer menus; each gets InheritedCount 0 as its show depth.
		AddTopLayerMenu(MenuType.FightModal);
		AddTopLayerMenu(MenuType.Main);
		AddTopLayerMenu(MenuType.Roster);
		AddTopLayerMenu(MenuType.Store);
		AddTopLayerMenu(MenuType.Gacha);
		AddTopLayerMenu(MenuType.Alliance);
		AddTopLayerMenu(MenuType.More);
		AddTopLayerMenu(MenuType.Mailbox);
		menuIndex = 18;
		// The chat submenus are registered only when slot 18 holds a script; the calls on slot 65
		// run under that same condition.
		if (mMenus[menuIndex] != null)
		{
			mMenus[menuIndex].AddSubMenu(MenuType.Alliance_Chat_InBottomMenu, true);
			menuIndex = 65;
			mMenus[menuIndex].AddSubMenu(MenuType.Alliance_Chat_World_InBottomMenu, true);
			mMenus[menuIndex].AddSubMenu(MenuType.Alliance_Chat_Alliance_InBottomMenu, true);
			mMenus[menuIndex].AddSubMenu(MenuType.Alliance_Chat_Private_InBottomMenu, true);
			mMenus[menuIndex].AddSubMenu(MenuType.Alliance_Chat_Room_InBottomMenu, true);
		}
		mStatus = BottomMenuStatus.Show;
		MiniChatText.text = string.Empty;
		OverlapMenus.Clear();
		// Must run before any badge update arrives, because UpdateStackCount reads
		// stackSpawnerDict without a null check.
		InitStackSpawnerDict();
	}

	/// <summary>
	/// Each subscription here has a matching unsubscribe in OnDestroy with the same type or flag
	/// mask. A change on one side needs the same change on the other.
	/// </summary>
	private void Start()
	{
		chatScrollerController.OnLoadStatusChanged += SetLoadingSpinnerActive;
		// The two flags are OR-ed into one mask, so either a chat count or a help count change
		// updates the Alliance badge.
		Singleton<StackCountManager>.Instance.SubscribeToChanged((int)(StackCountType.Stack_AllianceChat | StackCountType.Stack_AllianceHelp), OnAllianceStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.stack_GlobalChat, OnGlobalChatStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_Roster, OnRosterStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_Loot, OnLootStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_PVP, OnPVPStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_StoreOffer, OnStoreOfferStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_Battle, OnBattleStackCountChanged);
		Singleton<StackCountManager>.Instance.SubscribeToChanged((int)(StackCountType.Stack_Invasion | StackCountType.Stack_LTPVE), OnEventsStackCountChanged);
		if (Singleton<UIManager>.HasInstance)
		{
			Singleton<UIManager>.Instance.onScreenPostUpdate += OnScreenPostUpdateProcess;
		}
		if (Singleton<UIManager>.Instance.DevSkin_Active)
		{
			// The roster handler ignores its argument and re-reads Stack_Roster, so it can also
			// serve as the new-skin callback.
			Singleton<NewSkinsStackManager>.Instance.SubscribeToNewSkinCountChanged(OnRosterStackCountChanged);
		}
		Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessagesClear += OnGlobalChatClear;
		Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageAdd += OnGlobalChatAdd;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser += UpdateMiniChatOnBlockChange;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser += UpdateMiniChatOnBlockChange;
		if (Singleton<UIManager>.Instance.FactionWars_r14_Active)
		{
			Singleton<FactionFeudManager>.Instance.OnFactionFeudUnifiedUpdate += OnFactionFeudUpdate;
			// Called once directly so the feud badge shows the current state without waiting for
			// the first manager update.
			OnFactionFeudUpdate();
		}
		LinkedList<ChatEntryInfo> chatEntries = Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).chatEntries;
		// Seeds the mini chat with the newest stored global message; later messages arrive through
		// OnGlobalChatAdd.
		if (chatEntries.Count > 0)
		{
			SetMiniChat(Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).chatEntries.Last.Value);
		}
	}

	private void OnEnable()
	{
		// OnDisable nulls this handle, so each enable starts a fresh help-count loop.
		if (mAllianceHelpRout == null)
		{
			mAllianceHelpRout = StartCoroutine(UpdateAllianceHelpRemaining());
		}
		Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.Main);
	}

	/// <summary>
	/// Each group of unsubscribes checks HasInstance first, so it is skipped when that singleton no
	/// longer exists.
	/// </summary>
	protected override void OnDestroy()
	{
		chatScrollerController.OnLoadStatusChanged -= SetLoadingSpinnerActive;
		if (Singleton<StackCountManager>.HasInstance)
		{
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged((int)(StackCountType.Stack_AllianceChat | StackCountType.Stack_AllianceHelp), OnAllianceStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.stack_GlobalChat, OnGlobalChatStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_Roster, OnRosterStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_Loot, OnLootStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_PVP, OnPVPStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_StoreOffer, OnStoreOfferStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_Battle, OnBattleStackCountChanged);
			Singleton<StackCountManager>.Instance.UnsubscribeFromChanged((int)(StackCountType.Stack_Invasion | StackCountType.Stack_LTPVE), OnEventsStackCountChanged);
			if (Singleton<UIManager>.Instance.DevSkin_Active)
			{
				Singleton<NewSkinsStackManager>.Instance.UnsubscribeFromNewSkinCountChanged(OnRosterStackCountChanged);
			}
		}
		if (Singleton<PlayerInfoScript>.HasInstance && Singleton<PlayerInfoScript>.Instance.SaveData != null && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData != null)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser -= UpdateMiniChatOnBlockChange;
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser -= UpdateMiniChatOnBlockChange;
		}
		if (Singleton<ChatChannelManager>.HasInstance)
		{
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessagesClear -= OnGlobalChatClear;
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL).OnMessageAdd -= OnGlobalChatAdd;
		}
		if (Singleton<UIManager>.HasInstance)
		{
			Singleton<UIManager>.Instance.onScreenPostUpdate -= OnScreenPostUpdateProcess;
			if (Singleton<UIManager>.Instance.FactionWars_r14_Active && Singleton<FactionFeudManager>.HasInstance)
			{
				Singleton<FactionFeudManager>.Instance.OnFactionFeudUnifiedUpdate -= OnFactionFeudUpdate;
			}
		}
		base.OnDestroy();
	}

	private void InitStackSpawnerDict()
	{
		// Copies the serialized pairs into a dictionary for lookup by menu type.
		stackSpawnerDict = new Dictionary<MenuType, StackBubbleSpawner>();
		MenuTypeToStackSpawner[] spawners = stackSpawners;
		for (int i = 0; i < spawners.Length; i++)
		{
			MenuTypeToStackSpawner menuTypeToStackSpawner = spawners[i];
			stackSpawnerDict.Add(menuTypeToStackSpawner.menuType, menuTypeToStackSpawner.stackSpawner);
		}
	}

	private void OnAllianceStackCountChanged(int count)
	{
		UpdateStackCount(MenuType.Alliance, count);
	}

	private void OnGlobalChatStackCountChanged(int count)
	{
		// The label is shown on every change, including a count of 0, which is written as "0".
		if ((bool)ChatStack)
		{
			ChatStack.gameObject.SetActive(value: true);
			ChatStack.text = count.ToString();
		}
	}

	private void OnRosterStackCountChanged(int count)
	{
		// The argument is ignored so that both Stack_Roster and new-skin callbacks show the same
		// stored roster count.
		UpdateStackCount(MenuType.Roster, Singleton<StackCountManager>.Instance.Get(StackCountType.Stack_Roster));
	}

	private void OnBattleStackCountChanged(int count)
	{
		UpdateBattleStackCount(count);
	}

	private void OnLootStackCountChanged(int count)
	{
		UpdateStackCount(MenuType.Gacha, count);
	}

	private void OnPVPStackCountChanged(int count)
	{
		// Passes -1 for PVE so only the PVP value is replaced; see UpdateBattleStackCount.
		UpdateBattleStackCount(-1, count);
	}

	private void OnEventsStackCountChanged(int count)
	{
		// The exact count is cached for RefreshLTEEventStackCount, but the badge gets only 0 or
		// -1, so the number itself is never shown.
		Singleton<PVEStackCountManager>.Instance.UpdateKnownLTELeagues();
		lastKnownLTEcount = count;
		UpdateStackCount(MenuType.PVECircuitSelect_Missions, (count <= 0) ? 0 : (-1));
	}

	private void OnStoreOfferStackCountChanged(int count)
	{
		// Only active when DevTargetOffer_Active is set; a positive count is sent as -1 and a zero
		// or negative count is sent unchanged.
		if (Singleton<UIManager>.Instance.DevTargetOffer_Active)
		{
			if (count > 0)
			{
				UpdateStackCount(MenuType.Store, -1);
			}
			else
			{
				UpdateStackCount(MenuType.Store, count);
			}
		}
	}

	/// <summary>
	/// -1 means keep the cached value. Example: cached PVE 0 and PVP 0, then
	/// OnPVPStackCountChanged(3) stores PVP 3, the sum is 3, so FightModal gets -1. A later PVE
	/// count of 0 keeps PVP 3, and the badge still gets -1.
	/// </summary>
	private void UpdateBattleStackCount(int PVEcount = -1, int PVPcount = -1)
	{
		if (PVEcount != -1)
		{
			lastKnownPVEcount = PVEcount;
		}
		if (PVPcount != -1)
		{
			lastKnownPVPcount = PVPcount;
		}
		UpdateStackCount(MenuType.FightModal, (lastKnownPVEcount + lastKnownPVPcount <= 0) ? 0 : (-1));
	}

	public void RefreshBattleStackCount()
	{
		// Replays the cached counts so the "!" rule in UpdateStackCount is checked again against
		// the current unseen state.
		UpdateBattleStackCount(lastKnownPVEcount, lastKnownPVPcount);
	}

	public void RefreshLTEEventStackCount()
	{
		OnEventsStackCountChanged(lastKnownLTEcount);
	}

	/// <summary>
	/// Menu types with no registered spawner are ignored. FightModal and PVECircuitSelect_Missions
	/// show "!" instead of a number only when the count is 0 and their PVEStackCountManager content
	/// is unseen.
	/// </summary>
	public void UpdateStackCount(MenuType menuType, int newCount)
	{
		StackBubbleSpawner spawner = GetStackIndexFromMenuType(menuType);
		if (spawner != null)
		{
			if (menuType == MenuType.FightModal)
			{
				if (Singleton<PVEStackCountManager>.Instance.IsMainCampaignUnseen() && newCount == 0)
				{
					spawner.SetCountString("!");
				}
				else
				{
					spawner.SetCount(newCount);
				}
			}
			else if (menuType == MenuType.PVECircuitSelect_Missions)
			{
				if (Singleton<PVEStackCountManager>.Instance.IsLTEEventUnseen() && newCount == 0)
				{
					spawner.SetCountString("!");
				}
				else
				{
					spawner.SetCount(newCount);
				}
			}
			else
			{
				spawner.SetCount(newCount);
			}
		}
	}

	/// <summary>
	/// The start notice is shown once per feud ID: after ShowFeudStartNotification records it,
	/// later updates leave the badge at "0" unless OnClickAllianceMenu clears it first.
	/// </summary>
	private void OnFactionFeudUpdate()
	{
		bool show = false;
		if (Singleton<FactionFeudManager>.Instance != null && Singleton<FactionFeudManager>.Instance.curFactionFeud != null && !Singleton<FactionFeudManager>.Instance.HasSeenStartNotification(Singleton<FactionFeudManager>.Instance.curFactionFeud.ID))
		{
			Singleton<FactionFeudManager>.Instance.ShowFeudStartNotification(Singleton<FactionFeudManager>.Instance.curFactionFeud.ID);
			show = true;
		}
		DisplayFactionFeudNotification(show);
	}

	private void DisplayFactionFeudNotification(bool show)
	{
		// The feud badge gets either "!" or the literal "0".
		factionFeudStackSpawner.SetCountString((!show) ? "0" : "!");
	}

	private void OnApplicationQuit()
	{
		app_quit = true;
	}

	private void OnDisable()
	{
		// Clears both handles so OnEnable restarts the help loop and OnClickButtonScreenInfo is
		// not blocked by a stale handle after the object is re-enabled.
		mAllianceHelpRout = null;
		mChangeMenuRout = null;
	}

	public void RefreshMenuUnlockStatus()
	{
		// Only clears the flag; the next Update call to UpdateMenuUnlockStatus rebuilds both
		// arrays.
		mInitialized = false;
	}

	/// <summary>
	/// Called every frame from Update, so the early returns make it a no-op until all dependencies
	/// are ready, and again after it has run once.
	/// </summary>
	private void UpdateMenuUnlockStatus()
	{
		if (mInitialized)
		{
			return;
		}
		if (!Singleton<PlayerInfoScript>.Instance.IsInitialized)
		{
			return;
		}
		if (!LoadingManager.IsDoneLoading())
		{
			return;
		}
		if (!Singleton<SessionManager>.Instance.IsReady())
		{
			return;
		}
		if (mMenuUnlocked == null)
		{
			mMenuUnlocked = new bool[mMenus.Length];
		}
		// Every slot starts unlocked with no label; only mLockedMenus are then relocked, so a menu
		// named in rank data but not in that list stays open and only records its label.
		for (int i = 0; i < mMenuUnlocked.Length; i++)
		{
			mMenuUnlocked[i] = true;
		}
		if (mMenuUnlockLevel == null)
		{
			mMenuUnlockLevel = new string[mMenus.Length];
		}
		for (int j = 0; j < mMenuUnlockLevel.Length; j++)
		{
			mMenuUnlockLevel[j] = string.Empty;
		}
		foreach (MenuType menuType in mLockedMenus)
		{
			mMenuUnlocked[(int)menuType] = false;
		}
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RefreshRankXpData();
		int mCurrentLevel = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
		// Row k is reached at level k + 1. Example: with mCurrentLevel 5, rows 0 to 4 unlock their
		// menus, while row 5 only stores its ID as the label shown by HandleOnClickLockedMenu.
		for (int k = 0; k < DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetDataCount(); k++)
		{
			PlayerRankRewardsData data = DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetData(k);
			if (data == null)
			{
				continue;
			}
			string unlock = data.Unlock;
			if (string.IsNullOrEmpty(unlock))
			{
				continue;
			}
			MenuType menuType2 = MenuType.None;
			// Rows whose Unlock text is not a MenuType name make Enum.Parse throw and are skipped.
			try
			{
				menuType2 = (MenuType)Enum.Parse(typeof(MenuType), unlock);
			}
			catch
			{
				continue;
			}
			// Rows naming Main never change its flag or label.
			if (menuType2 != MenuType.Main)
			{
				if (k + 1 <= mCurrentLevel)
				{
					mMenuUnlocked[(int)menuType2] = true;
				}
				mMenuUnlockLevel[(int)menuType2] = data.ID;
			}
		}
		mInitialized = true;
	}

	public BottomMenuStatus CheckMenuStatus()
	{
		return mStatus;
	}

	/// <summary>
	/// An unknown name resolves to Main through GetMenuTypeFromString. The menu counts as ready
	/// when none of its show tweens is playing; null tweens are skipped.
	/// </summary>
	public bool IsMenuReady(string _menu)
	{
		MenuBaseScript menuBaseScript = mMenus[(int)GetMenuTypeFromString(_menu)];
		foreach (UITweenController uITweenController in menuBaseScript.ShowTweens)
		{
			if (!(uITweenController == null) && uITweenController.AnyTweenPlaying())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only Show (and its alias ShowExpanded) and Hide (and START, which shares its value) play a
	/// tween; HideAll does nothing. The callback and sound flag apply only when onFinished is
	/// given.
	/// </summary>
	public void SetMenuStatus(BottomMenuStatus _status, EventDelegate.Callback onFinished = null, bool _play_sound = true)
	{
		switch (_status)
		{
		case BottomMenuStatus.Show:
			if (onFinished == null)
			{
				ShowTween.Play();
			}
			else
			{
				ShowTween.PlayWithCallback(onFinished, _play_sound);
			}
			break;
		case BottomMenuStatus.Hide:
			if (onFinished == null)
			{
				HideTween.Play();
			}
			else
			{
				HideTween.PlayWithCallback(onFinished, _play_sound);
			}
			break;
		}
	}

	/// <summary>
	/// Main always reports false. Otherwise any playing show or hide tween on the focused menu
	/// counts as active.
	/// </summary>
	public bool IsAnimationActiveForCurrentFocusedMenu()
	{
		if (CurrentForcusedMenu == MenuType.Main)
		{
			return false;
		}
		MenuBaseScript menuBaseScript = mMenus[(int)CurrentForcusedMenu];
		if (menuBaseScript == null)
		{
			return false;
		}
		foreach (UITweenController uITweenController in menuBaseScript.ShowTweens)
		{
			if (uITweenController.AnyTweenPlaying())
			{
				return true;
			}
		}
		foreach (UITweenController uITweenController in menuBaseScript.HideTweens)
		{
			if (uITweenController.AnyTweenPlaying())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The list receives the slot even when it is null, so the top-layer list keeps registration
	/// order and loops must skip nulls.
	/// </summary>
	private void AddTopLayerMenu(MenuType _menu, int _inherited_count = 0)
	{
		TopLayerMenues.Add(mMenus[(int)_menu]);
		if (mMenus[(int)_menu] != null)
		{
			mMenus[(int)_menu].InheritedCount = _inherited_count;
		}
	}

	/// <summary>
	/// Enum.Parse throws on names it does not know, and those fall back to Main, so a misspelled
	/// name opens or checks Main.
	/// </summary>
	private MenuType GetMenuTypeFromString(string _str)
	{
		MenuType result = MenuType.Main;
		try
		{
			result = (MenuType)Enum.Parse(typeof(MenuType), _str);
			return result;
		}
		catch
		{
			return result;
		}
	}

	/// <summary>
	/// Each menu is registered once; while any registered menu remains, Update keeps mMenuLocked
	/// true.
	/// </summary>
	public void AddMenuToActiveMenuList(MenuBaseScript _mb)
	{
		if (!mActivatedMenus.Contains(_mb))
		{
			mActivatedMenus.Add(_mb);
		}
	}

	private void CheckActivatedMenuActivity()
	{
		// With nothing tracked, the lock set by the last show call is released on the next Update.
		if (mActivatedMenus.Count <= 0)
		{
			mMenuLocked = false;
			return;
		}
		List<MenuBaseScript> finishedMenus = new List<MenuBaseScript>();
		foreach (MenuBaseScript activatedMenu in mActivatedMenus)
		{
			foreach (UITweenController uITweenController in activatedMenu.ShowTweens)
			{
				// A menu is marked finished as soon as any one of its show tweens is idle. It can
				// be added more than once, and the extra Remove calls then find nothing.
				if (!uITweenController.AnyTweenPlaying())
				{
					finishedMenus.Add(activatedMenu);
				}
			}
		}
		foreach (MenuBaseScript item in finishedMenus)
		{
			mActivatedMenus.Remove(item);
		}
		if (mActivatedMenus.Count <= 0)
		{
			mMenuLocked = false;
		}
		else
		{
			mMenuLocked = true;
		}
	}

	/// <summary>
	/// Menus without a script slot record nothing.
	/// </summary>
	public void SetMenuHistory(MenuType _menu, bool _force_set = false)
	{
		MenuBaseScript menuBaseScript = mMenus[(int)_menu];
		if (menuBaseScript != null)
		{
			SetMenuHistory(menuBaseScript, _force_set);
		}
	}

	public void SetMenuHistory(MenuBaseScript _menu, bool _force_set = false)
	{
		// The oldest entry at the end is dropped before the new one goes in at index 0, so the
		// list never exceeds 20 entries.
		if (MenuHistory.Count >= 20)
		{
			MenuHistory.RemoveAt(MenuHistory.Count - 1);
		}
		List<MenuType> chain = new List<MenuType>();
		MenuBaseScript menuBaseScript = _menu;
		// Walks up through MenuParent, inserting at the front so the chain runs root first.
		// Inactive menus are left out unless _force_set is true. The walk ends at the first parent
		// slot that holds no script.
		while (menuBaseScript != null)
		{
			if (menuBaseScript.IsActive || _force_set)
			{
				chain.Insert(0, menuBaseScript.MenuType);
			}
			menuBaseScript = mMenus[(int)menuBaseScript.MenuParent];
		}
		// An empty chain is still stored, but it leaves CurrentForcusedMenu and MenuHistoryID
		// unchanged.
		MenuHistory.Insert(0, chain.ToArray());
		if (chain.Count > 0)
		{
			// Example: menu A is active and its parent B is active, and B's parent slot is empty,
			// so the chain is [B, A] and A becomes the focused menu.
			CurrentForcusedMenu = chain[chain.Count - 1];
			MenuHistoryID++;
		}
	}

	public int GetHistoryCount()
	{
		return MenuHistory.Count;
	}

	public MenuType[] GetMenuHistory(int _trace_count)
	{
		// Index 0 is the newest chain; any index at or past the count returns null.
		if (_trace_count >= MenuHistory.Count)
		{
			return null;
		}
		return MenuHistory[_trace_count];
	}

	public MenuBaseScript GetMenuBase(MenuType _type)
	{
		int index = (int)_type;
		// Checks only the upper bound, so an out-of-range enum value returns null instead of
		// throwing.
		if (index < mMenus.Length)
		{
			return mMenus[index];
		}
		return null;
	}

	public bool IsTopLayerMenu(MenuType _mtype)
	{
		MenuBaseScript menuBaseScript = mMenus[(int)_mtype];
		if (menuBaseScript != null && TopLayerMenues.Contains(menuBaseScript))
		{
			return true;
		}
		return false;
	}

	public void ShowBottomMenuButtons()
	{
		// The show tween plays only on a change from another status; the status is set to Show
		// either way, unless the expand lock returns first.
		if (isExpandLocked)
		{
			return;
		}
		if (mStatus != BottomMenuStatus.Show)
		{
			ShowTween.Play();
		}
		mStatus = BottomMenuStatus.Show;
	}

	public void HideBottomMenuButtons()
	{
		// Unlike the show method, this plays the hide tween even when the bar is already hidden.
		HideTween.Play();
		mStatus = BottomMenuStatus.Hide;
	}

	public void ShowChatMenu()
	{
		// Refused while UIManager is busy or has queued work, while expansion is locked, or when
		// chat is already the top screen.
		if (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0))
		{
			return;
		}
		if (isExpandLocked)
		{
			return;
		}
		if (Singleton<UIManager>.Instance.TopScreen() is ChatStackController)
		{
			return;
		}
		ShowChatMenu(hideBottomOnClose: false, ChatTab.Global);
	}

	public void ShowChatMenu(bool hideBottomOnClose, ChatTab tab)
	{
		// When the main menu stack is on top, the Main top-layer menu is hidden before the chat
		// screen is pushed; the other top-layer menus are left as they are.
		if (MainMenuStackRoot.isTop && TopLayerMenues != null && TopLayerMenues.Count > 0)
		{
			foreach (MenuBaseScript topLayerMenue in TopLayerMenues)
			{
				if (!(topLayerMenue == null) && topLayerMenue.MenuType == MenuType.Main)
				{
					topLayerMenue.Hide();
				}
			}
		}
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		// The chat screen receives hideBottomOnClose and tab through these keys.
		screenInfo.Add("hideBottomOnClose", hideBottomOnClose);
		screenInfo.Add("tab", tab);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_chat", screenInfo);
	}

	public void HideChatWindow()
	{
		ChatStackController chatStackController = Singleton<UIManager>.Instance.TryGetScreen<ChatStackController>();
		if ((bool)chatStackController)
		{
			chatStackController.CloseScreen();
		}
	}

	/// <summary>
	/// Alliance user data is cleaned up first. An unlocked Alliance menu without a real alliance
	/// name opens No_Alliance instead, and an open RBE event details screen is returned to rather
	/// than opening Alliance.
	/// </summary>
	public void OnClickAllianceMenu()
	{
		if (Singleton<AllianceManager>.HasInstance)
		{
			Singleton<AllianceManager>.Instance.CleanupAllianceUserData();
		}
		if (IsMenuUnlocked(MenuType.Alliance) && !Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			OnClickButton(MenuType.No_Alliance);
			return;
		}
		if (Singleton<UIManager>.Instance.TryGetScreen<RBEEventDetailsController>() != null)
		{
			Singleton<UIManager>.Instance.QueuePopToScreen(typeof(RBEEventDetailsController));
		}
		else if (OnClickButton(MenuType.Alliance) && Singleton<UIManager>.Instance.FactionWars_r14_Active && Singleton<FactionFeudManager>.Instance != null && Singleton<FactionFeudManager>.Instance.curFactionFeud != null && !Singleton<FactionFeudManager>.Instance.HasSeenStartNotification(Singleton<FactionFeudManager>.Instance.curFactionFeud.ID))
		{
			Singleton<FactionFeudManager>.Instance.SeenFeudStartNotification(Singleton<FactionFeudManager>.Instance.curFactionFeud.ID);
			DisplayFactionFeudNotification(show: false);
		}
	}

	public bool OnClickButton(MenuType _type)
	{
		return OnClickButtonScreenInfo(_type.ToString(), null);
	}

	public void OnClickButtonScreenInfo(MenuType _type, UIScreen.ScreenInfo inf, string _screen_name_to_wait = null)
	{
		OnClickButtonScreenInfo(_type.ToString(), inf, _screen_name_to_wait);
	}

	public void HandleOnClickLockedMenu(string _str)
	{
		// Uses the position of the last active touch and lifts it 50 pixels: a touch at (300, 800)
		// shows the notice at (300, 850, 0). With no touch, the notice appears at (0, 50, 0).
		Vector3 position = Vector3.zero;
		Touch[] touches = UnityEngine.Input.touches;
		foreach (Touch touch in touches)
		{
			position = touch.position;
		}
		position.z = 0f;
		position.y += 50f;
		Singleton<SimplePopupController>.Instance.ShowNotice(position, _str);
		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.PlayErrorSound();
	}

	public void HandleOnClickLockedMenu(MenuType _type)
	{
		string unlockLevel = mMenuUnlockLevel[(int)_type];
		// The label from the rank data fills the "!!UNLOCK_AT" format; without a label the generic
		// "!!LOCKED" text is used.
		string notice = LORNETIALocalization.Get("!!LOCKED");
		if (!string.IsNullOrEmpty(unlockLevel))
		{
			notice = string.Format(LORNETIALocalization.Get("!!UNLOCK_AT"), unlockLevel);
		}
		HandleOnClickLockedMenu(notice);
	}

	public bool IsChatMenuActive()
	{
		return Singleton<UIManager>.Instance.TryGetScreen<ChatStackController>() != null;
	}

	/// <summary>
	/// Waits frame by frame until UIManager no longer finds a chat screen, so callers can continue
	/// only after chat has closed.
	/// </summary>
	public IEnumerator HideChatWindowAndWaitToFinish()
	{
		HideChatWindow();
		while (IsChatMenuActive())
		{
			yield return null;
		}
	}

	public void BackToHomeMenu()
	{
		OnClickButton(mHOME_MENU);
	}

	/// <summary>
	/// Every exit path must clear mChangeMenuRout, otherwise OnClickButtonScreenInfo rejects all
	/// later clicks. It starts a frame later, so that DoChangeMenuRout has stored the handle that
	/// the exits clear.
	/// </summary>
	private IEnumerator DoMenuChange(MenuType menu_type, UIScreen.ScreenInfo inf, string _screen_name_to_wait = null)
	{
		yield return null;
		// The gacha preview camera root is switched off when the gacha detail screen is on top and
		// the target is any menu other than Gacha.
		if (menu_type != MenuType.Gacha)
		{
			DisableGachaActorCam(false);
		}
		// Locked menus end here with a notice, before any screen work or shade.
		if (!IsMenuUnlocked(menu_type))
		{
			HandleOnClickLockedMenu(menu_type);
			mChangeMenuRout = null;
			yield break;
		}
		// A wait-for screen name turns on the dark panel, which stays until that screen's intro
		// tween finishes or an early exit hides it.
		bool shade = !string.IsNullOrEmpty(_screen_name_to_wait);
		if (shade)
		{
			Singleton<ICWaitIndicator>.Instance.ShowDarkPanelWithoutInputlock();
		}
		if (IsChatMenuActive())
		{
			yield return StartCoroutine(HideChatWindowAndWaitToFinish());
			// When closing chat has already left the target active, the change stops once chat is
			// closed.
			if (ActivatedMenu == menu_type)
			{
				mChangeMenuRout = null;
				if (shade)
				{
					Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
				}
				yield break;
			}
		}
		// Opening the Store while it is already active does nothing.
		if (menu_type == MenuType.Store && StoreMain.IsStoreMenuActive())
		{
			mChangeMenuRout = null;
			if (shade)
			{
				Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
			}
			yield break;
		}
		if (mMenuUnlocked == null || mMenuUnlocked.Length <= 0)
		{
			UpdateMenuUnlockStatus();
		}
		Singleton<TopMenuController>.Instance.UpdateTopIconSprite(menu_type);
		if (menu_type == MenuType.Main)
		{
			Singleton<TopMenuTitleBarController>.Instance.HideTitleBar(goBackward: true, "frontEnd_main_menu_root");
		}
		// When the main menu stack is not on top, the change must first pop back to it, so the top
		// screen gets to run its menu-change handling before navigation.
		usingStackFlag = !MainMenuStackRoot.isTop;
		temp_menu_type = menu_type;
		if (usingStackFlag)
		{
			UIScreen topScreen = Singleton<UIManager>.Instance.TopScreen();
			if (topScreen != null)
			{
				bool isPlaying = true;
				// Waits for the top screen's callback; the loop also ends if that screen object is
				// destroyed, since a destroyed Unity object compares equal to null.
				topScreen.OnMenuChange(delegate
				{
					isPlaying = false;
				});
				while (isPlaying && topScreen != null)
				{
					yield return null;
				}
			}
		}
		// Relies on usingStackFlag and temp_menu_type written just above.
		HandleButtonNavigation(inf);
		if (shade)
		{
			bool done = false;
			UIScreen waitedScreen = null;
			// Polls every frame, with no time limit, until the named prefab is the top screen. It
			// then waits half a second, and then waits for that screen's intro tween to stop.
			while (!done)
			{
				waitedScreen = Singleton<UIManager>.Instance.TopScreen();
				if (waitedScreen != null && waitedScreen.m_PrefabShortName == _screen_name_to_wait)
				{
					done = true;
				}
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			done = false;
			while (!done)
			{
				if (!waitedScreen.IntroTween.AnyTweenPlaying())
				{
					done = true;
				}
				yield return null;
			}
			Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
		}
		// Cleared only after all waits, so clicks stay blocked for the whole transition.
		mChangeMenuRout = null;
	}

	public void OnClickButton(string _type)
	{
		OnClickButtonScreenInfo(_type, null);
	}

	/// <summary>
	/// Returns true once a change coroutine has started, even if DoMenuChange later rejects a
	/// locked menu. It returns false when a gate is closed or the fight-club warning defers the
	/// change.
	/// </summary>
	public bool OnClickButtonScreenInfo(string _type, UIScreen.ScreenInfo inf, string _screen_name_to_wait = null)
	{
		if (mChangeMenuRout != null)
		{
			return false;
		}
		if (mMenuLocked)
		{
			return false;
		}
		if (InputLock.IsLocked())
		{
			return false;
		}
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		if (mMenuUnlocked == null || mMenuUnlocked.Length <= 0)
		{
			UpdateMenuUnlockStatus();
		}
		// The leave warning is checked only for unlocked targets. If shown, the target and screen
		// info are stored on the fight-club screen, and DoChangeMenuRout is subscribed to its
		// static event to run after the player confirms.
		if (mMenuUnlocked[(int)menuTypeFromString])
		{
			FightClubController fightClubController = Singleton<UIManager>.Instance.TryGetScreen<FightClubController>();
			if (fightClubController != null && !fightClubController.isLeaveAlreadyConfirmed)
			{
				if (fightClubController.CheckAndShowWarning(menuTypeFromString == MenuType.Main))
				{
					fightClubController.postLeaveActionType = menuTypeFromString;
					fightClubController.postLeaveActionScreenInfo = inf;
					FightClubController.onPostLeaveActionWithType += DoChangeMenuRout;
					return false;
				}
			}
		}
		DoChangeMenuRout(menuTypeFromString, inf, _screen_name_to_wait);
		return true;
	}

	public void DoChangeMenuRout(MenuType menu_type, UIScreen.ScreenInfo inf, string _screen_name_to_wait = null)
	{
		// Stores the coroutine handle that every exit path of DoMenuChange clears.
		mChangeMenuRout = StartCoroutine(DoMenuChange(menu_type, inf, _screen_name_to_wait));
	}

	public void DeepLinkToPVPHub()
	{
		Singleton<DeepLinkManager>.Instance.JumpToPvPTournament();
		Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(isStartingFromLLMenu: true);
	}

	/// <summary>
	/// Stays subscribed across pops until the pending top screen is the main stack root, then hides
	/// the indicator and unsubscribes itself.
	/// </summary>
	private void RemoveWaitIndicatorOnPopComplete(UIScreen screen)
	{
		if (Singleton<UIManager>.Instance.PendingTopScreen() is MainMenuStackRoot)
		{
			Singleton<ICWaitIndicator>.Instance.HideWithoutInputlock();
			Singleton<UIManager>.Instance.onScreenPopped -= RemoveWaitIndicatorOnPopComplete;
		}
	}

	private void HandleButtonNavigation(UIScreen.ScreenInfo inf)
	{
		// Pops back to the main menu stack root first; on low-end devices a wait indicator covers
		// the pop until RemoveWaitIndicatorOnPopComplete sees the root pending.
		if (usingStackFlag)
		{
			if (KFFLODManager.IsLowEndDevice())
			{
				Singleton<ICWaitIndicator>.Instance.ShowWithoutInputlock();
				Singleton<UIManager>.Instance.onScreenPopped += RemoveWaitIndicatorOnPopComplete;
			}
			Singleton<UIManager>.Instance.QueuePopToScreen<MainMenuStackRoot>();
		}
		// Lock and ActivatedMenu are set even when the target is already focused; the lock is
		// released in a later Update through CheckActivatedMenuActivity.
		mMenuLocked = true;
		ActivatedMenu = temp_menu_type;
		// Raycasters move from the focused menu to the target, so only the target receives UI
		// input.
		if (CurrentForcusedMenu != temp_menu_type)
		{
			MenuBaseScript oldMenu = GetMenuBase(CurrentForcusedMenu);
			if (oldMenu != null)
			{
				oldMenu.EnableRaycaster(show: false);
			}
			MenuBaseScript newMenu = GetMenuBase(temp_menu_type);
			if (newMenu != null)
			{
				newMenu.EnableRaycaster(show: true);
			}
			MenuBaseScript menuBaseScript = mMenus[(int)temp_menu_type];
			// In-scene menus other than Store are shown in place. Top-layer targets hide every
			// other top-layer menu, hide their own children and show at their InheritedCount
			// depth; others show at the default depth.
			if (menuBaseScript != null && menuBaseScript.MenuType != MenuType.Store)
			{
				if (ChatMenuRoot.activeSelf && ChatMenuHideTween != null)
				{
					ChatMenuHideTween.Play();
				}
				CurrentTopMenu = temp_menu_type;
				if (IsTopLayerMenu(temp_menu_type))
				{
					foreach (MenuBaseScript topLayerMenue in TopLayerMenues)
					{
						if (!(topLayerMenue == null))
						{
							if (topLayerMenue.MenuType == menuBaseScript.MenuType)
							{
								topLayerMenue.HideChildren();
								continue;
							}
							topLayerMenue.Hide();
						}
					}
					menuBaseScript.ShowMenuWithLayerDepth(menuBaseScript.InheritedCount);
				}
				else
				{
					menuBaseScript.ShowMenuWithLayerDepth();
				}
				return;
			}
			// Store, and menus without a script, are opened as pushed screens, so focus drops back
			// to Main when another menu is current.
			if (MisaFen.Singleton<BottomMenuController>.Instance.GetCurrentMenu() != MenuType.Main)
			{
				RevertCurrentFocusedToMain();
			}
			string prefabID = null;
			MenuTypePrefabs[] dynamicPrefabs = DynamicPrefabs;
			// There is no break, so if two entries share a menu type the later one is used.
			for (int i = 0; i < dynamicPrefabs.Length; i++)
			{
				MenuTypePrefabs menuTypePrefabs = dynamicPrefabs[i];
				if (menuTypePrefabs.menuType == temp_menu_type)
				{
					prefabID = menuTypePrefabs.prefabID;
				}
			}
			// A menu type missing from DynamicPrefabs opens nothing, although the lock and
			// ActivatedMenu are already set.
			if (prefabID == null)
			{
				return;
			}
			// Caller-supplied screen info is reused and extended in place; the Store opens on the
			// Offers tab unless the caller set "tab".
			UIScreen.ScreenInfo screenInfo = (inf != null) ? inf : new UIScreen.ScreenInfo();
			if (temp_menu_type == MenuType.Store && !screenInfo.KeyExists("tab"))
			{
				screenInfo.Add("tab", StoreMain.TabType.Offers);
			}
			if (temp_menu_type == MenuType.Roster)
			{
				// An existing roster screen has its requirement filters cleared and is flagged for
				// a full refresh, so it does not keep filters from an earlier requirement-driven
				// opening.
				RosterInventoryController rosterInventoryController = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
				if (rosterInventoryController != null)
				{
					rosterInventoryController.mRequiredSSGroupIDs = null;
					rosterInventoryController.mSSStableRequirements = null;
					rosterInventoryController.FlagForFullRefresh();
				}
			}
			if (temp_menu_type == MenuType.PVECircuitSelect_Missions)
			{
				screenInfo.Add("mode", ModeSelectPVEController.Mode.LTE);
			}
			Singleton<UIManager>.Instance.QueuePush(prefabID, screenInfo);
		}
		else if (usingStackFlag && CurrentForcusedMenu == temp_menu_type)
		{
			MenuBaseScript menuBaseScript = mMenus[(int)temp_menu_type];
		}
	}

	public string GetPrefabID(MenuType _menu)
	{
		// Returns the first matching entry, or null when the type has none.
		MenuTypePrefabs[] dynamicPrefabs = DynamicPrefabs;
		for (int i = 0; i < dynamicPrefabs.Length; i++)
		{
			MenuTypePrefabs menuTypePrefabs = dynamicPrefabs[i];
			if (menuTypePrefabs.menuType == _menu)
			{
				return menuTypePrefabs.prefabID;
			}
		}
		return null;
	}

	public void HandleBackButtonTransition()
	{
		int screenCount = Singleton<UIManager>.Instance.ScreenCount;
	}

	public void HandleBackButtonStack()
	{
		int screenCount = Singleton<UIManager>.Instance.ScreenCount;
		// Pops one UIManager screen and clears the top-icon override flag.
		Singleton<UIManager>.Instance.QueuePop();
		if (OverrideCurrentFocusedMenuForTopIcon)
		{
			OverrideCurrentFocusedMenuForTopIcon = false;
		}
	}

	public void HideMenuIfShowing()
	{
		if (CheckMenuStatus() == BottomMenuStatus.Show)
		{
			HideBottomMenuButtons();
		}
	}

	public void MenuForceOpen(MenuType _type)
	{
		MenuForceOpen(_type.ToString());
	}

	/// <summary>
	/// Skips the lock, input and unlock checks that the other show paths apply, and uses force
	/// tweens. For top-layer menus, every top-layer menu, the target included, is hidden before the
	/// target is shown.
	/// </summary>
	public void MenuForceOpen(string _type)
	{
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		MenuBaseScript menuBaseScript = mMenus[(int)menuTypeFromString];
		if (menuBaseScript != null)
		{
			if (IsTopLayerMenu(menuTypeFromString))
			{
				CurrentTopMenu = menuTypeFromString;
			}
			if (IsTopLayerMenu(menuTypeFromString))
			{
				foreach (MenuBaseScript topLayerMenue in TopLayerMenues)
				{
					if (!(topLayerMenue == null))
					{
						topLayerMenue.Hide();
					}
				}
				menuBaseScript.ShowMenuWithLayerDepthForceTween(menuBaseScript.InheritedCount);
			}
			else
			{
				menuBaseScript.ShowMenuWithLayerDepthForceTween();
			}
		}
	}

	public void ShowSingleMenuAndHideCurrentMenu(string _type)
	{
		ShowSingleMenu(_type, _hide_current_menu: true);
	}

	public void ShowSingleMenuAndHideCurrentMenu(MenuType _type)
	{
		ShowSingleMenu(_type, _hide_current_menu: true);
	}

	public void ShowSingleMenuOverlapOnExistingMenu(string _type)
	{
		ShowSingleMenu(_type);
	}

	public void ShowSingleMenuOverlapOnExistingMenu(MenuType _type)
	{
		ShowSingleMenu(_type);
	}

	public bool ShowIndependentMenu(MenuType _menu)
	{
		return ShowIndependentMenu(_menu.ToString());
	}

	/// <summary>
	/// Opens a menu on top of the current one without touching history. It refuses the menu already
	/// on top of the overlap stack and locked menus, then pushes the menu onto OverlapMenus for the
	/// back methods to pop.
	/// </summary>
	public bool ShowIndependentMenu(string _type)
	{
		if (mMenuLocked)
		{
			return false;
		}
		if (InputLock.IsLocked())
		{
			return false;
		}
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		MenuType menuType = MenuType.None;
		if (OverlapMenus != null && OverlapMenus.Count > 0)
		{
			menuType = OverlapMenus[OverlapMenus.Count - 1];
		}
		if (menuType == menuTypeFromString)
		{
			return false;
		}
		if (!mMenuUnlocked[(int)menuTypeFromString])
		{
			HandleOnClickLockedMenu(menuTypeFromString);
			return false;
		}
		mMenuLocked = true;
		ActivatedMenu = menuTypeFromString;
		MenuBaseScript menuBaseScript = mMenus[(int)menuTypeFromString];
		if (menuBaseScript != null)
		{
			menuBaseScript.ForceShow();
		}
		OverlapMenus.Add(menuTypeFromString);
		return true;
	}

	public void RevertCurrentFocusedToMain()
	{
		CurrentForcusedMenu = MenuType.Main;
	}

	public void ShowSingleMenu(MenuType _type, bool _hide_current_menu = false)
	{
		ShowSingleMenu(_type.ToString(), _hide_current_menu);
	}

	/// <summary>
	/// Does nothing when the target is already focused. With _hide_current_menu the focused menu is
	/// hidden first, unless it is Main. The overlap overloads pass false and leave it visible.
	/// </summary>
	public void ShowSingleMenu(string _type, bool _hide_current_menu = false, bool _ignoreInputLock = false)
	{
		if (mMenuLocked)
		{
			return;
		}
		if (!_ignoreInputLock && InputLock.IsLocked())
		{
			return;
		}
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		if (CurrentForcusedMenu == menuTypeFromString)
		{
			return;
		}
		if (!mMenuUnlocked[(int)menuTypeFromString])
		{
			HandleOnClickLockedMenu(menuTypeFromString);
			return;
		}
		mMenuLocked = true;
		ActivatedMenu = menuTypeFromString;
		MenuBaseScript menuBaseScript = mMenus[(int)menuTypeFromString];
		if (menuBaseScript != null)
		{
			if (_hide_current_menu && CurrentForcusedMenu != MenuType.Main)
			{
				HideMenu(CurrentForcusedMenu);
			}
			menuBaseScript.ShowMenuWithLayerDepth();
		}
	}

	public void ShowTabMenu(MenuType _type)
	{
		ShowTabMenu(_type.ToString());
	}

	/// <summary>
	/// Tab menus open through ShowTabMenu on their script; others fall back to
	/// ShowMenuWithLayerDepth.
	/// </summary>
	public void ShowTabMenu(string _type)
	{
		if (mMenuLocked)
		{
			return;
		}
		if (InputLock.IsLocked())
		{
			return;
		}
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		if (!mMenuUnlocked[(int)menuTypeFromString])
		{
			HandleOnClickLockedMenu(menuTypeFromString);
			return;
		}
		MenuBaseScript menuBaseScript = mMenus[(int)menuTypeFromString];
		if (menuBaseScript != null)
		{
			mMenuLocked = true;
			ActivatedMenu = menuTypeFromString;
			if (!menuBaseScript.IsTabMenu)
			{
				menuBaseScript.ShowMenuWithLayerDepth();
			}
			else
			{
				menuBaseScript.ShowTabMenu();
			}
		}
	}

	public void BackToPreviousMenu()
	{
		if (mMenuLocked || InputLock.IsLocked())
		{
			return;
		}
		// The open overlap menu is closed first and ends the call; history is used only when no
		// overlap menu is open.
		if (OverlapMenus.Count > 0)
		{
			int index = OverlapMenus.Count - 1;
			MenuBaseScript menuBase = GetMenuBase(OverlapMenus[index]);
			if (menuBase != null)
			{
				menuBase.ForceHide();
			}
			OverlapMenus.RemoveAt(index);
			return;
		}
		if (CurrentForcusedMenu != MenuType.Main)
		{
			HideMenu(CurrentForcusedMenu);
		}
		// Replays the previous chain, MenuHistory[1], root first, forcing the input lock open
		// before each menu that is not active. If that produced no new history entry, the last
		// menu of the chain is recorded here so the history moves back.
		int menuHistoryID = MenuHistoryID;
		if (MenuHistory.Count <= 1)
		{
			return;
		}
		MenuType lastMenu = this.mHOME_MENU;
		foreach (MenuType menuType in MenuHistory[1])
		{
			lastMenu = menuType;
			if (!mMenus[(int)menuType].IsActive)
			{
				InputLock.ForceUnlock();
				ShowSingleMenu(menuType);
			}
		}
		if (menuHistoryID == MenuHistoryID)
		{
			SetMenuHistory(lastMenu);
		}
	}

	/// <summary>
	/// Goes one level up: overlap menus close first, top-layer menus return home, and other menus
	/// show their parent and hide themselves. When the parent slot is empty, they return home.
	/// </summary>
	public void BackToAboveLayerMenu()
	{
		if (mMenuLocked || InputLock.IsLocked())
		{
			return;
		}
		if (OverlapMenus.Count > 0)
		{
			int index = OverlapMenus.Count - 1;
			MenuBaseScript menuBase = GetMenuBase(OverlapMenus[index]);
			if (menuBase != null)
			{
				menuBase.ForceHide();
			}
			OverlapMenus.RemoveAt(index);
			return;
		}
		if (CurrentForcusedMenu == MenuType.Main)
		{
			return;
		}
		if (IsTopLayerMenu(CurrentForcusedMenu))
		{
			OnClickButton(mHOME_MENU);
			return;
		}
		MenuBaseScript fromMenu = GetMenuBase(CurrentForcusedMenu);
		MenuType menuParent = fromMenu.MenuParent;
		MenuBaseScript parentMenu = GetMenuBase(menuParent);
		// A tab menu whose current tab is Main steps up one more level, to its parent's parent.
		if (fromMenu.IsTabMenu && fromMenu.GetCurrentTabMenu == MenuType.Main)
		{
			fromMenu = GetMenuBase(menuParent);
			menuParent = fromMenu.MenuParent;
			parentMenu = GetMenuBase(menuParent);
		}
		if (IsTopLayerMenu(CurrentForcusedMenu))
		{
			OnClickButton(mHOME_MENU);
		}
		else if (parentMenu != null)
		{
			ShowSingleMenu(menuParent, _hide_current_menu: true);
		}
		else
		{
			OnClickButton(mHOME_MENU);
		}
	}

	public void HideMenu(string _type)
	{
		// Hiding Main by name is ignored.
		MenuType menuTypeFromString = GetMenuTypeFromString(_type);
		if (menuTypeFromString != MenuType.Main)
		{
			HideMenu(menuTypeFromString);
		}
	}

	/// <summary>
	/// Returns false when the menu type has no script slot.
	/// </summary>
	public bool HideMenu(MenuType _type)
	{
		MenuBaseScript menuBase = GetMenuBase(_type);
		if (menuBase == null)
		{
			return false;
		}
		menuBase.Hide();
		return true;
	}

	private void UpdateLootStackCount()
	{
		timeTillUpdateLootStackCount -= Time.deltaTime;
		if (timeTillUpdateLootStackCount > 0f)
		{
			return;
		}
		timeTillUpdateLootStackCount = 60f;
		// Publishes the active gacha token count to StackCountManager, which drives the Gacha
		// badge through OnLootStackCountChanged.
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_Loot, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetActiveGachaTokenCount());
	}

	private StackBubbleSpawner GetStackIndexFromMenuType(MenuType _menu)
	{
		StackBubbleSpawner spawner;
		if (stackSpawnerDict.TryGetValue(_menu, out spawner))
		{
			return spawner;
		}
		return null;
	}

	private void Update()
	{
		// Order matters: unlock data is prepared first, then the menu lock is released if no
		// tracked menu is still showing, then the throttled loot count runs.
		UpdateMenuUnlockStatus();
		CheckActivatedMenuActivity();
		UpdateLootStackCount();
	}

	public MenuBaseScript Debug_GetCurrentScreenInfo()
	{
		return mMenus[(int)CurrentForcusedMenu];
	}

	private void OnScreenPostUpdateProcess(UIScreen screen)
	{
		if (!Singleton<UIManager>.HasInstance)
		{
			return;
		}
		// The bottom bar is shown only while the main menu root or the chat screen is the top
		// non-overlay screen, and is hidden for any other screen.
		UIScreen nonOverlayPopupTopScreen = Singleton<UIManager>.Instance.GetNonOverlayPopupTopScreen();
		if (!(nonOverlayPopupTopScreen == null))
		{
			if (nonOverlayPopupTopScreen.m_PrefabShortName == "frontEnd_main_menu_root" || nonOverlayPopupTopScreen.m_PrefabShortName == "frontEnd_chat")
			{
				ShowBottomMenuButtons();
			}
			else
			{
				HideMenuIfShowing();
			}
		}
	}

	private void ButtonStackVFX(GameObject buttonStack)
	{
		// Spawns the effect under the button, then moves it to the particle canvas and its layer
		// so it renders with other particles while starting at the button's position.
		GameObject vfx = buttonStack.transform.InstantiateAsChild(ButtonStackVfxPrefab);
		vfx.transform.SetParent(Singleton<ParticleCanvasController>.Instance.transform);
		vfx.ChangeLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);
	}

	private void DelayBrightenGlobalBG()
	{
		Singleton<GlobalBGScreenFadeController>.Instance.BrightenPanel(null, 0.5f);
	}

	public void SetLoadingSpinnerActive(bool _tf)
	{
		if (Spinner_Root != null)
		{
			Spinner_Root.SetActive(_tf);
		}
	}

	private IEnumerator UpdateAllianceHelpRemaining()
	{
		// Waits for ChatChannelManager, then once a second publishes the faction channel's active
		// help count. The badge is hidden at zero and labelled with the count otherwise.
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (!Singleton<ChatChannelManager>.HasInstance)
		{
			yield return wait;
		}
		int activeCnt = 0;
		FactionChatChannel channel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
		while (true)
		{
			activeCnt = channel.GetActiveHelpEntryCount();
			Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceHelp, activeCnt);
			if ((bool)helpNotificationCountBadge)
			{
				bool hasActiveRequests = activeCnt > 0;
				helpNotificationCountBadge.SetActive(hasActiveRequests);
				if (hasActiveRequests && (bool)helpNotificationCountBadgeLabel)
				{
					helpNotificationCountBadgeLabel.text = activeCnt.ToString();
				}
			}
			yield return wait;
		}
	}

	public void CreateMapExpPresentation(int _amount)
	{
		// The presentation is created under FactionXP_RootNode and filled with the amount when the
		// prefab carries a MapExperienceController.
		MapExperienceController mapExperience = FactionXP_RootNode.InstantiateAsChild(FactionXP_prefab).GetComponent<MapExperienceController>();
		if (mapExperience != null)
		{
			mapExperience.Populate(1f, _amount);
		}
	}

	public Vector3 GetMapExpMenuItemPosition(MapExperienceType _type)
	{
		int index = (int)_type;
		// Returns Vector3.zero when no target node is set for the type.
		if (nodeMapExperienceTargetRoot[index] != null)
		{
			return nodeMapExperienceTargetRoot[index].transform.position;
		}
		return Vector3.zero;
	}

	public void OpenMapExpMenuItem(MapExperienceType _type)
	{
		// The tween plays only while the bottom bar is not in the Show state; the bar's status is
		// read through the singleton instance.
		if (MisaFen.Singleton<BottomMenuController>.Instance.CheckMenuStatus() != BottomMenuStatus.Show)
		{
			int index = (int)_type;
			if (showMapExperienceTweens[index] != null)
			{
				showMapExperienceTweens[index].Play();
			}
		}
	}

	public void CloseMapExpMenuItem(MapExperienceType _type)
	{
		if (MisaFen.Singleton<BottomMenuController>.Instance.CheckMenuStatus() != BottomMenuStatus.Show)
		{
			int index = (int)_type;
			if (hideMapExperienceTweens[index] != null)
			{
				hideMapExperienceTweens[index].Play();
			}
		}
	}

	public void DisableGachaActorCam(bool closeIfGachaOnTop)
	{
		GachaDetailController gachaDetailController = null;
		// True looks for a gacha detail screen anywhere in UIManager; false acts only when it is
		// the top screen. Either way, the parent of its preview controller is deactivated.
		if (closeIfGachaOnTop)
		{
			if (Singleton<UIManager>.Instance.TryGetScreen<GachaDetailController>() != null)
			{
				gachaDetailController = Singleton<UIManager>.Instance.TryGetScreen<GachaDetailController>();
			}
		}
		else if (Singleton<UIManager>.Instance.TopScreen() as GachaDetailController != null)
		{
			gachaDetailController = (Singleton<UIManager>.Instance.TopScreen() as GachaDetailController);
		}
		if (gachaDetailController != null && gachaDetailController.SSPreviewController != null)
		{
			gachaDetailController.SSPreviewController.transform.parent.gameObject.SetActive(value: false);
		}
	}

	private void SetMiniChat(ChatEntryInfo entry)
	{
		miniChatEntry = entry;
		// Shown as "UserName: message", with the message text supplied by
		// GetMessageWithPlayerBlocking.
		MiniChatText.text = miniChatEntry.UserName + ": " + miniChatEntry.GetMessageWithPlayerBlocking();
	}

	private void OnGlobalChatClear()
	{
		MiniChatText.text = string.Empty;
	}

	private void OnGlobalChatAdd(ChatEntryInfo chatInfo, int where)
	{
		// Only additions with a positive position argument from senders who are not blocked
		// replace the mini chat line.
		if (where > 0 && !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(chatInfo.UDID))
		{
			SetMiniChat(chatInfo);
		}
	}

	private void UpdateMiniChatOnBlockChange(string uuid)
	{
		// Redraws the shown entry when its sender's block state changes, so
		// GetMessageWithPlayerBlocking can produce the updated text.
		if (miniChatEntry != null && miniChatEntry.UDID == uuid)
		{
			SetMiniChat(miniChatEntry);
		}
	}

	public void LockExpandButton(bool isLocked)
	{
		isExpandLocked = isLocked;
	}
}
