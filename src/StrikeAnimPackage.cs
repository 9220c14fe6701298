/*
 * Holds two paired strike clip sets and a matching camera clip set, each grouped into four tiers
 * of three or four variations, and works out how many variations each tier offers. Awake creates a
 * four-slot count array and fills it from the camera set alone, so the strike sets play no part in
 * the counts. Callers read the counts through GetComboVariationCount, which only returns them once
 * Awake has run.
 */
using UnityEngine;
using System;

public class StrikeAnimPackage : AnimationPackage
{
    [Header("---v2---")]
    public StrikeSet Strike_J;
    public StrikeSet Strike_K;
    public StrikeCamSet Strike_Cam;

    /// <summary>
    /// Holds one entry per tier, T01 to T04, each between 1 and 4; it stays null until Awake.
    /// </summary>
    private int[] Combo_Variation_Count;
    
    [Serializable]
    public class StrikeSet
    {
        public PairedAnimationSet T01_01;
        public PairedAnimationSet T01_02;
        public PairedAnimationSet T01_03;
        public PairedAnimationSet T01_04;

        public PairedAnimationSet T02_01;
        public PairedAnimationSet T02_02;
        public PairedAnimationSet T02_03;
        public PairedAnimationSet T02_04;

        public PairedAnimationSet T03_01;
        public PairedAnimationSet T03_02;
        public PairedAnimationSet T03_03;
        
        public PairedAnimationSet T04_01;
        public PairedAnimationSet T04_02;
        public PairedAnimationSet T04_03;
    }

    [Serializable]
    public class StrikeCamSet
    {
        public PairedCamAnimationSet T01_01;
        public PairedCamAnimationSet T01_02;
        public PairedCamAnimationSet T01_03;
        public PairedCamAnimationSet T01_04;

        public PairedCamAnimationSet T02_01;
        public PairedCamAnimationSet T02_02;
        public PairedCamAnimationSet T02_03;
        public PairedCamAnimationSet T02_04;

        public PairedCamAnimationSet T03_01;
        public PairedCamAnimationSet T03_02;
        public PairedCamAnimationSet T03_03;

        public PairedCamAnimationSet T04_01;
        public PairedCamAnimationSet T04_02;
        public PairedCamAnimationSet T04_03;
    }

    public void Awake()
    {
        Combo_Variation_Count = new int[4];
        AssignComboVariationCount();
    }

    /// <summary>
    /// A tier's count is the highest slot whose camera P1 clip is set, checked from the top down,
    /// so gaps are ignored: with T01_04.P1 set but T01_02.P1 empty the count is still 4, and with
    /// none set it falls back to 1. Strike_Cam and each of its sets must be non-null, because their
    /// P1 members are read directly.
    /// </summary>
    public void AssignComboVariationCount()
    {

        if(Strike_Cam.T01_04.P1 != null)
        {
            Combo_Variation_Count[0] = 4;
        }
        else if (Strike_Cam.T01_03.P1 != null)
        {
            Combo_Variation_Count[0] = 3;
        }
        else if(Strike_Cam.T01_02.P1 != null)
        {
            Combo_Variation_Count[0] = 2;
        }
        else
        {
            Combo_Variation_Count[0] = 1;
        }

        if (Strike_Cam.T02_04.P1 != null)
        {
            Combo_Variation_Count[1] = 4;
        }
        else if (Strike_Cam.T02_03.P1 != null)
        {
            Combo_Variation_Count[1] = 3;
        }
        else if (Strike_Cam.T02_02.P1 != null)
        {
            Combo_Variation_Count[1] = 2;
        }
        else
        {
            Combo_Variation_Count[1] = 1;
        }

        // Tiers three and four only have three slots, so their counts top out at 3.
        if (Strike_Cam.T03_03.P1 != null)
        {
            Combo_Variation_Count[2] = 3;
        }
        else if (Strike_Cam.T03_02.P1 != null)
        {
            Combo_Variation_Count[2] = 2;
        }
        else
        {
            Combo_Variation_Count[2] = 1;
        }

        if (Strike_Cam.T04_03.P1 != null)
        {
            Combo_Variation_Count[3] = 3;
        }
        else if (Strike_Cam.T04_02.P1 != null)
        {
            Combo_Variation_Count[3] = 2;
        }
        else
        {
            Combo_Variation_Count[3] = 1;
        }
    }

    /// <summary>
    /// Returns the stored array itself, so a caller's writes change the stored counts.
    /// </summary>
    public int[] GetComboVariationCount()
    {
        return Combo_Variation_Count;
    }
}
