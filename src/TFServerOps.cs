/*
 * Holds a web request's result: status, body, URI, caller data, headers and a network-down flag.
 * The file variant keeps the body as text.
 */
using System.Collections.Generic;
using System.Net;
using MiniJSON;


public class TFWebDataResponse
{
	public HttpStatusCode StatusCode;
	public byte[] Data;
	public string URI;
	public object UserData;
	public WebHeaderCollection headers;
	public bool NetworkDown;
}

public class TFWebFileResponse
{
    public HttpStatusCode StatusCode;
    public string Data;
    public string URI;
    public object UserData;
    public WebHeaderCollection headers;
    public bool NetworkDown;

    public Dictionary<string, object> GetAsJSONDict()
    {
        // Null or empty Data returns null without parsing.
        if (!string.IsNullOrEmpty(this.Data))
        {
            return (Dictionary<string, object>)Json.Deserialize(this.Data);
        }
        return null;
    }
}
