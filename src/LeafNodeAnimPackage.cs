/*
 * Five leaf-node clips that the base reflection pass files into AnimDict under their field names.
 */
using UnityEngine;
using MisaFen;

public class LeafNodeAnimPackage : AnimationPackage
{
    [Header("---v2---")]
    public AnimationClip LeafNode_1;
    public AnimationClip LeafNode_2;
    public AnimationClip LeafNode_3;
    public AnimationClip LeafNode_4;
    public AnimationClip LeafNode_5;

    public void Awake()
    {

    }
}
