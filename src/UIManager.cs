using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using MisaFen;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using UnityEngine.EventSystems;
using System.Text;

/// <summary>
/// This class might conceptually play two roles. There exists a stack that
/// always has one via the the TopScreen (UIScreen that currently has the focus) and the FrontEnd has a pseudo-back stack
/// that contains the screens we have already visited.
/// NOTE: QueuePush will be the way to push to the TopScreen, QueuePopTop will be the way to pop to the from the pseudo-FrontEnd
/// back-stack, while, QueuePopScreen will allow us to pop from the Stack if needed. IMPORTANT for this class to function
/// correctly QueuePopTop should always work on the Screen that is on the Stack, while, QueuePopScreen can only work on the
/// current user visible instance of the screen.
/// </summary>
public class UIManager : MisaFen.Singleton<UIManager>
{
    // This list represents screens that we display in the TopScreen.
    protected List<UIScreen> pseudoStack;
    // This queue contins actions to push new screens or pop existing ones.
    protected Queue<QueuedScreen> queue;
    // We cache certain screens (full screen ones) after they are created.
    protected Dictionary<Type, UIScreen> cache;

    protected Dictionary<string, UIScreen> m_CacheByPrefabShortName;
    // Test to determine we are finished caching the front end screens
    protected bool screensAreCached = false;

    // Events
    public delegate void ScreenQueuedDelegate( Type screenType, bool pop );
    public ScreenQueuedDelegate onScreenQueued;
    public delegate void ScreenDelegate( UIScreen screen );
    public ScreenDelegate onScreenPushed;
    public ScreenDelegate onScreenPostPushed;
    public ScreenDelegate onScreenPopped;
    public ScreenDelegate onScreenPostUpdate;

    public Stack<ScreenStackInfo> frontEndScreenStack = new Stack<ScreenStackInfo>();
    public Stack<ScreenStackInfo> savedFrontEndScreenStack;
  
    public int pushedScreenCount = 0; // used as convenience for knowing how many screens are currently pushed in the pseudo-back stack

    public bool showIsBusyIndicator = true; // prevents the isBusy screen from opening later on (used when there are other popup screens expected to spawn)
    public bool Consumable_r11_Active = true;
    protected bool OutroTweenActive = false;
    public bool isScreenBusy
    {
        get;
        protected set;
    }

    public List<UIScreen> ScreenList
    {
        get
        {
            return this.pseudoStack;
        }
    }

    public int ScreenCount
    {
        get
        {
            return this.pseudoStack.Count;
        }
    }

    public int QueueCount
    {
        get
        {
            return this.queue == null ? 0 : this.queue.Count;
        }
    }

    public bool isOutroTweenActive
    {
        get
        {
            return OutroTweenActive;
        }
    }

    public bool DevFactionV2_Active
    {
        get
        {
            return IsGateActive("gate_faction_v2");
        }
    }

    public bool DevFaction_SecurityUpdate_Active
    {
        get
        {
            return IsGateActive("gate_faction_security");
        }
    }

    public bool PVP_Hub_V2_Active
    {
        get
        {
            return IsGateActive("gate_pvp_v2_update");
        }
    }

    public bool HCContracts_Active
    {
        get
        {
            return IsGateActive("gate_hc_contract");
        }
    }
    public bool FactionWars_r14_Active
    {
        get
        {
            return IsGateActive("gate_faction_wars");
        }
    }

    public bool RBE_Active
    {
        get
        {
            return IsGateActive("gate_rbe");
        }
    }

    public bool InterstitialAds_Active
    {
        get
        {
            return IsGateActive("gate_interstitial_ads");
        }
    }

    public bool ZipFromCDN
    {
        get
        {
            return IsGateActive("gate_zip_from_cdn");
        }
    }

    public bool Pubnub_Access_Manager_Active
    {
        get
        {
            return IsGateActive("gate_chat_access_manager");
        }
    }
    public bool Dev_TutorialAutoSkip
    {
        get
        {
            return IsGateActive("auto_skip_tutorial");
        }
    }

    public bool R2_Active
    {
        get
        {
            return IsGateActive("r2");
        }
    }

    public bool DevR16_Active
    {
        get
        {
            return IsGateActive("r16");
        }
    }

    public bool DevTargetOffer_Active
    {
        get 
        {
            return IsGateActive("gate_target_offer");
        }
    }
    
    public bool DevSkin_Active
    {
        get 
        {
            return IsGateActive("gate_skin");
        }
    }
    public bool FTUE_V2
    {
        get
        {
            return IsGateActive("ftue_v2");
        }
    }
    public bool FightCard_V2
    {
        get
        {
            return IsGateActive("fightcard_v2");
        }
    }
    public bool Prop_V2
    {
        get
        {
            return IsGateActive("propV2");
        }
    }

    public bool NewCharacterUnlock
    {
        get
        {
            return IsGateActive("tw5");
        }
    }

    public bool PLATFORM_SIGNIN
    {
        get
        {
            return IsGateActive("platform_signin_wait");
        }
    }
    public bool Chat_V2
    {
        get
        {
            return IsGateActive("chatV2");
        }
    }
    public bool NewOptions
    {
        get
        {
            return IsGateActive("newOptions");
        }
    }

    public bool LevelUpCondTutorial
    {
        get
        {
            return IsGateActive("LevelUpCondTutorial_r6");
        }
    }

    public bool EnhanceCondTutorial
    {
        get
        {
            return IsGateActive("EnhanceCondTutorial_r6");
        }
    }

    public bool AbiUpgCondTutorial
    {
        get
        {
            return IsGateActive("AbiUpgCondTutorial_r6");
        }
    }

    public bool GearEquipCondTutorial
    {
        get
        {
            return IsGateActive("GearEquipCondTutorial_r6");
        }
    }

    public bool FindEngagementCurrencies
    {
        get
        {
            return IsGateActive("FindEngagementCurrencies");
        }
    }

    /// <summary>
    /// Shorten the code of doing IsFeatureActive in base, also it is acceptable to use that code.
    /// Either way works
    /// </summary>
    /// <param name="_gate"></param>
    /// <returns></returns>
    public bool IsGateActive(string _gate)
    {
        // Every feature property above reads its gate from GameSegmentationManager each time it is
        // accessed. None of them caches the value.
        return GameSegmentationManager.Instance.IsFeatureActive(_gate);
    }

    protected override void OnDestroy()
    {
        // Unsubscribes the handler added in Awake, so a destroyed instance no longer receives
        // scene loads.
        SceneManager.sceneLoaded -= OnLevelLoaded;

        if (mInstance == this)
            m_InitDone = false;
    }

    private static bool m_InitDone = false;
    public bool InitDone
    {
        get
        {
            return m_InitDone;
        }
    }

    public void Init()
    {
        if (m_InitDone)
            return;

        this.queue = new Queue<QueuedScreen>();
        this.pseudoStack = new List<UIScreen>();
        this.cache = new Dictionary<Type, UIScreen>();
        this.m_CacheByPrefabShortName = new Dictionary<string, UIScreen>();
        this.screensAreCached = false;

        string sUIPrefabsJsonFile = "prefabs_ui.json";

        string[] arrPrefabPaths = new string[ 1 ];
        arrPrefabPaths[ 0 ] = "Prefabs" + Path.DirectorySeparatorChar + sUIPrefabsJsonFile;

        UIPrefabs.Initialize( arrPrefabPaths );

        UIPrefabs.UpdatePathsByGates();

        EventSystem pEventSystem = FindObjectOfType( typeof(EventSystem) ) as EventSystem;
        // The drag threshold scales with screen density. Example: 320 dpi gives 19 pixels. A dpi
        // of 0 gives a threshold of 0.
        pEventSystem.pixelDragThreshold = (int)(Screen.dpi * 0.06f);

        m_InitDone = true;
    }

    private void OnLevelLoaded( Scene scenename, LoadSceneMode SceneMode )
    {
        if (! SessionManager.Instance.IsReady())
            return;

        // Init runs here only after the session is ready and the queue has not been made yet.
        if (this.queue == null)
        {
            // m_InitDone is static, and OnDestroy resets it only for the current instance.
            m_InitDone = false;
            Init();
        }
    }

    protected override void Awake()
    {
        SceneManager.sceneLoaded += OnLevelLoaded;
    }

    /// <summary>
    /// Get the prefab for the specified screen without instantiating it
    /// </summary>
    /// <param name="sPrefabShortName"></param>
    /// <returns></returns>
    public UIScreen GetScreenPrefab(string sPrefabShortName)
    {
        UIScreen screen;
        // A prefab that is not cached is given its short name, and that name is the key the
        // instance is cached under in PushEnumerator.
        if (!m_CacheByPrefabShortName.TryGetValue(sPrefabShortName, out screen))
        {
            screen = UIPrefabs.GetPrefabComponent<UIScreen>(sPrefabShortName);
            screen.m_PrefabShortName = sPrefabShortName;
        }
        return screen;
    }

    private UIScreen screenToPush = null;
    private UIScreen.ScreenInfo infoToPush = null;

    public UIScreen GetScreenToPush()
    {
        return screenToPush;
    }

    public void QueuePush( string sPrefabShortName, UIScreen.ScreenInfo info = null )
    {
        if (string.IsNullOrEmpty( sPrefabShortName ))
            return;

        UIScreen screen = GetScreenPrefab( sPrefabShortName );
		// screenToPush and infoToPush are single fields that the deferred QueuePushImmediate
		// reads. The deferred callback sets them again from its own copies before it runs.
		screenToPush = screen;
        infoToPush = info;

        UIScreen oldTopScreen = TopScreen();
        if (TopMenuTitleBarController.HasInstance)
        {
            TopMenuTitleBarController.Instance.HideTitleBar( false, sPrefabShortName );
        }
     
        //gcpp-179 Analytics Nav Events
        WPAnalyticsManager.Instance.TrackNavActions(sPrefabShortName, info);
        
        // The screen under the new one is sent through OnLosingFocus first, and the push is queued
        // from its callback. If the old top is an overlay popup, this always happens, whatever
        // KeepUnderlyingScreen says.
        bool bKeepTopScreenActive = screenToPush.KeepUnderlyingScreen;
        if (oldTopScreen != null && oldTopScreen.OverlayPopup)
            bKeepTopScreenActive = false;
        // Stays true from the start of the push until QueuePushImmediate runs, which can be after
        // the old screen's outro.
        this.OutroTweenActive = true;
        if (oldTopScreen != null && (!bKeepTopScreenActive))
        {
            // Call OnLostFocus to start the transition into the background and push in the Screen
            UIScreen pushScreen = screenToPush;
            UIScreen.ScreenInfo pushInfo = infoToPush;
            oldTopScreen.OnLosingFocus( () =>
            {
                screenToPush = pushScreen;
                infoToPush = pushInfo;
                QueuePushImmediate();
            } );
        }
        else
        {
            QueuePushImmediate();
        }
    }

    private void QueuePushImmediate()
    {
        this.OutroTweenActive = false;
        this.queue.Enqueue(new QueuedScreen(screenToPush, infoToPush, false));
        if (onScreenQueued != null)
            onScreenQueued( screenToPush.GetType(), false );
    }

    public UIScreen QueuePop(bool overlapTransition = false)
    {
        UIScreen screen = GetNextUnpoppedScreen();
        if (screen == null)
            return screen;

        // Tweens are turned off on the screen being popped. overlapTransition is read again after
        // its PopRoutine to decide whether the new top gets OnFocus.
        screen.PreventTweens = true;
        screen.overlapTransition = overlapTransition;
        queue.Enqueue(new QueuedScreen(screen, null, true));
        if (onScreenQueued != null)
            onScreenQueued( screen.GetType(), true );
        return screen;
    }

    public T QueuePop<T>() where T : UIScreen
    {
        UIScreen screen = QueuePop(typeof(T));
        if (screen != null)
            return (screen as T);

        return null;
    }

    /// <summary>
    /// This will /attempt/ to pop ourselves to the desired screen type if the screen type exists in our backstack.
    /// we have to make an assumption here that if the screen type is the same as the next unpopped screen type
    /// that we should check to see if the desired screen is actually enqueued. This prevents situations with 
    /// screens being added and then popped immediately after making the last popped screen become incorrect.
    /// </summary>
    /// <param name="type">The type of screen we would like to pop to</param>
    /// <returns>The screen instance we have popped to</returns>
    public UIScreen QueuePop(Type type)
    {
        // Only types that are already cached can be found. Otherwise this returns null without
        // queuing anything.
        if (!cache.ContainsKey(type) || !pseudoStack.Contains(cache[type]))
        {
            // this means the screen is not in our backstack                         
            return null;
        }

        // we check to see if the queued screen is the screen we desire, if it isn't then we pop the top queued screen 
        // which will pop the next available unpopped screen from the queue
        UIScreen tscreen = QueuePop();
        // Each call queues a real pop. If the type is not found among the unpopped screens,
        // everything shown ends up queued for popping and null is returned.
        while (tscreen != null && tscreen.GetType() != type)
        {
            tscreen = QueuePop();
        }

        // return the screen
        return tscreen;
    }

    /// <summary>
    /// The difference between this function and the QueuePop function is this will attempt to pop ourselves to the
    /// desired screen type in our back stack INCREMENTALLY. In otherwords this will continue to pop until we get to the
    /// desired screen type.
    /// </summary>
    /// <param name="type"></param>
    public void QueuePopToScreen(Type type )
    {
        if (!cache.ContainsKey(type) || !pseudoStack.Contains(cache[type]))
        {
            // this means the screen is not in our backstack                         
            return;
        }

        // the idea here is we will run the desired screen type by the next unpopped screen and see if they match. 
        // otherwise we /continue/ to queue pop until we get to the desired screen type or if we get to the end of the
        // backstack. QueuePop(false) means we want to pop the screen without any transition effects (i.e. overlaps)
        UIScreen screen = GetNextUnpoppedScreen();
        while (screen != null && screen.GetType() != type )
        {
            QueuePop(false);
            screen = GetNextUnpoppedScreen();
        }

        // Popping down to the main menu root also forgets the remembered front-end path.
        if (type == typeof(MainMenuStackRoot))
            this.frontEndScreenStack.Clear();
    }

    /// <summary>
    /// Very limited purpose of this one is so we can clear the screen backstack to allow backbutton to close the app
    /// like on the splash screen. Think of it as a sledgehammer. It does not clear the pseudoscreen stack.
    /// </summary>
    public void QueuePopToClearStack()
    {
        // Starts at 1, so the top screen keeps its tweens while every screen under it is popped
        // without them.
        for (int i = 1; i < pseudoStack.Count; ++i )
        {
            pseudoStack[i].PreventTweens = true;
        }

        UIScreen screen = GetNextUnpoppedScreen();
        while (screen != null )
        {
            QueuePop(false);
            screen = GetNextUnpoppedScreen();
        }
    }

    /// <summary>
    /// Return the screen in the pseudoStack with the desired index. Why is this useful, if we
    /// need to work the UI stack we may want to grab a screen below the TopScreen, i.e. GetScreen(1)
    /// would give us the pause_button screen that we want to hide and show.
    /// </summary>
    /// <param name="_index"></param>
    /// <returns></returns>
    public UIScreen GetScreen(int _index)
    {
        if (_index >= this.pseudoStack.Count)
        {
            return null;
        }
        else
        {
            return this.pseudoStack[_index];
        }

    }

    /// <summary>
    /// Return the screen in the pseudoStack with the desired short_name
    /// </summary>
    /// <param name="_short_name"></param>
    /// <returns> UIScreen </returns>
    public UIScreen GetScreen(string _short_name)
    {
        for (int i = 0; i < pseudoStack.Count; ++i)
        {
            if (pseudoStack[i] != null && pseudoStack[i].m_PrefabShortName == _short_name)
            {
                return pseudoStack[i];              
            }
        }

        return null;
    }

    /// <summary>
    ///  Clear out stack and cache immediately
    /// </summary>
    public void ClearStackImmediate(SceneFlowManager.Scene _scene)
    {
        // Before a battle, the front-end path is copied into savedFrontEndScreenStack so that
        // RecoverPreviousScreens can rebuild it afterwards. In every case the live stacks are
        // cleared below.
        if (_scene == SceneFlowManager.Scene.Battle)
        {
            if (frontEndScreenStack.Count > 0)
            {
                ScreenStackInfo[] _tmp_screens = frontEndScreenStack.ToArray();
                savedFrontEndScreenStack = new Stack<ScreenStackInfo>();

                int _index = 0;
                string _refShort = null;
                // Walks the saved stack from newest to oldest, so the first entry read is the
                // newest screen. The loop stops at the second entry with that same short name,
                // which trims off any older repeat of the screen that was open last. Example:
                // entries A, B, A, C give A, B.
                while (_index < frontEndScreenStack.Count && _refShort != _tmp_screens[_index].screenShortName)
                {
                    if (string.IsNullOrEmpty(_refShort))
                        _refShort = _tmp_screens[_index].screenShortName;

                    // These pushes reverse the order, so the newest screen ends up at the bottom
                    // of the saved stack. When ToArray() is called during recovery it therefore
                    // yields the oldest screen first, and that is the order the screens are pushed
                    // back.
                    savedFrontEndScreenStack.Push(_tmp_screens[_index]);
                    _index++;
                 }
            }
        }

        this.frontEndScreenStack.Clear();
        this.queue.Clear();

        foreach (var screen in this.pseudoStack)
        {
            BackButtonManager.Instance.RemoveBackCall(screen.Back);
            if (this.onScreenPopped != null)
                this.onScreenPopped(screen);
            // Each destroyed screen lowers pushedScreenCount, which keeps it in step with the
            // screens removed here.
            this.pushedScreenCount--;
            GameObject.Destroy(screen.gameObject);
        }

        this.pseudoStack.Clear();
        this.cache.Clear();
        this.m_CacheByPrefabShortName.Clear();
    }

    public void QueuePopToScreen<T>() where T : UIScreen
    {
        QueuePopToScreen(typeof(T));
    }

    public UIScreen TopScreen()
    {
        if (this.pseudoStack.Count > 0)
            return this.pseudoStack[0];
        return null;
    }

    public UIScreen PendingTopScreen()
    {
        if (pseudoStack.Count > 1)
            return this.pseudoStack[1];
        else
            return null;
    }

    public UIScreen UnderTopScreen()
    {
        if (this.pseudoStack.Count > 1)
            return this.pseudoStack[1];
        else
            return null;
    }
    
    /// Get the UI screen before the _short_name in the pseudoStack
    /// 
    /// params: (string) _short_name - the UIScreen's short_name to get the underTarget screen
    /// 
    /// return: (UIScreen) - the UIScreen before the _short_name
    /// 
    public UIScreen UnderTargetScreen( string _short_name)
    {            
        // find the short_name index then return the next element in the pseudoStack
        for (int i = 0; i < this.pseudoStack.Count-1; ++i)
        {
            if (pseudoStack[i].m_PrefabShortName == _short_name)
            {
                return pseudoStack[i + 1];
            }
        }

        return null;
    }

    /// CUI - Get the UI screen with the specified type T.
    /// 
    /// This used by callers that need to access a specific screen and make calls on it
    /// 
    public T GetScreen<T>() where T : UIScreen
    {
        Type type = typeof(T);
        if (cache.ContainsKey(type))
            return cache[type] as T;

        return null;
    }

    /// <summary>
    /// CUI - Try to get the UI screen with the specified type T.
    /// 
    /// This used by callers that need to know if a screen is present
    /// If screen is not alreay pushed, It will return null
    /// </summary>
    public T TryGetScreen<T>() where T : UIScreen
    {
        T screen = null;

        Type type = typeof(T);
        // Returns the screen only once its setup has run. A screen that is only warmed up or
        // cached but never set up gives null.
        if (cache.ContainsKey(type) && cache[type].HasBeenSetup )
            screen = cache[type] as T;

        return screen;
    }


    public void WarmupScreen(string sPrefabShortName)
    {
        UIScreen screen;
        if (m_CacheByPrefabShortName.TryGetValue(sPrefabShortName, out screen))
        {
            // Warmed screens are never destroyed on pop, so they stay cached for reuse.
            screen.destroyOnPop = false;
            return;
        }

        screen = UIPrefabs.GetPrefabComponent<UIScreen>(sPrefabShortName);
        if (null == screen)
            return;

		var screenInstance = UIScreen.Create( screen, false );
        screenInstance.m_PrefabShortName = sPrefabShortName;
        screenInstance.destroyOnPop = false;
        screenInstance.gameObject.SetActive( false );
        // Keyed by the prefab component's type, the same key PushEnumerator uses, so a later push
        // of this screen reuses this instance.
        cache.Add(screen.GetType(), screenInstance);
        m_CacheByPrefabShortName.Add( sPrefabShortName, screenInstance );
    }

    public void ForceClearQueue()
    {
        this.queue.Clear();
        // The queue is emptied and every running push or pop coroutine on this object is stopped.
        // isScreenBusy is cleared so queued screens can run again.
        StopAllCoroutines();
        this.isScreenBusy = false;
    }

    public void Update()
    {
        if (!m_InitDone)
            return;

        // Takes at most one queued action per frame, and only while no push or pop is running.
        if (!isScreenBusy && this.queue.Count > 0)
        {
            var queuedScreen = this.queue.Dequeue();
            if (queuedScreen.popIt)
                StartCoroutine(PopEnumerator(queuedScreen.screen));
            else
                StartCoroutine(PushEnumerator(queuedScreen));
        }

        foreach (UIScreen screen in pseudoStack)
        {
            screen.ManagedUpdate();
        }
    }

    private bool IsRepeatScreen( string _shortName )
    {
        foreach( ScreenStackInfo info in frontEndScreenStack )
        {
            if( info.screenShortName == _shortName)
            {
                return true;
            }
        }
        return false;
    }

    protected IEnumerator PushEnumerator(QueuedScreen queuedScreen)
    {
        this.isScreenBusy = true;

        Type screenType = queuedScreen.screen.GetType();
        bool screenIsCached = this.cache.ContainsKey(screenType);

        UIScreen topScreen = this.TopScreen();
        UIScreen screen = null;

        bool alreadyOnTop = false;
        if (topScreen != null && topScreen.GetType() == screenType)
        {
            alreadyOnTop = true;
        }

        ICWaitIndicator.Instance.ShowNative(); //show indicator as the loading starts


        if (screenIsCached)
        {
            // CACHED
            screen = this.cache[screenType];
            if (!alreadyOnTop)
            {
                // Overlay popups, and the roster screen, that are already in the front-end stack
                // are set up again instead of just being refocused.
                if ( queuedScreen.screen.OverlayPopup && IsRepeatScreen( queuedScreen.screen.m_PrefabShortName ) )
                {
                    screen.HasBeenSetup = false;
                }

                // Screens that must be set up again when they are pushed a second time
                switch( queuedScreen.screen.m_PrefabShortName )
                {
                    case "frontEnd_roster_ss":
                        if ( IsRepeatScreen( queuedScreen.screen.m_PrefabShortName ) )
                        {
                            screen.HasBeenSetup = false;
                        }

                        break;

                    default:
                    break;

                }                

                screen.gameObject.SetActive(true);
                if (!screen.HasBeenSetup)
                {
                    UIScreen.RunSetup(screen);
                }
                else
                {
                    screen.PreventTweens = true;
                    screen.OnFocus();
                }
                screen.PreventTweens = false;
            }
        }
        else
        {
            // NEW
            screen = UIScreen.Create(queuedScreen.screen, false);
            this.cache.Add(screenType, screen);
            m_CacheByPrefabShortName.Add( screen.m_PrefabShortName, screen );
	    }

        // Set the sorting order of the new screen to be above the last screen's sorting order
        if (topScreen != null && screen != null)
        {
            Canvas oldCanvas = topScreen.gameObject.GetComponent<Canvas>();
            Canvas newCanvas = screen.gameObject.GetComponent<Canvas>();
            // A screen that is not an overlay popup is compared only against other non-overlay
            // screens. An overlay popup is compared against every shown screen.
            bool skipPopup = (!screen.OverlayPopup);
            if (oldCanvas != null && newCanvas != null)
            {
                int newSortingOrder = newCanvas.sortingOrder;
                int oldSortingOrder = GetPreviousScreenSortingOrder(skipPopup);
                // The new canvas is raised only when it would not already draw above the others.
                // Example: the highest order below is 5 and the new canvas has 3, so it becomes 6.
                // A canvas at 10 keeps 10.
                if (newSortingOrder <= oldSortingOrder)
                {
                    newCanvas.sortingOrder = oldSortingOrder + 1;
                }
            }
        }

        if (onScreenPushed != null)
            onScreenPushed(screen);

        if (!alreadyOnTop)
        {
            // A cached screen may already be lower in pseudoStack. It is removed first so that it
            // appears only once, at index 0.
            if (screenIsCached)
                this.pseudoStack.Remove(screen);

            this.pseudoStack.Insert(0, screen);
        }
       
        //CUI - This check is a hack to get the displayed screen stack and the 
        //Actual pushed stack to be accurate. This function and UIscreen.PushRoutine
        //Is called twice during transition across screens. Having this function called
        //  twice causes the frontEndScreenStack for pushes duplicate screens.
        if (screen.m_PrefabShortName != "frontEnd_main_menu_root")
        {
            // If the top entry already has this short name, it is replaced rather than added
            // again. This keeps a repeated push from leaving two entries next to each other.
            if (frontEndScreenStack.Count > 0)
            {
                ScreenStackInfo[] _screens = this.frontEndScreenStack.ToArray();
                ScreenStackInfo _top = _screens[0];
                if (_top.screenShortName == screen.m_PrefabShortName)
                {
                    frontEndScreenStack.Pop();
                }
            }
            frontEndScreenStack.Push(new ScreenStackInfo(screen.m_PrefabShortName, queuedScreen.info));
        }      

        // isScreenBusy stays true until PushRoutine ends. Update starts no other queued push or
        // pop before then, so queue entries run one at a time and in order.
        yield return StartCoroutine(screen.PushRoutine(queuedScreen.info));
        this.isScreenBusy = false;

        ICWaitIndicator.Instance.HideNative(); //UI Ready

        this.pushedScreenCount++;

        BackButtonManager.Instance.AddBackCall(screen.Back);

        // The old top screen loses focus only after the new screen has finished its push. A screen
        // pushed onto itself does not lose focus.
        if (topScreen != null && !alreadyOnTop)
            topScreen.OnLostFocus();
        if (screen != null && (!screen.OverlayPopup))
            HideScreensUnderTop();

        if (this.onScreenPostPushed != null)
            this.onScreenPostPushed(screen);

        if (this.onScreenPostUpdate != null)
            this.onScreenPostUpdate(screen);

        if (!alreadyOnTop)
            screen.PostPush();
    }

    public void HideScreensUnderTop()
    {
        for (int index = 1; index < pseudoStack.Count; ++index)
        {
            if (pseudoStack[index] != null)
                pseudoStack[index].OnHideByOtherScreen();
        }
    }

    public void ShowScreensUnderTopUntilNonOverlayScreen()
    {
        for (int index = 1; index < pseudoStack.Count; ++index)
        {
            if (pseudoStack[index] != null )
            {
                pseudoStack[index].OnShowByOtherScreen();
                if (!pseudoStack[index].OverlayPopup)
                {
                    break;
                }
            }
        }
    }

    public UIScreen GetNonOverlayPopupTopScreen()
    {
        for (int index = 0; index < pseudoStack.Count; ++index)
        {
            if (pseudoStack[index] != null )
            {
                // Each screen checked, up to and including the first non-overlay screen, also
                // receives OnShowByOtherScreen.
                pseudoStack[index].OnShowByOtherScreen();
                if (!pseudoStack[index].OverlayPopup)
                {
                    return pseudoStack[index];
                }
            }
        }
        return null;
    }

    public int GetPreviousScreenSortingOrder(bool _skipOverlayPopup)
    {
        // Starts at 0, so canvases with a negative sorting order never count. An empty stack gives
        // 0.
        int preSortingOrder = 0;
        for (int index = 0; index < pseudoStack.Count; ++index)
        {
            if (pseudoStack[index] != null && (!_skipOverlayPopup || !pseudoStack[index].OverlayPopup))
            {        
                Canvas screenCanvas = pseudoStack[index].gameObject.GetComponent<Canvas>();
                if (screenCanvas != null && screenCanvas.sortingOrder > preSortingOrder )
                {
                    preSortingOrder = screenCanvas.sortingOrder;
                }                
            }
        }
        return preSortingOrder;
    }   

    protected IEnumerator PopEnumerator(UIScreen screen)
    {
        this.isScreenBusy = true;
        BackButtonManager.Instance.RemoveBackCall(screen.Back);

        if ( screen != null && (!screen.OverlayPopup))
            ShowScreensUnderTopUntilNonOverlayScreen();

        yield return StartCoroutine(screen.PopRoutine());
        var overlapTransition = screen.overlapTransition;

        if (this.onScreenPopped != null)
            this.onScreenPopped(screen);

        this.pushedScreenCount--;

        // If the same instance is queued again, it is only deactivated. Destroying it would leave
        // that queue entry holding a destroyed object.
        if (screen.destroyOnPop)
        {
            bool found = false;
            foreach (QueuedScreen q in queue)
            {
                if (q.screen == screen)
                {
                    found = true;
                    break;
                }
            }
            if (found) 
            {
                screen.gameObject.SetActive(false);
            }
            else
            {
                this.cache.Remove(screen.GetType());
				m_CacheByPrefabShortName.Remove( screen.m_PrefabShortName );

				if (screen != null && screen.gameObject != null)
					GameObject.Destroy(screen.gameObject);
            }
        }
        else
        {
            screen.gameObject.SetActive(false);
        }
        this.pseudoStack.Remove(screen);

        if (frontEndScreenStack.Count > 0)
        {
            ScreenStackInfo[] _screens = this.frontEndScreenStack.ToArray();
            ScreenStackInfo _top = _screens[0];

            // Drops entries above the popped screen in the front-end stack until its short name is
            // on top. If the name is not found, the stack is emptied. Then the matching entry
            // itself is popped at the next step.
            bool screentoPop = _top.screenShortName == screen.m_PrefabShortName;
            while (!screentoPop)
            {
                this.frontEndScreenStack.Pop();

                if (frontEndScreenStack.Count > 0)
                {
                    _screens = this.frontEndScreenStack.ToArray();
                    _top = _screens[0];
                    screentoPop = _top.screenShortName == screen.m_PrefabShortName;
                }
                else
                {
                    screentoPop = true;
                }
            }
        }

        if (frontEndScreenStack.Count > 0)
        {
            this.frontEndScreenStack.Pop();
        }

        int stack_count = frontEndScreenStack.Count;
        bool new_screen_created = false; 

        // Runs only when nothing else is queued. If the remembered screen on top of the front-end
        // stack is not the one being shown, it is pushed again. Its entry is popped here because
        // the push adds a new entry for it.
        if (queue.Count == 0 && stack_count > 0)
        {           
            UIScreen topScreen = this.TopScreen();                        
            ScreenStackInfo[] _screens = this.frontEndScreenStack.ToArray();
            ScreenStackInfo _info = _screens[0];

            if (topScreen != null && _info != null && (topScreen.m_PrefabShortName != _info.screenShortName))
            {
                UIManager.Instance.QueuePush(_info.screenShortName, _info.info);
                new_screen_created = true;

                this.frontEndScreenStack.Pop();
            }
        }            

        // Focus is given back to the new top screen only when no replacement push was started, no
        // overlap transition was asked for, and nothing else is waiting in the queue.
        if (!new_screen_created && !overlapTransition)
        {          

            if (queue.Count == 0)
            {
                UIScreen _top = TopScreen();
                if (_top != null)
                {
                    _top.OnFocus();
                }
            }

        }

        if (this.onScreenPostUpdate != null)
            this.onScreenPostUpdate(screen);

        this.isScreenBusy = false;
    }

    /// <summary>
    /// This will return the screen at the top_screen_index + the queued screens we will need to pop.
    /// the idea behind this is that it will allow us to rapidly pop screens.
    /// </summary>
    /// <returns></returns>
    protected UIScreen GetNextUnpoppedScreen()
    {

        // Every pop still in the queue will remove one entry from the top of pseudoStack. The next
        // screen that is not already due to be popped therefore sits at the index equal to that
        // count. Example: two pops queued and four screens shown gives pseudoStack[2].
        int numPops = 0;
        foreach (var q in queue)
        {
            if (q.popIt)
                numPops++;
        }

        // we check to see if there are any screens on the pseudoStack                         
        if (numPops >= pseudoStack.Count)
            return null;

        return pseudoStack[numPops];    // return the next unpopped screen, the top screen would be the index 0 screen
    }

    /// <summary>
    /// If the queue has a count greater then zero, we can return true in this check to determine
    /// if we have unprocessed screens that may get pushed.
    /// </summary>
    /// <returns></returns>
    public bool HasUnprocesssedScreens()
    {
        return this.queue.Count > 0;
    }

    /// <summary>
    /// Easier way to get the screens that are on the stack we care about when swiping looks
    /// pretty straightforward.
    /// </summary>
    /// <returns></returns>
    public UIScreen[] GetTopScreenDelta()
    {
        UIScreen[] screens = new UIScreen[2];

        // no need to display error messages if we don't have screens on the stack because
        // this is normal behavior
        screens[0] = (pseudoStack.Count > 0) ? pseudoStack[0] : null;
        screens[1] = (pseudoStack.Count > 1) ? pseudoStack[1] : null;

        return screens;
    }

    public void DisplayCurrentScreen(bool show)
    {
        if (!SceneFlowManager.Instance.InFrontEnd())
            return;

        UIScreen screen = this.TopScreen();
        if (screen != null)
        {
            // The main menu root is shown or hidden through MainMenuController rather than through
            // its own object.
            if (screen.GetComponent<MainMenuStackRoot>() != null)
                MainMenuController.Instance.gameObject.SetActive(show);
            else
                screen.gameObject.SetActive(show);
        }
        else
        {
            MainMenuController.Instance.gameObject.SetActive(show);
        }
    }

    [Conditional("DEBUG_UI")]
	protected void DebugPrintScreenStack()
    {
        StringBuilder sb = new StringBuilder();
		sb.AppendLine( "UIManager -- Screen Stack:" );
		
        foreach (var x in this.pseudoStack)
            sb.AppendLine( "{" + x.GetType().FullName + "}," );
	}

    public IEnumerator CacheScreens()
    {
        // Waits one frame before reporting that caching is done.
        yield return null;
        screensAreCached = true;
    }

    public bool IsScreenCachingDone()
    {
        return screensAreCached;
    }


    public class ScreenStackInfo
    {
        public string screenShortName;
        public UIScreen.ScreenInfo info;
        public ScreenStackInfo(string _name, UIScreen.ScreenInfo _info)
        {
            screenShortName = _name;
            info = _info;
        }
    }

    public class QueuedScreen
    {
        public UIScreen screen;
        public UIScreen.ScreenInfo info;
        public bool popIt;

        public QueuedScreen(UIScreen screen, UIScreen.ScreenInfo info, bool popIt)
        {
            this.screen = screen;
            this.info = info;
            this.popIt = popIt;
        }
    }

    #region Recover Previous Screens    
    /// <summary>
    /// Track progress of menu display
    /// </summary>
    public bool MenuRecoveryInProgress { get { return bMenuRecoveryInProgress; } }
    /// <summary>
    /// Recover Previous Screens stacked before battle started
    /// </summary>
    public void RecoverPreviousScreens(string _short_name = "" )
    {
        MainMenuController.Instance.QuestMapDirectJumpInProcess = true;
        coRecoverPreviousScreens = StartCoroutine( RecoverPreviousScreens_Routine( _short_name ) );
    }

    private IEnumerator RecoverPreviousScreens_Routine( string _short_name = "" )
    {
        bMenuRecoveryInProgress = true;
        ICWaitIndicator.Instance.ShowDarkPanelWithoutInputlock();

        while( InputLock.IsLocked() == true )
        {
            yield return null;
        }

        while( BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu() == true )
        {
            yield return null;
        }

        // Takes a snapshot of the saved path, oldest screen first, before waiting for the main
        // menu root.
        ScreenStackInfo[] _screens = this.savedFrontEndScreenStack.ToArray();

        // First, wait for MainMenuStackRoot to appear
        UIScreen _top = UIManager.Instance.TopScreen();
        while( _top == null || _top.m_PrefabShortName != "frontEnd_main_menu_root" )
        {
            _top = UIManager.Instance.TopScreen();
            yield return null;
        }

        // Make sure all screens comes into view!
        while( InputLock.IsLocked() == true )
        {
            yield return null;
        }       
        while( BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu() == true )
        {
            yield return null;
        }

        if( !string.IsNullOrEmpty( _short_name ) )
        {
            // When a short name is given, recovery stops at that screen and drops everything above
            // it. An unknown name leaves the whole path in.
            int tIndex = Array.FindIndex( _screens, s => s.screenShortName == _short_name );
            if( tIndex >= 0 )
            {
                _screens = _screens.Take( tIndex+1 ).ToArray();
            }
        }

        // CUI - Additional Hack. The User needs to be presented with the Quest Cyliner, in queued
        // pushes, so that they have the appropriately components feed in. Eve, Skill, Commodity, etc. Need
        // access to the Quest to properly feed the UI. Even if we made the assumption and queued all the screens
        // up; if we did so we'd have to give them time to properly ready. So this handles pulling in that screen info 
        // for the Reward Screens if that screen was in the queue. It must be implemented this way because the message
        // screens arrive before we ever call RecoverPreviousScreens();. Only then is the timing to feed that system 
        // requirement is appropriately available.
        ScreenStackInfo _rewardScreen = _screens.FirstOrDefault( s => s.screenShortName == "frontEnd_event" );
        if( _rewardScreen != null )
        {           
            ScreenStackInfo _cylinderScreen = _screens.FirstOrDefault( s => s.screenShortName == "frontEnd_cylinder" );
            // Before the screens are pushed again, the quest from the event screen's info is
            // copied into the cylinder screen's info, unless that info already has TargetQuest.
            if( _cylinderScreen != null && !_cylinderScreen.info.KeyExists("TargetQuest") )
            {                                
                QuestData _quest = _rewardScreen.info.Get<QuestData>("Quest");
                _cylinderScreen.info.Add( "TargetQuest", _quest );
            }
        }          

        for ( int i = 0; i < _screens.Length; ++i )
        {
            // Each saved screen is queued only once the previous push has finished and is showing
            // on top. This keeps the rebuilt path in its original order.
            while( UIManager.Instance.isScreenBusy == true )
            {
                yield return null;
            }            

            ScreenStackInfo screen = _screens[i];              
            UIManager.Instance.QueuePush( screen.screenShortName, screen.info );

            yield return null;

            // Waits until the pushed screen is on top. A push that never reaches the top keeps
            // this loop waiting until StopRecoverPreviousScreens is called.
            while( _top.m_PrefabShortName != screen.screenShortName )
            {
                _top = UIManager.Instance.TopScreen();
                yield return null;
            }
        }

        // Clear stack!
        savedFrontEndScreenStack.Clear();
        bMenuRecoveryInProgress = false;

        if( ICWaitIndicator.Instance.ShownDarkPanel )
        {
            ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
        }
    }
    /// <summary>
    /// Stop Previous Screens recovery
    /// </summary>
    public void StopRecoverPreviousScreens()
    {
        if( bMenuRecoveryInProgress == false )
            return;

        if( coRecoverPreviousScreens != null )
        {
            // Stopping partway leaves the screens pushed so far in place. Only the saved path and
            // the dark panel are cleared.
            StopCoroutine( coRecoverPreviousScreens );
            coRecoverPreviousScreens = null;
        }

        if( savedFrontEndScreenStack != null )
        {
            savedFrontEndScreenStack.Clear();
        }

        bMenuRecoveryInProgress = false;
        if( ICWaitIndicator.Instance.ShownDarkPanel )
        {
            ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
        }
    }

    private const float MenuRecoveryTimeOut = 15f;
    private bool bMenuRecoveryInProgress = false;
    private Coroutine coRecoverPreviousScreens = null;
    #endregion
}
