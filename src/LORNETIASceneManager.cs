/*
 * A singleton that loads scenes by name, either at once or async, replacing or additive. Every
 * path first unloads queued asset bundles when bundles are in use, records frame rate and shifts
 * the current name into the previous one. The loads run in coroutines that raise a counter for
 * IsBusy. Afterwards they pass every active GameObject to the audio mixer fix and fire
 * levelLoadedCallback. A separate sceneLoaded handler and the Android progress dialog calls manage
 * a busy icon that can hide itself after the next load.
 */
using System;
using System.Collections;
using UnityEngine;
using MisaFen;
using UnityEngine.SceneManagement;

public class LORNETIASceneManager : LORNETIASingleton<LORNETIASceneManager>
{
	public delegate void LoadLevelAsyncCallback();
	
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private LoadLevelAsyncCallback onLevelLoaded;
	
	/// <summary>
	/// Each accessor reads the delegate, builds the combined or reduced one, and swaps it in only
	/// if the field still holds what was read. Otherwise it retries with the newer value, so
	/// concurrent adds and removes are not lost.
	/// </summary>
	public event LoadLevelAsyncCallback levelLoadedCallback {
		add {
		   LoadLevelAsyncCallback a =  onLevelLoaded;
		   LoadLevelAsyncCallback b;
		   do {
			  b = a;
			  a = System.Threading.Interlocked.CompareExchange (ref onLevelLoaded, (LoadLevelAsyncCallback) Delegate.Combine (b, value), a);
		   } while (a != (object) b);
		}
		remove {
		   LoadLevelAsyncCallback a = onLevelLoaded;
		   LoadLevelAsyncCallback b;
		   do {
			  b = a;
			  a = System.Threading.Interlocked.CompareExchange (ref onLevelLoaded, (LoadLevelAsyncCallback) Delegate.Remove (b, value), a);
		   } while (a != (object) b);
		}
	}

	public bool progressDialogShown {get; set;}
	
	protected string currentLevelName;
	
	protected string prevLevelName;
	
	/// <summary>
	/// Number of load coroutines still running; above zero means IsBusy returns true.
	/// </summary>
	private int mLevelLoadCounter = 0;
	
	//====================================================================================
	// PUBLIC
	//====================================================================================	
	
	
	
	/*------------------------------------------------------------------------------------
	GETTER / SETTER
	------------------------------------------------------------------------------------*/
	public string CurrentLevelName
	{
		get { return this.currentLevelName; }
	}
	
	public string PrevLevelName
	{
		get { return this.prevLevelName; }
	}
	/*------------------------------------------------------------------------------------
	! GETTER / SETTER
	------------------------------------------------------------------------------------*/
	
	
	
	public static string GetLevelName(string name)
	{
		return name;
	}
	
	protected override void Awake ()
	{
		// Registered here so the busy-icon handler runs for every scene load, including those not
		// started by this class.
		SceneManager.sceneLoaded += OnLevelLoaded;
		base.Awake ();
	}
	
	// Load a new level
	public void LoadLevel(string name)
	{
		if (name == null || name.Length <= 0) 
        {
            return;
        }
		
		
		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles ())
		{
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles ();
		}
		
		// record fps
		if (MisaFen.Singleton<MisaFen.FPSRecorder>.HasInstance)
			MisaFen.Singleton<MisaFen.FPSRecorder>.Instance.RecordAndReset();
		
		// GetLevelName returns its argument unchanged, so either branch below stores the requested
		// name.
		this.prevLevelName = this.currentLevelName;
		
		string scn_name = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(scn_name)) {
			this.currentLevelName = scn_name;
		} else {
			this.currentLevelName = name;
		}
		StartCoroutine(DoLevelLoad(this.currentLevelName));
	}
	
	// Additive load a new level
	public void LoadLevelAdditive(string name)
	{
		if (name == null || name.Length <= 0) 
        {
            return;
        }

		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles ())
		{
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles ();
		}
		
		// record fps
		if (MisaFen.Singleton<MisaFen.FPSRecorder>.HasInstance)
			MisaFen.Singleton<MisaFen.FPSRecorder>.Instance.RecordAndReset();
		
		this.prevLevelName = this.currentLevelName;
		
		string scn_name = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(scn_name)) {
			this.currentLevelName = scn_name;
		} else {
			this.currentLevelName = name;
		}
		
		StartCoroutine(DoLevelLoadAdditive(this.currentLevelName));
	}
	
	// Load a new level async
	public AsyncOperation LoadLevelAsync(string name)
	{
		return LoadLevelAsync(name, null);
	}
	
	public virtual AsyncOperation LoadLevelAsync(string name, LoadLevelAsyncCallback cb)
	{
		if (name == null || name.Length <= 0) 
        {
            return null;
        }
		
		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles ())
		{
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles ();
		}
		
		// record fps
		if (MisaFen.Singleton<MisaFen.FPSRecorder>.HasInstance)
			MisaFen.Singleton<MisaFen.FPSRecorder>.Instance.RecordAndReset();
		
		this.prevLevelName = this.currentLevelName;
		
		string scn_name = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(scn_name)) {
			this.currentLevelName = scn_name;
		} else {
			this.currentLevelName = name;
		}

        // Two coroutines watch the same operation: one fixes audio mixers once it is done, the
        // other keeps the busy counter raised and fires the callback. The caller also gets the
        // operation back.
        var ao = Application.LoadLevelAsync(this.currentLevelName);
        FixAudioMixersInLevel(ao);
		StartCoroutine(DoLevelLoadAsync(ao));
		return ao;
	}
	
	// Additive load a new level async
	public AsyncOperation LoadLevelAdditiveAsync(string name)
	{
		return LoadLevelAdditiveAsync(name, null);
	}
	
	public virtual AsyncOperation LoadLevelAdditiveAsync(string name, LoadLevelAsyncCallback cb)
	{
		if (name == null || name.Length <= 0) 
        {
            return null;
        }
		
		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles ())
		{
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles ();
		}
		
		// record fps
		if (MisaFen.Singleton<MisaFen.FPSRecorder>.HasInstance)
			MisaFen.Singleton<MisaFen.FPSRecorder>.Instance.RecordAndReset();
		
		this.prevLevelName = this.currentLevelName;
		
		string scn_name = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(scn_name)) {
			this.currentLevelName = scn_name;
		} else {
			this.currentLevelName = name;
		}

        var ao = Application.LoadLevelAdditiveAsync(this.currentLevelName);
        FixAudioMixersInLevel(ao);
		StartCoroutine(DoLevelLoadAsync(ao));
		return ao;
	}
	
	private IEnumerator DoLevelLoad(string levelName)
	{
		mLevelLoadCounter++;
		
		Application.LoadLevel(levelName);
		// The scene finishes loading at the end of this frame, so waiting one frame lets the
		// objects of the new scene exist before the mixer pass.
		yield return null;
		FixAudioMixersInLevel();

		mLevelLoadCounter--;
		
		if (this.onLevelLoaded != null) this.onLevelLoaded();
	}
	
	private IEnumerator DoLevelLoadAdditive(string levelName)
	{
		mLevelLoadCounter++;
		
		Application.LoadLevelAdditive(levelName);
		yield return null;
		FixAudioMixersInLevel();

		mLevelLoadCounter--;
		
		if (this.onLevelLoaded != null) this.onLevelLoaded();
	}
	
	private IEnumerator DoLevelLoadAsync(AsyncOperation ao)
	{
        mLevelLoadCounter++;
		
		yield return ao;

        mLevelLoadCounter--;

		if (this.onLevelLoaded != null) this.onLevelLoaded();
	}

	void FixAudioMixersInLevel()
    {
		// FindObjectsOfType returns active objects only, so inactive ones in the loaded scene skip
		// the mixer fix.
		foreach (var go in FindObjectsOfType(typeof(GameObject)))
		{
			LORNETIAResourceManager.FixAudioMixers (go);
		}
	}

    void FixAudioMixersInLevel(AsyncOperation ao)
    {
        StartCoroutine(FixAudioMixersInLevelCoroutine(ao));
    }

    private IEnumerator FixAudioMixersInLevelCoroutine(AsyncOperation ao)
    {
        // A null operation skips the wait, so the mixer pass runs at once.
        while (ao != null && !ao.isDone) { yield return null; }
        FixAudioMixersInLevel();
    }


	public void ShowBusyIcon(bool show)
	{
        if (show)
        {
            // The flag stops the dialog from being shown or hidden twice in a row.
            if (!progressDialogShown)
            {
                progressDialogShown = true;
                Prime31.EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
            }
        }
        else
        {
            if (progressDialogShown)
            {
                progressDialogShown = false;
                Prime31.EtceteraAndroid.hideProgressDialog();
            }
        }
	}

	public bool hideBusyIconWhenLevelLoaded
	{
		get;
		set;
	}

	private void OnLevelLoaded(Scene scenename, LoadSceneMode SceneMode)
    {
		// One-shot: the flag is cleared so only the first load after setting it hides the icon.
		if (hideBusyIconWhenLevelLoaded)
		{
			hideBusyIconWhenLevelLoaded = false;
			ShowBusyIcon(false);
		}
	}

    private void OnApplicationPause(bool paused)
    {
        if (progressDialogShown)
        {
            if (paused)
            {
                Prime31.EtceteraAndroid.hideProgressDialog();
            }
            else
            {
                // On resume the dialog is hidden and shown again while the flag says it should be
                // visible.
                Prime31.EtceteraAndroid.hideProgressDialog();
                Prime31.EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
            }
        }
    }

	public bool IsBusy()
	{	
		return mLevelLoadCounter > 0;
	}
}
