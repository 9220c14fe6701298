/*
 * Holds the current mission reward info as a singleton and raises OnRewardUpdate on every
 * assignment. It also starts each of two tutorial blocks, but only when the tutorial controller
 * reports that block as unfinished.
 */
using System;
using MisaFen;

public class MissionManager : Singleton<MissionManager> 
{
    /// <summary>
    /// Shared switch: while false, every tile state change also recolors the tile.
    /// </summary>
    public static bool V2             = false;

    MissionRewardInfo _currMissionInfo;
    


    public MissionRewardInfo currentMissionInfo
    {
        get 
        { 
            return _currMissionInfo; 
        }
        set
        {
            _currMissionInfo = value;
            // Fires on every assignment, even when the value is unchanged.
            if (OnRewardUpdate != null)
                OnRewardUpdate(_currMissionInfo);
        }
    }

    public event Action<MissionRewardInfo> OnRewardUpdate;

    void Start()
    {

    }

    /// <summary>
    /// True means the block was unfinished and has just been started.
    /// </summary>
    public bool StartFTUMissionTutorial()
    {
        string tutorialBlockName = "MissionStart";
        if (!TutorialController.Instance.IsBlockComplete(tutorialBlockName))
        {
            TutorialController.Instance.StartTutorialBlock(tutorialBlockName);
            return true;
        }
        return false;
        
    }

    public bool StartFTUMissionEndTutorial()
    {
        string tutorialBlockName = "FTUEMissionEnd";
        if (!TutorialController.Instance.IsBlockComplete(tutorialBlockName))
        {
            TutorialController.Instance.StartTutorialBlock(tutorialBlockName);
            return true;
        }
        return false;
    }
}
