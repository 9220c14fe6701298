/*
 * Declares a controller with no members beyond an empty constructor, inheriting everything from a
 * generic base keyed to itself.
 */
using UnityEngine;

public class FrontEndMapController : MisaFen.Singleton<FrontEndMapController>
{
    /// <summary>
    /// Does nothing beyond the implicit parameterless base constructor call.
    /// </summary>
    public FrontEndMapController()
    {
    }
}
