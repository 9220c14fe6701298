/// <summary>
/// Kind of fight animation a camera state belongs to (CameraAnimSmb, WrestlerFightController.FlipCamera).
/// </summary>
public enum AnimationType
{
    Strike,
    Ability,
    Submission,
    Pin
}
