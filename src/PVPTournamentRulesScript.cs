/*
 * Rules popup that loads three league belt textures on demand into its images, then runs the base
 * setup and sets its title from a localization key.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPTournamentRulesScript : PopupContentScreen
{
	public Image beltImage1;

	public Image beltImage2;

	public Image beltImage3;

	public override void Setup()
	{
		// Each image receives the loose texture at the path that the ODL data manager resolves for
		// its own fixed key.
		MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath("PVPLeague_03"), beltImage1);
		MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath("PVPLeague_06"), beltImage2);
		MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath("PVPLeague_07"), beltImage3);
		// The base setup runs after the three texture loads are requested and before the title is
		// set.
		base.Setup();
		SetTitle("!!PVP_TOURNAMENT_RULES");
	}
}
