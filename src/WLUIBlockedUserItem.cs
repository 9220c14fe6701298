/*
 * A row in the blocked-user list. Clicking it asks for confirmation, and confirming unblocks the
 * stored UUID, saves, and notifies the chat controller if one exists.
 */
using MisaFen;
using UnityEngine;

public class WLUIBlockedUserItem : MonoBehaviour
{
	public TMPro.LORNETIATextMeshProUGUI Name;

	public string UUID { get; set; }

	private void OnUnblockUser()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UnblockUser(UUID);
		Singleton<PlayerInfoScript>.Instance.SaveWP(null);
		// Unity's bool conversion is false for a missing or destroyed controller.
		if ((bool)WLUIChatController.Instance)
		{
			WLUIChatController.Instance.OnUnblockedPlayer(UUID);
		}
	}

	public void OnClicked()
	{
		Singleton<SimplePopupController>.Instance.ShowPrompt(MisaFen.LORNETIALocalization.Get("!!USER_BLOCK_UNBLOCK_PROMPT_TITLE"), string.Format(MisaFen.LORNETIALocalization.Get("!!USER_BLOCK_UNBLOCK_PROMPT_MESSAGE"), Name.text), OnUnblockUser, null, SimplePopupController.PopupPriority.Normal);
	}
}
