/*
 * Shows one faction member row from FactionMemberTileData. Populate fills the name, role, level,
 * power and last-online labels and sets a staggered refresh timer. Update then rewrites the
 * last-online text about every 30 seconds once a session is ready. A tap forwards to the data's
 * click callback, and tapping the talent opens a tooltip with the exact power value.
 */
using MisaFen;
using TMPro;
using UnityEngine;

public class FactionMemberTileController : MonoBehaviour
{
	[Header("Faction Member Tile")]
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI memberName;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI level;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI role;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI power;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI teamwork;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI rank;
	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI lastOnline;
	[SerializeField]
	private UIToolTipController.Config tooltipCovfefe;
	[SerializeField]
	private GameObject tooltipTarget;

	public FactionMemberTileData data;

	private int powerVal;

	/// <summary>
	/// Seconds left before the next last-online refresh; Update counts it down every frame.
	/// </summary>
	private float timeUtilNextUpdate = 30f;

	public void Populate(FactionMemberTileData _data)
	{
		if (_data != null)
		{
			data = _data;

			memberName.text = _data.UserData.Name;

			role.text = _data.UserData.GetRoleName();

			level.text = LORNETIALocalization.Get("!!LEVEL") + _data.UserData.PlayerLevel.ToString();

			// Kept so the tooltip can show the exact number while the label shows a truncated
			// form.
			powerVal = _data.UserData.PlayerPower;
			power.text = UnityUtils.FormatTruncateLargeNum(powerVal);

			lastOnline.text = _data.UserData.GetLastOnlineText();

			// The extra delay is rank modulo 10, so rank 23 waits 33 seconds before its first
			// refresh and rank 40 waits 30.
			timeUtilNextUpdate = 30.0f + data.UserData.PlayerRankInFaction % 10; //  this is so any player list with a lot of players won't make all the profiles pings lambda at the same time
		}
	}

	private void Update()
	{
		timeUtilNextUpdate -= Time.deltaTime;
		// The countdown keeps falling below zero while no session is ready, so the refresh fires
		// on the first ready frame, and later refreshes wait a flat 30 seconds.
		if (timeUtilNextUpdate <= 0 && SessionManager.HasInstance && SessionManager.Instance.IsReady())
		{
			timeUtilNextUpdate = 30.0f;
			lastOnline.text = data.UserData.GetLastOnlineText();
		}
	}

	public void OnClick()
	{
		if (data != null)
		{
			data.OnClick();
		}
	}

	public void OnTapTotalTalent()
	{
		string tooltipCovfefeStr = LORNETIALocalization.Get("!!ROSTER_TOTAL_TALENT");
		// N0 adds group separators and drops decimals under the current culture, so 1234567 shows
		// as 1,234,567 in English.
		tooltipCovfefeStr = tooltipCovfefeStr.Replace("<val>", powerVal.ToString("N0"));
		UIToolTipController.Instance.Show(tooltipTarget, tooltipCovfefe, tooltipCovfefeStr);
	}
}
