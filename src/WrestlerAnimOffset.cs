/*
 * Holds per-wrestler alignment data: position and rotation difference lists, two face bone
 * positions, an Align flag and a static target shared by all instances. Awake calls Init, which is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class WrestlerAnimOffset : MonoBehaviour
{
    public static GameObject FacialTargetObj = null;
    public GameObject TargetWrestlerPrefab;
    public List<Vector3> mDifList = new List<Vector3>();
    public List<Quaternion> mRotDifList = new List<Quaternion>();
    public Vector3 FaceBone0Pos;
    public Vector3 FaceBone1Pos;

    public bool Align = true;
    private bool mInitDone = false;

    private void Init()
    {
    }

    private void Awake()
    {
        Init();
    }
}
