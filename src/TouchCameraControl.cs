/*
 * Declares no members, so everything it does comes from Singleton<TouchCameraControl>.
 */
using MisaFen;
using UnityEngine;

public class TouchCameraControl : Singleton<TouchCameraControl>
{

}
