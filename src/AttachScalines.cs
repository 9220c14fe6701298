/*
 * Instantiates the scan-line effect prefab once, as a child of attachRoot or of this object when
 * none is assigned; a missing prefab is skipped.
 */
using UnityEngine;

public class AttachScalines : MonoBehaviour
{
	private bool isInit;
	
	public GameObject attachRoot;
	
	public AttachScalines()
	{
	}

	private void Start()
	{
		if (this.attachRoot == null)
		{
			this.attachRoot = base.gameObject;
		}
		if (!this.isInit)
		{
			GameObject prefab = UIPrefabs.GetPrefab("frontEnd_scanLineEffect");
			if (prefab != null)
			{
				this.attachRoot.InstantiateAsChild(prefab);
			}
			this.isInit = true;
		}
	}

	private void Update()
	{
	}
}
