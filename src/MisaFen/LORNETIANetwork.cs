using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using kMiniJSON;

namespace MisaFen
{
	/// <summary>
	/// Network script that gets attached to the LORNETIAManager
	/// </summary>
	public class LORNETIANetwork : MonoBehaviour
	{
		// singleton instance

		private static LORNETIANetwork the_instance;

		/// <summary>
		/// Shared by every instance. A value of zero or less means no request is ever started,
		/// because new ones queue and Update never dequeues them.
		/// </summary>
		private static int MAX_CONCURRENT_WWW_REQUEST_COUNT = 1;

		/// <summary>
		/// Request error IDs
		/// </summary>
		public enum ErrorID {
			None = 0,
			Generic,
			NotLoggedIn,
			InvalidClientVersion,
		};

		/// <summary>
		/// Class representing result of a WWW request
		/// </summary>
		public class WWWRequestResult : LORNETIADictionary
		{
			public WWWRequestResult ()
			{
			}
			
			/// <summary>
			/// Indicates whether or not the returned result is valid
			/// </summary>
			public bool IsValid ()
			{
				return GetErrorID () == 0;
			}
			
			/// <summary>
			/// Returns the ID corresponding to the returned error, if any
			/// </summary>
			public int GetErrorID ()
			{
				// Returned when the result does not start with ERROR_ID then ERROR_MSG, or the ID
				// does not parse; IsValid is true only for ID 0.
				int errorID = -1234567980;
				
				// Only the first two entries are checked, and only in this order.
				if (entries.Count >= 2) {
					LORNETIADictionaryEntry entry = entries [0];
					
					if (entry.key == "ERROR_ID") {
						LORNETIADictionaryEntry entryMsg = entries [1];
						
						if (entryMsg.key == "ERROR_MSG") {
							string idText = entry.value;
							
							if (idText != null) {
								try {
									errorID = int.Parse (idText);
								} catch (System.Exception) {
									errorID = -1234567980;
								}
							}
						}
					}
				}
				return errorID;
			}
		}

		/// <summary>
		/// Represents a queued, active, or completed WWW request
		/// </summary>
		public class WWWInfo
		{
			public WWW www;  				// associated WWW, if active
			public RequestCallback callback;  		// callback when this request is complete, fails, or is cancelled
			public object callbackParam;         // opaque parameter that is passed into the callback function
			public string url; 				// URL of request
			public WWWForm form;           // posted form data (if any)
			public bool rawRequest;       // if true, returns raw data; if false parse it as JSON
			public byte[] postData;  //user postData
			public Hashtable headers; // custom headers
			public bool queued;            // true if this request is queued
			public bool active;            // true if this request is active (sent to WWW)
			public int version;				// asset bundle version (if not -1)
			public bool isHttps; //whether this info is for secured request
			public bool isHttpsDone; //is https done by callback
			public string httpsResult; //https result
			public Dictionary<string, string> postData2;
			
			public WWWInfo ()
			{
				version = -1;
				form = null;
				rawRequest = false;
				postData = null; 
				headers = null;
			}

			/// <summary>
			/// On a cancel or a failed start, obj and err are both null.
			/// </summary>
			public delegate void RequestCallback (WWWInfo info, object obj, string err, object param);
		} //WWWInfo
		
		List<WWWInfo> wwwList = new List<WWWInfo>();  // list of queued, active, and complete WWW requests

		// Used to set the max concurrent www request count
		// This is typically invoked by other systems (managers) for setting preloaded content.
		public static void SetMaxConcurrentWWWRequestCount (int count)
		{
			MAX_CONCURRENT_WWW_REQUEST_COUNT = count;
		}

		// Used to get the max concurrent www request count
		// This is typically invoked by other systems (managers) for setting preloaded content.
		public static int GetMaxConcurrentWWWRequestCount ()
		{
			return MAX_CONCURRENT_WWW_REQUEST_COUNT;
		}

		// returns singleton network instance
		public static LORNETIANetwork GetInstance ()
		{
			// The Unity null check also catches a destroyed instance, so a fresh one is searched
			// for.
			if (!the_instance) {
				the_instance = FindObjectOfType (typeof(LORNETIANetwork)) as LORNETIANetwork;
			}
			
			// A new object is created only in play mode; in the editor this may return null.
			if (Application.isPlaying && the_instance == null) {
				GameObject networkObject = new GameObject ();
				
				if (networkObject) {
					the_instance = networkObject.AddComponent (typeof(LORNETIANetwork)) as LORNETIANetwork;
				}
				
				if (networkObject) {
					// Kept far from scene content and alive across scene loads.
					networkObject.transform.position = new Vector3 (999999.0f, 999999.0f, 999999.0f);
					networkObject.name = "AutomaticallyCreatedLORNETIANetwork";
					DontDestroyOnLoad (networkObject);
				}
			}
			
			return the_instance;
		}
		
		/// <summary>
		/// Sends the specified request to the network
		/// </summary>
		/// <param name="url">
		/// Target endpoint of http request <see cref="System.String"/>
		/// </param>
		/// <param name="WWWRequestCallback">
		/// Callback delegate to be invoked upon request completion. <see cref="WWWInfo.RequestCallback"/>
		/// </param>
		/// <param name="callbackParam">
		/// User defined data that will be passed into the callback. <see cref="System.Object"/>
		/// </param>
		public WWWInfo SendWWWRequest (string url, WWWInfo.RequestCallback WWWRequestCallback, object callbackParam)
		{
			return SendWWWRequestWithForm (null, url, WWWRequestCallback, callbackParam, false);
		}
		
		
		/// <summary>
		/// Sends the specified request to the network
		/// </summary>
		/// <param name="form">
		/// HTML form data. <see cref="WWWForm"/>
		/// </param>
		/// <param name="url">
		/// Target endpoint of http request <see cref="System.String"/>
		/// </param>
		/// <param name="WWWRequestCallback">
		/// Callback delegate to be invoked upon request completion. <see cref="WWWInfo.RequestCallback"/>
		/// </param>
		/// <param name="callbackParam">
		/// User defined data that will be passed into the callback. <see cref="System.Object"/>
		/// </param>
		/// <param name="rawrequest">
		/// If true, the returned result will not be parsed into a JSON object <see cref="System.Bool"/>
		/// If false, the returned result will be parsed into a JSON object. <see cref="System.Bool"/>
		/// </param>
		/// <param name="post data">
		/// User defined data that will be sent with the request if defined. <see cref="System.byte[]"/>
		/// </param>
		/// <param name="headers">
		/// User defined header key-value pairs to be sent with the request. <see cref="System.Collections"/>
		/// </param>
		public WWWInfo SendWWWRequestWithForm (WWWForm form, string url, WWWInfo.RequestCallback WWWRequestCallback, object callbackParam, bool rawrequest = false, byte [] postData = null, Hashtable headers = null)
		{
			WWWInfo info = null;
			
			// Below the limit the request starts now; otherwise it is queued and Update starts it
			// when a slot frees.
			if (activeRequestCount < MAX_CONCURRENT_WWW_REQUEST_COUNT) {
				WWW www;

                // Post data is sent only together with headers; post data without headers falls
                // back to the form or a plain GET.
                if (postData != null && headers != null)
				{
					Dictionary<string, string> _headers = new Dictionary<string, string>();
                    foreach (DictionaryEntry header in headers)
						_headers.Add((string)header.Key, (string)header.Value);
					www = new WWW(url, postData, _headers);
				} else if(form != null) {
					www = new WWW(url, form);
				} else {
					www = new WWW(url);
				}
                
				if (www != null)
				{
					info = new WWWInfo();
					
					info.www = www;
					info.queued = false;
					info.active = true;
					
					activeRequestCount ++;
				}
			} else {
				info = new WWWInfo();
				
				info.www = null;
				info.queued = true;
				info.active = false;
			}
			
			if (info != null) {
				info.callback = WWWRequestCallback;
				info.callbackParam = callbackParam;
				info.url = url;
				info.form = form;
				info.rawRequest = rawrequest;
                info.postData = postData;
                info.headers = headers;
				
				wwwList.Add(info);
			} else if (WWWRequestCallback != null) {
				// Reached only when no WWW could be made; the caller is told at once with null
				// info, result and error.
				WWWRequestCallback (null, null, null, callbackParam);
			}
			
			return info;
		}

        public WWWInfo SendHTTPSRequest(string url, WWWInfo.RequestCallback WWWRequestCallback, object callbackParam, Dictionary<string, string> postData) {
			return null;
		}
		
		/// <summary>
		/// Loads asset bundles from the device's Caches folder, or downloads it from the specified url if it is not yet cached.
		/// Should not be invoked directly by games. Should only be invoked by a resource manager
		/// (depending on the game).
		/// </summary>
		/// <param name="url">
		/// Asset bundle URL.<see cref="System.String"/>
		/// </param>
		/// <param name="WWWRequestCallback">
		/// Call back function to be invoked upon download finish.
		/// <see cref="WWWInfo.RequestCallback"/>
		/// </param>
		/// <param name="callbackParam">
		/// Optional user defined parameter that will be passed back into the <paramref name="WWWRequestCallback"/>
		/// when done downloading.
		/// </param>
		public WWWInfo LoadFromCacheOrDownload (string url, int version, WWWInfo.RequestCallback WWWRequestCallback, object callbackParam)
		{
			WWWInfo info = null;
			
			if (activeRequestCount < MAX_CONCURRENT_WWW_REQUEST_COUNT) {
				WWW www = WWW.LoadFromCacheOrDownload (url, version);
				
				if (www != null) {
					info = new WWWInfo();
					
					info.www = www;
					info.queued = false;
					info.active = true;
					// A version of 0 or more marks the entry as a cached asset bundle, so a queued
					// retry uses the cache call too.
					info.version = version;
					
					activeRequestCount ++;
				}
			} else {
				info = new WWWInfo();
				
				info.www = null;
				info.queued = true;
				info.active = false;
				info.version = version;
			}
			
			if (info != null) {
				info.callback = WWWRequestCallback;
				info.callbackParam = callbackParam;
				info.url = url;
				info.form = null;
				// Raw, so the callback gets the WWW itself rather than parsed JSON.
				info.rawRequest = true;
				
				wwwList.Add(info);
			} else if (WWWRequestCallback != null) {
				WWWRequestCallback (null, null, null, callbackParam);
			}
			
			return info;
		}
		
		/// <summary>
		/// Cancels a requested service based on the provided http info
		/// </summary>
		/// <param name="info">
		/// Reference to the http info containing information about the request <see cref="WWWInfo"/>
		/// </param>
		public void CancelWWWRequest (WWWInfo info)
		{
			if (info != null) {
				// Finished entries are not called back again; only active or queued ones get the
				// null result.
				if (info.active || info.queued) {
					if (info.callback != null) {
						info.callback (info, null, null, info.callbackParam);
					}
				}
				
				// Only an active entry held a slot, so only it gives one back.
				if (info.active && activeRequestCount > 0) {
					activeRequestCount --;
				}
				
				wwwList.Remove(info);
			}
		}

		/// <summary>
		/// Matches no SleepTimeout value, so the first Update always sets Screen.sleepTimeout.
		/// </summary>
		private int currSleepTimeout = -123456789;
		
		void Update ()
		{
			// Queued requests also keep the screen awake, not only active ones.
			int sleepTimeout = (wwwList.Count <= 0) ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
			
			if (currSleepTimeout != sleepTimeout) {
				currSleepTimeout = sleepTimeout;
				
				// avoid the dim/sleep when downloading is in progress
				Screen.sleepTimeout = sleepTimeout;
			}
			
			// Walk backwards so RemoveAt(i) does not skip the next entry.
			for (int i = wwwList.Count - 1; i >= 0; i --) {
				if (i >= wwwList.Count) {
					continue;
				}
				WWWInfo info = wwwList [i];
				
				if (info.queued) { //still in queue waiting to be executed
					if (activeRequestCount < MAX_CONCURRENT_WWW_REQUEST_COUNT) {
						string url = info.url;
						
						// Requests marked isHttps go through the Android plugin; if it refuses,
						// the callback gets null results and the entry is dropped.
						if (info.isHttps) {
							if (LORNETIAAndroidPlugin.HttpRequest(url,
							    new LORNETIAAndroidPlugin.HttpRequestCallback(AndroidHttpRequestCallback),
							    null)) {
								
								info.queued = false;
								info.active = true;
								activeRequestCount ++;
							} else {
								wwwList.RemoveAt (i);
								info.queued = false;
								
								if (info.callback != null) {
									if (info.callback != null) {
										info.callback (info, null, null, info.callbackParam);
									}
								}
							}
						} else {
							WWW www;
							
							// Same order as when sending: cached bundle, then post data with
							// headers, then form, then GET.
							if (info.version >= 0) {
								www = WWW.LoadFromCacheOrDownload (url, info.version);
							} else if (info.postData != null && info.headers != null) {
								Dictionary<string, string> _headers = new Dictionary<string, string>();
		                    	foreach (DictionaryEntry header in info.headers)
									_headers.Add((string)header.Key, (string)header.Value);
					
								www = new WWW(url, info.postData, _headers);
							} else if (info.form != null) {
                                www = new WWW(url, info.form);
                            } else {
                                www = new WWW(url);
                            }
                            
							if (www != null) {
								info.www = www;
								info.queued = false;
								info.active = true;
								
								activeRequestCount ++;
							} else {
								wwwList.RemoveAt (i);
								info.queued = false;
								
								if (info.callback != null) {
									if (info.callback != null) {
										info.callback (info, null, null, info.callbackParam);
									}
								}
							}
						}
					}
				} else if (!info.isHttps && info.www == null || 
				           (info.isHttps && info.isHttpsDone) ||
				           ((info.www != null) && (info.www.isDone || info.www.error != null))) {
					// Done when a non-HTTPS entry has no WWW, an HTTPS entry has its result, or
					// the WWW is done or has an error.
					object response = null;
					string err = null;
					bool hasResult = true;
					string result = null;
					
					if (info.isHttps) {
						result = info.httpsResult;
					} else if (info.www != null && string.IsNullOrEmpty (info.www.error)) {
						// Text is read only when the WWW reports no error.
						result = info.www.text;
					}
					
					if (result != null) {
						if (info.rawRequest)
						{
							response = info.www;
							err = (info.www == null) ? null : info.www.error;
						}
						else
						{
							try
							{
								// Only string values are kept; numbers, booleans, arrays and
								// nested objects become null values.
								object jsonObj = Json.Deserialize(result);

								// The JSON deserializer puts the data into a Dictionary<string, object>.
								// Copy the Key-Value data into the LORNETIADictionary format, which is easier
								// for calling code to retrieve.
								Dictionary<string, object> fields = jsonObj as Dictionary<string, object>;
								
								WWWRequestResult wwwResult = null;
								
								if (fields != null) {
									wwwResult = new WWWRequestResult ();
									
									foreach (string key in fields.Keys) {
										string text = fields [key] as string;
										
										if (text != null) {
											wwwResult.SetValue (key, text);
										} else {
											wwwResult.SetValue (key, null);
										}
									}
								}
								err = (info.isHttps == true) ? null : ((info.www == null) ? null : info.www.error);
								if(wwwResult != null){
									response = wwwResult;
									// Built only after every key has been set.
									wwwResult.CreateDictionary();
								}
							} catch (Exception e) {
								// The URL, exception and raw text all go into err so the failing
								// reply can be found.
								err = "Error parsing JSON: " + info.url + "\n\nexception: " + e + "\n\nwww.text:\n" + result;
							}
						} 
					} else {
						// With no result, err is the WWW error; an HTTPS entry with a null result
						// gets a null error.
						err = ((info.www == null) ? null : info.www.error);
					}

					wwwList.RemoveAt (i);
					
					// Each entry here held a slot when it became active, so finishing it frees
					// one.
					activeRequestCount --;
					info.active = false;

					if (info.callback != null) {
						if (hasResult) {
							info.callback (info, response, err, info.callbackParam);
						}
					}
				}
			}
		}

		//Convert string to bytes
		static byte[] StringToUTF8 (string str)
		{
			return new System.Text.UTF8Encoding ().GetBytes (str);
		}

		//
		// Android Specific begins
		//
		void AndroidHttpRequestCallback(string result){
			// The plugin result carries no request ID, so it is given to the most recently added
			// active HTTPS entry still waiting.
			if (wwwList.Count > 0)
			{
				for(int i = wwwList.Count - 1; i >= 0; i--){
					if (wwwList[i] != null && 
					    wwwList[i].isHttps && 
					    !wwwList[i].queued && 
					    !wwwList[i].isHttpsDone){
						wwwList[i].isHttpsDone = true;
						wwwList[i].httpsResult = result;	
						break;
					}
				}	
			}			
		}

		//
		// Android Specific ends
		//

		int activeRequestCount = 0;
	}
}
