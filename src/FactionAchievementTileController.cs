/*
 * Fills one faction chat tile from the inherited data field. PopulateImpl picks a filler by entry
 * type, and UpdateImpl later refreshes only the timestamp. Milestone entries get a localized
 * template whose tokens are replaced with values from the MileStoneChatEntry. They also show an
 * icon sprite and, when an SSID resolves to wrestler data, a portrait. Feud entries show the
 * ready-made username and message and hide both images. Trainer-build entries show the message, a
 * portrait when one resolves, and no icon.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class FactionAchievementTileController : FactionMessageTileControllerBase
{
	[Header("Shared")]
	[SerializeField]
	private LORNETIATextMeshProUGUI userName;
	[SerializeField]
	private LORNETIATextMeshProUGUI timeStamp;
	[SerializeField]
	private LORNETIATextMeshProUGUI message;

	[Header("Milestone")]
	[SerializeField]
	private Image msSSImage;
	[SerializeField]
	private Image msIcon;

	/// <summary>
	/// Runs on refresh of a tile that is already populated; only the relative time text changes, so
	/// the other fields keep what PopulateImpl set.
	/// </summary>
	protected override void UpdateImpl()
	{
		timeStamp.text = data.timeAgo;
	}

	protected override void PopulateImpl()
	{
		// Types not listed hit the default branch and leave the tile's text and images as they
		// were.
		switch (data.type)
		{
		case ChatEntryInfo.EType.MileStone_RosterSize:
		case ChatEntryInfo.EType.MileStone_PVE:
		case ChatEntryInfo.EType.MileStone_FC:
			PopulateMileStone(data);
			break;
		case ChatEntryInfo.EType.FactionFeud_Chat:
		case ChatEntryInfo.EType.FactionFeud_Starting:
		case ChatEntryInfo.EType.FactionFeud_Started:
		case ChatEntryInfo.EType.FactionFeud_BrawlSummary:
		case ChatEntryInfo.EType.FactionFeud_Ending:
		case ChatEntryInfo.EType.FactionFeud_Ended:
			PopulateFactionFeud(data);
			break;
		case ChatEntryInfo.EType.TrainerBuilds_v2:
			PopulateTrainerBuilds(data);
			break;
		default:
			break;
		}
	}

	private void PopulateMileStone(FactionMessageTileData data)
	{
		userName.text = data.username;

		// Without a portrait image only the portrait steps below are skipped; the icon and message
		// fields are still set.

		msIcon.sprite = null;

		MileStoneChatEntry mileStoneChatEntry = null;
		string ssID               = string.Empty;
		string message            = string.Empty;

		switch(data.type)
		{
			case ChatEntryInfo.EType.MileStone_RosterSize:
				mileStoneChatEntry = data.chatInfo as MileStoneChatEntry;

				if(mileStoneChatEntry != null)
				{
					msIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetFactionMileStoneSprite( mileStoneChatEntry.TextureName );
				}

				if (msSSImage != null)
					msSSImage.gameObject.SetActive( false );

				// Tokens are replaced as plain text, e.g. "<player_name> reached <size>" with user
				// U and size 30 becomes "U reached 30".
				message = LORNETIALocalization.Get(mileStoneChatEntry.Message);
				message = message.Replace("<player_name>", mileStoneChatEntry.UserName);
				message = message.Replace("<size>", mileStoneChatEntry.RosterSize.ToString());
				break;
			case ChatEntryInfo.EType.MileStone_PVE:
				mileStoneChatEntry = data.chatInfo as MileStoneChatEntry;

				if(mileStoneChatEntry != null)
				{
					ssID = mileStoneChatEntry.SSID;
				}

				message = LORNETIALocalization.Get( mileStoneChatEntry.Message );

				// The boss part reads "names (level)", e.g. bosses A and B in level L give "A and
				// B (L)".
				string bossNames = string.Format( "{0} ({1})", OpponentWrestlersNameStrings( mileStoneChatEntry.SSIDs ), LORNETIALocalization.Get( mileStoneChatEntry.LevelName ) );
				message = message.Replace("<boss_ss_name>", bossNames );
				message = message.Replace("<player_name>", mileStoneChatEntry.UserName);
				message = message.Replace("<book_name>", LORNETIALocalization.Get( mileStoneChatEntry.EventName ));

				var playerNames = string.Empty;

				// With no player SSIDs the token is still replaced, with an empty string, so the
				// raw placeholder never appears.
				if( mileStoneChatEntry.SSIDs_Player != null )
				{
					playerNames = OpponentWrestlersNameStrings( mileStoneChatEntry.SSIDs_Player );
				}

				message = message.Replace("<player_ss_name>", playerNames );

				break;
			case ChatEntryInfo.EType.MileStone_FC:
				mileStoneChatEntry = data.chatInfo as MileStoneChatEntry;

				if(mileStoneChatEntry != null)
				{
					ssID = mileStoneChatEntry.SSID;
				}

				message = LORNETIALocalization.Get(mileStoneChatEntry.Message);
				message = message.Replace("<player_name>", mileStoneChatEntry.UserName);
				message = message.Replace("<fc_name>", LORNETIALocalization.Get(mileStoneChatEntry.EventName));
				message = message.Replace("<fc_score>", mileStoneChatEntry.Score.ToString());
				break;

		}

		this.message.text = message;
		// The icon is visible only when a branch above assigned a sprite.
		msIcon.gameObject.SetActive(msIcon.sprite != null);

		WrestlerData wrestlerData = null;
		// ssID stays empty for roster-size entries, so no wrestler is looked up and the portrait
		// ends hidden.
		if( !string.IsNullOrEmpty(ssID) )
		{
			wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(ssID, true);
		}

		if (wrestlerData != null && msSSImage != null)
		{
			var portraitSprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(wrestlerData);
			msSSImage.sprite = portraitSprite;
		}
		if (msSSImage != null)
			msSSImage.gameObject.SetActive( wrestlerData != null );
	}

    /// <summary>
    /// Joins the localized names of the ids that resolve to wrestler data with " and ". Ids that
    /// don't resolve are skipped and leave no separator. For example, [a, unknown, b] gives "A and
    /// B". A null array or no matches gives an empty string.
    /// </summary>
    private string OpponentWrestlersNameStrings(string[] _ids)
    {
        string result = string.Empty;
        if (_ids == null)
        {
            return result;
        }

        int index = 0;
        foreach (string id in _ids )
        {
            WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(id, true);

            if (wrestlerData != null)
            {
                // The post-increment counts only resolved ids, so the first match gets no
                // separator.
                if (index++ != 0)
                {
                    result += " and ";
                }
                result += LORNETIALocalization.Get(wrestlerData.Name);
            }
        }

        return result;
    }

    /// <summary>
    /// Hides both milestone images, so nothing from an earlier milestone population of this tile
    /// stays visible.
    /// </summary>
    private void PopulateFactionFeud(FactionMessageTileData data)
    {
        userName.text = data.username;
        message.text  = data.message;
        if (msIcon != null)
        {
            msIcon.sprite = null;
            msIcon.gameObject.SetActive(false);
        }
        if (msSSImage != null)
        {
            msSSImage.gameObject.SetActive(false);
        }
    }

    private void PopulateTrainerBuilds(FactionMessageTileData data)
    {
	    TrainerBuildsChatEntry trainerBuildsChatEntry = data.chatInfo as TrainerBuildsChatEntry;
        userName.text = data.username;
        message.text  = data.message;

		string ssID = trainerBuildsChatEntry.SSID;

	    // The portrait is handled only when the image is assigned; an empty or unresolved SSID
	    // hides it.
	    if (msSSImage != null)
	    {
		    WrestlerData wrestlerData = null;
		    if( !string.IsNullOrEmpty(ssID) )
		    {
			    wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(ssID, true);
		    }

		    if (wrestlerData != null)
		    {
			    var portraitSprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(wrestlerData);
			    msSSImage.sprite = portraitSprite;
		    }
		    msSSImage.gameObject.SetActive( wrestlerData != null );
        }
        // Trainer-build tiles never show the milestone icon.
        if (msIcon != null)
        {
            msIcon.gameObject.SetActive(false);
        }
    }
}
