/*
 * PushRoutine reads the mode and the requirement text from ScreenInfo and defaults to the rules
 * modal. It fills the title and body from localized text and shows the loot button only in
 * lootConfirm mode. In lootConfirm mode the requirement text replaces "{0}" in the description.
 * OnClickLoot closes the modal and opens the gacha screen, through the bottom menu when one
 * exists.
 */
using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// The faction feud modals ("frontEnd_factionfeud_modals"): the feud rules, or the "get this
/// superstar" prompt for a slot requirement (ScreenInfo "reqString") that leads to the loot screen.
/// </summary>
public class FactionFeudModalsScript : UIScreen
{
    public enum modalModes
    {
        feudRules,
        lootConfirm,
    }

    public const string infoModalMode = "modalMode";
    public const string infoReqString = "reqString";

    public LORNETIATextMeshProUGUI titleText;
    public LORNETIATextMeshProUGUI bodyText;
    public GameObject buttonLootObject;

    public modalModes modalMode { get; private set; }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        modalMode = info != null ? info.TryGet<modalModes>(infoModalMode) : modalModes.feudRules;
        string reqString = info != null ? info.TryGet<string>(infoReqString) : null;

        string title;
        string body;
        if (modalMode == modalModes.lootConfirm)
        {
            title = LORNETIALocalization.Get("!!FC_GET_SS_TITLE");
            // A missing requirement string leaves an empty gap where "{0}" stood.
            body = LORNETIALocalization.Get("!!FC_GET_SS_DESC").Replace("{0}", reqString ?? string.Empty);
        }
        else
        {
            title = LORNETIALocalization.Get("!!FF_RULES_TITLE");
            body = LORNETIALocalization.Get("!!FF_RULES_DESC");
        }
        if (titleText != null)
        {
            titleText.text = title;
        }
        if (bodyText != null)
        {
            bodyText.text = body;
        }
        if (buttonLootObject != null)
        {
            buttonLootObject.SetActive(modalMode == modalModes.lootConfirm);
        }
        Debug.Log("[FactionFeudModal] " + title + ": " + body);
    }

    public void OnClickClose()
    {
        CloseScreen();
    }

    /// <summary>
    /// Goes to the loot screen to get the required superstar.
    /// </summary>
    public void OnClickLoot()
    {
        // Set before CloseScreen, so the close runs with automatic tweening off.
        TweenAutomatically = false;
        CloseScreen();
        // With a bottom menu, the gacha screen opens through its Gacha button; otherwise the gacha
        // prefab is pushed directly.
        if (Singleton<BottomMenuController>.HasInstance)
        {
            Singleton<BottomMenuController>.Instance.OnClickButton(MenuType.Gacha);
        }
        else
        {
            Singleton<UIManager>.Instance.QueuePush(GachaMainController.prefabName);
        }
    }
}
