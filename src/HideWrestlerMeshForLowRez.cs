/*
 * On start, deactivates every listed object on low-end devices and activates them otherwise.
 */
using MisaFen;
using UnityEngine;

public class HideWrestlerMeshForLowRez : MonoBehaviour
{
	public GameObject[] MeshToHide;

	private void Start()
	{
		GameObject[] meshToHide = MeshToHide;
		for (int i = 0; i < meshToHide.Length; i++)
		{
			// Every entry in MeshToHide must be non-null.
			meshToHide[i].SetActive(!KFFLODManager.IsLowEndDevice());
		}
	}
}
