using UnityEngine;

/// <summary>
/// Tags a tutorial actor whose animation is shown mirrored; TutorialActor looks it up on the
/// actor's prefab.
/// </summary>
public class SimpleMirrorAnimation : MonoBehaviour
{
}
