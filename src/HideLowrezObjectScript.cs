/*
 * On each enable, when KFFLODManager reports a low-end device, destroys or deactivates every
 * listed non-null object, depending on ShouldDestroy.
 */
using UnityEngine;
using MisaFen;

public class HideLowrezObjectScript : MonoBehaviour
{
	public GameObject[] ObjectsToHide;
	public bool ShouldDestroy;

	void OnEnable()
	{
		if( KFFLODManager.IsLowEndDevice() )
		{
			for (int i = 0; i < ObjectsToHide.Length; i++) {
				if( ObjectsToHide[i] != null) {
					if( ShouldDestroy )
					{
						GameObject obj = ObjectsToHide[i];
						GameObject.Destroy( obj );
						// Clearing the slot makes later enables skip the destroyed object.
						ObjectsToHide[i] = null;
					}
					else
					{
						ObjectsToHide[i].SetActive(false);
					}
				}	
			}
		}
	}

	void Start()
	{
		
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
}
