/*
 * Maps named override slots to clips, each flagged for player one or two. OverrideTest loads the
 * package into StyleOverrideController in a body pass and then a camera pass.
 */
using System;
using UnityEngine;
using MisaFen;

public class GenericAnimPackage : AnimationPackage
{
    [Header("Generic Animations")]
    public GenericAnimSet[]                 Clips;

    [Serializable]
    public class GenericAnimSet
    {
        public string ClipNameToMap;
        public AnimationClip Clip;
        public bool IsForP2;
    }

    public RuntimeAnimatorController StyleOverrideController;

    public void Awake()
    {

    }

    public void OverrideTest()
    {
        // Player and ability IDs default to -1, so no tags are added and every camera key passes
        // the filter.
        ODBPackageInfo info = new ODBPackageInfo(ODBPackageType.GENERIC_ANIM, null);
        AnimatorOverrideController aoc = StyleOverrideController as AnimatorOverrideController;
        LoadAnimationPackage(aoc, info);
        LoadAnimationPackage(aoc, info, true);
    }
}
