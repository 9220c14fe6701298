/*
 * Holds inspector-set tally and checkmark objects with matching show and hide tweens.
 */
using UnityEngine;
using TMPro;
using MisaFen;

public class AbilityTallyGroup : MonoBehaviour
{
    public GameObject[] tallyObjects;
    public GameObject[] checkmarks;

    // for tweening
    public UITweenController[] showTween;
    public UITweenController[] hideTween;
}
