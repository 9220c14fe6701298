/*
 * Holds eight strike entries, two per tier from T01 to T04, each pairing an A clip, a B clip and a
 * camera clip; Awake does nothing with them.
 */
using UnityEngine;
using System;

public class StrikeAnimationPackage : AnimationPackage
{
    [Header("Styled_Roster")]
    public StrikeSet Strike_T01_01;
    public StrikeSet Strike_T01_02;
    public StrikeSet Strike_T02_01;
    public StrikeSet Strike_T02_02;
    public StrikeSet Strike_T03_01;
    public StrikeSet Strike_T03_02;
    public StrikeSet Strike_T04_01;
    public StrikeSet Strike_T04_02;


    [Serializable]
    public class StrikeSet
    {
        public AnimationClip A;
        public AnimationClip B;
        public AnimationClip Cam;
    }

    public void Awake()
    {

    }
}
