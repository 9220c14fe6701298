/// <summary>
/// Index of an override controller in an ODB package list (ODBManager); only RosterCam gets the
/// camera mapping.
/// </summary>
public enum OverrideControllerType
{
    RosterCam
}
