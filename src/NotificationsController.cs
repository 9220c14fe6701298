/*
 * Popup screen with one toggle per local notification kind that writes each toggle's state,
 * inverted, into the player's disableNotifications array. PushRoutine loads the toggles from saved
 * data before the screen shows. Each per-kind handler updates the array and marks it changed, then
 * recomputes the master toggle, while OnToggleAll pushes one value into every toggle. Update saves
 * at most once per second while changes are pending. The preventLoop flag guards against re-entry
 * while one method sets toggles that may call back into another.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsController : PopupContentScreen 
{
    public const string PREFAB_NAME = "frontEnd_notifications";

    /// <summary>
    /// Pairs a UI Toggle with background objects that are shown or hidden with it. isOn reads false
    /// for a hidden toggle, so a hidden toggle never counts as on.
    /// </summary>
    [System.Serializable]
    public class NotificationToggle
    {
        public Toggle toggle;
        public GameObject[] bgElements;

        public bool isActive   { 
            get { return toggle.gameObject.activeSelf; }
            set { 
                toggle.gameObject.SetActive(value); 

                if (bgElements != null)
                {
                    foreach (var element in bgElements) {
                        element.SetActive(value);
                    }
                }
            }
        }
        public bool isOn 
        { 
            get { return isActive && toggle.isOn; } 
            set { toggle.isOn = value; } }
    }

    [Header("Notifications")]
    [SerializeField] Toggle allToggle;
    [SerializeField] NotificationToggle toggleJaegersRepaired;
    [SerializeField] NotificationToggle toggleFreeLoot;
    [SerializeField] NotificationToggle toggleDailyPatrol;
    [SerializeField] NotificationToggle toggleLTEEvents;
    [SerializeField] NotificationToggle toggleCashContract;

    private bool isChanged;
    private float lastUpdate;
    private bool preventLoop = false;

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        SetTitle(MisaFen.LORNETIALocalization.Get("!!NOTIFICATIONS_TITLE"), false, -1);

        // Stored flags mean disabled, so each toggle is on when its flag is false.
        toggleCashContract.isOn = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)WPPlayerData.DisableNotificationType.CashContractBagReady] == false;
        toggleJaegersRepaired.isOn = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)WPPlayerData.DisableNotificationType.WrestlerFullHealthAll] == false;
        toggleDailyPatrol.isOn = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)WPPlayerData.DisableNotificationType.NewDailyPatrol] == false;
        toggleFreeLoot.isOn = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)WPPlayerData.DisableNotificationType.FreeLoot] == false;
        toggleLTEEvents.isOn = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)WPPlayerData.DisableNotificationType.NewLTE] == false;
        // The cash contract toggle is hidden unless contracts are active and the player has one.
        // Once hidden, its isOn reads false, which feeds into the master toggle.
        toggleCashContract.isActive = MisaFen.Singleton<UIManager>.Instance.HCContracts_Active && MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract != null;
        // Runs after every toggle is set, so the master toggle reflects their final state.
        UpdateAllToggle();

        return base.PushRoutine(info);
    }

    private void UpdateDisableNotifications(WPPlayerData.DisableNotificationType type, bool isOn)
    {
        // Returns early when the stored flag already matches. Re-applying the same value therefore
        // neither marks the data changed nor triggers a save.
        if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)type] == !isOn)
        {
            return;
        }

        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.disableNotifications[(int)type] = !isOn;
        isChanged = true;
    }

    #region Mono Events

    private void Update()
    {
        // Throttles saving: a pending change is saved only after more than one second of Time.time
        // has passed since the last save. Until then isChanged stays set and a later frame saves
        // it.
        if (isChanged && Time.time - lastUpdate > 1)
        {
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP(null);
            isChanged = false;
            lastUpdate = Time.time;
        }
    }

    #endregion

    // Get whether any toggles are on
    private bool IsAnyToggleOn()
    {
        // Hidden toggles count as off here because NotificationToggle.isOn includes isActive.
        return (toggleCashContract.isOn || toggleJaegersRepaired.isOn ||
                toggleDailyPatrol.isOn || toggleFreeLoot.isOn || toggleLTEEvents.isOn );
    }

    // Set All to On / Off based on other toggles
    private void UpdateAllToggle()
    {
        // Setting allToggle.isOn can raise its change event. The flag makes any nested call to
        // this method or to OnToggleAll return at once.
        if (preventLoop) { return; }
        preventLoop = true;  
        allToggle.isOn = IsAnyToggleOn();
        preventLoop = false;
    }

    // Toggle All to On / Off
    public void OnToggleAll(bool isOn)
    {
        if (preventLoop) { return; }
        preventLoop = true;  
        // Hidden toggles are set too, but their isOn keeps reading false while they are inactive.
        toggleCashContract.isOn = isOn;
        toggleJaegersRepaired.isOn = isOn;
        toggleDailyPatrol.isOn = isOn;
        toggleFreeLoot.isOn = isOn;
        toggleLTEEvents.isOn = isOn;
        preventLoop = false;
    }

    #region Events

    public void OnToggleCashContractBagReady(bool isOn)
    {
        UpdateDisableNotifications(WPPlayerData.DisableNotificationType.CashContractBagReady, isOn);
        UpdateAllToggle();
    }

    // Called when any wrestler health is full
    public void OnToggleWrestlerFullHealthAll(bool isOn)
    {
        UpdateDisableNotifications(WPPlayerData.DisableNotificationType.WrestlerFullHealthAll, isOn);
        UpdateAllToggle();
    }

    // Called when new daily patrol
    public void OnToggleNewDailyPatrol(bool isOn)
    {
        UpdateDisableNotifications(WPPlayerData.DisableNotificationType.NewDailyPatrol, isOn);
        UpdateAllToggle();
    }

    public void OnToggleFreeLoot(bool isOn)
    {
        UpdateDisableNotifications(WPPlayerData.DisableNotificationType.FreeLoot, isOn);
        UpdateAllToggle();
    }

    public void OnToggleFeudEnded(bool isOn)
    {
    }

    // Called when new LTE is available
    public void OnToggleNewLTE(bool isOn)
    {
        UpdateDisableNotifications(WPPlayerData.DisableNotificationType.NewLTE, isOn);
        UpdateAllToggle();
    }

    public void OnToggleInactive(bool isOn)
    {
    }

    #endregion
}
