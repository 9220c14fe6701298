/*
 * Runs one node of a cylinder-shaped quest map: it spawns the node's portrait and star tiles,
 * draws LineRenderer paths from the node through grid cells to the next quest nodes, colours
 * everything by theme and lock state, and handles taps. Populate sets the data, creates the tiles,
 * resets the segment lists, draws the lines and sets the first visibility; RefreshOverlay and
 * RefreshLineStatus recolour afterward, and RefreshLineStatus also fills NextQuests, which a first
 * tap copies into the player state. Lines, LinePath and LineSegmentCounts are parallel per-path
 * arrays that DrawLine writes and Update and the walk-line coroutines read, so DrawLine must run
 * first. The static ClickedTile is shared by all nodes and decides which node shows the selected
 * visuals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapCylinderNodeScript : MonoBehaviour
{
	public GameObject ObjectToScaleWhenSelected;
	/// <summary>
	/// Activated only while the node is not locked, by RefreshOverlay, which also enables or
	/// disables their UITweeners to match.
	/// </summary>
	public GameObject[] ObjectsToEnableWhenUnlocked;
	/// <summary>
	/// Shown by RefreshQuestSelectedStatus when this node is ClickedTile and not locked, and hidden
	/// on every other node.
	/// </summary>
	public GameObject[] ObjectsToEnableWhenSelected;
	/// <summary>
	/// Active only while the node's progression is Completed.
	/// </summary>
	public GameObject[] ObjectsToEnableWhenCleared;
    
	/// <summary>
	/// Reads the boss clear effect from the controller on every call; ActivateClearVFX uses it for
	/// boss and non-boss nodes alike.
	/// </summary>
	[SerializeField]
	private GameObject ClearVfxObject()	{ return MisaFen.Singleton<MapCylinderController>.Instance.BossQuestClearVFX; }

	/// <summary>
	/// Index 0 follows NextNode1 and index 1 follows NextNode2; an entry stays null when that path
	/// gets no drawable route.
	/// </summary>
	public LineRenderer[] Lines = new LineRenderer[2];
	/// <summary>
	/// Grid transforms from this node's cell to the next quest cell, so consecutive entries form
	/// the segments of one line.
	/// </summary>
	public List<Transform>[] LinePath = new List<Transform>[2];
	/// <summary>
	/// Holds one vertex count per segment, so LineSegmentCounts[i][j] belongs to the segment
	/// LinePath[i][j] to LinePath[i][j + 1]; the lists only exist after Populate.
	/// </summary>
	public List<int>[] LineSegmentCounts = new List<int>[2];
	/// <summary>
	/// Reset by Populate, filled without duplicates by RefreshLineStatus and copied into the player
	/// state on a first tap.
	/// </summary>
	public List<QuestData> NextQuests = new List<QuestData>();

	public MapNodeClass MapNodeData;
	public MapPortraitTileScript PortraitScript;
	public MapStarTileScript StarScript;

	/// <summary>
	/// Gray while locked; once unlocked, the theme colour of the path type, or white for a boss
	/// node.
	/// </summary>
	public Color PathColor { get; private set; }
	/// <summary>
	/// While set, Update calls RefreshOverlay, which flips the shown lock state once and clears the
	/// flag again.
	/// </summary>
	public bool DebugUnlock;
	/// <summary>
	/// Compared with the fight card's next unlocked quest index to decide whether a tap may open
	/// the info window.
	/// </summary>
	public int linearIndex;
	/// <summary>
	/// Written by OnClickQuestNode; a positive count on a fight-card node stops the selected-state
	/// objects from showing.
	/// </summary>
	private int StarCount;
	public bool isFightCard;
	private FightCard currentFightCard;
	public static MapCylinderNodeScript ClickedTile;

	/// <summary>
	/// Read and flipped only by the DebugUnlock toggle; starting at true means the first toggle
	/// shows the node unlocked.
	/// </summary>
	private bool currentLockState = true;
	/// <summary>
	/// Filled with two theme colours by RefreshOverlay; until then GetVFXColor returns black for
	/// any index.
	/// </summary>
	private List<Color> VFXColor = new List<Color>();

	/// <summary>
	/// A null argument keeps the current MapNodeData, so a recycled node can be rebuilt from the
	/// data it already holds.
	/// </summary>
	public void Populate( MapNodeClass nodeData = null )
	{
		if ( nodeData != null ) {
			MapNodeData = nodeData;
		}

		NextQuests = new List<QuestData>();
		PopulateMapPortrait();
		PopulateMapStar();

		// These lists must exist before DrawLine adds a count per segment, and they are recreated
		// so no counts from an earlier build remain.
		for ( int i = 0; i < LineSegmentCounts.Length; i++ ) {
			LineSegmentCounts[i] = new List<int>();
		}

		// Boss nodes and non-quest nodes draw no outgoing lines, so their Lines entries stay as
		// they are.
		if ( MapNodeData.NodeType == MapNodeClass.MapNodeType.Quest && !MapNodeData.IsBoss ) {
			DrawLine();
		}

		SetInitialStatus();
	}

	public void ActivateClearVFX()
	{
		// A null prefab is skipped; otherwise the effect is spawned as a child of this node.
		GameObject unlockEffect = ClearVfxObject();
		if ( unlockEffect != null ) {
			transform.InstantiateAsChild( unlockEffect );
		}
	}

	public void PopulateMapPortrait()
	{
		// A portrait is made only for quest nodes that are unlocked, including unlocked but
		// unplayable, or for any completed node.
		if (
			( MapNodeData.NodeType == MapNodeClass.MapNodeType.Quest && ( MapNodeData.ProgressionStatus == MapProgression.Unlocked || MapNodeData.ProgressionStatus == MapProgression.UnlockedCantPlay ) )
			|| MapNodeData.ProgressionStatus == MapProgression.Completed ) {
			// The tile is parented under the controller's shared spawn parent rather than this
			// node, so RemoveDependencies destroys it explicitly.
			GameObject go = MisaFen.Singleton<MapCylinderController>.Instance.PortraitSpawnParent.transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.PortraitPrefab );
			MapPortraitTileScript tile = go.GetComponent<MapPortraitTileScript>();
			tile.Populate( this );
			PortraitScript = tile;

		}
	}

	public void PopulateMapStar()
	{
		// Every quest node gets a star tile, whatever its progression state.
		if ( MapNodeData.NodeType == MapNodeClass.MapNodeType.Quest ) {
			GameObject go = MisaFen.Singleton<MapCylinderController>.Instance.PortraitSpawnParent.transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.StarPrefab );
			MapStarTileScript tile = go.GetComponent<MapStarTileScript>();
			tile.Populate( this );
			StarScript = tile;			
		}
	}

	/// <summary>
	/// Needs StarScript, which PopulateMapStar only creates for quest nodes.
	/// </summary>
	public void ShowXPPresentation(int _xp) {
		StarScript.ShowXPPresentation(_xp);
	}

	// Click tile event for tapping on portrait or bottle
	public void OnClickQuestNode( bool isAutoSelecting = false, bool shouldRotateCylinder = true )
	{
		// Taps are ignored while a quest is already selected or while the UI manager is busy or
		// has queued screens.
		if ( MisaFen.Singleton<MapCylinderController>.Instance.QuestSelected ||
		     ( MisaFen.Singleton<UIManager>.HasInstance && ( MisaFen.Singleton<UIManager>.Instance.isScreenBusy || MisaFen.Singleton<UIManager>.Instance.QueueCount > 0 ) ) ) {
			return;
		}

		// Find the quest screen which will display quest data.
		MapCylinderStackController mapScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();
		PVEQuestInfoTileScript infoWindow = mapScreen != null ? mapScreen.eventInfoScreen : null;

		QuestData lastSelectedQuest;

		if ( infoWindow != null ) {
			lastSelectedQuest = infoWindow.GetLastSelectedQuest();

			// Tapping the quest the info window already shows is ignored while that window is
			// still tweening.
			if ( MapNodeData.Quest.ID == lastSelectedQuest.ID && infoWindow.IsAnyTweenActive() ) {
				return;
			}
		}

		// Looks up a fight card for this quest's league and reads the star count at the player's
		// difficulty into StarCount.
		if ( MisaFen.Singleton<FightCardManager>.Instance != null && MapNodeData != null ) {
			currentFightCard = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID( MapNodeData.Quest.League.ID );
			isFightCard = currentFightCard != null;
			var playerDifficulty = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
			var progressionData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
			progressionData.GetQuestStarCount( playerDifficulty, MapNodeData.Quest, out StarCount );
		}

		bool weClickedTheSameQuestWindow = false;

		// A second tap on the selected tile while its info window is open skips opening the
		// window, but still refreshes visuals and rotates the cylinder.
		if ( infoWindow != null && infoWindow.mInfoWindowActive && ClickedTile == this ) {
			weClickedTheSameQuestWindow = true;
		}

		// In fight card.
		bool isDisableFightCardAndNotAuto = false;
		// Because && binds tighter than ||, any manual tap on a fight-card node is blocked, and an
		// auto-select is blocked too unless linearIndex equals the card's next unlocked index; for
		// example auto-selecting index 3 when the next unlocked index is 3 passes.
		if ( isFightCard && !isAutoSelecting || 
		     ( isFightCard && ( linearIndex != currentFightCard.GetNextUnlockedQuestIndex() ) ) ) {
			isDisableFightCardAndNotAuto = true;
		}

		// Is First click: Run-Info
		if ( !isDisableFightCardAndNotAuto && !weClickedTheSameQuestWindow ) {
			var screen = MisaFen.Singleton<UIManager>.Instance.TopScreen();
			// The info window only opens while the cylinder screen is on top and the UI is not
			// busy.
			if ( screen.m_PrefabShortName != "frontEnd_cylinder" || MisaFen.Singleton<UIManager>.Instance.isScreenBusy ) {
				return;
			}

			MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest( MapNodeData.Quest, MisaFen.Singleton<MapCylinderController>.Instance.CurrentLeague );
			// The state gets a fresh list filled item by item, so it does not share this node's
			// NextQuests instance.
			MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.NextQuests = new List<QuestData>();
			foreach ( var quest in NextQuests ) {
				MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.NextQuests.Add( quest );
			}
			if ( mapScreen != null ) {
				mapScreen.OpenEventInfo( MapNodeData );
			}
			ClickedTile = this;
			// Locked nodes still open the info window but play no click sound.
			if ( MapNodeData.ProgressionStatus != MapProgression.Locked ) {
				MisaFen.Singleton<MapCylinderController>.Instance.PlayQuestClickSound();
			}
		}
		
		// Runs for every tap that passes the early guards, including blocked fight-card taps and
		// repeat taps.
		MisaFen.Singleton<MapCylinderController>.Instance.RefreshMapVisualForAll( false );
		if ( shouldRotateCylinder ) {
			MisaFen.Singleton<MapCylinderController>.Instance.StartCylinderMoveAnimation( this, 0f );
		}
	}

	/// <summary>
	/// Does nothing for locked nodes or when a quest is already selected; otherwise spawns a click
	/// effect and queues the event screen for this quest in PVE mode.
	/// </summary>
	void GoToFightCardPreMatch()
	{
		bool isClickAble = MapNodeData.ProgressionStatus == MapProgression.UnlockedCantPlay ||
		                   MapNodeData.ProgressionStatus == MapProgression.Unlocked || MapNodeData.ProgressionStatus == MapProgression.Completed;

		if ( !isClickAble ) {
			return;
		}
		if ( !MisaFen.Singleton<MapCylinderController>.Instance.QuestSelected ) {
			bool isBoss = false;
			GameObject vfxObj = null;
			// The boss check goes through the controller's node lookup by quest ID rather than
			// this node's own data.
			MapCylinderNodeScript node = MisaFen.Singleton<MapCylinderController>.Instance.GetQuestNode( MapNodeData.Quest.ID );
			if ( node != null && node.MapNodeData != null ) {
				isBoss = node.MapNodeData.IsBoss;
			}
			if ( isBoss ) {
				vfxObj = gameObject.transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.BossQuestClickVFX );
			} else {
				vfxObj = gameObject.transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.QuestClickVFX );
				// Particle systems are tinted in order with the node's VFX colours, so any beyond
				// the second get black from GetVFXColor.
				ParticleSystem[] particleSystems = vfxObj.GetComponentsInChildren<ParticleSystem>();
				if ( node != null ) {
					int vfxIndex = 0;
					foreach ( ParticleSystem particleSystem in particleSystems ) {
						ParticleSystem.MainModule main = particleSystem.main;
						main.startColor = node.GetVFXColor( vfxIndex++ );
					}					
				}
			}

			// Positions the effect over ClickedTile's projected UI position, so ClickedTile must
			// be set before this runs.
			vfxObj.transform.position = ClickedTile.GetProjectedUIPos();
			vfxObj.ChangeLayer( gameObject.layer );

			MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest( MapNodeData.Quest, MisaFen.Singleton<MapCylinderController>.Instance.CurrentLeague );
			MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = false;
			UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			info.Add( "isPVE", true );
			info.Add( "Quest", MapNodeData.Quest );
			MisaFen.Singleton<UIManager>.Instance.QueuePush( UIPrefabs.GetPrefab<UIScreen>( "frontEnd_event" ), info );
		}
	}

	/// <summary>
	/// Converts the node's world position to a screen point with the map camera, then back to world
	/// space with the UI camera; the Vector2 drops the depth, so the second conversion uses zero
	/// depth.
	/// </summary>
	public Vector2 GetProjectedUIPos()
	{
		Vector2 posInWorld = MisaFen.Singleton<MapCylinderController>.Instance.MapCam.WorldToScreenPoint( transform.position );
		return MisaFen.Singleton<FrontEndCameraController>.Instance.FrontEndUICam.ScreenToWorldPoint( posInWorld );
	}

	/// <summary>
	/// Destroys the drawn lines and the portrait and star tiles, and empties the path and count
	/// lists so a recycled node can be populated again.
	/// </summary>
	public void RemoveDependencies()
	{
		// Clear previous stuff since its a recycled tile
		foreach ( LineRenderer line in Lines ) {
			if ( line != null ) {
				Destroy( line.gameObject );
			}
		}
		foreach ( List<Transform> linePaths in LinePath ) {
			if ( linePaths != null ) {
				linePaths.Clear();
			}
		}
		foreach ( List<int> linePaths in LineSegmentCounts ) {
			if ( linePaths != null ) {
				linePaths.Clear();
			}
		}
		if ( PortraitScript != null ) {
			Destroy( PortraitScript.gameObject );
		}
		if ( StarScript != null ) {
			Destroy( StarScript.gameObject );
		}
	}

	public void RefreshPortraitTile()
	{
		if ( PortraitScript != null ) {
			PortraitScript.Populate( this );
		}
	}

	/// <summary>
	/// Builds one LineRenderer per outgoing path, sampling points along each grid segment; the
	/// vertex counts it records are what Update and TriggerWalkLine rely on.
	/// </summary>
	public void DrawLine()
	{
		MapCylinderController controller = MisaFen.Singleton<MapCylinderController>.Instance;
		for ( int i = 0; i < 2; i++ ) {
			string checkName = i == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
			// An empty name ends the whole method, so path 1 is never drawn when NextNode1 is
			// empty.
			if ( checkName == string.Empty ) {
				return;
			}
			LinePath[i] = GetAllGridNodesUntilNextQuest( i );

			// A null path means the node has no quest; an empty one has no segments to draw.
			if ( LinePath[i] == null ) {
				continue;
			}
			if ( LinePath[i].Count == 0 ) {
				continue;
			}
			var start = LinePath[i][0];

			GameObject newLineObj = new GameObject();
			newLineObj.name = "Line " + MapNodeData.NodeIndex + "_" + i;
			// Lines are siblings of this node, not children, so RefreshOverlay's renderer tinting
			// never reaches them.
			newLineObj.transform.SetParent( transform.parent );
			Lines[i] = newLineObj.AddComponent<LineRenderer>();

			int vertIncrement = 0;
			int lineIncrement = 0;
			for ( int j = 0; j < LinePath[i].Count - 1; j++ ) {
				Transform[] segmentPath = new Transform[2];
				segmentPath[0] = LinePath[i][j];
				segmentPath[1] = LinePath[i][j + 1];

				float dist = Vector3.Distance( segmentPath[0].position, segmentPath[1].position );
				// Vertex count scales with segment length: a 0.5 unit segment with
				// LineSegmentPerMeter 4 gives (int)(0.5 * 10 * 4) = 20, and very short segments
				// can give 0.
				int nLines = (int)( dist * 10.0f * MisaFen.Singleton<MapCylinderController>.Instance.LineSegmentPerMeter );

				LineSegmentCounts[i].Add( nLines );

				vertIncrement += nLines;

				// Sampling runs t from 0 up to (nLines - 1) / nLines, so each segment's end point
				// is supplied by the next segment's first vertex.
				Lines[i].positionCount = vertIncrement;
				for ( int k = 0; k < nLines; k++ ) {
					Vector3 pos = iTween.PointOnPath( segmentPath, k / (float)nLines );
					Lines[i].SetPosition( lineIncrement, pos );

					lineIncrement++;
				}
			}

			// The material getter gives this renderer its own instance, so setting the tiling to
			// the total vertex count leaves the shared material unchanged.
			Lines[i].material = controller.BaseLineMaterial;
			Lines[i].material.mainTextureScale = new Vector2( vertIncrement, 1 );
			Lines[i].endWidth = Lines[i].startWidth = controller.LineWidth;
			Lines[i].gameObject.ChangeLayer( gameObject.layer );
		}
	}

	/// <summary>
	/// Walks the league map template from this node, following NextNode1 and falling back to
	/// NextNode2, adding each node's grid transform and stopping at a quest node, at a name not in
	/// the dictionary, or after six lookups.
	/// </summary>
	List<Transform> GetAllGridNodesUntilNextQuest(int nthPath)
	{
		List<Transform> path = new List<Transform>();
		GameObject t = MisaFen.Singleton<MapCylinderController>.Instance.GetGridObject( MapNodeData.Col, MapNodeData.Row );
		path.Add( t.transform );
		if ( MapNodeData.Quest == null ) {
			return null;
		}

		LeagueData league = MapNodeData.Quest.League;
		bool findPath = false;
		int whileLoopDefence = 0;
		string pathName = nthPath == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
		MapNodeClass nextPath = null;
		// Always reads template index 0 of the quest's league.
		MapNodeTemplateData map = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData( league.ID, 0 );
		while ( !findPath ) {
			map.MapNodesAssignDict.TryGetValue( pathName, out nextPath );

			if ( nextPath == null ) {
				findPath = true;
			} else {
				pathName = nextPath.NextNode1 != string.Empty ? nextPath.NextNode1 : nextPath.NextNode2;
				if ( nextPath.NodeType == MapNodeClass.MapNodeType.Quest ) {
					findPath = true;
				}
				t = MisaFen.Singleton<MapCylinderController>.Instance.GetGridObject( nextPath.Col, nextPath.Row );
				// Nodes whose grid object is missing are skipped, but the walk still continues
				// past them.
				if ( t != null ) {
					path.Add( t.transform );
				}
			}
			// The counter is checked before it is incremented, so the loop makes at most six
			// lookups.
			if ( whileLoopDefence >= 5 ) { // No infinite loop
				findPath = true;
			}
			whileLoopDefence++;
		}

		return path;
	}

	// Hide portrait because quest has been selected
	public void HidePortraitTile()
	{
		if ( PortraitScript != null ) {
			PortraitScript.ForceHide();
		}
	}

	/// <summary>
	/// While true, UpdateVisibility stops pushing visibility changes to the portrait and star
	/// tiles.
	/// </summary>
	bool mVisibilityAutoUpdateLock = false;
	public void LockPortraitTileVisibilityUpdate( bool _tf )
	{
		mVisibilityAutoUpdateLock = _tf;
	}

	/// <summary>
	/// Applies lock and clear state to the node's own renderers and object lists, using theme
	/// colours; only quest nodes are handled.
	/// </summary>
	public void RefreshOverlay()
	{
		if ( MapNodeData.NodeType != MapNodeClass.MapNodeType.Quest ) {
			return;
		}

		bool cleared = MapNodeData.ProgressionStatus == MapProgression.Completed;
		bool locked = MapNodeData.ProgressionStatus == MapProgression.Locked;

		// The debug toggle replaces the real lock state with the flipped stored state for this one
		// refresh.
		if ( DebugUnlock ) {
			locked = !currentLockState;
			currentLockState = !currentLockState;
			DebugUnlock = false;
		}

        // quick fix to make fixed placeholder materials hidden on locked state.
        Animation mAnim = GetComponentInChildren<Animation>();
        // Only the first Animation found in the children is used; it is played only if not already
        // playing, so it is not restarted on each refresh.
        if(mAnim != null)
        {
            if(locked)
            {
                mAnim.Stop();
            }
            else
            {
                if (!mAnim.isPlaying)
                    mAnim.Play();
            }
        }

		// Nodes without a quest keep their animation handling but get no colours or object
		// toggling.
		if ( MapNodeData.Quest == null ) {
			return;
		}
		MapNodeTemplateData data = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData( MapNodeData.Quest.League.ID, 0 );
		MapThemeData theme = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData( data.BGTheme, true );

		PathColor = Color.gray;
		if ( !locked ) {
			PathColor = !MapNodeData.IsBoss ? theme.GetPathColor( MapNodeData.PathType ) : ( Color.white );
		}

		// Both VFX colours are rebuilt even while locked, so click effects still have colours.
		VFXColor = new List<Color>();
		VFXColor.Add( theme.GetVFXColor( MapNodeData.PathType, 0 ) );
		VFXColor.Add( theme.GetVFXColor( MapNodeData.PathType, 1 ) );

		// Every child renderer gets its own material instance with PathColor applied to whichever
		// of the two colour properties it has.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach ( Renderer renderer in renderers ) {
			if ( renderer.material.HasProperty( "_Color" ) ) {
				renderer.material.SetColor( "_Color", PathColor );
			}
			if ( renderer.material.HasProperty( "_TintColor" ) ) {
				renderer.material.SetColor( "_TintColor", PathColor );
			}
		}

		foreach ( GameObject go in ObjectsToEnableWhenUnlocked ) {
			go.SetActive( !locked );
			UITweener[] tweeners = go.GetComponentsInChildren<UITweener>();
			foreach ( UITweener tweener in tweeners ) {
				tweener.enabled = !locked;
			}
		}

		foreach ( GameObject go in ObjectsToEnableWhenCleared ) {
			go.SetActive( cleared );
			UITweener[] tweeners = go.GetComponentsInChildren<UITweener>();
			foreach ( UITweener tweener in tweeners ) {
				tweener.enabled = cleared;
			}
		}
	}


	public Color GetVFXColor( int _index )
	{
		// Indexes beyond the list, including any before RefreshOverlay has run, give black.
		if ( VFXColor.Count <= _index ) {
			return Color.black;
		}
		else {
			return VFXColor[_index];
		}
	}

	public void RefreshQuestSelectedStatus()
	{
		// The selected node's scale object tweens to 200 over 0.5 seconds, while every other node
		// snaps its scale object back to 100.
		if ( ClickedTile == this ) {
			if ( ObjectToScaleWhenSelected != null ) {
				iTween.ScaleTo( ObjectToScaleWhenSelected, Vector3.one * 200f, 0.5f );
			}
			if ( !isFightCard || StarCount <= 0 ) {

				foreach ( var go in ObjectsToEnableWhenSelected ) {
					// The lock check sits inside the loop, so on a locked node the objects keep
					// whatever state they already had.
					if ( MapNodeData.ProgressionStatus != MapProgression.Locked ) go.SetActive( true );
				}
			}
		} else {
			if ( ObjectToScaleWhenSelected != null ) {
				ObjectToScaleWhenSelected.transform.localScale = Vector3.one * 100f;
			}
			foreach ( var go in ObjectsToEnableWhenSelected ) {
				go.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Colours and animates each drawn line by the lock state of the quest it leads to, and records
	/// that quest in NextQuests.
	/// </summary>
	public void RefreshLineStatus()
	{
		if ( MapNodeData.NodeType != MapNodeClass.MapNodeType.Quest || MapNodeData.Quest == null ) {
			return;
		}

		MapNodeTemplateData data = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData( MapNodeData.Quest.League.ID, 0 );
		MapThemeData theme = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData( data.BGTheme, true );

		Color unlockedLineColor = Color.gray;

		for ( int j = 0; j < 2; j++ ) {
			string checkName = j == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
			// As in DrawLine, an empty NextNode1 ends the method before path 1 is handled.
			if ( checkName == string.Empty ) {
				return;
			}

			MapCylinderNodeScript nextQuest = GetNextQuest( j );
			if ( nextQuest == null ) {
				continue;
			}
			if ( nextQuest.MapNodeData.ProgressionStatus != MapProgression.Locked ) {
				unlockedLineColor = theme.GetPathColor( nextQuest.MapNodeData.PathType );
			}

			// Needs DrawLine to have created Lines[j] for this path whenever a next quest exists.
			Lines[j].endColor = Lines[j].startColor = unlockedLineColor;

			UVScrollScript anim = Lines[j].gameObject.GetComponent<UVScrollScript>();
			if ( nextQuest.MapNodeData.ProgressionStatus != MapProgression.Locked ) {
				// Normal Play
				if ( anim == null ) {
					anim = Lines[j].gameObject.AddComponent<UVScrollScript>();
				}
				// Lines to unlocked quests scroll their texture at -3 along x; lines to locked
				// quests keep any scroll component but with a zero rate.
				anim.uvAnimationRate = new Vector2( -3.0f, 0.0f );
			} else {
				if ( anim != null ) {
					anim.uvAnimationRate = new Vector2( 0.0f, 0.0f );
				}
			}

			if ( !NextQuests.Contains( nextQuest.MapNodeData.Quest ) ) {
				NextQuests.Add( nextQuest.MapNodeData.Quest );
			}
		}
	}

	/// <summary>
	/// Finds the first quest node along one path by name lookup in the controller's node list,
	/// following NextNode1 and falling back to NextNode2 through non-quest nodes, and returns null
	/// when a name matches no node.
	/// </summary>
	public MapCylinderNodeScript GetNextQuest( int nthPath )
	{
		List<MapCylinderNodeScript> nodeList = MisaFen.Singleton<MapCylinderController>.Instance.MapNodeScripts;
		MapCylinderNodeScript currentNode = this;
		string nextNodeName = nthPath == 0 ? currentNode.MapNodeData.NextNode1 : currentNode.MapNodeData.NextNode2;
		MapCylinderNodeScript nextNode = nodeList.Find( m => nextNodeName == m.MapNodeData.NodeIndex );

		if ( nextNode == null ) { // Probably the goal, no next quest.
			return null;
		}

		while ( nextNode != null ) {
			if ( nextNode.MapNodeData.NodeType == MapNodeClass.MapNodeType.Quest ) {
				return nextNode;
			}
			currentNode = nextNode;
			nextNodeName = currentNode.MapNodeData.NextNode1;
			if ( nextNodeName == string.Empty ) {
				nextNodeName = currentNode.MapNodeData.NextNode2;
			}
			nextNode = nodeList.Find( m => nextNodeName == m.MapNodeData.NodeIndex );
		}
		return null;
	}

	/// <summary>
	/// Looks for an unlocked next node: one option is taken if unlocked, and of two options the
	/// first wins when its PathType is not greater and it is unlocked, else the second if unlocked.
	/// Failing that, it steps back to the quest before this node off path A, or forward along a
	/// path-A next node on path A, and repeats.
	/// </summary>
	public MapCylinderNodeScript GetNextPrimalyQuest()
	{
		MapCylinderNodeScript node = this;

		do {
			List<MapCylinderNodeScript> nextNodes = MisaFen.Singleton<MapCylinderController>.Instance.GetNextNodes( node );
			var currentNode = node;
			switch ( nextNodes.Count ) {
			case 0:
				if ( node.MapNodeData.IsBoss ) { // 0 means goal node (boss). 
					return null;
				}
				break;
			case 1:
				if ( nextNodes[0].MapNodeData.ProgressionStatus == MapProgression.Unlocked ) // 1 means path or quest
				{
					return nextNodes[0];
				}
				break;
			case 2: // 2 means path_A and path_B
				if (  nextNodes[0].MapNodeData.PathType <= nextNodes[1].MapNodeData.PathType
					  && nextNodes[0].MapNodeData.ProgressionStatus == MapProgression.Unlocked ) {
					return nextNodes[0];
				}
				if ( nextNodes[1].MapNodeData.ProgressionStatus == MapProgression.Unlocked ) {
					return nextNodes[1];
				}
				break;
			default:
				break;
			}

			// Select node, if nextNodes.Count < 2 :: no node or unlocked
			if ( node.MapNodeData.PathType != MapNodeClass.MapPathType.A ) {
				node = GetPrevQuest();
			}
			else {
				if ( nextNodes.Count == 0 ) {
					return null;
				}

				for ( int i = 0; i < nextNodes.Count; i++ ) {
					if ( nextNodes[i] != null && nextNodes[i].MapNodeData.PathType == MapNodeClass.MapPathType.A ) {
						node = nextNodes[i];
					}
				}
			}

			// Stops when a pass did not move to a different node, for example a path-A node with
			// no path-A next node.
			if ( currentNode == node ) {
				return null;
			}
		} while ( node != null );

		return null;
	}

	/// <summary>
	/// Returns the nearest quest node whose NextNode1 or NextNode2 leads to this node, stepping
	/// back through non-quest nodes; it searches only the active nodes under the controller, since
	/// GetComponentsInChildren skips inactive objects by default.
	/// </summary>
	public MapCylinderNodeScript GetPrevQuest()
	{
		var allNodes = MisaFen.Singleton<MapCylinderController>.Instance.GetComponentsInChildren<MapCylinderNodeScript>();
		MapCylinderNodeScript currentNode = this;
		MapCylinderNodeScript prevNode = System.Array.Find( allNodes, m => m.MapNodeData.NextNode1 == currentNode.MapNodeData.NodeIndex || m.MapNodeData.NextNode2 == currentNode.MapNodeData.NodeIndex );
		if ( prevNode == null ) {
			return null;
		}

		while ( prevNode != null ) {
			if ( prevNode.MapNodeData.NodeType == MapNodeClass.MapNodeType.Quest ) {
				return prevNode;
			}
			currentNode = prevNode;
			prevNode = System.Array.Find( allNodes, m => m.MapNodeData.NextNode1 == currentNode.MapNodeData.NodeIndex || m.MapNodeData.NextNode2 == currentNode.MapNodeData.NodeIndex );
		}
		return null;
	}

	List<LineRenderer> mWalkLines = new List<LineRenderer>();
	List<MapCylinderNodeScript> mEndNodes = new List<MapCylinderNodeScript>();
	List<int> mWalkPaths = new List<int>();
	/// <summary>
	/// Coroutine that creates one temporary line per path with a next quest, starts a coroutine per
	/// line to grow it, then waits TravelSpeed seconds and refreshes every node's visuals.
	/// </summary>
	public IEnumerator UnlockWalkLine()
	{
		mWalkLines.Clear();
		mEndNodes.Clear();
		mWalkPaths.Clear();
		List<MapCylinderNodeScript> unlockNodes = new List<MapCylinderNodeScript>();

		for ( int i = 0; i < 2; i++ ) {
			MapCylinderNodeScript nextNode = GetNextQuest( i );
			if ( nextNode != null ) {
				unlockNodes.Add( nextNode );
				LineRenderer walkLine = new LineRenderer();
				GameObject tmpObj = new GameObject();
				tmpObj.name = "Obj_Unlock_Walkline";
                // If this node's transform has been destroyed, the exception is swallowed and the
                // line object stays at the scene root.
                try
                {
                    tmpObj.transform.SetParent(this.transform.parent);
                }
                catch(MissingReferenceException) { }

				walkLine = tmpObj.AddComponent<LineRenderer>();

				walkLine.material = MisaFen.Singleton<MapCylinderController>.Instance.WalkLineMaterial;
				int totalVertices = 0;
				foreach ( int nLines in LineSegmentCounts[i] ) {
					totalVertices += nLines;
				}
				// Tiling uses the same total vertex count as DrawLine, so the walk line's texture
				// lines up with the drawn line.
				walkLine.material.mainTextureScale = new Vector2( totalVertices, 1 );
				try
				{
					tmpObj.ChangeLayer( gameObject.layer );
				}
				catch(MissingReferenceException) { }

				mWalkLines.Add( walkLine );
				// Each walk line turns the loop sound on, and each TriggerWalkLine turns it off
				// when its line finishes.
				MisaFen.Singleton<MapCylinderController>.Instance.PlayLineLoopSound( true );
				mEndNodes.Add( nextNode );
				mWalkPaths.Add( i );
				walkLine.endWidth = walkLine.startWidth = MisaFen.Singleton<MapCylinderController>.Instance.LineWidth;
				// Color walk line
				MapNodeTemplateData data = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData( MapNodeData.Quest.League.ID, 0 );
				Color walkLineColor = Color.green;
				MapThemeData theme = null;

				if ( data != null ) {
					theme = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData( data.BGTheme, true );
				}
				if ( theme != null ) {
					// Uses this path's end node directly, since the lists skip paths with no
					// next quest.
					walkLineColor = theme.GetPathColor( nextNode.MapNodeData.PathType );
				}

				walkLine.endColor = walkLine.startColor = walkLineColor;
			}
		}

		// TravelSpeed is used as a duration in seconds, both for this wait and for the pacing in
		// TriggerWalkLine.
		float travelDuration = MisaFen.Singleton<MapCylinderController>.Instance.TravelSpeed;
		for ( int n = 0; n < mWalkLines.Count; n++ ) {
			StartCoroutine( TriggerWalkLine( n ) );
		}
		yield return new WaitForSeconds( travelDuration );
		MisaFen.Singleton<MapCylinderController>.Instance.RefreshMapVisualForAll( true );
	}

	/// <summary>
	/// Reveals one walk line vertex by vertex along its path's segments, waiting timeIncrement
	/// between vertices, then removes the line and reveals the end node's tiles with an unlock
	/// effect.
	/// </summary>
	IEnumerator TriggerWalkLine(int n)
	{
		float travelDuration = MisaFen.Singleton<MapCylinderController>.Instance.TravelSpeed;
		int currentVertCount = 0;
		int totalVertsCount = 0;
		int p = mWalkPaths[n];
		foreach ( int nLines in LineSegmentCounts[p] ) {
			totalVertsCount += nLines;
		}

		// Spreads the travel time over all vertices: 2 seconds over 40 vertices gives 0.05 seconds
		// per vertex.
		float timeIncrement = travelDuration / totalVertsCount;
		float timePast = 0;
		float actualTimePast = Time.realtimeSinceStartup;

		for ( int j = 0; j < LinePath[p].Count - 1; j++ ) {
			Transform[] segmentPath = new Transform[2];
			segmentPath[0] = LinePath[p][j];
			segmentPath[1] = LinePath[p][j + 1];

			// Each segment adds one vertex fewer than its recorded count, so the line ends
			// slightly short of the drawn line.
			for ( int k = 0; k < LineSegmentCounts[p][j] - 1; k++ ) {
				currentVertCount++;
				mWalkLines[n].positionCount = currentVertCount;
				Vector3 pos = iTween.PointOnPath( segmentPath, k / (float)LineSegmentCounts[p][j] );
				mWalkLines[n].SetPosition( currentVertCount - 1, pos );

				yield return new WaitForSeconds( timeIncrement );
				timePast += timeIncrement;
			}
		}
		actualTimePast = Time.realtimeSinceStartup - actualTimePast;
		Destroy( mWalkLines[n].gameObject );
		MisaFen.Singleton<MapCylinderController>.Instance.PlayLineLoopSound( false );

		GameObject unlockEffectObj = null;
		if ( mEndNodes[n] != null ) {
			if ( mEndNodes[n].MapNodeData.IsBoss ) {
				unlockEffectObj = mEndNodes[n].transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.BossQuestUnlockVFX );
				unlockEffectObj.transform.localScale = new Vector3( 0.01f, 0.01f, 0.01f );
			} else {
				unlockEffectObj = mEndNodes[n].transform.InstantiateAsChild( MisaFen.Singleton<MapCylinderController>.Instance.QuestUnlockVFX );
			}
		}
		unlockEffectObj.ChangeLayer( mEndNodes[n].gameObject.layer );

		// The end node may have been locked when populated and so have no portrait yet; it gets
		// one here before being shown.
		if ( mEndNodes[n].PortraitScript == null ) {
			mEndNodes[n].PopulateMapPortrait();
		}
		if ( mEndNodes[n].PortraitScript != null ) {
			mEndNodes[n].PortraitScript.Show();
		}
		if ( mEndNodes[n].StarScript != null ) {
			mEndNodes[n].StarScript.Show();
		}
	}

	/// <summary>
	/// Recomputes every drawn line's points from the current grid transforms each frame, so lines
	/// follow the cylinder as it moves; the loop writes exactly the vertex counts DrawLine set as
	/// positionCount.
	/// </summary>
	void Update()
	{
		if ( DebugUnlock ) {
			RefreshOverlay();
		}
		for ( int i = 0; i < Lines.Length; i++ ) {
			LineRenderer line = Lines[i];
			if ( line == null ) {
				continue;
			}
			int lineIncrement = 0;
			for ( int j = 0; j < LinePath[i].Count - 1; j++ ) {
				Transform[] segmentPath = new Transform[2];
				segmentPath[0] = LinePath[i][j];
				segmentPath[1] = LinePath[i][j + 1];

				for ( int k = 0; k < LineSegmentCounts[i][j]; k++ ) {
					Vector3 pos = iTween.PointOnPath( segmentPath, k / (float)LineSegmentCounts[i][j] );
					Lines[i].SetPosition( lineIncrement, pos );
					lineIncrement++;
				}
			}
			Lines[i].endWidth = Lines[i].startWidth = MisaFen.Singleton<MapCylinderController>.Instance.LineWidth;
		}
		UpdateVisibility();
	}

	public void SetInitialStatus()
	{
		// Sets the first visibility of both tiles from the controller's visibility check for this
		// node.
		PortraitShowStatus status = MisaFen.Singleton<MapCylinderController>.Instance.IsQuestNodeVisible( this );
		if ( PortraitScript != null ) {
			PortraitScript.SetInitialStatus( status );
		}
		if ( StarScript != null ) {
			StarScript.SetInitialStatus( status );
		}
	}

	/// <summary>
	/// Pushes the controller's current visibility status to the star and portrait tiles each frame
	/// unless LockPortraitTileVisibilityUpdate has frozen it.
	/// </summary>
	public void UpdateVisibility()
	{
		if(!mVisibilityAutoUpdateLock) {
			PortraitShowStatus status = MisaFen.Singleton<MapCylinderController>.Instance.IsQuestNodeVisible( this );
			if ( StarScript != null ) {
				StarScript.UpdateVisibility( status );
			}
			if ( PortraitScript != null ) {
				PortraitScript.UpdateVisibility( status );
			}
		}
	}
}
