using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;
using UnityEngine.Events;

public class UITabManager : MonoBehaviour
{
	public enum TabSwitchingMethod {
		loadTabScreenPrefab,
		persistentEvent,
	}

	/// <summary>
	/// Set me through the inspector!
	/// </summary>
	[SerializeField] private TabSwitchingMethod tabSwitchingMethod;

	[Header("Dynamic Tab Generation")]
	[SerializeField] private bool dynamicallyGenerateTabButtons = false; //set this true if you want to dynamically generate a full bottom bar nav setup from a local string locID and a prefab
	//example ~ "!!BOTTOM_BAR_GLORY"
	[SerializeField] string tabPrefabName = "frontEnd_generic_tab_button";
	[SerializeField] GameObject tabLayoutGroup;

	[SerializeField] Vector2 StackPositionOffset;

	[Header("Shared Properties")]
	[SerializeField] private bool allowNoTabOn;
	[SerializeField] private bool overlapTapSwitchTween = false;
	[SerializeField] private bool dontFireEventsOnLoad = false;

	[Header("Load Tab Screen Properties")]
	[SerializeField] private Transform tabScreenParent;

	[Header("Stylize")]
    [SerializeField] private bool isColorized = false;
    [SerializeField] private Color bgColor;
    [SerializeField] private Color glowColor;

    [SerializeField] private int OverrideInitialFontSize = -1;

    public event System.Action onDynamicTabsGenerated;

	public bool TabReady { get { return _TabReady; }}
	private bool _TabReady = false;

	public event Func<string, bool> CanTabBeOpened;
	public event Func<string, bool> CanTabBeClosed;
	public event System.Action OnTabChangeStart;
	public event System.Action OnTabChanged;

	[SerializeField] private TabConfig[] tabs;
	[Serializable] public class TabConfig
	{
		[Header("Initial State")]
		public bool isOn;
		[Header("Static Tab Properties")]
		public UITweenController setActiveTween;
		public UITweenController resetTween;
		public string tabInstanceName;

        [Header("Dynamic Tab Properties")]
        public string tabLocString;

		[HideInInspector]
		public GenericTabButtonScript genericTabButtonScript;


		[Header("Load Tab Screen Properties")]
		public string tabScreenPrefabName;
		public UITabScreen tabScreen { get; set; }

		[Header("Persistent Event Properties")]
		public UnityEvent showEvent;
		public UnityEvent hideEvent;

		[Header("Active State")]
		public bool isEnables = true;
    }

	/// <summary>
	/// The total number of tabs.
	/// </summary>
	public int tabCount { get { return tabs.Length; } }

	private IUITabController _DataProvider;
	public IUITabController dataProvider
	{
		get { return _DataProvider; }
		set
		{
			// Unsubscribing goes through the property while it still returns the old provider.
			// Subscribing runs after the field is replaced, so handlers are never attached twice.
			if (_DataProvider == value) { return; }

			if (_DataProvider != null)
			{
				CanTabBeOpened -= dataProvider.CanTabBeOpened;
				CanTabBeClosed -= dataProvider.CanTabBeClosed;
				OnTabChangeStart -= dataProvider.OnTabChangeStart;
				OnTabChanged -= dataProvider.OnTabChanged;
			}

			_DataProvider = value;

			if (_DataProvider != null)
			{
				CanTabBeOpened += dataProvider.CanTabBeOpened;
				CanTabBeClosed += dataProvider.CanTabBeClosed;
				OnTabChangeStart += dataProvider.OnTabChangeStart;
				OnTabChanged += dataProvider.OnTabChanged;
			}
		}
	}

	private TabConfig _OnTab;
	private TabConfig onTab
	{
		get { return _OnTab; }
		set
		{
			if (_OnTab == value) { return; }

			// The previous screen must be captured before _OnTab changes, because activeTabScreen
			// reads it from _OnTab.
			if (tabSwitchingMethod == TabSwitchingMethod.loadTabScreenPrefab)
			{
				prevTabScreen = activeTabScreen;
			}

			_OnTab = value;

            if (tabSwitchingMethod == TabSwitchingMethod.loadTabScreenPrefab)
			{
				if (OnTabChangeStart != null) { OnTabChangeStart(); }

				if (prevTabScreen != null)
				{
					// With overlap on, the new screen is built while the old one plays its outro.
					// Otherwise the build waits until the outro callback runs.
					if (overlapTapSwitchTween)
					{
						prevTabScreen.Outro(() => prevTabScreen = null);
						InstantiateOnTab();
					}
					else
					{
						prevTabScreen.Outro(() =>
						{
							prevTabScreen = null;
							InstantiateOnTab();
						});
					}
				}
				else
				{
					InstantiateOnTab();
				}
			}

            if (tabSwitchingMethod == TabSwitchingMethod.persistentEvent)
			{
				// Persistent-event mode only drives the buttons. When dontFireEventsOnLoad is set,
				// shouldFireEvents is false for the first assignment from Start, so that initial
				// selection plays tweens without show or hide events. Every later assignment fires
				// them.
				switchTabButtons(tabs.IndexOf(value), !shouldFireEvents);
				shouldFireEvents = true;
			}
		}
	}

	private UITabScreen prevTabScreen;

	/// <summary>
	/// The name of the prefab for the currently active tab. If no tab is on, returns null.
	/// </summary>
	public string activeTabPrefabName
	{
		get
		{
			return _OnTab == null ? null : _OnTab.tabScreenPrefabName;
		}
	}

	/// <summary>
	/// The currently active tab. If no tab is on, returns null.
	/// </summary>
	public UITabScreen activeTabScreen
	{
		get
		{
			return _OnTab == null ? null : _OnTab.tabScreen;
		}
	}

	private UIScreen.ScreenInfo tabScreenInfo;

	private bool shouldFireEvents;

	/// <summary>
	/// This only builds a screen for a tab that has none yet. OnTabChanged still fires after
	/// closing to no tab, unless dontFireEventsOnLoad is set.
	/// </summary>
	private void InstantiateOnTab()
	{
		if (_OnTab != null && _OnTab.tabScreen == null)
		{
			var instance = tabScreenParent.InstantiateAsChild(UIPrefabs.GetPrefab(_OnTab.tabScreenPrefabName));

			// A prefab saved at zero scale would be invisible, so it is forced to unit scale.
			if (instance.transform.localScale == Vector3.zero)
			{
				instance.transform.localScale = Vector3.one;
			}

			var script = instance.GetComponent<UITabScreen>();
			script.Setup();
			_OnTab.tabScreen = script;

			// An override passed to OpenTab wins over the provider's info. It is cleared after one
			// use so it can never leak into the next tab.
			if (tabScreenInfo == null && dataProvider != null)
			{
				tabScreenInfo = dataProvider.GetScreenInfo(_OnTab.tabScreenPrefabName);
			}

			script.Populate(tabScreenInfo);
			tabScreenInfo = null;

			script.Intro();
		}

		if (OnTabChanged != null && !dontFireEventsOnLoad) { OnTabChanged(); }
	}

	/// <summary>
	/// Use an index to set the active tab. This method calls the OnClick events associated with specific buttons; for contemplative calling of other assets from external assetbundles.
	/// </summary>
	/// <param name="index">Index.</param>
	public void OnClickTab(int index)
	{
		OnClickTab (index, false);
	}

	/// <summary>
	/// Clicking a locked tab shows the coming-soon message instead of switching.
	/// </summary>
	public void OnClickTab(int index, bool suppressEvent = false)
	{
		if (index < 0 || tabs.Length <= index) { return; }

		if (!tabs [index].isEnables) {
            MisaFen.Singleton<BottomMenuController>.Instance.HandleOnClickLockedMenu(LORNETIALocalization.Get("!!ROSTER_SEC_COMING_SOON"));
			return;
		}

		if (tabSwitchingMethod == TabSwitchingMethod.loadTabScreenPrefab)
		{
			var prefabName = tabs[index].tabScreenPrefabName;
			// Clicking the tab that is already open counts as a request to close it.
			if (activeTabPrefabName != prefabName)
			{
				OpenTab(index);
			}
			else
			{
				CloseTab();
			}
		}

		if (tabSwitchingMethod == TabSwitchingMethod.persistentEvent)
		{
			switchTabButtons (index, suppressEvent);
		}
	}

	/// <summary>
	/// Forcibly closes the current tab. This closing may be overridden by the tab's data provider.
	/// </summary>
	public void ForceCloseTab()
	{
		CloseTab(true);
	}

	/// <summary>
	/// Closes the current tab. This closing may be overridden by the tab's data provider.
	/// </summary>
	public void CloseTab(bool forceClose = false)
	{
		// Closing is possible only when allowNoTabOn is set, and never while any intro or outro is
		// playing. forceClose skips only the CanTabBeClosed check.
		if (!allowNoTabOn || AnyTweenPlaying()) { return; }
		if(forceClose || CanTabBeClosed == null || CanTabBeClosed(activeTabPrefabName))
		{
			onTab = null;
		}
	}

	/// <summary>
	/// Opens the tab by prefab name.
	/// </summary>
	public void OpenTab(string tabScreenPrefabName, UIScreen.ScreenInfo overrideInfo = null, bool forceOpen = false)
	{
		// Only the first tab with a matching prefab name is opened.
		for (int i = 0; i < tabs.Length; i++)
		{
			var tab = tabs[i];
			if (tab.tabScreenPrefabName == tabScreenPrefabName)
			{
				OpenTab(i, overrideInfo, forceOpen);
				break;
			}
		}
	}

	/// <summary>
	/// Use an index to set the active tab.
	/// </summary>
	/// <param name="index">Index.</param>
	public void OpenTab(int index, UIScreen.ScreenInfo overrideInfo = null, bool forceOpen = false)
	{
		// Requests made mid-tween are dropped, not queued. forceOpen skips only the CanTabBeOpened
		// check.
		if (index < 0 || tabs.Length <= index || AnyTweenPlaying()) { return; }
		if (!forceOpen && CanTabBeOpened != null && !CanTabBeOpened.Invoke(tabs[index].tabScreenPrefabName)) { return; }
		if (onTab != tabs[index])
		{
			// The info is stored before onTab is assigned, because the setter reads it when it
			// builds the screen.
			tabScreenInfo = overrideInfo;
			onTab = tabs[index];
		}
	}

	/// <summary>
	/// Use to update the current tab view.
	/// </summary>
	public void RefreshActiveTab()
	{
		if (activeTabScreen == null) { return; }
		activeTabScreen.Populate(dataProvider.GetScreenInfo(activeTabPrefabName));
	}

	/// <summary>
	/// Whether or not there is a tween playing on any screen.
	/// </summary>
	private bool AnyTweenPlaying()
	{
		return (prevTabScreen != null && prevTabScreen.AnyTweenPlaying()) || (activeTabScreen != null && activeTabScreen.AnyTweenPlaying());
	}

	/// <summary>
	/// This acts as a toggle. For example, with the last index at 2, selecting 2 again does nothing
	/// when allowNoTabOn is false. When it is true, tab 2 is deselected and the last index becomes
	/// -1. forceSwitch forgets the last index, so the same tab is selected again.
	/// </summary>
	public void switchTabButtons(int index = -1, bool suppressEvent = false, bool forceSwitch = false) {
		if (forceSwitch) {
			lastKnownSelectedTabIndex = -1;
		}

        if (lastKnownSelectedTabIndex == index && !allowNoTabOn)
        { //if you force it to confirm a tab is active that is already active it returns out of here if not allowing it to have no tab on
            return;
        }

		var turnOff = false;
		if (lastKnownSelectedTabIndex == index && allowNoTabOn) { //if you force it to confirm a tab is active that is already active it goes to OFF if allowing no tab to be on
			turnOff = true;
		}

        for (int i = 0; i < tabs.Length; i++)
        {
			// The chosen tab plays its select tween. The previously selected tab plays deselect
			// and gets its hide event. Every other tab plays a reset tween. Tweens on the
			// generated button take priority over the configured ones.
			if (i == index && !turnOff)
            {
				if (tabs[i].genericTabButtonScript != null) {
					tabs[i].genericTabButtonScript.SelectTween.Play ();
				} else if (tabs[i].setActiveTween != null) {
					tabs[i].setActiveTween.Play ();
				}

				if (tabSwitchingMethod == TabSwitchingMethod.persistentEvent && !suppressEvent)
				{
					tabs[i].showEvent.Invoke();
				}
            }
            else if (i == lastKnownSelectedTabIndex)
			{
				if (tabs[i].genericTabButtonScript != null) {
					tabs[i].genericTabButtonScript.DeselectTween.Play ();
				} else if (tabs[i].resetTween != null) {
					tabs[i].resetTween.Play ();
				}

				if (tabSwitchingMethod == TabSwitchingMethod.persistentEvent && !suppressEvent)
				{
					tabs[i].hideEvent.Invoke();
				}
			}
            else
            {
				if (tabs[i].genericTabButtonScript != null) {
					tabs[i].genericTabButtonScript.ResetTween.Play ();
				} else if (tabs[i].resetTween != null) {
					tabs[i].resetTween.Play ();
				}
			}
        }

		// The default index of -1 selects nothing and leaves every tab reset or deselected.
		lastKnownSelectedTabIndex = index;
		if (turnOff) {
			lastKnownSelectedTabIndex = -1;
		}
    }

	private void Start()
	{
		// This must be set before onTab is assigned below, because the persistent-event branch of
		// the setter reads it.
		shouldFireEvents = !dontFireEventsOnLoad;

        if (dynamicallyGenerateTabButtons) {
            StartCoroutine (DynamicallyGenerateButtonsCo ()); //allow the GetPrefab some latency to initialize otherwise it might be a useless frame before we can generate the buttons
        } else {
			_TabReady = true;
		}

		// Only the first tab marked isOn is opened. Any later ones are unmarked so the flags stay
		// consistent.
		foreach (var tab in tabs)
		{
			if (tab.isOn)
			{
				if (onTab == null)
				{
					onTab = tab;
				}
				else
				{
					tab.isOn = false;
				}
			}
		}

		// If no tab is marked and having no open tab is not allowed, tab 0 opens. An empty tab
		// array leaves nothing open.
		if (onTab == null && !allowNoTabOn && 0 < tabs.Length)
		{
			onTab = tabs[0];
		}
	}

	/// <summary>
	/// This only rewrites the isOn flags. It takes effect in Start or during button generation, and
	/// does not switch the live tab.
	/// </summary>
	public void SetDefaultOnTab(int index) {
		if (index < 0 || tabs.Length <= index) { return; }
		for (int i = 0; i < tabs.Length; i++) {
			tabs [i].isOn = (i == index);
		}
	}

	int lastKnownSelectedTabIndex = -1;

    /// <summary>
    /// This holds badge counts set before the buttons existed, keyed by tab index. "!" means show
    /// the bang marker instead of a number.
    /// </summary>
    private Dictionary<int, string> InitialStacks = new Dictionary<int, string>();

	IEnumerator DynamicallyGenerateButtonsCo()
	{
		//because the getting the prefab async might not be done by now, jump ahead a frame
		yield return new WaitForEndOfFrame ();

		var t = 0;
		// If the prefab is not loaded yet, this retries every frame without advancing t. TabReady
		// stays false until all buttons are built.
		while (t < tabs.Length) {
			var prefabGO = UIPrefabs.GetPrefab (tabPrefabName);
			if (prefabGO == null) {
				yield return null;
				continue;
			}
			var thisTab = tabLayoutGroup.InstantiateAsChild (prefabGO);
			tabs [t].genericTabButtonScript = thisTab.GetComponent<GenericTabButtonScript> ();
			tabs[t].genericTabButtonScript.PopulateTabButton(LORNETIALocalization.Get(tabs[t].tabLocString), tabs[t].isOn, t, OverrideInitialFontSize); //assumes all buttons get a stack count, as long as they have it attached in their prefab
			tabs[t].genericTabButtonScript.AddClickListener(this);

            if (!String.IsNullOrEmpty(tabs[t].tabInstanceName)) thisTab.name = tabs[t].tabInstanceName;
			if (isColorized) tabs[t].genericTabButtonScript.Colorize (bgColor, glowColor);
			// Pending badge values are replayed here, once this tab's button exists.
			if (InitialStacks.ContainsKey (t)) {
				if (InitialStacks [t] == "!") {
					SetStackCount (t, 0, true);
				} else {
					SetStackCount (t, int.Parse (InitialStacks [t]));
				}
			}

			t++;
		}
			
        //wait another frame for the mobile performance idiosyncracies, even if it's an extra, we've plugged in the processing time that was set aside for this anyway
        yield return new WaitForEndOfFrame();
        _TabReady = true;

        if (onDynamicTabsGenerated != null) { onDynamicTabsGenerated (); } //for things that need to be built after the tabs are ready; if this isn't used, it's the same to check for tabready from an update
    }

    public void SetStackCount(int tabIndex, int newCount, bool showBang = false) {
		// Indices past the end are ignored. Before the button is built, the value is remembered
		// and applied during generation.
		if (tabs.Length >= tabIndex + 1) {
			if(tabs [tabIndex].genericTabButtonScript != null){
				//only update the position offsets and tween if it's entered valid, want to let the individual prefabs determine it otherwise
				if (this.StackPositionOffset != Vector2.zero) {
					tabs [tabIndex].genericTabButtonScript.UpdateStackPositionOffset (this.StackPositionOffset);	
				}
				tabs [tabIndex].genericTabButtonScript.UpdateStackCount(newCount, showBang);
			} else { //keep note of any calls that come in before the tabs are initialized
				RememberInitialStack (tabIndex, newCount, showBang);
			}
		}
    }

	void RememberInitialStack(int tabIndex, int newCount, bool showBang = false) {
		string stackString = newCount.ToString();
		// The bang marker overrides the count, which is not kept.
		if (showBang) {
			stackString = "!";
		}
		InitialStacks [tabIndex] = stackString;
	}

	/// <summary>
	/// This does nothing until the button for this tab has been generated.
	/// </summary>
	public void ChangeButtonText(int tabIndex, string newButtonText, string newPrependText = "null", string newAppendText = "null") {
		if (tabs [tabIndex].genericTabButtonScript != null) {
			tabs [tabIndex].genericTabButtonScript.ChangeButtonText(newButtonText, newPrependText, newAppendText);
		}
	}
}
