using UnityEngine;
using MisaFen;

/// <summary>
/// Holds a reference to the SalesOffer controller so we can load it once and reuse it many times.
/// </summary>
public class SalesOfferPopupControllerLoader : Singleton<SalesOfferPopupControllerLoader>
{
	//Your camera!!! 
	public Camera UICameraFromScene;
	
	private SalesOfferPopupController theController = null;
	public string prefabName;

	public bool DebugSalesPopup = false;
	
	/// <summary>
	/// Gets the sales offer popup controller.
	/// </summary>
	/// <returns>The sales offer popup controller.</returns>
	public SalesOfferPopupController GetController()
	{
		// Loaded and instantiated once; later calls return the same instance until
		// DestroyController clears it.
		if (null == theController)
		{
			GameObject controllerPrefab = LORNETIAResourceManager.Instance.LoadResource(prefabName) as GameObject;
			GameObject newInstance = this.gameObject.InstantiateAsChild(controllerPrefab);
			//add this to find the UI camera
			if (UICameraFromScene != null)
			{
				Canvas canvasController = newInstance.GetComponent<Canvas>();
				if (canvasController != null)
				{
					canvasController.worldCamera = UICameraFromScene;
				}
			}
			theController = newInstance.GetComponent<SalesOfferPopupController>();
		}
		return theController;
	}

	public void DestroyController()
	{
		// Call only while a controller exists. Clearing the field makes the next GetController
		// build a new one.
		Destroy(theController.gameObject);
		theController = null;
	}

	void Update()
	{
		// Inspector toggle that builds the controller once and then resets itself.
		if(DebugSalesPopup)
		{
			GetController();
			DebugSalesPopup = false;
		}
	}
}
