/*
 * Fills one player's profile card from an alliance member record and its alliance. The card shows
 * the name with role, level, power, notoriety, a faction tile, a row of favorite superstar slots
 * and a PVP league tile. Populate(data, alliance) stores the data in fields first. When the card
 * is the local player's, it also rewrites the favorite list from the player's own wrestlers. The
 * parameterless Populate then redraws each part from those fields, so the two-argument overload
 * must run before any Update method or click handler. OnSSClicked and OnTapTotalTalent read the
 * same stored favorite list and power value.
 */
using MisaFen;
using Multiplayer;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

// Attach to root prefab that displays the current info for a given player
public class FactionPlayerProfileInfoSlotController : MonoBehaviour {
	[Header("Faction Home")]
	[SerializeField] public LORNETIATextMeshProUGUI playerName;
	[SerializeField] public LORNETIATextMeshProUGUI playerLevel;
	[SerializeField] public LORNETIATextMeshProUGUI txtPlayerPower;
	[SerializeField] public LORNETIATextMeshProUGUI txtPlayerElo;

	[SerializeField] public GameObject factionTileParent;
	[SerializeField] public GameObject noFactionObject;
	[SerializeField] public GameObject factionTile_Prefab;

	/// <summary>
	/// UpdateFavoriteSS indexes this array with SSList positions, so it needs at least as many
	/// entries as SSList has.
	/// </summary>
	[SerializeField] public SSFavoritePreview[] favoriteSuperstar;

	[SerializeField] public GameObject leagueTileParent;
	[SerializeField] public GameObject noLeagueObject;
	[SerializeField] public GameObject leagueTile_Prefab;

	// Stuff to do Talent Tooltip
	[SerializeField]
	private UIToolTipController.Config tooltipCovfefe;
	[SerializeField]
	private GameObject tooltipTarget;

	/// <summary>
	/// Set in Populate and read by the talent tooltip; it stays 0 until Populate has run.
	/// </summary>
	private int powerVal = 0;
	public AudioClip clickSound;

	private string Name;
	private int Level;
	private string PVP_League;
	/// <summary>
	/// Set only when the shown user is the local player; it enables the tap and scale buttons on
	/// filled favorite slots.
	/// </summary>
	private bool myself = false;

	private FactionTileData factionTileData;
	private AllianceData allianceData;
	private AllianceUserData allianceUserData;
	private PVPLeaderboardData pvpLeagueData;

	/// <summary>
	/// This holds the same array object as the user's FavoriteSSList, so entries written in
	/// Populate also change that record.
	/// </summary>
	private AllianceUserData.FavoriteSS[] SSList;

	public void Populate( AllianceUserData _data, AllianceData _alliance )
	{
		SSList = _data.FavoriteSSList;
		// The local-player test uses the save-data ID; a null favorite list is left untouched.
		if( _data.Id == PlayerInfoScript.Instance.SaveData.PlayerData.ID && SSList != null )
		{
			List< WrestlerItem > list = new List< WrestlerItem >();
			list.AddRange( PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers );
			List< SortEntry > sortEntries = new List< SortEntry >();
			SortEntry sortByTalent = new SortEntry( SortTypeEnum.Talent, false );
			sortByTalent.Reversed = false;
			sortEntries.Add( sortByTalent );
			WrestlerComparer comparer = new WrestlerComparer( sortEntries );
			list.Sort( comparer );
			// Slot i takes the i-th wrestler of the talent-sorted list, or null when the player
			// owns fewer wrestlers. For example, 3 slots and 2 wrestlers fill slots 0 and 1 and
			// set slot 2 to null. The array length never changes.
			for( int index = 0; index < SSList.Length; ++index )
			{
				SSList[ index ] = index >= list.Count || list[ index ] == null ? null : new AllianceUserData.FavoriteSS( list[ index ].Form.ID, list[ index ].Talent, list[ index ].StartedRarity );
			}
		}

		Name = _data.Name;
		Level = _data.PlayerLevel;
		PVP_League = _data.PVPLeagueID;
		allianceData = _alliance;
		allianceUserData = _data;

		factionTileData = new FactionTileData( allianceData );

		// This check goes through the alliance manager, not the save data; if the local player has
		// no alliance record there, the slot stays non-interactive.
		AllianceUserData myAllianceUserData = AllianceManager.Instance.GetAllianceUserData( PlayerInfoScript.Instance.SaveData.PlayerData.ID );
		if( myAllianceUserData != null && _data.Id == myAllianceUserData.Id )
		{
			myself = true;
		}

		// Runs last, so every field the redraw reads is already set.
		Populate();
	}

	public void UpdatePlayerName()
	{
		// A pending joiner has no role yet, so only the name is shown. A member shows "Name
		// [Role]".
		if( allianceData == null || allianceData.PendingJoinUserIds.Contains( allianceUserData.Id ) )
		{
			playerName.text = Name;
		}
		else
		{
			playerName.text = string.Format( "{0} [{1}]", Name, allianceUserData.GetRoleName() );
		}
	}

	public void Populate()
	{
		UpdatePlayerName();

		playerLevel.text = Level.ToString();
		powerVal = allianceUserData.PlayerPower;
		txtPlayerPower.text = UnityUtils.FormatTruncateLargeNum( powerVal );
		txtPlayerElo.text = allianceUserData.PVPNotoriety.ToString();

		UpdateFactionTile();
		UpdateFavoriteSS();
		UpdateLeagueTile();
	}

	public void UpdateFactionTile()
	{
		// With no alliance only the placeholder is switched on; the tile parent is not touched.
		if( allianceData == null )
		{
			noFactionObject.SetActive( true );
		}
		else 
		{
			GameObject tile = null;
			noFactionObject.SetActive( false );
			// Clearing first keeps exactly one faction tile under the parent when this runs again.
			factionTileParent.transform.DestroyAllChildren();

			tile = factionTileParent.InstantiateAsChild( factionTile_Prefab );

			FactionTileController controller = tile.GetComponent< FactionTileController >();
			if( controller != null )
			{
				controller.Populate( factionTileData, true );
			}
		}
	}

	public void UpdateFavoriteSS()
	{
		// A null list leaves every slot as it was.
		if (SSList == null)
		{
			return;
		}
		for( int i = 0; i < SSList.Length; i++ )
		{
			if( SSList[ i ] != null )
			{
				// These lines turn the talent label's parent and the first star's parent on or off
				// as whole groups.
				favoriteSuperstar[i].ss_talent.transform.parent.gameObject.SetActive(true);
				favoriteSuperstar[i].ss_stars[0].transform.parent.gameObject.SetActive(true);

				favoriteSuperstar[i].ss_talent.text = SSList[i].Talent.ToString();
				WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(SSList[i].SSID, true);
				// GemType.None stands only when no wrestler data is found, and in that case no
				// class icon is assigned.
				GemType wrestlerClass = GemType.None;
				if (wrestlerData != null)
				{
					wrestlerClass = wrestlerData.GetWrestlerClass();
				}
				if (wrestlerData != null)
				{
					LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(wrestlerData.PortraitTextureBig, favoriteSuperstar[i].character_texture, null, null, false, true, null, 0.5f);

					string StyleId = wrestlerData.SSGroup.SuperstarStyle;
					favoriteSuperstar[i].class_icon_texture.sprite = SharedSpritesHolder.Instance.GetClassIcon(wrestlerClass, false);
					WrestlerTileScript.SetRarityStars(wrestlerData.Rarity, favoriteSuperstar[i].ss_stars);
				}
				// Only the local player's own card allows tapping a favorite.
				favoriteSuperstar[i].TapButton.enabled = myself;
				favoriteSuperstar[i].scaleButton.enabled = myself;
			}
			else
			{
				favoriteSuperstar[i].ss_talent.transform.parent.gameObject.SetActive(false);
				favoriteSuperstar[i].ss_stars[0].transform.parent.gameObject.SetActive(false);
				favoriteSuperstar[i].class_icon_texture.gameObject.SetActive(false);
				favoriteSuperstar[i].TapButton.enabled = false;
				favoriteSuperstar[i].scaleButton.enabled = false;
			}
		}
	}
	public void OnSSClicked( int _n )
	{
		FactionPlayerProfileController controller = UIManager.Instance.TryGetScreen< FactionPlayerProfileController >();

		LORNETIASoundPlayer.Instance.PlayOneShot( clickSound );

		if( controller != null ) {
			// The wrestler is looked up in the local player's save data, which matches the fact
			// that only that player's card enables the buttons.
			WrestlerItem item = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler( SSList[ _n ].SSID );
			controller.OnUserSSClicked( item );
		}
	}

	public void UpdateLeagueTile()
	{
		// A null league ID skips the lookup and shows the no-league placeholder.
		pvpLeagueData = PVP_League == null ? null : DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData( PVP_League, true );

		noLeagueObject.SetActive( pvpLeagueData == null );
		// This prefab field refers to an object already in the scene: it is toggled and populated
		// in place, not instantiated.
		leagueTile_Prefab.SetActive( pvpLeagueData != null );

		if( pvpLeagueData != null ) {

			PVPLeagueTileScript controller = leagueTile_Prefab.GetComponent<PVPLeagueTileScript>();
			if( controller != null )
			{
				controller.Populate( pvpLeagueData );
			}
		}
	}

	public void OnTapTotalTalent()
	{
		string sMsg = LORNETIALocalization.Get( "!!ROSTER_TOTAL_TALENT" );
		// The power label shows a truncated number, while the tooltip shows the full value with
		// group separators, for example 1234567 as "1,234,567" in the current culture.
		sMsg = sMsg.Replace( "<val>", powerVal.ToString( "N0" ) );

		UIToolTipController.Instance.Show( tooltipTarget, tooltipCovfefe, sMsg );
	}
}
