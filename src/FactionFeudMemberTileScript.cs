/*
 * Fills one roster or leaderboard row with text and visibility toggles, either from a live
 * FactionFeudMember through Populate or from a leaderboard record through PopulateLeaderboard.
 * Each UI reference is checked before it is written, so a prefab can leave out fields it does not
 * show. Populate stores the member that onClickMember later sends to the fight card screen.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class FactionFeudMemberTileScript : MonoBehaviour
{
	[Header("Data")]
	public LORNETIATextMeshProUGUI Val_ListNum;
	public LORNETIATextMeshProUGUI Val_Rank;
	public LORNETIATextMeshProUGUI Val_Level;
	public LORNETIATextMeshProUGUI Val_MemberName;
	public LORNETIATextMeshProUGUI Val_MemberRole;
	public LORNETIATextMeshProUGUI Val_MemberLevel;
	public LORNETIATextMeshProUGUI Val_TalentScore;
	public LORNETIATextMeshProUGUI Val_LastOnline;
	public LORNETIATextMeshProUGUI Val_CostToJoin;
	public LORNETIATextMeshProUGUI Val_ClaimedBy;
	public LORNETIATextMeshProUGUI Val_Superstars;
	public Image WarScoreIcon;
	public Image FeudWarScoreIcon;
	public LORNETIATextMeshProUGUI Val_WarScore;
	public LORNETIATextMeshProUGUI Val_FeudWarScore;
	public GameObject MyFlag;

	[Header("Ready / Non Ready")]
	public GameObject TalentRoot;
	public GameObject NoTalentRoot;
	public GameObject ReadyRoot;
	public GameObject NotReadyRoot;

	[Header("Available / Unavailable")]
	public GameObject AvailableRoot;
	public GameObject UnavailableRoot;


	public FactionFeudMember Entry;
	public string memberID;

	private bool mIsMyself = false;
	public int index = 0;

	/// <summary>
	/// A warScoreOverride of -1 means "use entry.warScore". Any other value is shown instead, so
	/// passing 250 displays "250" whatever the member's stored score is.
	/// </summary>
	public void Populate(FactionFeudMember entry, int warScoreOverride = -1)
	{
		Entry = entry;
		memberID = entry.ID;

		if (Val_Rank)
			Val_Rank.text = entry.GetRank().ToString();

		if (Val_Level)
			Val_Level.text = entry.GetLevel().ToString();

		if (Val_MemberName)
			Val_MemberName.text = string.IsNullOrEmpty(entry.name) ? string.Empty : entry.name;

		if (Val_MemberRole)
			Val_MemberRole.text = string.IsNullOrEmpty(entry.GetRole()) ? string.Empty : AllianceUserData.LoadLocalizedRole(entry.data.Role);

		if (Val_MemberLevel)
			Val_MemberLevel.text = entry.GetLevel() == 0 ? string.Empty : entry.data.PlayerLevel.ToString();

		if (Val_TalentScore)
			Val_TalentScore.text = entry.totalTalent.ToString();

		if (Val_LastOnline)
			Val_LastOnline.text = entry.GetLastOnline();

		if (Val_Superstars)
			Val_Superstars.text = MisaFen.LORNETIALocalization.Get("!!SUPERSTARS") + ": " + entry.GetUninjuredWrestlerCount() + " / " + entry.GetTotalWrestlerCount();

		// While brawling, the war-score icon and value are shown and the feud ones hidden. Every
		// other state does the reverse.
		if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
		{
			if (FeudWarScoreIcon != null)
			{
				FeudWarScoreIcon.gameObject.SetActive(false);
			}
			if (WarScoreIcon != null)
			{
				WarScoreIcon.gameObject.SetActive(true);
			}
			if (Val_FeudWarScore != null)
			{
				Val_FeudWarScore.gameObject.SetActive(false);
			}
			if (Val_WarScore != null)
			{
				Val_WarScore.gameObject.SetActive(true);
			}
			if (Val_WarScore)
			{
				if (warScoreOverride == -1)
				{
					Val_WarScore.text = entry.warScore.ToString();
				}
				else
				{
					Val_WarScore.text = warScoreOverride.ToString();
				}
			}
		}
		else
		{
			if (FeudWarScoreIcon != null)
			{
				FeudWarScoreIcon.gameObject.SetActive(true);
			}
			if (WarScoreIcon != null)
			{
				WarScoreIcon.gameObject.SetActive(false);
			}
			if (Val_FeudWarScore != null)
			{
				Val_FeudWarScore.gameObject.SetActive(true);
			}
			if (Val_WarScore != null)
			{
				Val_WarScore.gameObject.SetActive(false);
			}
			if (Val_FeudWarScore)
			{
				if (warScoreOverride == -1)
				{
					Val_FeudWarScore.text = entry.warScore.ToString();
				}
				else
				{
					Val_FeudWarScore.text = warScoreOverride.ToString();
				}
			}
		}
		// This writes Val_WarScore again in every state. In non-brawling states it is hidden but
		// still holds the current score.
		if (Val_WarScore)
		{
			if (warScoreOverride == -1)
			{
				Val_WarScore.text = entry.warScore.ToString();
			}
			else
			{
				Val_WarScore.text = warScoreOverride.ToString();
			}
		}
		if (Val_ListNum != null)
		{
			// Populate reads index but never sets it, so a fresh tile with index 0 shows "1".
			Val_ListNum.text = (index + 1).ToString();
		}
	}

	/// <summary>
	/// Only the display fields and index are updated here. Entry and memberID keep whatever an
	/// earlier Populate left in them.
	/// </summary>
	public void PopulateLeaderboard(FactionFeudLeaderboardMemberEntryData entry, int newIndex = 0)
	{
		index = newIndex;
		if (Val_Rank)
			Val_Rank.text = entry.rank.ToString();

		if (Val_MemberName)
			Val_MemberName.text = entry.name;

		if (Val_MemberRole)
			Val_MemberRole.text = AllianceUserData.LoadLocalizedRole(entry.role);

		if (Val_MemberLevel)
			Val_MemberLevel.text = entry.level.ToString();

		if (Val_WarScore)
			Val_WarScore.text = entry.score.ToString();
		
		if (Val_ListNum != null)
		{
			Val_ListNum.text = (index + 1).ToString();
		}
		
		if (MyFlag != null)
		{
			// The flag is cleared first, so a reused tile does not keep a flag from its previous
			// entry. It is matched by name, so every entry sharing the local player's name gets
			// flagged.
			MyFlag.SetActive(false);
			if (entry.name == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name)
			{
				MyFlag.SetActive(true);
			}
		}
	}

	public void onClickMember()
	{
		// Without both a current feud and an opponent matchup, the click does nothing. When it
		// does act, the member is always passed as an opponent.
		if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null && Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
		{
			var history = new UIScreen.ScreenInfo();
			history.Add("FactionFeud", Singleton<FactionFeudManager>.Instance.curFactionFeud);
			history.Add("FactionFeudMember", this.Entry);
			history.Add("FactionFeudMemberAllianceName", Singleton<FactionFeudManager>.Instance.curOpponentMatchup.name);
			history.Add("IsOpponentFactionFeudMember", true);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_fightcard", history);
		}
	}

	public void RedrawFactionFeudData(FactionFeudMember entry)
	{
		// No override is passed, so the redraw shows entry.warScore, and the list number comes
		// from the current index.
		Populate(entry);
	}

}
