/*
 * Fills one opponent tile and keeps it updated. Populate stores the opponent data, turns its
 * wrestler entries into items, and spawns one opponent character blade per item under the grid.
 * Each frame, Update fades the info panel by the tile's horizontal world position, so only tiles
 * near x = 0 show full details. IsClaimed toggles a squad-in-battle marker, and SetBoostCount
 * shows or hides a boost counter. The RPS coroutine waits until the tile is active before it
 * refreshes effects.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;

public class PVPOpponentMatchTileScript : MonoBehaviour
{
	public LORNETIATextMeshProUGUI OpponentName;

	public LORNETIATextMeshProUGUI OpponentElo;

	public LORNETIATextMeshProUGUI TeamTalent;

	[SerializeField]
	private GameObject OpponentCharacterBladeGrid;

	[SerializeField]
	private GameObject InfoRoot;

	[SerializeField]
	private GameObject SquadInBattleObj;

	[SerializeField]
	private GameObject OpponentEloGroup;

	[SerializeField]
	private UITweenController ShowInfoTween;

	[SerializeField]
	private UITweenController HideInfoTween;

	private PVPOffensiveSSController pvpController;

	private WPOpponentData mData;

	private PVEPrepScreenWrestlerSlot[] mOpponentSlots;

	public List<WrestlerItem> opponentItems;

	public GameObject BoostVFX;

	public LORNETIATextMeshProUGUI val_BoostCounter;

	public GameObject BuffVFX;

	public LORNETIATextMeshProUGUI BuffCountText;

	public List<CharacterBladeScript> opponentBlades;

	private bool _isClaimed;

	public System.Action onClickTalent;

	public WPOpponentData data => mData;

	public bool IsClaimed
	{
		get
		{
			return _isClaimed;
		}
		set
		{
			_isClaimed = value;
			SquadInBattleObj.SetActive(_isClaimed);
		}
	}

	/// <summary>
	/// The controller is looked up once through the parent's ancestors and then reused. Its
	/// isFactionFeud flag is read at the end to hide the Elo group.
	/// </summary>
	public void Populate(WPOpponentData aData, bool _player_owned_ss = false)
	{
		if (pvpController == null)
		{
			pvpController = base.transform.parent.GetComponentInParent<PVPOffensiveSSController>();
		}
		mData = aData;
		List<WrestlerItem> items = new List<WrestlerItem>();
		if (mData.wrestlerData != null)
		{
			// Null entries are skipped. Entries that already carry an item reuse it. Otherwise an
			// item is built only if the ID resolves in the wrestler data manager, so unknown IDs
			// are dropped and there can be fewer blades than wrestlerData entries.
			for (int i = 0; i < mData.wrestlerData.Length; i++)
			{
				if (mData.wrestlerData[i] == null)
				{
					continue;
				}
				if (mData.wrestlerData[i].wrestlerItem != null)
				{
					items.Add(mData.wrestlerData[i].wrestlerItem);
					continue;
				}
				if (DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(mData.wrestlerData[i].ID) != null)
				{
					items.Add(new WrestlerItem(mData.wrestlerData[i], 0, _player_owned_ss));
				}
			}
		}
		opponentItems = items;
		// Old blades are destroyed and the list is cleared before rebuilding, so calling Populate
		// again does not stack blades.
		OpponentCharacterBladeGrid.transform.DestroyAllChildren();
		opponentBlades.Clear();
		for (int i = 0; i < opponentItems.Count; i++)
		{
			CharacterBladeScript blade = OpponentCharacterBladeGrid.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_opponent")).GetComponent<CharacterBladeScript>();
			opponentBlades.Add(blade);
			// The loop index is passed as the blade's position within the opponent lineup.
			blade.Populate(opponentItems[i], isOpponent: true, i);
			blade.onClickRPS = blade.ShowRPSPopup;
		}
		if ((bool)OpponentName)
		{
			OpponentName.text = mData.playerName;
		}
		if ((bool)OpponentElo)
		{
			OpponentElo.text = mData.elo.ToString();
		}
		if ((bool)TeamTalent)
		{
			TeamTalent.text = mData.talent.ToString();
		}
		if (pvpController.isFactionFeud)
		{
			OpponentEloGroup.SetActive(value: false);
		}
		UpdateBoostCount();
	}

	public void UpdateBoostCount()
	{
	}

	/// <summary>
	/// Any count below 1, including the default 0 and negatives, hides the VFX and leaves the
	/// counter text as it was.
	/// </summary>
	public void SetBoostCount(int boostCount = 0)
	{
		if (boostCount < 1)
		{
			BoostVFX.SetActive(value: false);
			return;
		}
		BoostVFX.SetActive(value: true);
		val_BoostCounter.text = boostCount.ToString();
	}

	/// <summary>
	/// Optionally waits _wait seconds, then yields one frame at a time until the object is active
	/// in the hierarchy, so the refresh only runs once the tile is visible.
	/// </summary>
	public IEnumerator UpdateRPSFXSequence(float _wait = 0f)
	{
		if (_wait != 0f)
		{
			yield return new WaitForSeconds(_wait);
		}
		while (!base.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		UpdateRPSFX();
	}

	private void UpdateRPSFX()
	{
	}

	public void StopRPSCoroutine()
	{
	}

	/// <summary>
	/// Asks the screen manager for the controller and opens its info view with fixed arguments; if
	/// no such screen is found, nothing happens.
	/// </summary>
	public void OnClickInfo()
	{
		PVPOffensiveSSController screen = Singleton<UIManager>.Instance.GetScreen<PVPOffensiveSSController>();
		if (screen != null)
		{
			screen.ShowSSInfo(0, true);
		}
	}

	private void Update()
	{
		float hideDistance = 1.2f;
		float opaqueDistance = 0.1f;
		// Outside ±1.2 the panel is hidden, and within ±0.1 it is fully opaque. Between those,
		// alpha = 1 − (|x| − 0.1) / 1.1; for example, x = 0.65 gives a fade of 0.5 and an alpha of
		// 0.5.
		if (!(base.gameObject.transform.position.x < hideDistance) || !(base.gameObject.transform.position.x > 0f - hideDistance))
		{
			InfoRoot.SetActive(value: false);
			return;
		}
		if (base.gameObject.transform.position.x < opaqueDistance && base.gameObject.transform.position.x > 0f - opaqueDistance)
		{
			InfoRoot.SetActive(value: true);
			InfoRoot.GetComponent<CanvasGroup>().alpha = 1f;
			return;
		}
		float fade = (Mathf.Abs(base.gameObject.transform.position.x) - opaqueDistance) / (hideDistance - opaqueDistance);
		InfoRoot.SetActive(value: true);
		InfoRoot.GetComponent<CanvasGroup>().alpha = 1f - fade;
	}
}
