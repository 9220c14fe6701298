using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The faction edit screen (frontEnd_allianceCreate): a player without a faction founds one here
/// (name, description, logo); a player with one edits its description. The faction's logo tiles
/// (FactionLogoTileData) are chosen through FactionChooseLogoController.
/// </summary>
public class FactionEditController : UIScreen
{
    public const string PREFAB_NAME = "frontEnd_allianceCreate";

    /// <summary>
    /// Recruitment status of a new faction: anyone may join.
    /// </summary>
    public const string RECRUITMENT_OPEN = "open";

    [Header("Faction Edit")]
    [SerializeField]
    private InputField nameField;
    [SerializeField]
    private InputField descriptionField;
    [SerializeField]
    private Image logoImage;
    [SerializeField]
    private LORNETIATextMeshProUGUI logoNameText;

    private AllianceLogoData mLogo;
    private bool mCreating;

    public override void Setup()
    {
    }

    void OnEnable()
    {
        ICMultiplayer.Instance.onProcessPlayerAlliance += OnProcessPlayerAlliance;
    }

    void OnDisable()
    {
        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onProcessPlayerAlliance -= OnProcessPlayerAlliance;
        }
    }

    /// <summary>
    /// Creating when the player has no faction; else the faction's own values are shown and its
    /// name can't change.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
        mCreating = !alliance.hasRealAllianceName();
        nameField.text = mCreating ? string.Empty : alliance.Name;
        nameField.interactable = mCreating;
        descriptionField.text = mCreating ? string.Empty : alliance.Description;
        SetLogo((mCreating ? null : AllianceLogoDataManager.Instance.GetLogoData(alliance.Symbol)) ?? AllianceLogoDataManager.Instance.GetDefaultLogoData());
        return base.PushRoutine(info);
    }

    public void OnClickChooseLogo()
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(FactionChooseLogoController.INFO_LOGO_DATA, mLogo);
        info.Add(FactionChooseLogoController.INFO_LOGO_SELECT_CALLBACK, (System.Action<AllianceLogoData>)SetLogo);
        UIManager.Instance.QueuePush(FactionChooseLogoController.PREFAB_NAME, info);
    }

    /// <summary>
    /// Founds the faction (a name is needed and may hold no profanity) or saves the edited
    /// description; profanity in the description is masked.
    /// </summary>
    public void OnClickConfirm()
    {
        string description = ProfanityFilterDataManager.Instance.ReplaceProfanity(descriptionField.text.Trim());
        if (!mCreating)
        {
            if (description != Singleton<AllianceManager>.Instance.PlayerAlliance.Description)
            {
                TFServerOp edit = Multiplayer.Multiplayer.SetAllianceDescription(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, description);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, edit);
                edit.Execute();
            }
            CloseScreen();
            return;
        }

        string name = nameField.text.Trim();
        if (!AllianceData.isRealAllianceName(name) || ProfanityFilterDataManager.Instance.ContainsProfanity(name))
        {
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_INVALID_NAME_TITLE"), LORNETIALocalization.Get("!!ERR_INVALID_NAME_BODY"));
            return;
        }

        // ProcessPlayerAlliance reports the ALLIANCE_CREATED reply as SuccessCreate while this is set.
        WLGlobals.CREATING_ALLIANCE = true;
        TFServerOp op = Multiplayer.Multiplayer.CreateAlliance(Singleton<SessionManager>.Instance.theSession, name, description, mLogo == null ? string.Empty : mLogo.ID, RECRUITMENT_OPEN, OnCreateAllianceCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.ALLIANCE_CREATED, null, op);
        op.Execute();
    }

    private void OnCreateAllianceCallback(bool success, Dictionary<string, object> dict)
    {
        if (!success)
        {
            WLGlobals.CREATING_ALLIANCE = false;
        }
    }

    private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
    {
        if (result == ICMultiplayer.AllianceProcessResult.SuccessCreate)
        {
            CloseScreen();
        }
        else if (result == ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists)
        {
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!NAME_TAKEN_TITLE"), LORNETIALocalization.Get("!!NAME_TAKEN_MESSAGE"));
        }
    }

    private void SetLogo(AllianceLogoData logo)
    {
        mLogo = logo;
        if (logo == null)
        {
            return;
        }
        logoNameText.text = LORNETIALocalization.Get(logo.Name);
        logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(logo);
    }
}
