/*
 * Queues HTTP and asset-bundle downloads built on UnityWebRequest, keeps at most
 * MAX_ACTIVE_WWW_COUNT of them running, and retries stalled ones. Each public factory method
 * stores the request type and its arguments in a WWWInfo and passes it to RegisterWWW. RegisterWWW
 * adds the info to the pending list and starts it at once if a slot is free; otherwise Update
 * starts it on a later frame. StartWWW rebuilds the request from the stored type and arguments, so
 * a timed-out request can be disposed and registered again with the same info. Each frame, Update
 * drops finished or failed requests and times out ones whose downloaded byte count has stopped
 * changing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using MisaFen;
using UnityEngine;
using UnityEngine.Networking;

namespace MisaFen
{
public class KFFWWWManager : LORNETIASingleton<KFFWWWManager> {
	/// <summary>
	/// Seconds, on the realtimeSinceStartup clock, that a request's downloaded byte count may stay
	/// unchanged before Update treats it as stalled.
	/// </summary>
	public const float WWW_TIMEOUT = 15.0f;
	public const int MAX_ACTIVE_WWW_COUNT = 20;
	/// <summary>
	/// Update picks one of these limits by asking SceneFlowManager whether a battle scene is
	/// running. With a limit of 3, retries happen at retryCount 0, 1 and 2, so a request gets four
	/// attempts before it fails.
	/// </summary>
	public const int MAX_WWW_RETRIES_FRONTEND = 3;
	public const int MAX_WWW_RETRIES_BATTLE = -1;

	/// <summary>
	/// wwwList holds every registered request that Update has not yet dropped, whether started or
	/// queued. activeWWWList holds only those started through ActivateWWW.
	/// </summary>
	private List<WWWInfo> wwwList = new List<WWWInfo>();
	private List<WWWInfo> activeWWWList = new List<WWWInfo>();

	public WWWInfo newWWW(string url)
	{
		return RegisterWWW(WWWType.newWWW1, url);
	}
	private UnityWebRequest _newWWW(string url)
	{
		return UnityWebRequest.Get(url);
	}

	public WWWInfo newWWW(string url, Dictionary<string, string> headers)
	{
		return RegisterWWW(WWWType.newWWW5, url, headers);
	}
	/// <summary>
	/// Sends a POST with an empty body and applies each supplied header.
	/// </summary>
	private UnityWebRequest _newWWW(string url, Dictionary<string, string>headers)
	{
		UnityWebRequest www = UnityWebRequest.Post(url, string.Empty);
		if (headers != null) foreach (KeyValuePair<string, string> h in headers) www.SetRequestHeader(h.Key, h.Value);
		www.chunkedTransfer = false;
		return www;
	}

	public WWWInfo newWWW(string url, WWWForm form)
	{
		return RegisterWWW(WWWType.newWWW6, url, form);
	}
	private UnityWebRequest _newWWW(string url, WWWForm form)
	{
		UnityWebRequest www = UnityWebRequest.Post(url, form);
		www.chunkedTransfer = false;
		return www;
	}

	public WWWInfo newWWW(string url, string etag)
	{
		return RegisterWWW(WWWType.newWWW7, url, etag);
	}
	private UnityWebRequest _newWWW(string url, string etag)
	{
		UnityWebRequest www = UnityWebRequest.Get(url);
		// Turns the GET into a conditional request, so the server can answer 304 Not Modified
		// while the resource still has that ETag.
		if (!string.IsNullOrEmpty(etag)) www.SetRequestHeader("If-None-Match", etag);
		return www;
	}
		
	/// <summary>
	/// version and crc are boxed into param1 and param2, and StartWWW unboxes them with casts that
	/// match these parameter types.
	/// </summary>
	public WWWInfo LoadFromCacheOrDownload(string url, Hash128 version, uint crc=0)
	{
		return RegisterWWW(WWWType.LoadFromCacheOrDownload1, url, version, crc);
	}
	private UnityWebRequest _LoadFromCacheOrDownload(string url, Hash128 version, uint crc=0)
	{
		return UnityWebRequestAssetBundle.GetAssetBundle(url, version, crc);
	}

	public WWWInfo LoadFromCacheOrDownload(string url, uint version, uint crc=0)
	{
		return RegisterWWW(WWWType.LoadFromCacheOrDownload2, url, version, crc);
	}
	private UnityWebRequest _LoadFromCacheOrDownload(string url, uint version, uint crc=0)
	{
		return UnityWebRequestAssetBundle.GetAssetBundle(url, version, crc);
	}

	/// <summary>
	/// Yields one frame at a time, and also waits through the queued state before the request has
	/// started. It ends when info is null, or once the request has started and its www is null,
	/// done or errored.
	/// </summary>
	public IEnumerator WaitForWWWCoroutine(WWWInfo info)
	{
		while (info != null)
		{
			if (info.started)
			{
				if (info.IsActive)
				{
					// Keeps waiting while the request is active; the check below then ends the wait.
					do yield return 0; while (info.IsActive);
				}
			}
			yield return 0;
			if (info == null || (info.started && (info.www == null || info.www.isDone || info.www.error != null)))
			{
				break;
			}
		}
	}

#region PrivateAPI
	public enum WWWType
	{
		newWWW1,
		newWWW2,
		newWWW3,
		newWWW4,				
		newWWW5,
		newWWW6,
		newWWW7,
		LoadFromCacheOrDownload1,				
		LoadFromCacheOrDownload2,
	}

	/// <summary>
	/// One record per logical request. www is replaced on each retry, while param1 and param2 keep
	/// the type-specific arguments needed to rebuild it.
	/// </summary>
	public class WWWInfo
	{
		public UnityWebRequest www;
		public WWWType type;
		public string url;
		public object param1;
		public object param2;

		/// <summary>
		/// Update treats a lastActivityTime below zero as "not yet sampled". progress is the
		/// downloadedBytes value seen at the last sample.
		/// </summary>
		public float startTime;
		public float lastActivityTime;
		public ulong progress;

		public bool started;
		public int retryCount;

		public bool aborted { get; set; }

		private string _error;

		public bool IsActive
		{ 
			// Returns false when there is no request or when it is done or reported an HTTP or
			// network error.
			get { return www == null ? false : (www.isDone || www.isHttpError || www.isNetworkError) ? false : true; }
		}

		public AssetBundle assetBundle { 
			get { 
				if (www == null || www.downloadHandler == null) return null;
				if (www.downloadHandler is DownloadHandlerAssetBundle) 
				{ 
					return (www.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
				}
				else 
				{
					// When the handler is not an asset-bundle handler, each read of this property
					// loads a bundle from the downloaded bytes.
					return AssetBundle.LoadFromMemory(downloadedBytes);
				}
			} 
		}
			
		public Texture2D texture { get { return www == null || www.downloadHandler == null ? null : www.downloadHandler is DownloadHandlerTexture ? (www.downloadHandler as DownloadHandlerTexture).texture : null; } }

		public string text {get { if (www == null) return null; if (www.downloadHandler != null) { if (www.downloadHandler is DownloadHandlerAssetBundle) { return "AssetBundle (can't access test)"; } else { return www.downloadHandler.text; } } else { return null; } } }

		public Dictionary<string, string> responseHeaders { get { return www == null ? null : www.GetResponseHeaders(); } }

		/// <summary>
		/// A message set here, such as the timeout text from Update, takes precedence over the
		/// request's own error.
		/// </summary>
		public string error { get { return string.IsNullOrEmpty(_error) ? (www == null ? null : www.error) : _error; } set { _error = value; } }

		public byte[] downloadedBytes { get { return www == null || www.downloadHandler == null ? null : www.downloadHandler.data; } }

		public long responseCode { get { return www == null || www.downloadHandler == null ? 0 : www.responseCode; } }

		public void SetRequestHeader(string key, string value)
		{
			if (www != null) www.SetRequestHeader(key, value);
		}

		public void Abort()
		{
			// Aborts at most once, and only while the request is still in progress.
			if (!aborted && IsActive)
			{
				www.Abort();
				aborted = true;
			}
		}
	}
	
	private WWWInfo RegisterWWW(WWWType type, string url, object param1=null, object param2=null)
	{
		WWWInfo info = new WWWInfo();
		info.type = type;
		info.url = url;
		info.param1 = param1;
		info.param2 = param2;
		return RegisterWWW(info);
	}
	
	/// <summary>
	/// Resets the per-attempt state so the same info can be queued again for a retry.
	/// </summary>
	private WWWInfo RegisterWWW(WWWInfo info)
	{        
		if (info != null)
		{
			info.started = false;
			info.startTime = Time.realtimeSinceStartup;
			info.lastActivityTime = -1.0f;
            
			wwwList.Add(info);
			ActivateWWW(info);
		}
        
		return info;
	}
	
	private void ActivateWWW(WWWInfo info)
	{
		// When the cap is reached, the info stays in wwwList with started false, and Update
		// activates it once a slot frees.
		if (activeWWWList.Count < MAX_ACTIVE_WWW_COUNT)
		{
			StartWWW(info, false);
			activeWWWList.Add(info);
		}
	}
	
	private void StartWWW(WWWInfo info, bool deferredStart=false)
	{
		info.started = true;
		// A type with no case here leaves www null, and Update's next pass then drops the entry.
		switch (info.type)
		{
            case WWWType.newWWW1:
                info.www = _newWWW(info.url);
                break;
			case WWWType.newWWW5:
				info.www = _newWWW(info.url, (Dictionary<string, string>)info.param1);
				break;
			case WWWType.newWWW6:
				info.www = _newWWW(info.url, (WWWForm)info.param1);
				break;
			case WWWType.newWWW7:
				info.www = _newWWW(info.url, (string)info.param1);
				break;
			case WWWType.LoadFromCacheOrDownload1:
				info.www = _LoadFromCacheOrDownload(info.url, (Hash128)info.param1, (uint)info.param2);
				break;
			case WWWType.LoadFromCacheOrDownload2:
				info.www = _LoadFromCacheOrDownload(info.url, (uint)info.param1, (uint)info.param2);
				break;
		}
		// isModifiable is true only before a request is sent, so this check keeps Send from
		// running twice on one request.
		if (!deferredStart && info.www != null && info.www.isModifiable)
		{
			info.www.Send();
		}
	}


	private void OnApplicationPause(bool pause)
	{
		// On resume, prunes finished or failed requests and sets a baseline sample for started
		// requests that Update has not sampled yet.
		if (!pause)
		{
			for (int i = wwwList.Count - 1; i >= 0; i--)
			{
				WWWInfo info = wwwList[i];
				if (!info.started)
				{
					continue;
				}
                
				if (info.www == null || info.www.isDone || !string.IsNullOrEmpty(info.www.error))
				{
					wwwList.RemoveAt(i);
					activeWWWList.Remove(info);
				}
				else if (info.lastActivityTime < 0.0f)
				{
					info.lastActivityTime = Time.realtimeSinceStartup;
					info.progress = info.www.downloadedBytes;
				}
			} 
		}
	}
    
	public void PrintWWWList ()
	{
		for (int i = 0; i < wwwList.Count; i++) {
			WWWInfo info = wwwList[i];
		}

		for (int i = 0; i < activeWWWList.Count; i++) {
			WWWInfo info = activeWWWList[i];
		}
	}
    
	/// <summary>
	/// Disposes the request but leaves the info in both lists. Update's next pass drops a started
	/// entry whose www is null.
	/// </summary>
	public void DestroyWWW(WWWInfo info)
	{
		if (info != null)
		{
			if (info.www != null)
			{
				info.www.Dispose();
				info.www = null;
			}
		}
	}

	void Update()
	{
		// Runs backwards so that RemoveAt does not shift entries still to be visited. Entries
		// added again for a retry land past the current index and are not revisited this frame.
		for (int i = wwwList.Count - 1; i >= 0; i--)
		{
			WWWInfo info = wwwList[i];
			if (!info.started)
			{
				if (activeWWWList.Count < MAX_ACTIVE_WWW_COUNT)
				{
					ActivateWWW(info);
				}
				continue;
			}
            
			// check whether the WWW objects are timed-out
            
			if (info.www == null || info.www.isDone || !string.IsNullOrEmpty(info.www.error))
			{
				wwwList.RemoveAt(i);
				activeWWWList.Remove(info);
                
				continue;
			}
			// The first pass after a start only records the baseline and never times the request
			// out.
			if (info.lastActivityTime < 0.0f)
			{
				info.lastActivityTime = Time.realtimeSinceStartup;
				info.progress = info.www.downloadedBytes;
			}
			else
			{
				// Any change in the byte count counts as activity. For example, with progress at
				// 1000 bytes sampled at t=10, an unchanged count at t=25 gives 15 >= WWW_TIMEOUT,
				// so the request times out.
				bool active = (info.progress != info.www.downloadedBytes);
				if (active)
				{
					info.lastActivityTime = Time.realtimeSinceStartup;
					info.progress = info.www.downloadedBytes;
				}
				else
				{
					switch (info.type) {
					// Asset-bundle downloads are never timed out here.
					case WWWType.LoadFromCacheOrDownload1:
					case WWWType.LoadFromCacheOrDownload2:
						
						break;
					default:
						
						if (Time.realtimeSinceStartup - info.lastActivityTime >= WWW_TIMEOUT)
						{
							wwwList.RemoveAt(i);
							activeWWWList.Remove(info);
                    
							int maxRetries = SceneFlowManager.Instance.InBattleScene() ? MAX_WWW_RETRIES_BATTLE : MAX_WWW_RETRIES_FRONTEND;
							if (maxRetries < 0 || info.retryCount < maxRetries)
							{    // a negative value means infinite retries
								// Here the info is in neither list, so RegisterWWW can usually
								// start the new attempt immediately.
								DestroyWWW(info);
								info.retryCount++;
								RegisterWWW(info);
							}
							else
							{
								// Abort does nothing if the request is no longer in progress.
								info.error = "Timed out & exceeded retry limit";
								info.Abort();
							}
						}
						break;
					}
				}
			}
		}
	}
#endregion
}
}
