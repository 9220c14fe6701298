/*
 * Popup content that, on setup, loads a large portrait from a fixed group data entry into its
 * image when that entry exists, then runs the base setup and sets the title.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class RosterSuperstarTrainersInfoController : PopupContentScreen
{
	public Image rockImage;

	public override void Setup()
	{
		SSGroupData SSGroup = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData("SS_TheRock_Tattoo", true);
		if (SSGroup != null) 
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(SSGroup.PortraitTextureBig, rockImage);
		}

		base.Setup();
		this.SetTitle("!!TRAINER_INFO_SCREEN_TITLE");
	}
}
