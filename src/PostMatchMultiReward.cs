/*
 * Shows the base rewards as tiles. The tiles are built once when the component wakes, and Create
 * turns them into a reveal that shows the panel, shows each tile in turn, pauses, hides each tile
 * in turn and then hides the panel. With no base rewards Create returns an empty command, so the
 * flow passes through.
 */
using System.Collections.Generic;
using MisaFen;
using Commands;
using TMPro;
using UnityEngine;


public class PostMatchMultiReward : PostMatchReveal
{
    [SerializeField] private UITweenController  multiRewardsShowTween;
    [SerializeField] private UITweenController  multiRewardsHideTween;
    [SerializeField] private LORNETIATextMeshProUGUI          multiRewardTitle;
    [SerializeField] private GameObject         multiRewardTilePrefab;
    [SerializeField] private GameObject[]       tileLayoutGroups;

    [Header("Pauses")]
    [SerializeField] private float pauseAfterIntro          = 0.2f;
    [SerializeField] private float pauseBetweenRewardReveal = 0.1f;
    [SerializeField] private float pauseBeforeDisappear     = 1f;
    [SerializeField] private float pauseBeforeOutro         = 0.2f;


    private List<PostMatchMultiRewardTileScript> RewardTiles = new List<PostMatchMultiRewardTileScript>();


    /// <summary>
    /// The reward list is read only here, so later changes to the base rewards are not reflected in
    /// the tiles.
    /// </summary>
    private void Awake()
    {
        PopulateRewardTiles();
    }


    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        var command = new PostMatchRevealCommand();
		
		if( RewardTiles.Count == 0 )
			return command;

		command.Add(new ActionCommand(PopulateTitle));

        command.Add(new UITweenCommand(multiRewardsShowTween));
        command.Add(new WaitCommand(pauseAfterIntro), true);

        foreach (var reward in RewardTiles)
        {
            // Each tile show is a skip point, so one skip advances about one tile.
            command.Add(new SerialCommand(
                new UITweenCommand(reward.ShowTween),
                new WaitCommand(pauseBetweenRewardReveal)), true);
        }

        command.Add(new WaitCommand(pauseBeforeDisappear));

        foreach (var reward in RewardTiles)
        {
            command.Add(new SerialCommand(
                new UITweenCommand(reward.HideTween),
                new WaitCommand(pauseBetweenRewardReveal)), true);
        }

        command.Add(new WaitCommand(pauseBeforeOutro));
        command.Add(new UITweenCommand(multiRewardsHideTween));

        return command;
    }

    private void PopulateTitle()
    {
        multiRewardTitle.text = LORNETIALocalization.Get("!!PM_BASE_REWARDS").ToUpper();
    }

    private void PopulateRewardTiles()
    {
        var multiRewards = RewardManager.mQuestRewards.GetBaseRewardsOnly();
        foreach (var reward in multiRewards)
        {
            // Every tile goes into the first layout group, and the second group is hidden below.
            var go                            = Instantiate(multiRewardTilePrefab, tileLayoutGroups[0].transform);
            var itemTile                      = go.GetComponent<PostMatchMultiRewardTileScript>();
            itemTile.Populate(reward);
            RewardTiles.Add(itemTile);
            

        }
           
        tileLayoutGroups[0].SetActive(true);
        tileLayoutGroups[1].SetActive(false);
        // The template is deactivated only after cloning, so the clones keep the active state they
        // were created with.
        multiRewardTilePrefab.SetActive(false);
    }

}   //  End of PostMatchMultiReward
