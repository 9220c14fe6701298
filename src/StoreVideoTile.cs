/*
 * A store tile that offers a rewarded ad. It keeps its button enabled only while a video is
 * available, shows the ad on click, and loads the next video once the ad stops showing.
 */
using UnityEngine;

using MisaFen;

/// <summary>
/// Store tile that lets the player earn some currency by watching a rewarded ad.
/// </summary>
public class StoreVideoTile : StoreAdTile
{
	public override void Setup(OnProcess process, int idx)
    {
        base.Setup(process, idx);

		LORNETIASingleton<WPAdsManager>.Instance.LoadRewardedVideo(null);

		UpdateVideoButton();
	}

	public override void TileClicked()
	{
		LORNETIASingleton<WPAdsManager>.Instance.ShowRewardedVideo(WPAdsPlacementType.Store);

		Singleton<LORNETIAMusicController>.Instance.StopMusic();

		LORNETIASingleton<WPAdsManager>.Instance.OnAdvertShowing += AdvertShowingTriggered;
    }

    void UpdateVideoButton()
	{
        var videoAvailable = LORNETIASingleton<WPAdsManager>.Instance.IsRewardedVideoAvailable();

        EnableButton(videoAvailable);

		if (!videoAvailable)
		{
			Singleton<MainMenuController>.Instance.StartAdvertLoadRetryCoroutine(null);
		}
	}

	void AdvertShowingTriggered(bool _showing)
	{
		if (!_showing)
		{
			LORNETIASingleton<WPAdsManager>.Instance.OnAdvertShowing -= AdvertShowingTriggered;

			LORNETIASingleton<WPAdsManager>.Instance.LoadRewardedVideo(null);
		}
	}

	/// <summary>
	/// Polls every frame, so while no video is available, a load retry is requested from the main
	/// menu controller on each frame.
	/// </summary>
	public void Update()
	{
		UpdateVideoButton();
	}
}
