/// <summary>
/// Outcome of the last server message of one type: errorCode 0 is success, negative codes are
/// failures (positive codes are notices some handlers also treat as failures).
/// </summary>
public class MessageResponse
{
    public int errorCode;

    public MessageResponse(int inErrorCode)
    {
        errorCode = inErrorCode;
    }
}

/// <summary>
/// The response type handed out by ICMultiplayer.GetMessageResponse.
/// </summary>
public class ICMessageResponse : MessageResponse
{
    public ICMessageResponse(int inErrorCode) : base(inErrorCode)
    {
    }
}

/// <summary>
/// Response of one ICMP message; the concrete type GetMessageResponse returns, so callers may hold
/// it as any of the three names.
/// </summary>
public class ICMPMessageResponse : ICMessageResponse
{
    public ICMPMessageResponse(int inErrorCode) : base(inErrorCode)
    {
    }
}
