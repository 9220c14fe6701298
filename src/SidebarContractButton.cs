/*
 * Contract variant of the sidebar button. After the base effect is created, it loads the cash
 * contract's SideBarAttractIcon into the first Image inside the effect. SwitchContractButtonState
 * swaps the button image between that attract icon when ready and the first reward bag's store
 * texture otherwise, tracking the applied state in isReadySpSet.
 */
using UnityEngine;
using MisaFen;

[System.Serializable]
public class SidebarContractButton : SidebarButton
{
	private bool isReadySpSet = false;

	public override void InstantiateFx()
	{
		base.InstantiateFx();

		// set the animated swirl bg image
		if(fxInstance != null && !isReadySpSet)
		{
			UnityEngine.UI.Image image = fxInstance.transform.GetComponentInChildren<UnityEngine.UI.Image>();
			if(image != null)
			{
				WPPlayerData.WPCashContract cashContract = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;
				if(cashContract != null)
				{
					string path = cashContract.data.SideBarAttractIcon;
					if(!LORNETIASingleton<LORNETIAResourceManager>.Instance.IsODLLoading(path, image))
					{
						LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, image, null, null, false, true, null, 0.5f);
					}
				}
			}
		}
	}

	public void SwitchContractButtonState(bool isReady, bool force = false)
	{
		// Runs only when contracts are active and isReady differs from the last applied state, or
		// when force is set; two calls with true load the attract icon once, and the state is
		// stored only when contract data exists.
		if ((Singleton<UIManager>.Instance.HCContracts_Active && (isReady != isReadySpSet)) || force)
		{
			WPPlayerData.WPCashContract cashContract = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;
			if (cashContract != null && cashContract.data != null)
			{
				GrabBagData grabBag = cashContract.data.RewardsSchedule[0].BaseBagData;

				string path = isReady ? cashContract.data.SideBarAttractIcon : grabBag.BagTextureStore;
				LoadButtonImage(path);

				isReadySpSet = isReady;
			}
		}
	}
}
