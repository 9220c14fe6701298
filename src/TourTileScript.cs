/*
 * Drives one league tile on a tour-select screen. Populate takes the league's map template and
 * fills the tile from it: skyline, boss portrait, gem tint, progress and talent text. It then
 * picks one of two lock states, progression or time. Update keeps rechecking the time lock every
 * frame, but only for tiles that passed the progression check, and restyles the tile only when
 * that lock changes. StartUnlockSequence plays a timed unlock animation, and OnClick sends an
 * available league to its cylinder map. Populate must run before Update does anything, because
 * UpdateTimeLock returns while Cell is null.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class TourTileScript : MonoBehaviour
{
	private void Awake()
	{
		// Only runs in play mode when assets come from bundles; the locked-portrait material is
		// handed to the resource manager's fix-up before any lock state clones it.
		if (Application.isPlaying && this.LockedBossMat != null && LORNETIASingleton<LORNETIAResourceManager>.HasInstance && LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
		{
			LORNETIAResourceManager.FixLoadedResource(this.LockedBossMat);
		}
	}

	public void Populate(TourSelectController _controller, TourTileCell _cell)
	{
		this.tourController = _controller;
		this.Cell = _cell;
		// Both values are reset here because CheckMapLayoutData sets them only when a boss quest
		// resolves. Otherwise a recycled tile would keep the previous league's boss state.
		this.defeatedBoss = false;
		this.BossGemColor = default(Color);
		// Must come before SetUILockState(false), which reads defeatedBoss and the Cell.BGTheme
		// this call fills in.
		this.CheckMapLayoutData();
		this.SetUILockState(false);
		// timeLocked is cleared so the first UpdateTimeLock sees a change. That way a time-limited
		// inactive league is styled as locked right away.
		this.progressionLocked = false;
		this.timeLocked = false;
		this.StatusText.text = LORNETIALocalization.Get(_cell.League.Name).ToUpper();
		string source_path = "UI/Skylines/Skyline_" + _cell.BGTheme;
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(source_path, this.SkylineImage, null, null, false, true, null);
		PlayerSaveData saveData = Singleton<PlayerInfoScript>.Instance.SaveData;
		int selectedDifficulty = saveData.PlayerData.SelectedDifficulty;
		// A progression-locked tile stays locked for its lifetime: the time lock is never checked,
		// and Update skips it too.
		this.progressionLocked = !saveData.PVEProgressionData.IsLeagueUnlocked(selectedDifficulty, this.Cell.League);
		if (this.progressionLocked)
		{
			this.SetUILockState(true);
		}
		else
		{
			this.UpdateTimeLock();
		}
		// A cell with no progress entry shows "0 / 0", the stars of an empty StarProgress.
		this.ProgressionText.text = ((this.Cell.Progress != null) ? string.Format("{0} / {1}", this.Cell.Progress.CurrentStars, this.Cell.Progress.TotalStars) : "0 / 0");
		if (this.Cell.BossWrestler != null)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(this.Cell.BossWrestler.PortraitTextureBig, this.PortraitImage, null, null, false, true, null);
		}
		// Without a resolved boss, BossGemColor stays default(Color), so these images are tinted
		// fully transparent.
		Image[] bossColorImages = this.BossColorImages;
		for (int i = 0; i < bossColorImages.Length; i++)
		{
			bossColorImages[i].color = this.BossGemColor;
		}
		this.TalentText.text = this.Cell.RecommendedTalentScore.ToString();
		this.UpdateNewQuestStackCount();
	}

	public void UpdateNewQuestStackCount()
	{
		int count = 0;
		// Only recurrent, daily and event leagues can show the new-quest badge. For every other
		// quest line the badge reads "0".
		if (this.Cell.League.QuestLine == QuestLineEnum.Recurrent || this.Cell.League.QuestLine == QuestLineEnum.Daily || this.Cell.League.QuestLine == QuestLineEnum.Event)
		{
			count = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.CountNeverPlayedQuestInLeague(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty, this.Cell.League);
		}
		if (count > 0)
		{
			this.stackSpawner.SetCountString("!");
		}
		else
		{
			this.stackSpawner.SetCountString("0");
		}
	}

	private void Update()
	{
		if (!this.progressionLocked)
		{
			this.UpdateTimeLock();
		}
	}

	/// <summary>
	/// Restyles only on a change. For example, when a limited league goes inactive mid-session,
	/// timeLocked flips from false to true and the tile locks once; when it becomes active again it
	/// unlocks once, rather than being restyled each frame.
	/// </summary>
	private void UpdateTimeLock()
	{
		if (this.Cell == null)
		{
			return;
		}
		bool wasTimeLocked = this.timeLocked;
		// Refreshes the league's Active flag before it is read on the next line.
		this.Cell.League.CheckLeagueAvailability();
		this.timeLocked = (this.Cell.League.LimitedTimeLeague && !this.Cell.League.Active);
		if (this.timeLocked)
		{
			if (!wasTimeLocked)
			{
				this.SetUILockState(true);
			}
		}
		else if (wasTimeLocked)
		{
			this.SetUILockState(false);
		}
	}

	/// <summary>
	/// The locked branch leaves SelectButton untouched, while the unlocked branch turns it back on.
	/// </summary>
	private void SetUILockState(bool isLocked)
	{
		if (isLocked)
		{
			this.PromptText.text = LORNETIALocalization.Get("!!LOCKED");
			this.LockedGroup.SetActive(true);
			this.StatusFill.color = this.LockedColor;
			this.StatusFade.color = this.LockedColor;
			this.FauxGoButton.SetActive(false);
			this.ContinueBG.SetActive(false);
			this.SetColorTheme(this.LockedThemeColor);
			// Clones the material so the saturation change applies only to this portrait's copy
			// and not to the LockedBossMat asset.
			Material material = new Material(this.LockedBossMat);
			material.SetFloat("_Saturation", this.LockedBossDesatAmt);
			this.PortraitImage.material = material;
		}
		else
		{
			this.PromptText.text = (this.defeatedBoss ? LORNETIALocalization.Get("!!REPLAY") : LORNETIALocalization.Get("!!CONTINUE"));
			this.LockedGroup.SetActive(false);
			this.StatusFill.color = (this.defeatedBoss ? this.ReplayColor : this.UnlockedColor);
			this.StatusFade.color = (this.defeatedBoss ? this.ReplayColor : this.UnlockedColor);
			this.SelectButton.interactable = true;
			this.PortraitImage.material = null;
			this.FauxGoButton.SetActive(true);
			this.ContinueBG.SetActive(!this.defeatedBoss);
			Color color = this.defeatedBoss ? this.ReplayThemeColor : this.ContinueThemeColor;
			// Theme data for the tile's BGTheme, when found, takes precedence, so the replay and
			// continue theme colors apply only to themes without data.
			MapThemeData data = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(this.Cell.BGTheme, true);
			if (data != null)
			{
				color = data.GetTourTileColor();
			}
			this.SetColorTheme(color);
		}
	}

	private void SetColorTheme(Color _color)
	{
		Image[] themeColorImages = this.ThemeColorImages;
		for (int i = 0; i < themeColorImages.Length; i++)
		{
			themeColorImages[i].color = _color;
		}
		Image[] themeColorImagesDark = this.ThemeColorImagesDark;
		for (int i = 0; i < themeColorImagesDark.Length; i++)
		{
			// Each channel is scaled by ThemeColorDarkFrac, and the three-argument Color sets
			// alpha to 1. For example, (0.8, 0.4, 0.2) becomes (0.2, 0.1, 0.05).
			themeColorImagesDark[i].color = new Color(_color.r * this.ThemeColorDarkFrac, _color.g * this.ThemeColorDarkFrac, _color.b * this.ThemeColorDarkFrac);
		}
		this.StatusTextBG.color = new Color(_color.r * this.ThemeColorDarkFrac, _color.g * this.ThemeColorDarkFrac, _color.b * this.ThemeColorDarkFrac);
	}

	/// <summary>
	/// Fills the cell from the league's map template: theme, boss portrait
	/// and gem color, replay state and the first quest's talent score.
	/// </summary>
	public void CheckMapLayoutData()
	{
		LeagueData league = this.Cell.League;
		MapNodeTemplateData leagueMapTemplateData = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID, 0);
		if (leagueMapTemplateData == null)
		{
			// With no template, the cell keeps whatever BGTheme and talent score it already had.
			return;
		}
		// Fallback score, used when no Q1 quest is found before the loop ends or breaks.
		this.Cell.RecommendedTalentScore = 300;
		string bgtheme = leagueMapTemplateData.BGTheme;
		if (bgtheme != null)
		{
			// The tutorial variant is folded into the Orlando theme, so the skyline path and theme
			// lookup use Orlando assets.
			if (bgtheme == "Orlando_Tut")
			{
				bgtheme = "Orlando";
			}
			this.Cell.BGTheme = bgtheme;
		}
		else
		{
			this.Cell.BGTheme = "Generic";
		}
		List<object> mapNodeTemplateFromBlueprintsZip = MapNodeTemplateDataManager.GetMapNodeTemplateFromBlueprintsZip(leagueMapTemplateData.MapNodeJson);
		if (mapNodeTemplateFromBlueprintsZip == null)
		{
			return;
		}
		int highestQuestIndex = 0;
		using (List<object>.Enumerator enumerator = mapNodeTemplateFromBlueprintsZip.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Dictionary<string, object> node = enumerator.Current as Dictionary<string, object>;
				bool isBossNode = TFUtils.LoadBool(node, "b", false);
				// A node without "nid" is treated as "Q1".
				string nodeId = TFUtils.LoadString(node, "nid", "Q1");
				if (isBossNode)
				{
					MapNodeTemplateData mapNodeTemplateData = DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(league.ID, true);
					if (mapNodeTemplateData != null && this.GetBossInfo(nodeId, mapNodeTemplateData))
					{
						// Stops at the first boss that resolves. Nodes after it are never read, so
						// a Q1 listed after the boss leaves the score at 300.
						break;
					}
				}
				else
				{
					int questIndex = 0;
					// Drops the first character and parses the rest, so "Q12" gives 12. A
					// non-numeric remainder leaves questIndex at 0.
					int.TryParse(nodeId.Remove(0, 1), out questIndex);
					if (highestQuestIndex < questIndex)
					{
						highestQuestIndex = questIndex;
					}
				}
				// Also reached by boss nodes whose boss lookup failed.
				if (string.Equals(nodeId, "Q1"))
				{
					MapNodeTemplateData template = DataManager<MapNodeTemplateDataManager, MapNodeTemplateData>.Instance.GetData(league.ID, true);
					this.GetRecommendedTalentInfo(nodeId, template);
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when the node maps to a quest at the current game difficulty. It then sets
	/// the boss wrestler, the gem tint from the loadout's main gem, and defeatedBoss when that
	/// quest has at least one star.
	/// </summary>
	private bool GetBossInfo(string _id, MapNodeTemplateData _template)
	{
		if (_template.MapNodesAssignDict.ContainsKey(_id))
		{
			MapNodeClass mapNodeClass = _template.MapNodesAssignDict[_id];
			QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(mapNodeClass.qid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			if (dataWithDifficulty != null)
			{
				this.Cell.BossWrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(dataWithDifficulty.SetLoadout.WrestlerID, true);
				WrestlerItem wrestlerItem = new WrestlerItem(dataWithDifficulty.SetLoadout);
				this.BossGemColor = this.GetColorFromGem(wrestlerItem.GetMainGemType());
				int starCount = 0;
				Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty(), dataWithDifficulty, out starCount);
				this.defeatedBoss = (starCount > 0);
				return true;
			}
		}
		return false;
	}

	private Color GetColorFromGem(GemType gem)
	{
		// Dark gray, used for Black and for any gem type not listed below.
		Color result = new Color(0.21f, 0.18f, 0.21f);
		switch (gem)
		{
		case GemType.Black:
			break;
		case GemType.Red:
			result = new Color(0.91f, 0f, 0.15f);
			break;
		case GemType.Blue:
			result = new Color(0.12f, 0.63f, 0.93f);
			break;
		case GemType.Green:
			result = new Color(0f, 0.74f, 0f);
			break;
		case GemType.Yellow:
			result = new Color(0.94f, 0.95f, 0.05f);
			break;
		case GemType.Purple:
			result = new Color(0.53f, 0.06f, 0.74f);
			break;
		}
		return result;
	}

	/// <summary>
	/// Returns false, leaving the score untouched, when the node id is missing from the template or
	/// its quest has no data at the current difficulty.
	/// </summary>
	private bool GetRecommendedTalentInfo(string _id, MapNodeTemplateData _template)
	{
		if (_template.MapNodesAssignDict.ContainsKey(_id))
		{
			MapNodeClass mapNodeClass = _template.MapNodesAssignDict[_id];
			QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(mapNodeClass.qid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			if (dataWithDifficulty != null)
			{
				this.Cell.RecommendedTalentScore = dataWithDifficulty.GetRecommendedTalentScore(true);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True from StartUnlockSequence until the coroutine finishes its last step.
	/// </summary>
	public bool UNLOCKING
	{
		get
		{
			return this.mUnlocking;
		}
	}

	public void StartUnlockSequence()
	{
		this.mUnlocking = true;
		base.StartCoroutine(this.TourUnlockSequence());
	}

	/// <summary>
	/// Shows the locked look, waits VFXSpawnDelay seconds, spawns the unlock effect under
	/// VFXRootNode, then switches to NewColor after 0.1 s. With the default delay of 1, the whole
	/// sequence takes about 1.1 s.
	/// </summary>
	private IEnumerator TourUnlockSequence()
	{
		this.StatusFill.color = this.LockedColor;
		this.StatusFade.color = this.LockedColor;
		this.LockedGroup.SetActive(true);
		yield return new WaitForSeconds(this.VFXSpawnDelay);
		Singleton<ParticleCanvasController>.Instance.SpawnVFX(this.TourUnlockVFX, this.VFXRootNode.transform);
		yield return new WaitForSeconds(0.1f);
		this.StatusFill.color = this.NewColor;
		this.StatusFade.color = this.NewColor;
		this.LockedGroup.SetActive(false);
		this.mUnlocking = false;
	}

	public void OnClick()
	{
		// Once the controller has a selected tour, further taps on any tile are ignored.
		if (this.tourController.TourSelected)
		{
			return;
		}
		if (this.Cell.League != null)
		{
			this.Cell.League.CheckLeagueAvailability();
			// An inactive league triggers the circuit screen's not-active sequence, if that screen
			// exists, and does not select the tour.
			if (!LeagueDataManager.IsLeagueActive(this.Cell.League))
			{
				PVECircuitSelectController screen = Singleton<UIManager>.Instance.GetScreen<PVECircuitSelectController>();
				if (screen != null)
				{
					screen.StartLeagueNotActiveSequence();
				}
				return;
			}
		}
		this.tourController.SetTourSelected(this.Cell.League.ID);
		TourSelectController.ProceedToCylinderMap(this.Cell.League, MenuType.PVETourSelect);
		Singleton<MapCylinderController>.Instance.PlayMapSound(this.MapLoadSound);
	}

	public UITweenController ShowTween;

	public UITweenController HideTween;

	public TourTileCell Cell;

	public LORNETIATextMeshProUGUI TourIndexText;

	public LORNETIATextMeshProUGUI PromptText;

	public LORNETIATextMeshProUGUI ProgressionText;

	public LORNETIATextMeshProUGUI TalentText;

	public LORNETIATextMeshProUGUI TimeLockText;

	public Image PortraitImage;

	public Image SkylineImage;

	public LORNETIATextMeshProUGUI StatusText;

	public Image StatusTextBG;

	public Image StatusFill;

	public Image StatusFade;

	public Color NewColor;

	public Color LockedColor;

	public Color UnlockedColor;

	public Color ReplayColor;

	public Color LockedThemeColor;

	public Color ContinueThemeColor;

	public Color ReplayThemeColor;

	private Color BossGemColor;

	public Material LockedBossMat;

	public Image[] BossColorImages;

	public Image[] ThemeColorImages;

	public Image[] ThemeColorImagesDark;

	public GameObject LockedGroup;

	public GameObject FauxGoButton;

	public GameObject ContinueBG;

	public GameObject VFXRootNode;

	public Button SelectButton;

	/// <summary>
	/// Brightness factor applied to the dark theme images and the status text backing.
	/// </summary>
	private float ThemeColorDarkFrac = 0.25f;

	/// <summary>
	/// Saturation written into the locked portrait material copy.
	/// </summary>
	private float LockedBossDesatAmt = 0.35f;

	public GameObject TourUnlockVFX;

	public float VFXSpawnDelay = 1f;

	public AudioClip MapLoadSound;

	public StackBubbleSpawner stackSpawner;

	private TourSelectController tourController;

	/// <summary>
	/// Set only in Populate. While true, Update performs no time-lock checks.
	/// </summary>
	private bool progressionLocked;

	private bool timeLocked;

	private bool defeatedBoss;

	private const string skylineSourcePath = "UI/Skylines/";

	private bool mUnlocking;
}
