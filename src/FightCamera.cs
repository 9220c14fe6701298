/*
 * Only holds one public flag, clearRenderBuffer, which defaults to true.
 */
using UnityEngine;
using MisaFen;

public class FightCamera : MonoBehaviour {

    public bool clearRenderBuffer = true;

}
