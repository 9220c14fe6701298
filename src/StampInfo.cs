/*
 * Groups a grid cell, three game objects and a position defaulting to the origin.
 */
using UnityEngine;

public class StampInfo
{
    public PZGameGridCell gc;
    public GameObject stampTarget;
    public GameObject flyObj;
    public GameObject stampObj;
    public Vector3 stampPos = Vector3.zero;
}
