/*
 * Runs a tip slideshow on a canvas that persists across scene loads. Awake keeps the object alive
 * and points the canvas at a camera again after every scene load, and Start does this once.
 * TriggerSlideShow starts a coroutine that fills text and images from one TipsData at a time,
 * cycling through a list from TipsDataManager. StopSlideShow sets the stop flag and, if a show is
 * running, lets StopAndDestroyPanel end the coroutine, play the hide tweens and then call the
 * caller's callback. TipsData reads one tip row from a dictionary, and TipsDataManager returns the
 * tips shuffled or filtered by type.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using MisaFen;
public class SlideShowController : Singleton<SlideShowController>
{
	public Image TipsImage;
	public Image SuperstarTexture;
	/// <summary>
	/// Seconds each tip stays up after its show tween starts; the hide tween's duration is added
	/// before the next tip appears.
	/// </summary>
	public float SlideShowInterval = 10f;
	public LORNETIATextMeshProUGUI title;
	public LORNETIATextMeshProUGUI description;
	public LORNETIATextMeshProUGUI tipNum;

	public UITweenController showPanelTween;
	public UITweenController showTipTween;
	public UITweenController hidePanelTween;
	public UITweenController hideTipTween;

	private Coroutine mPlayingRout;
	/// <summary>
	/// Camera chosen by RemapPanelToCam; it is kept between calls, so a later scene without the
	/// loading camera reuses it unless it has been destroyed.
	/// </summary>
	private Camera targetCam;

	public bool SlideShowTriggered = false;

	/// <summary>
	/// Group data IDs used when a tip names no superstar texture; one is picked at random and
	/// looked up in SSGroupData.
	/// </summary>
	string[] texturePaths = {
		"SS_Jaeger_Horizon_Brave_OG",
		"SS_Jaeger_Saber_Athena_OG",
		"SS_Jaeger_Bracer_Phoenix_OG",
		"SS_Jaeger_Guardian_Bravo_OG"
	};

	/// <summary>
	/// Handle of the running PlaySlideShow, so that StopAndDestroyPanel can stop that exact
	/// coroutine.
	/// </summary>
	IEnumerator SlideShowCoroutine;


	protected override void Awake()
	{
		// OnDestroy removes this handler again, so a destroyed instance is not called on later
		// loads.
		SceneManager.sceneLoaded += RemapIconToCam;
		DontDestroyOnLoad(gameObject);
		base.Awake();
	}

	// Use this for initialization
	void Start()
	{
		RemapPanelToCam();
	}

	public void SetRandomSuperstarTextureFromODL(TipsData tip)
	{
		// A tip with its own SuperstarTexturePath loads that path directly; a null tip or an empty
		// path falls back to a random group portrait.
		if(tip != null && tip.SuperstarTexturePath != string.Empty)
		{
			LoadingODLScript loadingScript = SuperstarTexture.gameObject.GetComponentInChildren<LoadingODLScript>();

			if(loadingScript != null)
			{
				Destroy(loadingScript.gameObject);
			}

			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(tip.SuperstarTexturePath, SuperstarTexture, null, null, retryOnError : true);
		}
		else
		{
			// Range with int bounds excludes the maximum, so idx is 0 to 3 for the four entries.
			int idx = UnityEngine.Random.Range(0, texturePaths.Length);

			SetSuperstarTextureFromODL(idx);
		}
	}

	public void SetSuperstarTextureFromODL(int n)
	{
		string textureODLName = string.Empty;

		// If the ID has no data or an empty PortraitTextureBig, nothing is loaded and the image
		// keeps its current texture.
		if(DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(texturePaths[n])  != null)
		{
			textureODLName = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(texturePaths[n]).PortraitTextureBig;
		}

		if (!string.IsNullOrEmpty(textureODLName))
		{
			LoadingODLScript loadingScript = SuperstarTexture.gameObject.GetComponentInChildren<LoadingODLScript>();
			
			if(loadingScript != null)
			{
				Destroy (loadingScript.gameObject);
			}
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(textureODLName, SuperstarTexture, null, null, retryOnError : true);
		}		
	}

	public void RemapIconToCam(Scene scenename, LoadSceneMode SceneMode)
	{
		RemapPanelToCam();
	}

	public void RemapPanelToCam()
	{
		Canvas canvasComp = GetComponent<Canvas>();
		
		// Cameras are tried in order: the server loading camera, then UI Particle, then UI; a
		// camera found by an earlier call is kept when the loading camera is missing.
		int layerid = LayerMask.NameToLayer("UI ServerLoadingCam");
		Camera loadingCam = LORNETIAUtils.FindCameraForLayer(layerid);

		if(loadingCam != null)
		{
			targetCam = loadingCam;
		}

		if(targetCam == null)
		{
			layerid = LayerMask.NameToLayer("UI Particle");
			Camera partCam = LORNETIAUtils.FindCameraForLayer(layerid);
			if(partCam != null)
			{
				targetCam = partCam;
			}
		}

		if(targetCam == null)
		{
			layerid = LayerMask.NameToLayer("UI");
			Camera uiCam = LORNETIAUtils.FindCameraForLayer(layerid);
			if(uiCam != null)
			{
				targetCam = uiCam;
			}
		}
		
		canvasComp.worldCamera = targetCam;
		
		// layerid is the last layer looked up, not necessarily the chosen camera's: with no
		// loading camera, no earlier camera and a UI Particle camera present, it is UI Particle;
		// if targetCam was already set, it stays the loading camera layer.
		gameObject.ChangeLayer(layerid);
	}

	public void Show()
	{
		showPanelTween.Play();
	}

	#region Slide Show
	public void TriggerSlideShow(TipsType tipType = TipsType.Common)
	{
		// The enumerator is stored before starting so that StopAndDestroyPanel can stop it.
		SlideShowCoroutine = PlaySlideShow(tipType);
		StartCoroutine(SlideShowCoroutine);
	}

	private IEnumerator PlaySlideShow(TipsType tipType = TipsType.Common)
	{
		IsNowShowing = true;
		IsNextSceneReady = false;

		mStop = false;

		showPanelTween.Play();
		
		// The tip list is fetched once per show and the index restarts at zero.
		GetTips(tipType);
		mCurrentTipIdx = 0;

		while (!mStop)
		{
			Populate(mCurrentTipList[mCurrentTipIdx]);
			
			showTipTween.Play();
			
			yield return new WaitForSeconds(SlideShowInterval);
			
			hideTipTween.Play();
			
			++mCurrentTipIdx;
			// Wraps around: with three tips the order is 0, 1, 2, 0.
			if (mCurrentTipIdx == mCurrentTipList.Count)
			{
				mCurrentTipIdx = 0;
			}				

			// Waits for the hide tween so the next Populate doesn't swap content while the old tip
			// is still animating out.
			while (hideTipTween.AnyTweenPlaying())
			{
				yield return null;
			}				
		}			
	}

	/// <summary>
	/// Set true by StopAndDestroyPanel once the hide tweens have started, before they finish.
	/// </summary>
	public bool IsNextSceneReady = false;
	public bool IsNowShowing = false;

	public void StopSlideShow(System.Action doneCallback = null)
	{
		// The loop checks this flag only before each tip; the coroutine itself is stopped in
		// StopAndDestroyPanel.
		mStop = true;
		
		// With no show running, the callback runs at once, synchronously.
		if (!IsNowShowing)
		{
			if (doneCallback != null)
			{
				doneCallback();
			}
			return;
		}

		StartCoroutine(StopAndDestroyPanel(doneCallback));
	}

	public IEnumerator StopAndDestroyPanel(System.Action doneCallback = null)
	{
		if (SlideShowCoroutine != null)
		{
			StopCoroutine(SlideShowCoroutine);
		}

		SlideShowCoroutine = null;

		// Lets the panel's show tween finish so the hide doesn't start mid-show.
		while (showPanelTween.AnyTweenPlaying())
		{
			yield return null;
		}
		
		// Skipped if a hide is already playing, so an overlapping stop doesn't restart it.
		if (!hidePanelTween.AnyTweenPlaying())
		{
			hidePanelTween.Play();
			hideTipTween.Play();
		}

		IsNextSceneReady = true;

		while (hidePanelTween.AnyTweenPlaying())
		{
			yield return null;
		}

		if (doneCallback != null)
		{
			doneCallback();
		}
		
		// Cleared after the callback, so code inside the callback still sees IsNowShowing as true.
		IsNowShowing = false;
	}
	#endregion

	#region Tips
	private bool mStop;
	private int mCurrentTipIdx;
	private System.Collections.Generic.List<TipsData> mCurrentTipList = new System.Collections.Generic.List<TipsData>();

	public void GetTips(TipsType tipType = TipsType.Common)
	{
		mCurrentTipList = DataManager<TipsDataManager, TipsData>.Instance.GetTipsList(tipType);
	}

	private void LoadTipTextureCallback(string textureName, Texture loadedTexture, object loadStreamedTextureCallbackParam)
	{
		if ( Singleton<WPAssetBundleDownloaderUI>.HasInstance )
		{
			// Undoes the flag that Populate sets while a tip image loads.
			Singleton<WPAssetBundleDownloaderUI>.Instance.ForceHideProgressBar = false;
		}
	}

	private void Populate(TipsData tip)
	{
		if (TipsImage != null)
		{
			// turn off the image prior to loading to avoid the old texture flashing 
			// on screen during AbOD async ops
			TipsImage.enabled = false;

			if ( Singleton<WPAssetBundleDownloaderUI>.HasInstance )
			{
				Singleton<WPAssetBundleDownloaderUI>.Instance.ForceHideProgressBar = true;
			}

			LoadingODLScript loadingScript = TipsImage.gameObject.GetComponentInChildren<LoadingODLScript>();

			if(loadingScript != null)
			{
				Destroy(loadingScript.gameObject);
			}

			// Tip images are looked up under UI/Tips/ by the name in the tip row.
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage("UI/Tips/" + tip.TipImage, TipsImage, null, null, retryOnError : true);
		}

		SetRandomSuperstarTextureFromODL(tip);
		if (title != null)
		{
			title.text = LORNETIALocalization.Get(tip.Title);		
		}

		if (description != null)
		{
			description.text = LORNETIALocalization.Get(tip.Description);
		}

		if (tipNum != null)
		{
			tipNum.text = tip.TipNum.ToString();
		}
	}
	#endregion


    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= RemapIconToCam;
    }
}

public class TipsData : LoadableData
{
	private int _TipNum;
	public int TipNum
	{
		get { return _TipNum; }
	}

	private string _Title;
	public string Title
	{
		get { return _Title; }
	}
	private string _TipImage;
	public string TipImage
	{
		get { return _TipImage; }
	}
	private string _Description;
	public string Description
	{
		get { return _Description; }
	}

	private string _SuperstarTexturePath;
	public string SuperstarTexturePath
	{
		get { return _SuperstarTexturePath; }
	}
	private TipsType _TipsType;
	public TipsType TipsType
	{
		get { return _TipsType; }
	}

	public override void Populate(System.Collections.Generic.Dictionary<string, System.Object> dict)
	{
		// Missing keys fall back to the given defaults: empty strings, and 0 for TipNum.
		ID = TFUtils.LoadString(dict, "TipID", string.Empty);

		_TipNum = TFUtils.LoadInt(dict, "TipNum", 0);

		_Title = TFUtils.LoadString(dict, "Title", string.Empty);

		_TipImage = TFUtils.LoadString(dict, "TipImage", string.Empty);

		_Description = TFUtils.LoadString(dict, "Description", string.Empty);

		_SuperstarTexturePath = TFUtils.LoadString(dict, "SuperstarTexturePath", string.Empty);

		string typeStr = TFUtils.LoadString(dict, "TipsType", "Common");

		// Enum.Parse is case-sensitive here and throws on a name that isn't a TipsType member; a
		// missing key gives Common.
		_TipsType = (TipsType)System.Enum.Parse(typeof(TipsType), typeStr);
	}
}

public class TipsDataManager : DataManager<TipsDataManager, TipsData>
{
	protected override string BuildFilePath()
	{
		return System.IO.Path.Combine("Blueprints", "db_Tips.json");
	}

	public System.Collections.Generic.List<TipsData> GetTipsList(TipsType tipsType = TipsType.Common)
	{
		System.Collections.Generic.List<TipsData> list = GetDatabase();

		// Common returns every tip, of any type, in random order; other types return only the
		// matching tips in database order.
		if (tipsType == TipsType.Common)
		{
			for (int n = 0; n < list.Count; ++n)
			{
				TipsData temp = list[n];

				// Each position is swapped with any position, itself included, reordering in place
				// the list GetDatabase returned.
				int index = UnityEngine.Random.Range(0, list.Count);

				list[n] = list[index];

				list[index] = temp;
			}			

			return list;
		}

		// FindAll builds a new list, which is empty if no tip has the type.
		System.Collections.Generic.List<TipsData> subset = GetDatabase().FindAll(m => m.TipsType == tipsType);		

		return subset;
	}
}
