using System.Collections.Generic;

/// <summary>
/// Called once a server request has been answered and its messages dispatched: success is true
/// when the reply carried no error for the request's own message type; dict is that message's
/// first data element when it is a JSON object, else null.
/// </summary>
public delegate void MessageCallback(bool success, Dictionary<string, object> dict);
