/// <summary>
/// How CameraBlits refreshes its saved frame: copy every N frames (Blit) or skip rendering in
/// between (Skip).
/// </summary>
public enum CameraBlitMode
{
    Skip,
    Blit
}
