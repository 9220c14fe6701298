/*
 * Lets canvas raycasts reach this object only while Lock is false.
 */
using UnityEngine;

public class IgnoreButtonInput : MonoBehaviour, ICanvasRaycastFilter
{
	public bool Lock = false;

	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		return !Lock;
	}
}
