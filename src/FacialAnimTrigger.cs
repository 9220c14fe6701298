/// <summary>
/// Facial animation triggers named by animation events (WrestlerClipEventReceiver.TriggerFacialAnimation
/// parses the event string and sends the value as "FacialAnim_ID"). No clip or event data naming a
/// trigger ships with the code, so no value is known; unknown names are ignored by the caller.
/// </summary>
public enum FacialAnimTrigger
{
}
