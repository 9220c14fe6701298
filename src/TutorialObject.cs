using MisaFen;
using UnityEngine;

/// <summary>
/// Marks a game object as a target of a tutorial state: once initialised it registers itself with
/// the TutorialController in that state's object list.
/// </summary>
public class TutorialObject : MonoBehaviour
{
    /// <summary>
    /// ID of the tutorial state this object belongs to.
    /// </summary>
    public string TutorialState;

    private bool mInitDone;

    /// <summary>
    /// Attaches a tutorial object for the given state to the game object, unless one for that state
    /// is already attached.
    /// </summary>
    public static void Attach(GameObject obj, string state)
    {
        foreach (TutorialObject existing in obj.GetComponents<TutorialObject>())
        {
            if (existing.GetType() == typeof(TutorialObject) && existing.TutorialState == state)
            {
                return;
            }
        }

        TutorialObject comp = obj.AddComponent<TutorialObject>();
        comp.TutorialState = state;
        comp.CheckInit();
    }

    protected virtual void Start()
    {
        CheckInit();
    }

    /// <summary>
    /// Registers with the tutorial controller once a state is set.
    /// </summary>
    public void CheckInit()
    {
        if (mInitDone || string.IsNullOrEmpty(TutorialState) || !Singleton<TutorialController>.HasInstance)
        {
            return;
        }
        mInitDone = true;
        Singleton<TutorialController>.Instance.AddStateObject(this);
    }
}
