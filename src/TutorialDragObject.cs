using UnityEngine;


/// <summary>
/// A tutorial object marking a drag target of a tutorial state.
/// </summary>
public class TutorialDragObject : TutorialObject
{
    /// <summary>
    /// Attaches a drag target component for the given tutorial state to the specified game object, unless one for that state is already attached.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="state"></param>
    public static void Attach(GameObject obj, string state)
    {
        TutorialDragObject comp = obj.GetComponent<TutorialDragObject>();

        // Only the first TutorialDragObject on the object is checked. For any other state a
        // further component is added, so one object can carry several.
        if (comp != null && comp.TutorialState == state)
        {
            return;
        }

        TutorialDragObject _comp = obj.AddComponent<TutorialDragObject>();
        _comp.TutorialState = state;
        _comp.CheckInit();
    }
}
