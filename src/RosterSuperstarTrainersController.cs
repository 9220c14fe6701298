/*
 * Drives a tab screen where a wrestler's trainer slots are chosen and the effect of those trainers
 * is previewed on the wrestler's moves and gem stats. Setup builds the trainer slot tiles and the
 * color strings once, and Populate then loads a wrestler. After that, the tiles call back through
 * OnTrainerSelect while a choice is being previewed and through OnTrainerSet once it is applied.
 * Stats live in seven-slot arrays whose label arrays leave slot 0 empty, and slots 1 to 6 follow
 * attack, power, agility, technique, resilience and cheat. Labels are colored against the stats
 * without trainers, while animated badges mark the change from the currently applied trainers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class RosterSuperstarTrainersController : UITabScreen
{
	#region GemStat Struct
	/// <summary>
	/// Groups the six stat labels of one side, offense or defense, with their up and down arrow
	/// objects.
	/// </summary>
	[System.Serializable]
	public class GemStats
	{
		public TMPro.LORNETIATextMeshProUGUI attack;
		public TMPro.LORNETIATextMeshProUGUI power;
		public TMPro.LORNETIATextMeshProUGUI agility;
		public TMPro.LORNETIATextMeshProUGUI technique;
		public TMPro.LORNETIATextMeshProUGUI resilience;
		public TMPro.LORNETIATextMeshProUGUI cheat;
		public GameObject attackUp;
		public GameObject powerUp;
		public GameObject agilityUp;
		public GameObject techniqueUp;
		public GameObject resilienceUp;
		public GameObject cheatUp;
		public GameObject attackDown;
		public GameObject powerDown;
		public GameObject agilityDown;
		public GameObject techniqueDown;
		public GameObject resilienceDown;
		public GameObject cheatDown;

		/// <summary>
		/// Built on the first ToArray call and then reused, so fields reassigned later are not
		/// reflected. Index 0 stays null, which lines it up with the controller's seven-slot stat
		/// arrays.
		/// </summary>
		private TMPro.LORNETIATextMeshProUGUI[] array = null;
		public TMPro.LORNETIATextMeshProUGUI[] ToArray()
		{
			if (array == null)
			{
				array = new TMPro.LORNETIATextMeshProUGUI[ 7 ];
				array[1] = attack;
				array[2] = power;
				array[3] = agility;
				array[4] = technique;
				array[5] = resilience;
				array[6] = cheat;
			}
			return array;
		}

		/// <summary>
		/// Maps a gem color to the label object of its stat, the same pairing ToArray uses by
		/// position. Returns null for any other gem type or when that label is unassigned.
		/// </summary>
		public GameObject GetGameObject(GemType _gem)
		{
			switch (_gem)
			{
				case GemType.Black:
					if (this.attack != null)
					{
						return this.attack.gameObject;
					}
					break;
				case GemType.Red:
					if (this.power != null)
					{
						return this.power.gameObject;
					}
					break;
				case GemType.Blue:
					if (this.agility != null)
					{
						return this.agility.gameObject;
					}
					break;
				case GemType.Green:
					if (this.technique != null)
					{
						return this.technique.gameObject;
					}
					break;
				case GemType.Yellow:
					if (this.resilience != null)
					{
						return this.resilience.gameObject;
					}
					break;
				case GemType.Purple:
					if (this.cheat != null)
					{
						return this.cheat.gameObject;
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Built lazily like the label array, with index 0 left null so the arrow loop skips it.
		/// </summary>
		GameObject[] goUp = null;
		public GameObject[] UpArrows()
		{
			if (goUp == null)
			{
				goUp = new GameObject[ 7 ];
				goUp[ 1 ] = attackUp;
				goUp[ 2 ] = powerUp;
				goUp[ 3 ] = agilityUp;
				goUp[ 4 ] = techniqueUp;
				goUp[ 5 ] = resilienceUp;
				goUp[ 6 ] = cheatUp;
			}
			return goUp;
		}

		GameObject[] goDown = null;
		public GameObject[] DownArrows()
		{
			if (goDown == null)
			{
				goDown = new GameObject[ 7 ];
				goDown[ 1 ] = attackDown;
				goDown[ 2 ] = powerDown;
				goDown[ 3 ] = agilityDown;
				goDown[ 4 ] = techniqueDown;
				goDown[ 5 ] = resilienceDown;
				goDown[ 6 ] = cheatDown;
			}
			return goDown;
		}
	}
	#endregion

	[Header("Roster Superstar Trainers")]
	[SerializeField] Transform trainerMoveTileGroup;
	[SerializeField] string trainerMoveTilePrefabName;

	[Space]

	[SerializeField] private GemStats offenseGems;
	[SerializeField] private GemStats defenseGems;
	[SerializeField] private Color baseGemStatColor;
	[SerializeField] private Color positiveGemStatColor;
	[SerializeField] private Color negativeGemStatColor;

	[Space]
	[SerializeField] private Transform trainerTileGroup;
	[SerializeField] string trainerTilePrefabName;

	[SerializeField]
	private ScrollRect MoveScrollRect;

	[SerializeField]
	private GameObject GemStatAnimationTemplate;

	[SerializeField]
	private Button btnShare = null;

	private TrainerMoveTileController[] moveTiles;
	private RosterSuperstarTrainerTileController[] trainerTiles;
	public WrestlerItem wrestler { get; private set; }
	private string baseGemStatColorHex;
	private string positiveGemStatColorHex;
	private string negativeGemStatColorHex;
	/// <summary>
	/// Stats without any trainer. The defense copy is cleared in PopulateGems and never filled, so
	/// defense labels are colored against zero.
	/// </summary>
	private float[] baseOffenseStats = new float[7];
	private float[] baseDefenseStats = new float[7];
	/// <summary>
	/// Stats with the currently applied trainers; badges compare the previewed selection against
	/// these.
	/// </summary>
	private float[] buffedOffenseStats = new float[7];
	private float[] buffedDefenseStats = new float[7];
	private RosterSuperstarHubController hub = null;
	/// <summary>
	/// Badges spawned by SetGemStatAnimations, kept so PrepGemStatAnimations can destroy them
	/// before the next batch.
	/// </summary>
	private List<GameObject> GemStatAnimations = null;
    /// <summary>
    /// The running cooldown coroutine, stopped before a new one starts so only one waits at a time.
    /// </summary>
    private Coroutine refreshShareCo = null;

	public const string INFO_WRESTLER = "wrestler";
	#region Gem Stats Rendering
	/// <summary>
	/// Writes each label as a rich-text color tag: the negative color when the value is below its
	/// base, the positive color when above, and the base color when equal. In percent mode 0.15
	/// shows as "15%". Index 0 is skipped by the null check because ToArray leaves it empty.
	/// </summary>
	private void SetGemStats(GemStats statTexts, float[] values, float[] baseValues, bool percent = false)
	{
		var labels = statTexts.ToArray();

		for (int type = 0; type < 7; type++)
		{
			if (labels[type] == null) continue;

			float current = values[type];
			float original = baseValues[type];
			string color = baseGemStatColorHex;

			if (current < original)
				color = negativeGemStatColorHex;
			else if (original < current)
				color = positiveGemStatColorHex;

            if (!percent)
            	labels[type].text = string.Format("<color={0}>{1}</color>", color, current.ToString());
            else 
				labels[type].text = string.Format("<color={0}>{1}%</color>", color, (current * 100.0f).ToString());

		}
	}
	/// <summary>
	/// Turns on at most one arrow per stat: up when the value exceeds its base, down when it is
	/// below, and both off when equal.
	/// </summary>
	private void SetGemStatsArrow(GemStats stat, float[] values, float[] baseValues, bool percent = false)
	{
		GameObject[] up = stat.UpArrows();
		GameObject[] down = stat.DownArrows();

		for (int i = 0; i < 7; i++)
		{
			bool isActiveUp = false;
			bool isActiveDown = false;
			if (baseValues[i] < values[i])
			{
				isActiveUp = true;
			}
			else if (baseValues[i] > values[i])
			{
				isActiveDown = true;
			}
			if (up[i] != null)
				up[i].SetActive(isActiveUp);
			if (down[i] != null)
				down[i].SetActive(isActiveDown);
		}
	}


	/// <summary>
	/// Must run before SetGemStatAnimations, or badges from the previous preview stay on screen
	/// under the new ones.
	/// </summary>
	private void PrepGemStatAnimations()
	{
		if (GemStatAnimations == null)
		{
			GemStatAnimations = new List<GameObject>();
		}
		for (int i = 0; i < GemStatAnimations.Count; i++)
		{
			Destroy(GemStatAnimations[i]);
		}
		GemStatAnimations.Clear();
	}
	/// <summary>
	/// Spawns a badge on the label's parent for each stat whose value differs from the reference,
	/// with the same colored text as the label. An equal value spawns nothing.
	/// </summary>
	private void SetGemStatAnimations(GemStats stat, float[] values, float[] baseValues, bool percent = false)
	{
		for (int type = 0; type < 7; type++)
		{
			bool isActiveUp = false;
			bool isActiveDown = false;
			if (baseValues[type] < values[type])
			{
				isActiveUp = true;
			}
			else if (baseValues[type] > values[type])
			{
				isActiveDown = true;
			}
			// Animation index passed to the badge to pick its sprite and glow color. Its order
			// differs from the stat order: power uses 0 and attack uses 1.
			int SS3DAniIndex = 0;
			GameObject targetObject = null;
			if (type == 1)
			{
				SS3DAniIndex = 1;
				targetObject = stat.attack.transform.parent.gameObject;
			}
			if (type == 2)
			{
				SS3DAniIndex = 0;
				targetObject = stat.power.transform.parent.gameObject;
			}
			if (type == 3)
			{
				SS3DAniIndex = 3;
				targetObject = stat.agility.transform.parent.gameObject;
			}
			if (type == 4)
			{
				SS3DAniIndex = 4;
				targetObject = stat.technique.transform.parent.gameObject;
			}
			if (type == 5)
			{
				SS3DAniIndex = 2;
				targetObject = stat.resilience.transform.parent.gameObject;
			}
			if (type == 6)
			{
				SS3DAniIndex = 5;
				targetObject = stat.cheat.transform.parent.gameObject;
			}
			string targetValue = string.Empty;
			float current = values[type];
			float original = baseValues[type];
			string color = baseGemStatColorHex;

			if (current < original)
				color = negativeGemStatColorHex;
			else if (original < current)
				color = positiveGemStatColorHex;

            if (!percent)
            	targetValue = string.Format("<color={0}>{1}</color>", color, current.ToString());
			else 
				targetValue = string.Format("<color={0}>{1}%</color>", color, (current * 100.0f).ToString());

			if (isActiveDown || isActiveUp)
			{
				GameObject badge = UnityExtensions.InstantiateAsChild(targetObject.transform, GemStatAnimationTemplate);
				badge.SetActive(true);
				badge.transform.localPosition = Vector3.zero;
				badge.GetComponent<RosterSuperstarTrainersGemStatAnim>().Populate(SS3DAniIndex, targetValue, isActiveUp);
				GemStatAnimations.Add(badge);
			}
		}
	}


	/// <summary>
	/// Trainers picked in the tile UI, which may not be applied yet; empty tiles are skipped.
	/// </summary>
	private List<WrestlerItem> GetSelectedTrainers()
	{
		List<WrestlerItem> trainers = new List<WrestlerItem>();
		foreach ( var tile in this.trainerTiles )
		{
			if ( tile.selectedTrainer != null )
			{
				trainers.Add( tile.selectedTrainer );
			}
		}
		return trainers;
	}

	/// <summary>
	/// Trainers actually applied to the wrestler, read from its trainer slots. Null slots and slots
	/// without a wrestler are skipped, and a null slot array gives an empty list.
	/// </summary>
	private List<WrestlerItem> GetSetTrainers()
	{
		List<WrestlerItem> trainers = new List<WrestlerItem>();
		if ( wrestler.Trainers != null )
		{
			for ( int i = 0; i < wrestler.Trainers.Length; ++i )
			{
				if ( wrestler.Trainers[i] == null )
				{
					continue;
				}
				WrestlerItem trainer = wrestler.Trainers[i].wrestler;
				if ( trainer != null )
				{
					trainers.Add( trainer );
				}
			}
		}
		return trainers;
	}
	#endregion
	#region Set Up
	/// <summary>
	/// Converts the three colors to hex once for the rich-text tags and builds the slot tiles.
	/// Populate depends on both, so this has to run first.
	/// </summary>
	public override void Setup()
	{
		baseGemStatColorHex = "#" + baseGemStatColor.ToHexString();
		positiveGemStatColorHex = "#" + positiveGemStatColor.ToHexString();
		negativeGemStatColorHex = "#" + negativeGemStatColor.ToHexString();

		trainerMoveTileGroup.DestroyAllChildren();
		SetUpTrainerTileGroup();
	}
	public override void OnIntroFinished()
	{
		RosterSuperstarHubController _hub = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (_hub != null)
			_hub.Handle3DModelVisibility();
	}
	public override void Populate(ScreenInfo info)
	{
		// The hub's boost info is refreshed even when the same wrestler comes back and the rest is
		// skipped.
		hub = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
		if ( hub != null )
		{
			hub.PopulateTrainerBoostInfo();
		}
		//페이지 계속 켜져있으면 유지해야 함!!!!!
		WrestlerItem wrestler = info.Get<WrestlerItem>(INFO_WRESTLER);
		if ( this.wrestler == wrestler )
		{
			return;
		}
		PrepGemStatAnimations();
		this.wrestler = wrestler;

		PopulateTrainerTileGroup( wrestler );
		transform.localScale = Vector3.one;

		// Passing the applied trainers' buffs as both current and new makes the move tiles show no
		// pending change.
		List<BuffData> buffs = GetBuffsForTrainers( GetSetTrainers() );
		PopulateEquippedMoves( wrestler, buffs, buffs );
		PopulateGems( wrestler );
		UpdateShareButton();
	}
	/// <summary>
	/// The button is blocked while fewer than TrainerBuildShareBlockMin minutes have passed since
	/// the last share, or when the wrestler has no trainers. For example, with a 5-minute block
	/// (300 s) and a share 120 s ago, the button stays off and the coroutine rechecks after 301 s.
	/// </summary>
	private void UpdateShareButton()
    {
		long time = TFUtils.ServerTimeUtc.UnixTimestamp() - MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrainerBuildShared;
		bool bBlock = time < MiscParams.TrainerBuildShareBlockMin * 60;

		if ( wrestler != null && wrestler.GetTrainerCount() <= 0)
			bBlock = true;

		if ( btnShare != null )
			btnShare.interactable = !bBlock;

		RefreshCoStart();
    }

	private void	RefreshCoStop() {
		if (refreshShareCo != null) 
			StopCoroutine(refreshShareCo);
	}
	private void	RefreshCoStart() {
		RefreshCoStop();
		refreshShareCo = StartCoroutine(RefreshShareCo());
	}

	/// <summary>
	/// Waits a full block period plus one second, so any share made before it started has expired
	/// by then. It rechecks only if the button is still disabled.
	/// </summary>
	private IEnumerator	RefreshShareCo() {
		yield return new WaitForSeconds(MiscParams.TrainerBuildShareBlockMin * 60 + 1);

        if (btnShare != null && !btnShare.interactable) {
            UpdateShareButton();
        }
    }

    /// <summary>
    /// A zero timestamp makes the elapsed time equal to the current Unix time, so the time block no
    /// longer applies.
    /// </summary>
    private void ClearShareTimer() {
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrainerBuildShared = 0;
    }

	/// <summary>
	/// Creates TrainerSlotsMax tiles once; later wrestlers reuse them through
	/// PopulateTrainerTileGroup.
	/// </summary>
	private void SetUpTrainerTileGroup()
	{
		trainerTileGroup.DestroyAllChildren();
		trainerTiles = new RosterSuperstarTrainerTileController[MiscParams.TrainerSlotsMax];
		int i = 0;
		for ( ; i < trainerTiles.Length; ++i )
		{
			trainerTiles[i] = UnityExtensions.InstantiateAsChild( trainerTileGroup, UIPrefabs.GetPrefab(trainerTilePrefabName) ).GetComponent<RosterSuperstarTrainerTileController>();
		}
	}

	private void PopulateTrainerTileGroup( WrestlerItem wrestler )
	{
		for ( int i = 0; i < trainerTiles.Length; ++i )
		{
			trainerTiles[i].Populate( this, i );
		}
	}

	/// <summary>
	/// Rebuilds all move tiles: first one per entry of AbilitySet, then innate cards whose form ID
	/// is not yet shown, so no move appears twice. Each tile compares the current and new buffs and
	/// reports through previewState whether its move changes.
	/// </summary>
	private void PopulateEquippedMoves( WrestlerItem wrestler, IEnumerable<BuffData> _buffs_now, IEnumerable<BuffData> _buffs_new )
	{
		trainerMoveTileGroup.DestroyAllChildren();
		int innateCount = wrestler.Form.InnateCards.Count;
		List<string> containedMoveIds = new List<string>();
		List<int> indices = new List<int>();
		int moveTileIndex = 0;
		moveTiles = new TrainerMoveTileController[innateCount];
		foreach ( var ability in wrestler.AbilitySet )
		{
			AbilityItem.AbilityPreviewState previewState = AbilityItem.AbilityPreviewState.NO_CHANGE;
			var tile = UnityExtensions.InstantiateAsChild( trainerMoveTileGroup, UIPrefabs.GetPrefab(trainerMoveTilePrefabName) ).GetComponent<TrainerMoveTileController>();
			tile.Populate( ability, _buffs_now, _buffs_new, out previewState );
			moveTiles[moveTileIndex++] = tile;
			containedMoveIds.Add( ability.Form.ID );
			if (previewState != AbilityItem.AbilityPreviewState.NO_CHANGE)
				indices.Add(moveTileIndex);
		}
		for ( int i = 0; i < wrestler.InnateCards.Length; ++i )
		{
			AbilityItem ability = wrestler.InnateCards[i];
			if ( ability == null )
			{
				continue;
			}
			if ( containedMoveIds.Contains(ability.Form.ID) )
			{
				continue;
			}
			AbilityItem.AbilityPreviewState previewState = AbilityItem.AbilityPreviewState.NO_CHANGE;
			var tile = UnityExtensions.InstantiateAsChild( trainerMoveTileGroup, UIPrefabs.GetPrefab(trainerMoveTilePrefabName) ).GetComponent<TrainerMoveTileController>();
			tile.Populate( ability, _buffs_now, _buffs_new, out previewState );
			moveTiles[moveTileIndex++] = tile;
			containedMoveIds.Add( ability.Form.ID );
			if (previewState != AbilityItem.AbilityPreviewState.NO_CHANGE)
				indices.Add(moveTileIndex);
		}
		// Scrolling is enabled only when there are more than three moves.
		this.MoveScrollRect.vertical = ( containedMoveIds.Count > 3 );
		StartCoroutine( CheckAndScrollToAbilityPreview( indices ) );
	}

	/// <summary>
	/// Waits two frames so layout has sized the tiles before measuring. With no changed move, or
	/// when the first changed move fits in the viewport (index 3 × height 100 = 300 ≤ viewport
	/// 350), the list stays at the top, where normalized position 1 means top.
	/// </summary>
	private IEnumerator CheckAndScrollToAbilityPreview(List<int> indices)
	{
		yield return null;
		yield return null;
		if (indices.Count < 1)
		{
			this.MoveScrollRect.verticalNormalizedPosition = 1f;
			yield break;
		}
		int targetIndex = indices[0];
		float tileHeight = (this.MoveScrollRect.content.GetChild(0) as RectTransform).GetHeight();

		if (targetIndex * tileHeight <= MoveScrollRect.viewport.GetHeight())
		{
			this.MoveScrollRect.verticalNormalizedPosition = 1f;
			yield break;
		}
		this.MoveScrollRect.verticalNormalizedPosition = targetIndex / this.MoveScrollRect.content.childCount;
	}

	/// <summary>
	/// Fills the base and applied-trainer stats, then previews the selected trainers. Labels
	/// compare the selection with the base, and badges compare it with the applied stats.
	/// </summary>
	private void PopulateGems( WrestlerItem wrestler )
	{
		System.Array.Clear( this.baseOffenseStats, 0, this.baseOffenseStats.Length );
		System.Array.Clear( this.baseDefenseStats, 0, this.baseDefenseStats.Length );

		this.buffedOffenseStats[1] = this.baseOffenseStats[1] = wrestler.ATK;
		this.buffedOffenseStats[2] = this.baseOffenseStats[2] = wrestler.PWR;
		this.buffedOffenseStats[3] = this.baseOffenseStats[3] = wrestler.AGI;
		this.buffedOffenseStats[4] = this.baseOffenseStats[4] = wrestler.TEC;
		this.buffedOffenseStats[5] = this.baseOffenseStats[5] = wrestler.RES;
		this.buffedOffenseStats[6] = this.baseOffenseStats[6] = wrestler.CHT;

		List<BuffData> buffs = GetBuffsForTrainers( GetSetTrainers() );
		// Overwrites the buffed copies with the applied trainers' effect, leaving the base arrays
		// untouched.
		GetOffensiveDefensiveStats( buffs, ref this.buffedOffenseStats, ref this.buffedDefenseStats );

		float[] selectOffensiveStats = new float[7];
		float[] selectDefensiveStats = new float[7];

		buffs = GetBuffsForTrainers( GetSelectedTrainers() );
		GetOffensiveDefensiveStats( buffs, ref selectOffensiveStats, ref selectDefensiveStats );

		SetGemStats( offenseGems, selectOffensiveStats, baseOffenseStats );
		SetGemStats( defenseGems, selectDefensiveStats, baseDefenseStats, true );

		PrepGemStatAnimations();

		SetGemStatAnimations( offenseGems, selectOffensiveStats, buffedOffenseStats );
		SetGemStatAnimations( defenseGems, selectDefensiveStats, buffedDefenseStats, true );
	}

	/// <summary>
	/// Steps through gem types as bit flags, doubling from Black up to Purple, and maps each one to
	/// its stat slot. For each slot it asks the boost controller for the offense and defense values
	/// under the given buffs, starting from the base offense stat.
	/// </summary>
	private void GetOffensiveDefensiveStats( IEnumerable<BuffData> buffs, ref float[] offenseStats, ref float[] defenseStats )
	{
		for( int i = (int)GemType.Black ; i <= (int)GemType.Purple ; i <<= 1 )
		{
			GemType gemType = (GemType)i;
			int index = (int)PlayerState.GetWrestlerStatForGemType( gemType );
			MisaFen.Singleton<BoostController>.Instance.GetBoostPreviewEffectR15(
				BuffData.BuffEffectType.GemDamage,
				buffs,
				this.baseOffenseStats[index],
				false,
				gemType,
				GemModifier.None,
				GemType.None,
				AbilityType.None,
				out offenseStats[index],
				out defenseStats[index] );
		}
	}

	/// <summary>
	/// Merges each trainer's active buffs, skipping trainers that return none, and then keeps what
	/// the trainer manager's filter passes for the User trainer type.
	/// </summary>
	private List<BuffData> GetBuffsForTrainers( IEnumerable<WrestlerItem> trainers )
	{
		List<BuffData> buffs = new List<BuffData>();
		foreach ( var wrestler in trainers )
		{
			List<BuffData> wrestlerBuffs = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffAsTrainer( wrestler, true );
			if ( wrestlerBuffs != null )
			{
				buffs.AddRange( wrestlerBuffs );
			}
		}
		buffs = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff( buffs, TrainerData.TrainerType.User );
		return buffs;
	}
	#endregion

	#region On Callbacks
	/// <summary>
	/// Called once the selected trainers are applied. Move tiles compare the applied buffs against
	/// the selected ones, gems and hub info are refreshed, and the share block is reset so the new
	/// build can be shared at once.
	/// </summary>
	public void OnTrainerSet()
	{
		//Move Tiles and Gem Stats
		List<WrestlerItem> setTrainers = GetSetTrainers();
		List<WrestlerItem> selectedTrainers = GetSelectedTrainers();
		List<BuffData> movebuffs = GetBuffsForTrainers( setTrainers );
		List<BuffData> gembuffs = GetBuffsForTrainers( selectedTrainers );

		PopulateEquippedMoves( wrestler, movebuffs, gembuffs );
		PopulateGems( wrestler );

		//To Update the hub screen
		if ( hub != null )
		{
			hub.PopulateTrainerBoostInfo();
		}

		ClearShareTimer();
		UpdateShareButton();
	}
	/// <summary>
	/// Does nothing unless at least one slot is still unset. Otherwise, the other tiles are told to
	/// drop the changed trainer so no trainer is picked twice.
	/// </summary>
	public void OnTrainerSelect( RosterSuperstarTrainerTileController changedTile )
	{
		if ( !AnyTrainerUnset() )
		{
			return;
		}
		foreach ( var tile in this.trainerTiles )
		{
			if ( tile == changedTile )
			{
				continue;
			}
			tile.PreventDuplicateTrainer( changedTile );
		}
		List<WrestlerItem> setTrainers = GetSetTrainers();
		List<WrestlerItem> selectedTrainers = GetSelectedTrainers();
		//Prohibit the apply equal selection with set -> meaning already applied version.
		if ( setTrainers.Count == selectedTrainers.Count
			&& setTrainers.Find( m => m != null && m == changedTile.selectedTrainer ) != null )
		{
			return;
		}
		List<BuffData> movebuffs = GetBuffsForTrainers( setTrainers );
		List<BuffData> gembuffs = GetBuffsForTrainers( selectedTrainers );

		float[] selectOffensiveStats = new float[7];
		float[] selectDefensiveStats = new float[7];
		GetOffensiveDefensiveStats( gembuffs, ref selectOffensiveStats, ref selectDefensiveStats );

		SetGemStats(offenseGems, selectOffensiveStats, baseOffenseStats);
		SetGemStats(defenseGems, selectDefensiveStats, baseDefenseStats, true);

		PrepGemStatAnimations();

		SetGemStatAnimations(offenseGems, selectOffensiveStats, buffedOffenseStats);
		SetGemStatAnimations(defenseGems, selectDefensiveStats, buffedDefenseStats, true);

		PopulateEquippedMoves( wrestler, movebuffs, gembuffs );

	}
	#endregion
	/// <summary>
	/// True as soon as one tile reports unset; false when none does, including when there are no
	/// tiles.
	/// </summary>
	public bool AnyTrainerUnset()
	{
		foreach ( var tile in this.trainerTiles )
		{
			if ( tile.IsUnset() )
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Returns null for slots at or past the tile count, or where no tile exists.
	/// </summary>
	public GameObject GetTrainerSlotGameObject(int _slot)
	{
		if (_slot < trainerTiles.Length && trainerTiles[_slot] != null)
		{
			return trainerTiles[_slot].GetEmptySlotButtonObject();
		}
		return null;
	}

	public GameObject GetTrainerSetGameObject(int _slot)
	{
		if (_slot < trainerTiles.Length && trainerTiles[_slot] != null)
		{
			return trainerTiles[_slot].GetSetButtonObject();
		}
		return null;
	}

	/// <summary>
	/// Maps each selected trainer's gem damage buff to a label: buffs to the offense side and
	/// debuffs to the defense side, while other effects are ignored. Two buffs on the same gem add
	/// the same label twice. If nothing matched, the defense power label is returned so the list is
	/// never empty.
	/// </summary>
	public List<GameObject> GetBuffedObject()
	{
		List<GameObject> buffedObjects = new List<GameObject>();

		List<BuffData> buffs = GetBuffsForTrainers(GetSelectedTrainers());
		foreach (var buff in buffs)
		{
			GameObject target = null;
			switch (buff.Effect)
			{
				case BuffData.BuffEffectType.GemDamageAndMoveEffectImprove:
				case BuffData.BuffEffectType.GemDamage:
					switch (buff.Type)
					{
						case BuffData.BuffType.Buff:
							target = offenseGems.GetGameObject(buff.Gem);
							break;
						case BuffData.BuffType.Debuff:
							target = defenseGems.GetGameObject(buff.Gem);
							break;
					}
					break;
				default:
					break;
			}
			if (target != null)
			{
				buffedObjects.Add(target);
			}
		}
		if (buffedObjects.Count < 1)
		{
			//If no effect is active
			buffedObjects.Add( defenseGems.power.gameObject );
		}

		return buffedObjects;
	}

	/// <summary>
	/// Requires the player's alliance to have a real name, and shows a notice otherwise. Nothing is
	/// sent when no trainers are applied.
	/// </summary>
	public void	OnClickShareBuilds() {
		if (!MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName()) {
            ToastController.ShowSimpleText(LORNETIALocalization.Get("!!TRAINERS_SHARE_REQUIREMENT"));
            return;
        }

		var setTrainers = GetSetTrainers();
		if (setTrainers.Count == 0)
			return;

        TrainerBuildsChatEntry chatEntry = new TrainerBuildsChatEntry();
        chatEntry.UDID = MisaFen.Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId;
        chatEntry.UserName = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;
        chatEntry.TargetAlliance = MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.Name;
        chatEntry.AllianceId = MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.ID;
        chatEntry.TimeOfSubmission = TFUtils.ServerTimeUtc; 
        chatEntry.Type = ChatEntryInfo.EType.TrainerBuilds_v2;
        string message = string.Empty;
        // Adds one "id:talent" entry per filled slot, each followed by a comma, so the message
        // ends with a trailing comma.
        for( int i = 0;i < wrestler.Trainers.Length; i++) {
			string entry = string.Empty;
			if(wrestler.Trainers[i] != null && wrestler.Trainers[i].wrestler != null)
			{
				entry = wrestler.Trainers[i].wrestlerID + ":" + wrestler.Trainers[i].wrestler.Talent.ToString();
				message = message + entry + ",";
			}
        }
		chatEntry.Message = message;
		chatEntry.Polarity = ChatEntryInfo.PolarityType.Neutral;
		chatEntry.SSID = wrestler.Form.ID;
        MisaFen.Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION).Publish(chatEntry.Serialize());

        // Stamping the share time starts the block that UpdateShareButton checks just below.
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrainerBuildShared = TFUtils.ServerTimeUtc.UnixTimestamp();

		{
			string msg = LORNETIALocalization.Get("!!TRAINER_COMBINATION_SHARED");
			msg = msg.Replace("<SS_Name>", LORNETIALocalization.Get(wrestler.Form.Name));
			ToastController.ShowSimpleText(msg);

			UpdateShareButton();
		}
	}

	public void OnClickTrainersInfo() {
		if (hub != null) {
			hub.ShowBoostInfo();
		}
	}
}
