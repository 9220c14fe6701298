/*
 * Serializable inspector containers for the intro UI: a named colour entry, a group of show
 * tweens, the name and title texts, glows and linked or unlinked markers for one team's name
 * plate, and a unit that combines tween sets, versus tweens, two hide tweens and both teams'
 * plates.
 */
using System;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class IntroWrestlerColor
{
    public string color_type;
    public Color color_value;
}

[System.Serializable]
public class IntroTweenSet
{
    public UITweenController[] ShowTweens;
}

[System.Serializable]
public class IntroNamePlate
{
    public LORNETIATextMeshProUGUI P1_Name;
    public LORNETIATextMeshProUGUI P1_Title;
    public LORNETIATextMeshProUGUI P2_Name;
    public LORNETIATextMeshProUGUI P2_Title;
    public LORNETIATextMeshProUGUI Special_Name;
    public Image P1_GlowA;
    public Image P1_GlowB;
    public Image P2_GlowA;
    public Image P2_GlowB;
    public GameObject Unlinked;
    public GameObject Linked;

    public bool isLinked;
}

[System.Serializable]
public class IntroTweenUnit
{
    public IntroTweenSet[] TweenSets;
    public UITweenController[] VSTweens;
    public UITweenController HideTween;
    public UITweenController HideTween2;

    public IntroNamePlate Team_1;
    public IntroNamePlate Team_2;
}
