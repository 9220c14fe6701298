/// <summary>
/// Controller used when simply checking out an alliance info, not a member but not an enemy
/// </summary>
public class FactionDetailsViewOnlyController : FactionDetailsController
{
	/// <summary>
	/// The new constant hides the base prefab name, so this screen loads its own view-only prefab.
	/// </summary>
	public new const string prefabName = "frontEnd_allianceDetail_ViewOnly";



	protected override void Populate(AllianceData _data)
	{
		base.Populate(_data);

		// Runs after the base fill so these hides override whatever the base just enabled.
		buttonParent.SetActive(false);
		goEditButton.SetActive(false);
		goMassMessageButton.SetActive(false);
		joinParent.SetActive(false);
		requestParent.SetActive(false);
		closedParent.SetActive(false);
		searchParent.SetActive(false);
		recruitingMessageButton.interactable = false;
    }
}
