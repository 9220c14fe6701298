/*
 * A stage prop component that exposes its logo mesh renderer; Start and Update do nothing.
 */
using UnityEngine;

public class StagePropScript : MonoBehaviour {
    [SerializeField]
    public MeshRenderer LogoRender;

    void Start () {
    }

    void Update () {

    }
}
