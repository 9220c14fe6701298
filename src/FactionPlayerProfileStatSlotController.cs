/*
 * Builds a group of three stat tiles for one alliance member: PVE progress as "reached / last",
 * roster size and highest PVP notoriety. Populate picks the small or large layout, clears that
 * layout's root and creates one tile per stat. The two helpers hand each tile its title, value and
 * description. The last PVE quest is computed once and cached on the alliance manager for later
 * calls.
 */
using MisaFen;
using Multiplayer;
using UnityEngine;

public class FactionPlayerProfileStatSlotController : MonoBehaviour {
	[Header("Player Profile Stats Slot")]
	[SerializeField] public GameObject statsLargeTile_Prefab;
	[SerializeField] public GameObject statsLargeTile_Root;

	[SerializeField] public GameObject statsSmallTile_Prefab;
	[SerializeField] public GameObject statsSmallTile_Root;

	[SerializeField] public TMPro.LORNETIATextMeshProUGUI statGroupTitle;

	AllianceUserData userData;
    
	public void Populate( string title, AllianceUserData _data, bool isSmall ) {

		userData = _data;

		// Computed only on the first call and reused afterwards; the progress text below reads its
		// LevelNo.
		if( AllianceManager.Instance.LastPVEQuest == null )
		{
			AllianceManager.Instance.LastPVEQuest = PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindLastQuest( 0 );
		}

		if (statGroupTitle != null)
		{
			statGroupTitle.text = title;
		}

		// Only the root for the chosen layout is active, and only that root is rebuilt below.
		statsSmallTile_Root.SetActive( isSmall );
		statsLargeTile_Root.SetActive( !isSmall );

		int rosterCount = userData.RosterCount;
		// For the local player the live wrestler count replaces the roster count stored in the
		// member record.
		if( _data.Id == PlayerInfoScript.Instance.SaveData.PlayerData.ID )
		{
			rosterCount = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count;
		}

		// "-" stays when there is no "normal" entry or no matching quest, which gives text such as
		// "- / 12".
		string PVE_ProgressInfo = "-";
		if( userData.PVE_HighestIDS != null )
		{
			// this corresponds to "normal" difficulty (Quest.DifficultyType)
			string searchDifficulty = "normal";
			if( userData.PVE_HighestIDS.ContainsKey( searchDifficulty ) )
			{
				QuestData data = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty( userData.PVE_HighestIDS[ searchDifficulty ], 0 );
				if( data != null )
				{
					PVE_ProgressInfo = data.LevelNo;
				}
			}
		}

		// With a reached level of "5" and a last quest level of "12", this gives "5 / 12".
		PVE_ProgressInfo += " / " + AllianceManager.Instance.LastPVEQuest.LevelNo; 

		if( isSmall )
		{
			//destroy the children before adding to prevent duplication
			statsSmallTile_Root.transform.DestroyAllChildren();
			PopulateSmallTile( LORNETIALocalization.Get( "!!STATS_PVE_PROGRESS" ), PVE_ProgressInfo, LORNETIALocalization.Get( "!!STATS_PVE_PROGRESS_DESC" ) );
			PopulateSmallTile( LORNETIALocalization.Get( "!!STATS_ROSTER" ), rosterCount.ToString(), LORNETIALocalization.Get( "!!STATS_ROSTER_DESC" ) );
			PopulateSmallTile( LORNETIALocalization.Get( "!!STATS_HIGH_NOTORIETY" ), userData.PVPHighestNotoriety.ToString(), LORNETIALocalization.Get( "!!STATS_HIGH_NOTORIETY_DESC" ) );
		}
		else
		{
			statsLargeTile_Root.transform.DestroyAllChildren();
			PopulateLargeTile( LORNETIALocalization.Get( "!!STATS_PVE_PROGRESS" ), PVE_ProgressInfo, LORNETIALocalization.Get( "!!STATS_PVE_PROGRESS_DESC" ) );
			PopulateLargeTile( LORNETIALocalization.Get( "!!STATS_ROSTER" ), rosterCount.ToString(), LORNETIALocalization.Get( "!!STATS_ROSTER_DESC" ) );
			PopulateLargeTile( LORNETIALocalization.Get( "!!STATS_HIGH_NOTORIETY" ), userData.PVPHighestNotoriety.ToString(), LORNETIALocalization.Get( "!!STATS_HIGH_NOTORIETY_DESC" ) );
		}
    }

	/// <summary>
	/// Both helpers pass a null icon, so the tile hides its icon object.
	/// </summary>
	private void PopulateLargeTile( string _title, string _value, string _desc )
    {
		GameObject tile = statsLargeTile_Root.transform.InstantiateAsChild( statsLargeTile_Prefab );

		FactionPlayerProfileStatTileController controller = tile.GetComponent< FactionPlayerProfileStatTileController >();
		if( controller != null )
		{
			controller.Populate( _title, _value, _desc, null );
		}
	}

	private void PopulateSmallTile( string _title, string _value, string _desc )
    {
		GameObject tile = statsSmallTile_Root.transform.InstantiateAsChild( statsSmallTile_Prefab );

		FactionPlayerProfileStatTileController controller = tile.GetComponent< FactionPlayerProfileStatTileController >();
		if( controller != null )
		{
			controller.Populate( _title, _value, _desc, null );
		}
	}



}
