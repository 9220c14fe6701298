/*
 * Drives one PVE event or book tile in the mode-select list. Populate fills its labels, background
 * art, lock, new and timer states from a CircuitTileCell for the player's selected difficulty, and
 * rebuilds child chapter tiles. A click on a tile with no chapters opens the cylinder map;
 * otherwise it toggles expand or collapse. Each toggle builds a command sequence that runs the
 * chapter tweens and animates the layout element's minHeight through an iTween-driven coroutine.
 * activeTween holds the running sequence and blocks new toggles until it completes, or until the
 * tile is disabled or its chapters are rebuilt.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Commands;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PVEEventTileScript : ModeSelectPVETile
{

	#region Datas

	[Header("PVE Event Tile")]
	public LORNETIATextMeshProUGUI eventNameText;
	public LORNETIATextMeshProUGUI minPowerText;
	public LORNETIATextMeshProUGUI maxPowerText;
	public LORNETIATextMeshProUGUI progressText;
	public LORNETIATextMeshProUGUI eventDescText;
	public LORNETIATextMeshProUGUI timerText;

	public Image		   BGImage;
	public GameObject[]	BGExtensionObjs;
	public GameObject	  BGContainerObj;

	public GameObject	  hardModeBadge;
	public GameObject	  timerGroup;
	public GameObject	  lockedGroup;
	public GameObject	  progressGroup;
	public GameObject	  newBadgeObj;
	public GameObject	  hideBGArtGroup;
	public Transform		chapterGroup;
	public GameObject	   chapterTilePrefab;
	public GameObject	   chapterTileSpacerObj;
	public GameObject	   unlockVFXPrefab;
	public Transform		unlockVFXTarget;
	public UITweenController unlockTween;

	public LayoutElement	mainLayoutElement;
	public StackBubbleSpawner stackSpawner;
	public AudioClip		ExpandSound;
	public AudioClip		CollapseSound;

	[Header("Expand and collapse chapters")]
	public float			ExpandTime	   = 0.1f;
	public iTween.EaseType  expandEaseType	= iTween.EaseType.easeInOutSine;
	public float			collapseTime	  = 0.1f;
	public iTween.EaseType  collapseEaseType = iTween.EaseType.easeInOutSine;

	public List<PVEChapterTileScript> chapters = new List<PVEChapterTileScript>();
	/// <summary>
	/// Tile height before expansion, measured once on the first expand; zero means it has not been
	/// measured yet.
	/// </summary>
	private float					   originalHeight;
	/// <summary>
	/// Collapsed minHeight, read in Awake before any tween changes the layout element;
	/// ClearChapters and the collapse sequence restore it.
	/// </summary>
	private float					   minHeight;
	private Command					 activeTween;
	/// <summary>
	/// Path of the texture last sent to the loader, so repeated Populate calls with the same book
	/// texture skip the reload.
	/// </summary>
	private string					  lastLoadedBookTexture;
	private CanvasRenderer[]			bgArtGroupRenderers;
	private Graphic					 hideBGArtGroupGraphic;
	/// <summary>
	/// Set once the event timer reaches zero. It stops further timer updates and blocks clicks
	/// until the next Populate resets it.
	/// </summary>
	private bool						mIsEnded;

	#endregion

	#region Accessors

	public CircuitTileCell tileData { get; private set; }

	public bool IsExpanded { get; private set; }

	public bool IsTweening => activeTween != null;
	#endregion

	private void Awake()
	{
		minHeight = mainLayoutElement.minHeight;
	}

	private void Start()
	{
		hideBGArtGroupGraphic = hideBGArtGroup.GetComponent<Graphic>();
		bgArtGroupRenderers   = hideBGArtGroup.GetComponentsInChildren<CanvasRenderer>();
	}

	private void OnDisable()
	{
		StopTween();
	}

	void Update()
	{
		UpdateBGImageFill();

		// Populate turns on the timer group only for event quest lines, so other tiles skip the
		// countdown.
		if (timerGroup.activeSelf)
		{
			if(mIsEnded)
			{
				return;
			}

			uint timeLeft = tileData.League.GetTimeLeft();
			// timeLeft is unsigned, so zero is the only ended case.
			if (timeLeft > 0)
			{
				timerText.text = PlayerInfoScript.BuildSeasonDaysString((int)timeLeft);
			}
			else
			{
				mIsEnded = true;
				timerText.text = LORNETIALocalization.Get("!!ENDED");
				// An ended event collapses its chapters; the call does nothing if the tile is
				// locked, mid-tween or already collapsed.
				SetExpandCollapse(false);
			}
		}

	}

	private bool _cull;
	public  bool Cull
	{
		get { return _cull; }
		set
		{
			_cull = value;

			// The renderer array is filled in Start, so before then the setter only stores the
			// value. Turning culling off marks both graphics dirty so they are rebuilt for
			// display.
			if (bgArtGroupRenderers != null) {
				foreach(var renderer in bgArtGroupRenderers) {
					if (renderer != null) {
						renderer.cull = value;
					}
				}

				if (!_cull) {
					hideBGArtGroupGraphic.SetAllDirty();
					BGImage.SetAllDirty();
				}
			}
		}
	}

	public void OnClickTile()
	{
		// Locked and ended tiles ignore clicks.
		if (lockedGroup.activeSelf)
			return;

		if (mIsEnded)
		{
			return;
		}

		// A tile with no chapter tiles goes straight to the map at the selected difficulty instead
		// of expanding.
		if (chapters.Count == 0)
		{
			ModeSelectPVEController.ProceedToCylinderMap(tileData.League, MenuType.PVECylinderMap, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty);
		}
		else
		{
			SetExpandCollapse(!IsExpanded);
		}

		OnClicked();
	}

	public void SetExpandCollapse(bool toExpand)
	{
		// The toggle is refused while locked, while a sequence is running, or when the tile is
		// already in the requested state.
		if (lockedGroup.activeSelf)
			return;

		if (IsTweening)
			return;

		if (toExpand == IsExpanded)
			return;

		activeTween = !IsExpanded
			? BuildChapterIntroTweens()
			: BuildChapterOutroTweens();
		// OnTweenComplete clears activeTween when the sequence ends, which lets the next toggle
		// through.
		activeTween.onComplete += OnTweenComplete;
		activeTween.Start();

		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(ExpandSound, false);
	}

	private void ClearChapters()
	{
		// Destroys every chapter tile and resets height, spacer and expanded state, so Populate
		// can rebuild from scratch without stale children or a running tween.
		foreach (var chapter in chapters)
		{
			Destroy(chapter.gameObject);
		}
		chapters.Clear();

		mainLayoutElement.minHeight = minHeight;
		chapterTileSpacerObj.SetActive(false);
		IsExpanded = false;

		StopTween();
	}

	public void Populate(CircuitTileCell tileData)
	{
		this.tileData = tileData;
		var difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

		if (tileData.League.IsBook)
		{
			eventNameText.text = LORNETIALocalization.Get(tileData.League.BookName);
			eventDescText.text = LORNETIALocalization.Get(tileData.League.BookDescription) ?? string.Empty;
		}
		else
		{
			eventNameText.text = LORNETIALocalization.Get(tileData.League.Name);
			eventDescText.text = string.Empty;
		}

		progressText.text = $"{tileData.Progress.CurrentStars} / {tileData.Progress.TotalStars}";
		// The selected difficulty indexes the talent arrays, and a missing entry shows "0". For
		// example, difficulty 2 with a two-element talentMin array shows "0".
		minPowerText.text = tileData.info.talentMin.Length <= difficulty ? "0" : tileData.info.talentMin[difficulty].ToString();
		maxPowerText.text = tileData.info.talentMax.Length <= difficulty ? "0" : tileData.info.talentMax[difficulty].ToString();

		hardModeBadge.SetActive(difficulty > 0);

		var bookTexture = tileData.League.BookTexture;
		if (!string.IsNullOrEmpty(bookTexture))
		{
			if (bookTexture != lastLoadedBookTexture)
			{
				lastLoadedBookTexture = bookTexture;
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(lastLoadedBookTexture, BGImage, null, null, false, true, null, .5f);
			}
			else
			{
				// The same texture was already requested, so the image is shown only if a sprite
				// has actually arrived.
				BGImage.enabled = BGImage.sprite != null;
			}
		}
		else
		{
			BGImage.enabled = false;
		}

		// Setting timer
		timerGroup.SetActive(tileData.League.QuestLine == QuestLineEnum.Event);
		mIsEnded = false;

		// Chapters are cleared before the unlock check, so a locked tile is left with no chapter
		// tiles.
		ClearChapters();
		// Progress entries are keyed by the difficulty written as a string, such as "1" for
		// difficulty 1.
		if (tileData.ProgressInfo.ContainsKey(difficulty.ToString()) && tileData.ProgressInfo[difficulty.ToString()].Unlocked)
		{
			lockedGroup.SetActive(false);
			PopulateChapters();
		}
		else
		{
			lockedGroup.SetActive(true);
		}

		if (tileData.League.IsNew())
		{
			progressGroup.SetActive(false);
			newBadgeObj.SetActive(true);

			// If this is a new event and it's unlocked, log the current time
			if(lockedGroup.activeSelf == false)
			{
				// Only an unlocked new tile records its last-seen time.
				DataManager<LeagueDataManager, LeagueData>.Instance.LogLastSeenTime(tileData.League);
			}
		}
		else
		{
			progressGroup.SetActive(true);
			newBadgeObj.SetActive(false);
		}

		// The "!" badge needs both the book and the difficulty to be unseen, and is suppressed
		// while the new badge is showing.
		if (PVEStackCountManager.Instance.IsBookUnseen(tileData.League.BookID) && PVEStackCountManager.Instance.IsDifficultyUnseen(tileData.League.BookID, PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty) && !tileData.League.IsNew() )
		{
			stackSpawner.gameObject.SetActive(true);
			stackSpawner.SetCountString("!", false);
		}
		else
		{
			stackSpawner.gameObject.SetActive(false);
		}
	}

	private void PopulateChapters()
	{
		// Display chapters if this is a book
		if (!string.IsNullOrEmpty(tileData.League.BookID))
		{
			// Chapters are the leagues that share this tile's BookID; inactive ones get no tile.
			var chapterDatas = LeagueDataManager.GetLeagueListByBookID(tileData.League.BookID);
			if ( chapterDatas != null )
			{
				foreach (var chapterData in chapterDatas)
				{
					// must check if the cheptver is active
					if( !chapterData.Active )
					{
						continue;
					}

					// Populate calls this method only after confirming this difficulty key exists,
					// so the lookup has an entry.
					var progressInfo = tileData.ProgressInfo[PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty.ToString()];
					var chapterTileObj = chapterGroup.InstantiateAsChild(chapterTilePrefab);
					var chapter = chapterTileObj.GetComponent<PVEChapterTileScript>();

					chapter.Populate(chapterData, progressInfo.Progress[chapterData.ID]);
					chapters.Add(chapter);

					// Each chapter pass overwrites the badge state set in Populate, using an
					// unseen check on this tile's own league.
					if (PVEStackCountManager.Instance.IsLeaueUnseen(tileData.League.BookID, tileData.League.ID, -1 ) )
					{
						stackSpawner.gameObject.SetActive(true);
						stackSpawner.SetCountString("!", false);
					}
					else
					{
						stackSpawner.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	public PVEChapterTileScript GetChapter(string id)
	{
		// Linear search by league ID; returns null when no chapter matches.
		foreach (var chapter in chapters)
		{
			if (chapter.league.ID == id)
				return chapter;
		}

		return null;
	}

	#region Unlock

	private bool mUnlocking = false;
	public bool UNLOCKING { get { return mUnlocking; } }

	public void FireUnlockVFX()
	{
		Singleton<ParticleCanvasController>.Instance.SpawnVFX(unlockVFXPrefab, unlockVFXTarget);
	}

	public void PlayUnlockTween(EventDelegate.Callback onFinished = null)
	{
		if( onFinished != null )
		{
			unlockTween.PlayWithCallback(onFinished, true);
		}
		else
		{
			unlockTween.Play();
		}
	}

	public void PlayChapterUnlockTween(string leagueId, EventDelegate.Callback onFinished = null)
	{
		var chapter = GetChapter(leagueId);
		if( chapter != null )
		{
			chapter.PlayUnlockTween(onFinished);
		}
		else
		{
			// With no matching chapter, the callback fires at once so the caller's sequence still
			// continues.
			onFinished?.Invoke();
		}
	}

	public void PlayChapterUnlockHardTween(string leagueId, EventDelegate.Callback onFinished )
	{
		var chapter = GetChapter(leagueId);
		if( chapter != null )
		{
			chapter.PlayUnlockHardTween(onFinished);
		}
		else
		{
			onFinished();
		}
	}

	#endregion

	#region Tweens

	private Command BuildChapterIntroTweens()
	{
		// The sequence first shows the spacer and marks the tile expanded, then starts the chapter
		// steps and the height tween together.
		var output = new SerialCommand();

		output.Add(new ActionCommand(() =>
		{
			chapterTileSpacerObj.SetActive(true);
			IsExpanded = true;
		}));

		var parallel = new ParallelCommand();
		output.Add(parallel);

		if (originalHeight == 0)
			originalHeight = GetComponent<RectTransform>().GetHeight();

		float toHeight = originalHeight;

		// Chapter starts are staggered evenly across ExpandTime. With 0.1 and four chapters, each
		// step is 0.025, so the chapters start at 0.025, 0.05, 0.075 and 0.1.
		float chapterIntroOffset = ExpandTime / chapters.Count;
		for (int i = 0; i < chapters.Count; i++)
		{
			// The local copy gives each lambda its own chapter instead of sharing the loop
			// variable.
			var chapter = chapters[i];
			// The target height adds each chapter's height to the measured base.
			toHeight += chapter.Height;

			float startAt = (i + 1) * chapterIntroOffset;
			var step = new SerialCommand(startAt);
			parallel.Add(step);

			step.Add(new ActionCommand(() =>
			{
				chapter.gameObject.SetActive(true);
			}));
			step.Add(new UITweenCommand(chapter.introTween));
		}

		parallel.Add(new CoroutineCommand(() => TweenHeight(originalHeight, toHeight, ExpandTime, expandEaseType), null));

		return output;
	}

	private Command BuildChapterOutroTweens()
	{
		// All chapters play their outro and hide in parallel. The height then shrinks from its
		// current minHeight to the collapsed value, and only after that are the spacer and the
		// expanded flag cleared.
		var output = new SerialCommand();

		var parallel = new ParallelCommand();
		for (int i = 0; i < chapters.Count; i++)
		{
			var chapter = chapters[i];
			parallel.Add(new SerialCommand(
				new UITweenCommand(chapter.outroTween),
				new ActionCommand(() =>
				{
					chapter.gameObject.SetActive(false);
				})
			));
		}
		output.Add(parallel);

		output.Add(new CoroutineCommand(() => TweenHeight(mainLayoutElement.minHeight, minHeight, collapseTime, collapseEaseType), null));

		output.Add(new ActionCommand(() =>
		{
			chapterTileSpacerObj.SetActive(false);
			IsExpanded = false;
		}));

		// The collapse sound plays when the sequence is built, not when it runs.
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CollapseSound, false);

		return output;
	}

	private IEnumerator TweenHeight(float fromHeight, float toHeight, float time, iTween.EaseType easeType)
	{
		tweenHeightComplete = false;
		// iTween calls the update and complete handlers by name on this GameObject, so renaming
		// those methods stops the height from changing and leaves the coroutine waiting.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", fromHeight,
			"to", toHeight,
			"time", time,
			"onupdate", "OnUpdateTweenHeight",
			"easeType", easeType,
			"oncomplete", "OnCompleteTweenHeight"));

		// The coroutine waits on the completion flag so the command only finishes after the height
		// tween ends.
		while (!tweenHeightComplete)
			yield return null;
	}

	private void OnUpdateTweenHeight(float height)
	{
		mainLayoutElement.minHeight = height;
	}

	private bool tweenHeightComplete;
	private void OnCompleteTweenHeight()
	{
		tweenHeightComplete = true;
	}

	private void OnTweenComplete(Command command = null)
	{
		command.onComplete -= OnTweenComplete;
		if (activeTween == command)
			activeTween = null;
	}

	private void StopTween()
	{
		if (activeTween != null)
		{
			// An in-progress sequence is stopped and detached. A chapter left half-tweened stays
			// as it is until Populate rebuilds it.
			if (activeTween.inProgress)
				activeTween.Stop();
			activeTween.onComplete -= OnTweenComplete;
			activeTween = null;
		}
	}

	#endregion

	void UpdateBGImageFill()
	{
		float heightFillAmount;
		// The fill is the container height divided by the image height, capped at 1. For example,
		// a 300 container over a 600 image gives 0.5.
		var localRect = (BGContainerObj.transform as RectTransform).rect;
		heightFillAmount = localRect.height;
		float worldHeight = BGImage.rectTransform.rect.height;
		BGImage.fillAmount = Mathf.Min((heightFillAmount / worldHeight), 1f);

		for (int i = 0; i < BGExtensionObjs.Length; i++)
		{
			var go = BGExtensionObjs[i];
			// Extension objects show only when the container is at least as tall as the image.
			go.SetActive(BGImage.fillAmount >= 1f);
		}
	}
}

/// <summary>
/// Groups inspector references for a PVP info panel: a container object, a league image and player
/// name and talent labels.
/// </summary>
[System.Serializable]
public class PVPLabels
{
	public  GameObject	InfoGroup;
	public  Image		  League;
	public  LORNETIATextMeshProUGUI PlayerName;
	public  LORNETIATextMeshProUGUI PlayerTalent;
}
