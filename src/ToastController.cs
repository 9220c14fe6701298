/*
 * Queues toast notifications and plays them one at a time in a single coroutine. Static helpers
 * build a QueueItem named after a Config and pass it to Show when an instance exists. Show merges
 * repeats into the playing or queued item instead of adding new toasts. DoShow dequeues an item
 * and waits until CanShow passes and block is false, then checks once that the FTUE is complete.
 * It applies the matching Config and plays the show tween, an idle period and the hide tween,
 * refreshing the description when the quantity changes. Stop and OnDisable cancel playback, and
 * OnClickToast follows the current item's deep link.
 */
using System.Collections;
using System.Collections.Generic;

using MisaFen;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ToastController : Singleton<ToastController> {

    /// <summary>
    /// quantity is added to when a later toast with the same config is merged in. The Mission
    /// fields are used only when MissionToast is true.
    /// </summary>
    public class QueueItem {
        public string configName;
        public int quantity;
        public bool MissionToast;
        public bool MissionNew;
        public string MissionTitle;
        public MissionType MissionType;
        public int MissionTarget = 0;
        public int MissionProgress = 0;
        public string simpleTextMessage;
        public string onClickDeepLinkUri;
    }
    /// <summary>
    /// Items are played in first-in, first-out order. Stop can filter them out by config name.
    /// </summary>
    private Queue<QueueItem> mShowQueues = new Queue<QueueItem>();

    [System.Serializable]
    public struct Config {
        public string id;
        public Sprite icon;
        public float iconScale; //exposed scale for icons so we can be less restricted on the texture sizes for our icons
        public string titleTextRef;
        public string descTextRef;
        public string descTextMultiRef;
        public Color color;
        public float extraDelay; //secs
    }
    /// <summary>
    /// ApplyConfig uses the first entry whose id equals the item's configName.
    /// </summary>
    public Config[] configs;

    public Image iconImage;
    public LORNETIATextMeshProUGUI title;
    public LORNETIATextMeshProUGUI description;
    public LORNETIATextMeshProUGUI progress;

    public UITweenController showTween;
    public UITweenController hideTween;

    public static void ShowAllianceHelpReceived() {
        // Without an instance the toast is dropped, not kept for later.
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "AllianceHelpReceived";
            item.quantity = 1;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowItemReceived() {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "ItemReceived";
            item.quantity = 1;
            item.onClickDeepLinkUri = "whiplash://dat.Action.inventory";
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowHCReceived(int _quantity) {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "HCReceived";
            item.quantity = _quantity;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowRosterLockFC() {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "RosterLockFC";
            item.quantity = 1;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowRosterLockFF() {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "RosterLockFF";
            item.quantity = 1;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowInjuredWrestler() {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "InjuredWrestler";
            item.quantity = 1;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public static void ShowMissionProgress(string _id, int _progress, int _target, bool _new = false) {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            // If the mission ID has no data, nothing is queued.
            MissionData mission = DataManager<MissionDataDataManager, MissionData>.Instance.GetData(_id, true);
            if (mission != null) {
                item.configName = "MissionProgress";
                item.MissionToast = true;
                item.MissionNew = _new;
                item.MissionTitle = mission.Description;
                item.MissionType = mission.Type;
                item.MissionTarget = _target;
                item.MissionProgress = _progress;
                // Mission items carry quantity 0, so merging never changes a count for them.
                item.quantity = 0;
                item.onClickDeepLinkUri = "whiplash://dat.Action.missions";
                Singleton<ToastController>.Instance.Show(item);
            }
        }
    }

    public static void ShowSimpleText(string text, string onClickDeepLinkUri = null) {
        if (Singleton<ToastController>.HasInstance) {
            QueueItem item = new QueueItem();
            item.configName = "SimpleText";
            item.simpleTextMessage = text;
            item.quantity = 0;
            item.onClickDeepLinkUri = onClickDeepLinkUri;
            Singleton<ToastController>.Instance.Show(item);
        }
    }

    public void Show(QueueItem _item) {
        // A repeat of the playing config adds to its quantity. DoShow notices the change and
        // redraws the text. Example: HCReceived is playing with 5 and ShowHCReceived(3) arrives,
        // so the shown amount becomes 8. Mission toasts never merge into the playing one.
        if (mPlayingRout != null && mPlayingCurrent != null && mPlayingCurrent.configName == _item.configName && !_item.MissionToast) {
            mPlayingCurrent.quantity += _item.quantity;
        }
        else {
            QueueItem last = null;
            // A non-mission item merges into the first queued item with the same config. A mission
            // item updates every queued entry with the same title and lower progress. Example:
            // queued 2/10, new 3/10 updates the queued entry to 3/10; new 2/10 finds no match and
            // is enqueued.
            foreach (var qi in mShowQueues) {
                if (qi.configName == _item.configName) {
                    if (!_item.MissionToast) {
                        last = qi;
                        break;
                    }
                    else {
                        if (_item.MissionTitle == qi.MissionTitle && _item.MissionProgress > qi.MissionProgress) {
                            qi.MissionTarget = _item.MissionTarget;
                            qi.MissionProgress = _item.MissionProgress;
                            last = qi;
                        }
                    }
                }
            }

            if (last != null) {
                last.quantity += _item.quantity;
            }
            else {
                mShowQueues.Enqueue(_item);
            }
        }

        // Only one coroutine runs, and it drains the whole queue, including items added while it
        // plays.
        if (mPlayingRout == null) {
            mPlayingRout = StartCoroutine(DoShow());
        }
    }

    private int ApplyConfig(QueueItem itm) {
        // Stays -1 when no config matches. The item is then shown with whatever the previous toast
        // left, including the button state.
        int cfgInd = -1;
        //find config index
        for (int i = 0; i < configs.Length; i++) {
            if (configs[i].id == itm.configName) {
                cfgInd = i;
                break;
            }
        }

        if (cfgInd != -1) {
            // Check if the Toast tray message has a deep link assigned
            Button.interactable = ToastButtonScale.enabled = !string.IsNullOrEmpty(itm.onClickDeepLinkUri);

            if (!itm.MissionToast) {
                //set Icon and Title
                if (iconImage) {
                    if (configs[cfgInd].icon) {
                        iconImage.gameObject.SetActive(true);
                        iconImage.sprite = configs[cfgInd].icon;
                        float scale = configs[cfgInd].iconScale;
                        iconImage.transform.localScale = new Vector3(scale, scale, 1f);
                    }
                    else {
                        iconImage.gameObject.SetActive(false);
                    }
                }
                if (title != null) {
                    if (!string.IsNullOrEmpty(configs[cfgInd].titleTextRef)) {
                        // For the two RosterLock configs the title is neither shown nor changed
                        // here, so it keeps the state the previous toast left.
                        if (configs[cfgInd].id != "RosterLockFC" && configs[cfgInd].id != "RosterLockFF") {
                            title.gameObject.SetActive(true);
                            title.text = LORNETIALocalization.Get(configs[cfgInd].titleTextRef);
                        }
                    }
                    else {
                        title.gameObject.SetActive(false);
                    }
                }


                //set Description
                RefreshQuantity(cfgInd, itm.quantity);
                // The progress line is used only by mission toasts.
                progress.gameObject.SetActive(false);
            }
            else {
                //set Icon
                if (iconImage) {
                    if (configs[cfgInd].icon) {
                        iconImage.gameObject.SetActive(false);
                    }
                    else {
                        iconImage.gameObject.SetActive(false);
                    }
                }

                title.gameObject.SetActive(false);

                //set Title
                if (description) {
                    if (!string.IsNullOrEmpty(itm.MissionTitle)) {
                        description.gameObject.SetActive(true);
                        description.text = itm.MissionTitle;
                    }
                    else {
                        description.gameObject.SetActive(false);
                    }
                }
                //Set Progress
                if (progress) {
                    if (!string.IsNullOrEmpty(configs[cfgInd].descTextRef)) {
                        //get progress format from config
                        progress.gameObject.SetActive(true);
                        progress.text = LORNETIALocalization.Get(configs[cfgInd].descTextRef);
                        // Placeholders are filled from the item. Example: for a localized text of
                        // "<progress>/<target>" with progress 3 and target 10, the result is
                        // "3/10".
                        progress.text = progress.text.Replace("<progress>", itm.MissionProgress.ToString());
                        progress.text = progress.text.Replace("<target>", itm.MissionTarget.ToString());
                    }
                    else {
                        progress.gameObject.SetActive(false);
                    }
                }
            }
        }
        return cfgInd;
    }

    private void RefreshQuantity(int configIndex, int quantity) {
        if (configIndex >= 0) {
            Config cfg = configs[configIndex];

            if (description != null) {
                // The multi format is chosen when quantity is above 1 or there is no single text,
                // provided a multi format exists. Example: quantity 3 passes GetFormattedNumber(3)
                // as {0}.
                if ((quantity > 1 || string.IsNullOrEmpty(cfg.descTextRef)) && !string.IsNullOrEmpty(cfg.descTextMultiRef)) {
                    //get description format from config
                    description.gameObject.SetActive(true);
                    // A formatting error is swallowed. The label is still active and keeps its
                    // earlier text.
                    try {
                        string fmt = LORNETIALocalization.Get(cfg.descTextMultiRef);
                        description.text = string.Format(fmt, LORNETIALocalization.GetFormattedNumber(quantity));
                    }
                    catch (System.Exception) {

                    }
                }
                else if (!string.IsNullOrEmpty(cfg.descTextRef)) {
                    description.gameObject.SetActive(true);
                    description.text = LORNETIALocalization.Get(cfg.descTextRef);
                }
                else if (!string.IsNullOrEmpty(mPlayingCurrent.simpleTextMessage)) {
                    description.gameObject.SetActive(true);
                    description.text = LORNETIALocalization.Get(mPlayingCurrent.simpleTextMessage);
                }
                else {
                    description.gameObject.SetActive(false);
                }
            }
        }
    }

    public void Stop(string _config_name = null) {

        // A null or empty name stops the playing toast and clears the whole queue.
        bool all = string.IsNullOrEmpty(_config_name);
        bool stopCurShowing = all;

        //Stop playing one
        if (mPlayingRout != null) {
            if (!stopCurShowing &&
                mPlayingCurrent != null &&
                mPlayingCurrent.configName == _config_name) {
                stopCurShowing = true;
            }

            // Stopping the coroutine leaves any tween where it was, and mPlayingCurrent is not
            // cleared.
            if (stopCurShowing) {
                StopCoroutine(mPlayingRout);
                mPlayingRout = null;
                mPlayingState = ShowState.None;
            }
        }

        if (mPlayingRout == null) {
            mPlayingState = ShowState.None;
        }


        //Clears all, or items with config_name filtered
        if (all) {
            mShowQueues.Clear();
        }
        else {
            // The queue is rebuilt without the named config, keeping the order of the remaining
            // items.
            List<QueueItem> keepList = new List<QueueItem>();
            foreach (var itm in mShowQueues) {
                if (itm.configName != _config_name) {
                    keepList.Add(itm);
                }
            }

            mShowQueues.Clear();
            foreach (var itm in keepList) {
                mShowQueues.Enqueue(itm);
            }
        }
    }

    private enum ShowState {
        None,
        Showing,
        Idle,
        Hiding
    }

    private QueueItem mPlayingCurrent;
    private Coroutine mPlayingRout;
    private ShowState mPlayingState = ShowState.None;
    private float mPlayingCurIdleTime;
    /// <summary>
    /// Set once the FTUE is found complete, so later toasts skip the tutorial lookup.
    /// </summary>
    private bool mFtueChecked;

    [System.NonSerialized]
    public bool block = false; //Used by FTUE to hold Toats until expand/collapse finish
    /// <summary>
    /// Idle seconds between the end of the show tween and the start of the hide tween.
    /// </summary>
    public float idleDelay = 1.5f;
    public float idleDelayForMission = 2f;

    [SerializeField] private Button Button = null;
    [SerializeField] private UIButtonScale ToastButtonScale = null;

    bool CanShow() {
        // The FTUE clause lets a toast through only once TutorialController exists, because
        // DoShow's gate reads TutorialController.Instance until mFtueChecked is set.
        return !InputLock.IsLocked() &&
            (!Singleton<ICWaitIndicator>.HasInstance || (!Singleton<ICWaitIndicator>.Instance.Shown && !Singleton<ICWaitIndicator>.Instance.ShownDarkPanel)) &&
            (mFtueChecked || Singleton<TutorialController>.HasInstance);
    }

    private IEnumerator DoShow() {
        // The button stays off until ApplyConfig enables it for an item with a deep link.
        Button.interactable = ToastButtonScale.enabled = false;
        while (mShowQueues.Count > 0) {
            // The item becomes current before the wait, so repeats arriving meanwhile merge into
            // it through Show.
            mPlayingCurrent = mShowQueues.Dequeue();

            //Wait until we are no longer blocked
            do {
                // The do-while always waits at least one frame before each toast.
                yield return null;
            } while (!CanShow() || block);

            //FTUE gate check
            if (!mFtueChecked) {
                // If the FTUE is not complete, the current item and all queued ones are discarded.
                // The break then reaches the final reset.
                if (!Singleton<TutorialController>.Instance.IsFTUEComplete()) {
                    //STOP (exit entire routine)
                    mShowQueues.Clear();
                    mPlayingRout = null;
                    break;
                }
                else {
                    mFtueChecked = true;
                }
            }


            // Stores the starting quantity so that merges made during show and idle can be
            // detected.
            int curQuantity = mPlayingCurrent.quantity;
            int curCfgInd = ApplyConfig(mPlayingCurrent);

            //Show
            mPlayingState = ShowState.Showing;
            if (showTween) {
                bool isTweenPlaying = true;
                // The callback clears the flag when the tween finishes. The loop meanwhile redraws
                // the quantity if it changes.
                showTween.PlayWithCallback(() => { isTweenPlaying = false; }, true);
                while (isTweenPlaying) {
                    if (curQuantity != mPlayingCurrent.quantity) {
                        curQuantity = mPlayingCurrent.quantity;
                        RefreshQuantity(curCfgInd, curQuantity);
                    }
                    yield return null;
                }
            }

            //Idle
            mPlayingState = ShowState.Idle;
            // Example: with idleDelay 1.5, idleDelayForMission 2 and a MissionProgress extraDelay
            // of 0.5, a mission toast idles for 2.5 seconds.
            float delayTime = idleDelay;
            // curCfgInd is -1 when no config matched; the plain idleDelay is used then.
            if (curCfgInd >= 0 && configs[curCfgInd].id == "MissionProgress") {
                delayTime = (idleDelayForMission) ;
            }

            if (curCfgInd >= 0) {
                delayTime += configs[curCfgInd].extraDelay;
            }

            mPlayingCurIdleTime = 0f;
            // Time counts only while CanShow passes. Any blocked frame resets the timer, so the
            // full delay starts over. The block flag is not checked here.
            while (mPlayingCurIdleTime < delayTime) {
                if (curQuantity != mPlayingCurrent.quantity) {
                    curQuantity = mPlayingCurrent.quantity;
                    RefreshQuantity(curCfgInd, curQuantity);
                }

                if (CanShow()) {
                    mPlayingCurIdleTime += Time.deltaTime;
                }
                else {
                    //gate blocked, reset counter
                    mPlayingCurIdleTime = 0f;
                }

                yield return null;
            }

            //Hide
            mPlayingState = ShowState.Hiding;
            if (hideTween) {
                bool isTweenPlaying = true;
                hideTween.PlayWithCallback(() => { isTweenPlaying = false; }, true);
                while (isTweenPlaying) {
                    yield return null;
                }
            }
        }

        // Reached when the queue is empty or the FTUE gate stopped the routine. It lets the next
        // Show start a new coroutine.
        mPlayingState = ShowState.None;
        mPlayingRout = null;
        mPlayingCurrent = null;
    }


    void OnDisable() {
        //Stop all
        Stop();
    }

    public void OnClickToast() {
        //Validation to make sure things are loaded
        if (BottomMenuController.Instance.isExpandLocked) {
            return;
        }

        bool hideMainMenu = false;
        // Each known link opens its screen only when that screen is not already open.
        if (mPlayingCurrent.onClickDeepLinkUri == "whiplash://dat.Action.missions") {
            MissionMainController mission = UIManager.Instance.GetScreen<MissionMainController>();
            if (mission == null) {
                DeepLinkManager.Instance.HandleOnDeepLinkRequested(new System.Uri(mPlayingCurrent.onClickDeepLinkUri), true);
            }
        }
        else if (mPlayingCurrent.onClickDeepLinkUri == "whiplash://dat.Action.alliance") {
            FactionHomeController alliance = UIManager.Instance.GetScreen<FactionHomeController>();
            if (alliance == null) {
                DeepLinkManager.Instance.HandleOnDeepLinkRequested(new System.Uri(mPlayingCurrent.onClickDeepLinkUri), true);
            }
        }
        else if (mPlayingCurrent.onClickDeepLinkUri == "whiplash://dat.Action.inventory") {
            InventoryController inventory = UIManager.Instance.GetScreen<InventoryController>();
            if (inventory == null) {
                DeepLinkManager.Instance.HandleOnDeepLinkRequested(new System.Uri(mPlayingCurrent.onClickDeepLinkUri), true);
                // The top screen is checked after the deep link is handled. The main menu is
                // hidden when that screen is a cash contract or mission screen.
                if (UIManager.Instance.TopScreen() is CashContractDetailsController) hideMainMenu = true;
                if(UIManager.Instance.TopScreen() is MissionMainController) hideMainMenu = true;
            }
        }
        else if (mPlayingCurrent.onClickDeepLinkUri.Contains("whiplash://dat.Action.rbe")) {
            RBEEventDetailsController rbe = UIManager.Instance.GetScreen<RBEEventDetailsController>();
            if (rbe == null) {
                DeepLinkManager.Instance.HandleOnDeepLinkRequested(new System.Uri(mPlayingCurrent.onClickDeepLinkUri), true);
            }
        }

        

        if(hideMainMenu){
            MainMenuController.Instance.HideTween.Play();
        }

        return;
    }

}
