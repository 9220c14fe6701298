/*
 * Roster screen clips grouped by header, all filed by the base reflection pass. Names containing
 * "_Cam", such as Intro_Gen_01_P1_Cam and Recruit_Cam_Gen_01, go to AnimDictCam. The rest,
 * including Roster_Gen_Idle under the camera header, go to AnimDict. In camera mode with tag
 * "_P1", only Intro_Gen_01_P1_Cam passes the player filter, while Intro_Tag_01_Cam is skipped.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using MisaFen;

public class RosterAnimationPackage : AnimationPackage
{
    // String name as key and AnimationClip as value.
    public Dictionary<string, AnimationClip> RosterDict = new Dictionary<string, AnimationClip>();

    #region styled roster
    [Header("Styled_Roster")]
    public AnimationClip M_Roster_Empty_Idle;
    public AnimationClip Intro_Gen_01_P1;
    public AnimationClip Recruit_Wrestler_Gen_01;
    public AnimationClip Fuse_01;
    public AnimationClip Enhance_01;
    public AnimationClip Evolve_01;
    public AnimationClip Intro_Tag_Dummy01_A;
    public AnimationClip Intro_Tag_Dummy01_B;
    public AnimationClip Intro_Tag_Dummy02_A;
    public AnimationClip Intro_Tag_Dummy02_B;
    public AnimationClip Face_Idle;
    public AnimationClip Enhance_01_Face;
    public AnimationClip Fuse_01_Face;
    public AnimationClip Evolve_01_Face;

    [Header("Styled_Roster_Cam")]
    public AnimationClip Roster_Gen_Idle;
    public AnimationClip Intro_Gen_01_P1_Cam;
    public AnimationClip Intro_Tag_01_Cam;
    public AnimationClip Intro_Gen_01_P2_Cam;
    public AnimationClip Intro_Tag_02_Cam;
    public AnimationClip Recruit_Cam_Gen_01;


    [Header("Styled_Roster_Rope")]
    public AnimationClip Ring_Intro_Idle;
    public AnimationClip Ring_Intro;
    #endregion

    public void Awake()
    {
        
    }
}
