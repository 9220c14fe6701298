/*
 * Wraps server requests in objects that can be executed, polled for completion and retried. Each
 * subclass stores the server, URL and any payload, and wraps the caller's handler once in its
 * constructor. Execute resets the state, counts the try, then sends the request through
 * ExecuteInternal. When a reply arrives, the wrapper passes the status to
 * LORNETIAHttpHealthMonitor and queues a callback with ICMultiplayer. That queued callback records
 * the status and response, marks the op completed, then calls the caller's handler.
 */
using System.Collections.Generic;
using System.Net;
using MiniJSON;
/// <summary>
/// Wrapper that allows us to wrap TFServer calls in simple objects that track
/// whether they've succeeded or not. This failure is true in the case where we
/// don't have a connection.
/// </summary>
public abstract class TFServerOpBase<T> : TFServerOp
{
	protected TFServer server;
	protected string url;
	protected T callback;
    protected System.Net.HttpStatusCode statusCode;
	protected string response;
	protected bool completed;
    protected bool blocking;
    protected int numTries;

	protected TFServerOpBase()
	{
	}
	
	public bool Completed()
	{	return completed;}

	public void SetNotCompleted()
	{ completed = false; }
	
    public void SetBlocking()
    { blocking = true; }
    protected abstract void ExecuteInternal();
	

	public System.Net.HttpStatusCode Status(){return statusCode;}
	public string Response() { return response; }

	/// <summary>
	/// Completed() reads false from here until the queued reply callback runs. numTries is never
	/// reset, so it counts every Execute call on this object.
	/// </summary>
	public void Execute()
	{
		completed = false;
		response = string.Empty;
        ++numTries;
        ExecuteInternal();
	}

	public bool Succeeded()
	{ 
		// A 400 reply counts as success here, alongside 200 and 100.
		bool success = statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.Continue || statusCode == HttpStatusCode.BadRequest;
		return completed && success; 
	}

    public bool ShouldAutoRetry()
    {
        // Only a 503 asks for a retry. After the first try numTries is 1, which is below 4; after
        // the fourth it is 4, so at most four tries are made.
        return statusCode == HttpStatusCode.ServiceUnavailable && numTries < 4;
    }

    protected TFServer.JsonResponseHandler GetResponseHandler(TFServer.JsonResponseHandler inCallback)
    {
        // The network handler does no state work itself. It defers that work to ICMultiplayer's
        // response queue, so the fields change only when that queue runs.
        TFServer.JsonResponseHandler outCallback = (data, status) => 
        {
            LORNETIAHttpHealthMonitor.UpdateStatus(status);
            ICMultiplayer.AddResponseCallback(new ResponseCallback(()=>
			{
				statusCode = status;
				completed = true;

                // With null data, response keeps the empty string set by Execute.
                if (data != null)
                {
                    // A "data" entry wins over "error" when both are present.
                    if (data.ContainsKey("data"))
                    {
                        response = data["data"].ToString();
                    }
                    else if (data.ContainsKey("error"))
                    {
                        response = data["error"].ToString();
                    }
                    else
                    {
                        response = string.Empty;
                    }
                }

				// Blocking ops call the caller's handler only on success. A failed reply still
				// marks the op completed so the caller can inspect it or retry.
				if (!blocking || Succeeded())
				{
                    inCallback(data, status);
                } 
            }));
        };

        return outCallback;
    }

    protected TFServer.JsonStringHandler GetStringHandler(TFServer.JsonStringHandler inCallback)
    {
        TFServer.JsonStringHandler outCallback = (data, status) =>
        {
            LORNETIAHttpHealthMonitor.UpdateStatus(status);
            // Unlike the JSON handler, this one ignores blocking and always calls the caller's
            // handler.
            ICMultiplayer.AddResponseCallback(new ResponseCallback(() =>
            {
                statusCode = status;
                response = data;
                completed = true;

                inCallback(data, status);
            }));
        };

        return outCallback;
    }
}

/// <summary>
/// Stands in where an op is expected but no request is sent. It always reports completed,
/// succeeded, status OK, and no retry.
/// </summary>
public class TFServerOpDummy : TFServerOp
{
  public TFServerOpDummy()
  { 
  }

  public void Execute()
  {
  }

  public void SetBlocking()
  {}

  public void SetNotCompleted()
  { }

  public bool Completed()
  {
    return true;
  }

  public bool Succeeded()
  {
    return true;
  }

  public bool ShouldAutoRetry()
  {
    return false;
  }

  public HttpStatusCode Status()
  {
    return System.Net.HttpStatusCode.OK;
  }

  public string Response() { return string.Empty; }
};

public class TFServerOpGetJson : TFServerOpBase<TFServer.JsonResponseHandler>
{
    public TFServerOpGetJson(TFServer inServer, string inUrl, TFServer.JsonResponseHandler inCallback)
    {
        server = inServer;
        url = inUrl;
        // The wrapper is built once, so each Execute reuses it and writes into this same object.
        callback = GetResponseHandler(inCallback);
    }

    protected override void ExecuteInternal()
    {
        server.GetToJSON(url, callback, null);
    }
}

public class TFServerOpPostJson :   TFServerOpBase<TFServer.JsonResponseHandler>
{
    /// <summary>
    /// The payload is kept by reference and sent again on each Execute.
    /// </summary>
    private Dictionary<string,object> payload;
	public TFServerOpPostJson(TFServer inServer, string inUrl, Dictionary<string,object> inPayload, TFServer.JsonResponseHandler inCallback)
	{
		server = inServer;
        payload = inPayload;
		url = inUrl;
        callback = GetResponseHandler(inCallback);
	}


    protected override void ExecuteInternal()
	{
		server.PostToJSON(url, payload, callback, null);
	}
}

public class TFServerOpPostString : TFServerOpBase<TFServer.JsonStringHandler>
{
    private Dictionary<string, object> payload;
    public TFServerOpPostString(TFServer inServer, string inUrl, Dictionary<string, object> inPayload, TFServer.JsonStringHandler inCallback)
    {
        server = inServer;
        payload = inPayload;
        url = inUrl;
        callback = GetStringHandler(inCallback);
    }


    protected override void ExecuteInternal()
    {
        server.PostToString(url, payload, callback, null);
    }
}
