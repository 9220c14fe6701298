/// <summary>
/// Callback without arguments, raised when a request has finished
/// </summary>
public delegate void ResponseCallback();
