/*
 * Creates the rank-up controller on first request and keeps it for later calls. It loads the
 * prefab named by prefabName and instantiates it under this singleton's object. DestroyController
 * clears the cache, so the next GetController loads a new copy.
 */
using UnityEngine;
using MisaFen;

public class PlayerRankupControllerLoader : Singleton<PlayerRankupControllerLoader>
{
	PlayerRankupController theController;
	public string prefabName;

	public PlayerRankupController GetController()
	{
		if (null == theController)
		{
			//Load the prefab
			GameObject populateObject = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;

			//Instantiate the object
			GameObject populatedObject = gameObject.InstantiateAsChild(populateObject);
			theController = populatedObject.GetComponent<PlayerRankupController>();
		}
		return theController;
	}

	public void DestroyController()
	{
		if (theController != null)
		{
			// Destroying the whole GameObject and nulling the field lets the next GetController
			// call recreate it.
			GameObject.Destroy(theController.gameObject);
			theController = null;
		}
	}
}
