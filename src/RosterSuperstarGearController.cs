using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The gear tab of the superstar hub: one slot controller per gear slot of the wrestler. The static
/// calls send gear equip / gear level upgrade to the server (the UI waits for the reply).
/// </summary>
public class RosterSuperstarGearController : UITabScreen
{
    public const string INFO_WRESTLER = "wrestler";

    public List<RosterSuperstarGearSlotController> GearSlotControllers = new List<RosterSuperstarGearSlotController>();
    public UITweenController UpgradeSequenceTween;

    /// <summary>
    /// Set by the gear level up popup: the upgrade presentation plays when this tab gets focus.
    /// </summary>
    public bool upgardeSequenceOnFocus;

    private WrestlerItem mWrestler;

    public static void EquipGear(string wrestlerId, int slotIndex, MessageCallback callback)
    {
        TFServerOp op = Multiplayer.Multiplayer.EquipGear(Singleton<SessionManager>.Instance.theSession, wrestlerId, slotIndex, callback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GEAR_EQUIP, null, op);
        op.Execute();
    }

    public static void GearLevelUpgrade(string wrestlerId, MessageCallback callback)
    {
        TFServerOp op = Multiplayer.Multiplayer.GearLevelUpgrade(Singleton<SessionManager>.Instance.theSession, wrestlerId, callback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GEAR_LEVEL_UPGRADE, null, op);
        op.Execute();
    }

    public override void Populate(UIScreen.ScreenInfo info)
    {
        if (info != null)
        {
            mWrestler = info.TryGet<WrestlerItem>(INFO_WRESTLER);
        }
        // Each slot shows the gear of its index in the wrestler's current gear tier.
        JaegerGroupGearData gear = mWrestler == null ? null : DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(mWrestler.Form.GroupID);
        int tier = mWrestler == null ? -1 : mWrestler.GearLevel - 1;
        for (int i = 0; i < GearSlotControllers.Count; i++)
        {
            RosterSuperstarGearSlotController slot = GearSlotControllers[i];
            if (slot == null)
            {
                continue;
            }
            if (gear != null && tier >= 0 && tier < gear.TierCount && i < gear.Tiers[tier].Slots.Length && gear.Tiers[tier].Slots[i] != null)
            {
                slot.gameObject.SetActive(true);
                slot.Init(mWrestler, gear.Tiers[tier].Slots[i], i);
            }
            else
            {
                slot.gameObject.SetActive(false);
            }
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();
        if (upgardeSequenceOnFocus)
        {
            upgardeSequenceOnFocus = false;
            if (UpgradeSequenceTween != null)
            {
                UpgradeSequenceTween.Play();
            }
        }
    }
}
