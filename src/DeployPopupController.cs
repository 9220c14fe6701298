/*
 * ShowDeployPopup stores the player type, as its int value, and the elimination flag in a
 * ScreenInfo and queues the popup; PushRoutine reads them back. PushRoutine then fills one tile
 * per filled slot of the user's or the opponent's team, marks the team's current index, and shows
 * the deploy button only for the user. Tiles report taps to SetSelectedCharacter, which keeps a
 * single highlighted tile. OnClickDeploy turns that tile's position into a team index for WPGame.
 */
using System.Collections;
using MisaFen;
using UnityEngine;

/// <summary>
/// The battle tag-in popup ("battle_deploy_popup"): one tile per wrestler of a team (the one in the
/// ring marked deployed). For the user's team the selected wrestler can be tagged in; the
/// opponent's team is shown only.
/// </summary>
public class DeployPopupController : UIScreen
{
    public const string prefabName = "battle_deploy_popup";
    public const string INFO_PLAYER_TYPE = "playerType";
    public const string INFO_FROM_ELIMINATION = "fromElimination";

    public DeployCharScript[] charTiles;
    public GameObject deployButton;

    private PlayerType mPlayerType;
    private bool mFromElimination;
    private DeployCharScript mSelected;

    public static void ShowDeployPopup(PlayerType playerType, bool fromElimination)
    {
        ScreenInfo info = new ScreenInfo();
        info.Add(INFO_PLAYER_TYPE, playerType.IntValue);
        info.Add(INFO_FROM_ELIMINATION, fromElimination);
        Singleton<UIManager>.Instance.QueuePush(prefabName, info);
    }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        // With no ScreenInfo the user's team is shown and fromElimination is false.
        mPlayerType = info != null ? info.TryGet<int>(INFO_PLAYER_TYPE) : PlayerType.User.IntValue;
        mFromElimination = info != null && info.TryGet<bool>(INFO_FROM_ELIMINATION);
        // Cleared so that a selection left from an earlier push cannot be deployed.
        mSelected = null;

        WPGame game = WPGame.Instance;
        bool isUser = mPlayerType.IntValue == PlayerType.User.IntValue;
        PlayerState[] team = isUser ? game.UserPlayers : game.OpponentPlayers;
        int current = isUser ? game.currentPlayerIndex : game.currentOpponentIndex;
        if (charTiles != null)
        {
            for (int i = 0; i < charTiles.Length; i++)
            {
                if (charTiles[i] == null)
                {
                    continue;
                }
                // Tile i shows team slot i, so a 3-slot team with 5 tiles hides tiles 3 and 4;
                // tiles over null slots are hidden too.
                bool used = team != null && i < team.Length && team[i] != null;
                charTiles[i].gameObject.SetActive(used);
                if (used)
                {
                    charTiles[i].Populate(team[i], i == current);
                }
            }
        }
        if (deployButton != null)
        {
            deployButton.SetActive(isUser);
        }
    }

    public void SetSelectedCharacter(DeployCharScript character)
    {
        if (mSelected != null && mSelected != character)
        {
            mSelected.ShowSelected(false);
        }
        mSelected = character;
        if (character != null)
        {
            character.ShowSelected(true);
        }
    }

    /// <summary>
    /// Tags the selected wrestler of the user's team in; the popup closes once the tag starts.
    /// </summary>
    public void OnClickDeploy()
    {
        if (mSelected == null || mPlayerType.IntValue != PlayerType.User.IntValue || charTiles == null)
        {
            return;
        }
        // This matches the team index because tile i was filled from team[i]; a tile that is not
        // in the array gives -1.
        int index = System.Array.IndexOf(charTiles, mSelected);
        if (WPGame.Instance.PlayerTagClicked(index, mFromElimination))
        {
            CloseScreen();
        }
    }

    public void OnClickClose()
    {
        CloseScreen();
    }
}
