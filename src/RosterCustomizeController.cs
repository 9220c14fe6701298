/*
 * Shows the current wrestler on the roster customize screen. On low-end devices with
 * enable_low_res_sprites set, it shows a 2D portrait. Otherwise it spawns a 3D model once the
 * front-end wrestler controller reports its models loaded. A pending wait coroutine is tracked so
 * that a newer load request stops the older one. It also sends alliance heal requests through the
 * multiplayer layer.
 */
using System.Collections;
using MisaFen;
using Multiplayer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RosterCustomizeController : Singleton<RosterCustomizeController>
{
	public GameObject IncreaseXPButtonObject;

	public GameObject MaxXPButtonObject;

	public GameObject EvoButtonObject;

	public GameObject EvoButtonLockedObject;

	public GameObject EvoButtonReadyObject;

	public UITweenController EvoButtonReadyTween;

	public LORNETIATextMeshProUGUI WrestlerName;

	public Image Roster_2d_Character_Texture;

	public Image Roster_2d_Background_Texture;

	public bool enable_low_res_sprites;

	private WrestlerItem mWrestlerToLoading;

	/// <summary>
	/// Handle of WrestlerToLoadWait; LoadWrestlerModelAndStats stops it before handling each new
	/// request.
	/// </summary>
	private Coroutine mWrestlerToLoadCoRoutine;

	public void UpdateWrestlerAfterEvo()
	{
	}

	private void Update()
	{
		if (!Singleton<SessionManager>.Instance.IsReady())
		{
			return;
		}
	}

	public void RefreshWrestlerTile(WrestlerItem _w)
	{
	}

	public void RefreshWrestlerList()
	{
	}

	public void OnClickSortButton(bool _tf)
	{
	}

	public void PopulateStatsTabPane()
	{
	}

	/// <summary>
	/// Builds the heal request from the wrestler's unique ID, form ID, the current server time and
	/// the recovery time. It then blocks the UI until HEAL_REQUEST_SENT for that op, resubscribes
	/// PubNub, and only then executes the op.
	/// </summary>
	private IEnumerator RequestAllianceHelp(WrestlerItem wrestler)
	{
		TFServerOp op = Multiplayer.Multiplayer.SendHealRequest(Singleton<SessionManager>.Instance.theSession, wrestler.UniqueId, wrestler.Form.ID, UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc), wrestler.GetTimeOfRecovery());
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.HEAL_REQUEST_SENT, null, op);
		PubNubManager.Instance.ForceResubscribe();
		op.Execute();
		yield return null;
	}

	/// <summary>
	/// Removes any spawned environment, shows both 2D images and clears the old sprite, so the
	/// previous portrait is not shown while the big portrait loads on demand.
	/// </summary>
	public void SpawnWrestler2dSprite(WrestlerItem wrestler)
	{
		if (Singleton<FrontEndWrestlerController>.Instance.EnvironmentSpawn != null)
		{
			UnityEngine.Object.DestroyObject(Singleton<FrontEndWrestlerController>.Instance.EnvironmentSpawn);
			Singleton<FrontEndWrestlerController>.Instance.EnvironmentSpawn = null;
		}
		if (Roster_2d_Background_Texture != null)
		{
			Roster_2d_Background_Texture.gameObject.SetActive(value: true);
		}
		if (Roster_2d_Character_Texture != null)
		{
			Roster_2d_Character_Texture.gameObject.SetActive(value: true);
			if (Roster_2d_Character_Texture.sprite != null)
			{
				Roster_2d_Character_Texture.sprite = null;
			}
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, Roster_2d_Character_Texture, null, null, retryOnError: false, disableProgressBar: true, null, 0.5f);
		}
	}

	public void LoadWrestlerModelAndStats()
	{
		if (mWrestlerToLoadCoRoutine != null)
		{
			StopCoroutine(mWrestlerToLoadCoRoutine);
		}
		WrestlerItem currentWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		if (KFFLODManager.IsLowEndDevice() && enable_low_res_sprites)
		{
			SpawnWrestler2dSprite(currentWrestler);
		}
		else if (Singleton<FrontEndWrestlerController>.Instance.ModelLoadingDone)
		{
			// The immediate model path records the wrestler in slot 0 of the player state before
			// spawning it into slot 0.
			Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] = currentWrestler;
			StartCoroutine(Singleton<FrontEndWrestlerController>.Instance.SpawnWrestlerModel(currentWrestler, 0));
		}
		else
		{
			mWrestlerToLoadCoRoutine = StartCoroutine(WrestlerToLoadWait(currentWrestler, 0));
		}
	}

	/// <summary>
	/// Polls every 0.05 s until models finish loading, then spawns the stored wrestler in the given
	/// slot and clears both the stored item and the handle.
	/// </summary>
	private IEnumerator WrestlerToLoadWait(WrestlerItem _witem, int _slot)
	{
		mWrestlerToLoading = _witem;
		while (!Singleton<FrontEndWrestlerController>.Instance.ModelLoadingDone)
		{
			yield return new WaitForSeconds(0.05f);
		}
		StartCoroutine(Singleton<FrontEndWrestlerController>.Instance.SpawnWrestlerModel(mWrestlerToLoading, _slot));
		mWrestlerToLoading = null;
		mWrestlerToLoadCoRoutine = null;
	}
}
