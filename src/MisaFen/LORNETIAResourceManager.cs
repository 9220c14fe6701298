using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.IO;
using System.Text;
using Facebook.Unity;
using TMPro;
using Prime31;

using System.Linq;

namespace MisaFen
{
	/// <summary>
	/// LORNETIA resource manager.
	/// </summary>
	public class LORNETIAResourceManager : LORNETIASingleton<LORNETIAResourceManager>
	{
		/// <summary>
    /// use local resources ( this will forcibly disable the usage of assetbundles to avoid mixing resources )
    /// </summary>
    public bool useLocalResources = false;
		
    /// <summary>
    /// flag indicating that asset bundles are in use
    /// </summary>
    private bool m_UsingAssetBundles = false;
	    
    /// <summary>
    /// The use assetbundle on android. If set to true, game will load assetbundle from streaming asset path.
    /// </summary>
    public bool ForceLoadODBSS = false;

    /// <summary>
    /// The path used for storing the texture cache on external memory.
    /// </summary>
    private const string LOCAL_TEXTURE_CACHE_DIRECTORY = "TextureCache";

		/// <summary>
		/// asset bundle base url
		/// </summary>
		public string assetBundleBaseURL { get; set; }

		/// <summary>
		/// ODL asset bundle base url
		/// </summary>
		public string ODLassetBundleBaseURL { get; set; }

		/// <summary>
		/// ODB asset bundle base url
		/// </summary>
		public string ODBassetBundleBaseURL { get; set; }

		/// <summary>
		/// resource path prefix
		/// </summary>
		public string resourcePathPrefix { get; set; }

    public bool createSpriteWithRectFull = true;

    /// <summary>
    /// The max retry count.
    /// </summary>
    private const int MAX_RETRY_COUNT = 3;
    
    bool retryDone = false;
    bool retryCancelled = false;
    bool showWaitIndicator = false;

    int lastLoadId = 0;

    bool isRetryPopupShown = false;

    static Material mFastUIMat = null;
    static Material mDefaultUIMat = null;

    //dictionary of assets being loaded with the on demand image loader

    Dictionary<UnityEngine.UI.Image, ODLImageData> odlInProgress = new Dictionary<Image, ODLImageData>();

    Dictionary<int, TrackedLoadResourceCoroutine> TrackedLoadResourceCoroutines = new Dictionary<int, TrackedLoadResourceCoroutine>();

    struct ODLImageData {
      public string spritePath;
      public int trackingID;
      public GameObject loadingObject;

      public ODLImageData(string spritePath, int trackingID, GameObject loadingObject)
      {
        this.spritePath = spritePath;
        this.trackingID = trackingID;
        this.loadingObject = loadingObject;
      }
     
    }

    private bool showingAndroidAlert = false;
		
    void Start()
    {
      StartGame();
    }

    void OnEnable()
    {
      EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
      EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
    }

    void OnDisable()
    {
      if(Application.isPlaying)
      {
        EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClickedEvent;
        EtceteraAndroidManager.alertCancelledEvent -= AlertCancelledEvent;
      }
    }

    public static void ApplyFastUIShaderToChildren(GameObject parentObj = null)
    { 
      ApplyFastUIShaderToChildrenGame(parentObj);
      
    }

    /// <summary>
    /// Sets whether game uses asset bundles
    /// </summary>
    /// <param name="bUsingAssetBundles"></param>
    public void SetUsingAssetBundles(bool bUsingAssetBundles, bool bForcing = false)
    {
      if (!useLocalResources)
      {
        m_UsingAssetBundles = m_UsingAssetBundles ? true : bUsingAssetBundles;

        if (bForcing)
        {
          m_UsingAssetBundles = bUsingAssetBundles;
        }
      }
    }

    

    /// <summary>
    /// Gets the name of the resource to be loaded based on whether game is low resolution
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string GetResourceName(string name)
    {
      return GetResourceName(name, KFFLODManager.IsLowEndDevice());
    }

    /// <summary>
    /// Gets the name of the resource to be loaded based on given quality flag
    /// </summary>
    /// <param name="name"></param>
    /// <param name="lowRes">flag indicating whether to get low res resource name</param>
    /// <returns></returns>
    public static string GetResourceName(string name, bool lowRes)
    {
      if (lowRes)
      {
        int index = name.LastIndexOf("/");
        if(index >= 0)
        {
          string folder = name.Substring(0, index);
          string rname = name.Substring(index+1);
          if(rname.StartsWith("low_"))
          {
            return name;
          }
          else
          {
            return folder + "/low_" + rname;
          }
        }
        else
        {
          if (name.StartsWith("low_"))
          {
            return name;
          }
          return "low_" + name;
        }
      }
      return name;
    }
    
    private UnityEngine.Object LoadAsset(AssetBundle assetBundle, string path, Type t = null)
    {
      if (t != null)
      {
        return assetBundle.LoadAsset(path, t);
      }
      else
      {
        return assetBundle.LoadAsset(path);
      }
    }

    private IEnumerator LoadAssetCoroutine(AssetBundle assetBundle, string path, Type t = null, Action<UnityEngine.Object> cb = null)
    {
      if (assetBundle != null)
      {
        AssetBundleRequest req;

        if (t != null)
        {
          req = assetBundle.LoadAssetAsync(path, t);
        }
        else
        {
          req = assetBundle.LoadAssetAsync(path);
        }

        if (req != null)
        {
          yield return req;

          if (cb != null)
          {
            cb(req.asset);
          }
        }
      }
    }

    public void StartRawImageFadeinSequence(RawImage _image, float _time)
    { 
      StartCoroutine(RawImageFadeinSequence(_image, _time));
    }

    public IEnumerator RawImageFadeinSequence(RawImage _image, float _time)
    { 

      Color defaultColor = _image.color;
      Color iconColor = defaultColor;
      
      iconColor = new Color(defaultColor.r, _image.color.g, _image.color.b, 0.0f);
      _image.gameObject.SetActive(true);
      _image.color = iconColor;
      
      float time = 0.0f;

      while (time < _time)
      {
        iconColor.a = time / _time;

        if (_image != null)
        {
          _image.color = iconColor;
        }
        else
        {
          yield break;
        }

        time += Time.unscaledDeltaTime;
        yield return null;

      }

      iconColor.a = 1.0f;

      if (_image != null)
      {
        _image.color = iconColor;
      }

    }

    public void StartImageFadeinSequence(Image _image, float _time)
    {
      StartCoroutine(ImageFadeinSequence(_image, _time));
    }

    public IEnumerator ImageFadeinSequence(Image _image, float _time)
    {

      Color defaultColor = _image.color;
      Color iconColor = defaultColor;

      iconColor = new Color(defaultColor.r, _image.color.g, _image.color.b, 0.0f);
      if (_image != null)
      {
        _image.gameObject.SetActive(true);
        _image.color = iconColor;

        float time = 0.0f;

        while (time < _time)
        {
          iconColor.a = time / _time;

          if (_image != null)
          {
            _image.color = iconColor;
          }
          else
          {
            yield break;
          }

          time += Time.unscaledDeltaTime;
          
          yield return null;

        }

        iconColor.a = 1.0f;

        if (_image != null)
        {
          _image.color = iconColor;
        }
      }

    }

    public void RemoveOdlLoadingIcon(Image _image)
    { 
      if (odlInProgress.ContainsKey(_image))
      {
        odlInProgress.Remove(_image);
      }
    }
    
    public bool IsODLLoading(string sprite, Image _image)
    {
      return odlInProgress.ContainsKey(_image) && odlInProgress[_image].spritePath == sprite;
    }

    void AttachAutoDestroyODL(GameObject go, Sprite sprite)
    {
      AutoDestroyODL comp = gameObject.AddComponent(typeof(AutoDestroyODL)) as AutoDestroyODL;

      comp.StoreSP(sprite, go);
    }
    
		private string GetCallstack()
		{
			return string.Empty;
		} 
		
		private class LoadAssetBundleCallbackParam
		{
			public bool success;
			public string errMsg;
			public AssetBundle assetBundle;
		}
		
		private void LoadAssetBundleCallback(bool success, string errMsg, AssetBundle assetBundle, object param)
		{
			LoadAssetBundleCallbackParam result = param as LoadAssetBundleCallbackParam;
			if (null != result)
			{
				result.success = success;
				result.errMsg  = errMsg;
				result.assetBundle = assetBundle;
			}
		}

    //-----------------------------------------------------------------------
    public static bool DoesTempCacheDataExist( string filename )
    {
      try
      {
        string lPath = Path.Combine(Application.temporaryCachePath, filename);
        return File.Exists(lPath);
      }
      catch(Exception)
      {

      }
      return false;
    }
    //-----------------------------------------------------------------------
    public static void SaveTempCacheData(string filename, byte[] bytes)
    {
      try
      {
        String lPath = Path.Combine(Application.temporaryCachePath, filename);
        FileInfo fInfo = new FileInfo(lPath);
        fInfo.Directory.Create();
        File.WriteAllBytes(lPath, bytes);
      }
      catch(Exception)
      {
        
      }
    }
    //-----------------------------------------------------------------------
    public static byte[] LoadTempCacheData( string filename )
    {
      byte[] tLoaded = null;
      try
      {
        String lPath = Path.Combine(Application.temporaryCachePath, filename);
        if(File.Exists(lPath))
        {
          tLoaded = File.ReadAllBytes(lPath);
        }
      }
      catch (Exception)
      {
        
      }
      return tLoaded;
    }
    //-----------------------------------------------------------------------
    public static void PurgeAllTempCacheData( )
    {
      string path = Application.temporaryCachePath;
      DirectoryInfo dir = new DirectoryInfo(path);
      FileInfo[] files = dir.GetFiles();
      foreach (FileInfo file in files)
      {
        PurgeTempCacheData(file.Name);
      }
    }
    //-----------------------------------------------------------------------
    public static void PurgeTempCacheData( string filename )
    {
      try
      {
        String lPath = Path.Combine(Application.temporaryCachePath, filename);
        if(DoesTempCacheDataExist(filename))
        {
          File.Delete(lPath);
        }
      }
      catch(Exception)
      {
        
      }
    }
    //-----------------------------------------------------------------------
    public static byte[] StringToBytes(string str)
    {
      if (str == null)
      {
        return null;
      }

      return Encoding.UTF8.GetBytes(str);
    }
    //-----------------------------------------------------------------------
    public static string BytesToString(byte[] bytes)
    {
      if (bytes == null)
      {
        return null;
      }

      return Encoding.UTF8.GetString(bytes);
    }
    //-----------------------------------------------------------------------
    public bool IsUsingAssetBundles()
    {
      return m_UsingAssetBundles;
    }
    //-----------------------------------------------------------------------
    public override void OnDestroy()
    {
      base.OnDestroy();
    }
    //-----------------------------------------------------------------------
    
    
    private string GetParentPath(GameObject target)
    {
      var parent = target.transform.parent;
      if (parent == null)
      {
        return target.name;
      }

      return parent.name + "/" + target.name;
    }
    //-----------------------------------------------------------------------
    public static void DumpStackTrace()
    {
			string[] frames = Environment.StackTrace.Split('\n');
			int count = 1;
			foreach(string call in frames)
			{
				count++;
			}
    }
    //-----------------------------------------------------------------------
    
    private void StartGame()
    {
      if (!LORNETIASingleton<WPAssetBundleDownloader>.HasInstance)
      {
        StartCoroutine(LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetAssetBundleURLCoroutine());
      }
      
    }

    /// <summary>
    /// Loads a texture with On demand download from CDN
    /// Should NOT be loaded with Resources.Load
    /// Unloading should use Texture.Destroy, NOT UnloadAsset
    /// </summary>
    public int LoadOnDemandLooseTextureToImage(string path,
      Image _image,
      Action<object> loadAssetBundleCallback = null,
      
      Action<string, Texture, object> loadTextureCallback = null,
      bool retryOnError = false,
      bool disableProgressBar = true,
      object loadTextureCallbackParam = null,
      float fadeInTime = 0.5f)
    {

      GameObject loadingIconSprite = null;

      if (_image != null)
      {
        _image.enabled = false;

        //disable previous sprite load
        if (odlInProgress.ContainsKey(_image))
        {
          var prevData = odlInProgress[_image];
          StopLoadResourceCoroutine(prevData.trackingID, true);
          loadingIconSprite = odlInProgress[_image].loadingObject;
          odlInProgress.Remove(_image);
        }
        else
        {
          loadingIconSprite = _image.gameObject.transform.InstantiateAsChild(Singleton<SharedSpritesHolder>.Instance.LoadingIconPrefab);
        }

        RemoveOdlLoadingIcon(_image);
        
      }

      Dictionary<string, object> loadParams = new Dictionary<string, object>();
      
      loadParams["image"] = _image;

      loadParams["callback"] = loadTextureCallback;
      loadParams["callbackParam"] = loadTextureCallbackParam;

      loadParams["loading_gc"] = loadingIconSprite;

      loadParams["texture_name"] = path;

      loadParams["disableProgressBar"] = disableProgressBar;

      loadParams["url"] = WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path);
      
      loadParams["fadeInTime"] = fadeInTime;

      var trackingId = this.StartLoadResourceCoroutine(
        path, typeof(Texture), WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path),
        LoadOnDemandLooseTextureToImageGenericCallBack,
        loadParams, retryOnError, AssetBundleType.OnDemandLoose, cacheAssetBundle: true, unloadAssetBundle: true);

      if (_image != null)
      {
        odlInProgress.Add(_image, new ODLImageData(path, trackingId, loadingIconSprite ));
      }

      return trackingId;
    }

    /// <summary>
    /// Loads a texture with On demand download from CDN
    /// Should NOT be loaded with Resources.Load
    /// Unloading should use Texture.Destroy, NOT UnloadAsset
    /// </summary>
    public int LoadOnDemandLooseTextureResourceToRawImage(
      string path,
      System.Object _rawimg,
      Action<object> loadAssetBundleCallback = null,
      Action<string, Texture, object> loadTextureCallback = null,
      bool retryOnError = false,
      bool disableProgressBar = true,
      object loadTextureCallbackParam = null)
    {
      GameObject loadingIconSprite = null;
      if (_rawimg != null && _rawimg.GetType() == typeof(RawImage))
      {
        var rawImage = _rawimg as RawImage;
        rawImage.enabled = false;
        
        loadingIconSprite = rawImage.gameObject.transform.InstantiateAsChild(Singleton<SharedSpritesHolder>.Instance.LoadingIconPrefab);
      }

      Dictionary<string, object> loadParams = new Dictionary<string, object>();
      loadParams["image"] = _rawimg;

      loadParams["callback"] = loadTextureCallback;
      loadParams["callbackParam"] = loadTextureCallbackParam;

      loadParams["loading_gc"] = loadingIconSprite;

      loadParams["texture_name"] = path;

      loadParams["disableProgressBar"] = disableProgressBar;

      loadParams["url"] = WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path);

      return this.StartLoadResourceCoroutine(
        path, typeof(Texture), WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path),
        LoadOnDemandLooseTextureToRawImageGenericCallBack,
        loadParams, retryOnError, AssetBundleType.OnDemandLoose, cacheAssetBundle: true, unloadAssetBundle: true);
    }

    public void LoadOnDemandLooseTextureToImageGenericCallBack(
      object loadedResource, object _params)
    {

      var loadParams = (Dictionary<string, object>)_params;

      var loadedTexture = loadedResource as Texture;
      Image img = null;
      GameObject loadingIconSpriteObject = null;
      string _texture_name = null;
      string _url = null;
      string _call_stack = null;
      
      object callBackParam = null;

      Action<string, Texture, object> olodLoadCallback = null;
      var fadeInTime = (float)loadParams["fadeInTime"];
      if (loadParams.ContainsKey("texture_name"))
      {
        _texture_name = loadParams["texture_name"] as string;
      }

      if (loadParams.ContainsKey("url"))
      {
        _url = loadParams["url"] as string;
      }

      if (loadParams.ContainsKey("call_stack"))
      {
        _call_stack = loadParams["call_stack"] as string;
      }

      if (loadParams.ContainsKey("image"))
      {
        img = loadParams["image"] as Image;
      }

      if (loadParams.ContainsKey("loading_gc"))
      {
        loadingIconSpriteObject = loadParams["loading_gc"] as UnityEngine.GameObject;
      }

      if (loadParams.ContainsKey("callback"))
      {
        olodLoadCallback = (Action<string, Texture, object>)loadParams["callback"];
      }

      loadParams.TryGetValue("callbackParam", out callBackParam);

      if (loadingIconSpriteObject != null)
      {
       
        if(loadingIconSpriteObject.GetComponent<LoadingODLScript>() != null )
        {
          loadingIconSpriteObject.GetComponent<LoadingODLScript>().FadeAndDestroy();
        }
        else
        {
          Destroy(loadingIconSpriteObject);
        }
      }

      if (img != null)
      {
        RemoveOdlLoadingIcon(img);
      }

      if (loadedTexture != null)
      {

        if (img != null)
        {

          var theTex2D = loadedTexture as Texture2D;
          if (theTex2D != null)
          {
            img.enabled = true;
            img.gameObject.SetActive(true);
            // destroy old created sprite when reset
            if (img.sprite != null && img.sprite.name != null && 
                img.sprite.name.StartsWith("ODLSprite___"))
            {
              Destroy(img.sprite);
            }
            Sprite sprite = null;
            if (createSpriteWithRectFull)
            {
              sprite = Sprite.Create(theTex2D, new Rect(0, 0, theTex2D.width, theTex2D.height), 
                new Vector2(0.5f, 0.5f), 100.0f, 0, SpriteMeshType.FullRect); 

            }
            else
            {
              sprite = Sprite.Create(theTex2D, new Rect(0, 0, theTex2D.width, theTex2D.height), 
                new Vector2(0.5f, 0.5f));  

            }
            img.sprite = sprite;
           
            // mark with a name to be tracked and destroyed in resetSprite
            img.sprite.name = "ODLSprite___" + (!String.IsNullOrEmpty(_texture_name) ? _texture_name : String.Empty);

            if (fadeInTime > 0.0f)
            {
              StartCoroutine(ImageFadeinSequence(img, fadeInTime));
            }

            AttachAutoDestroyODL(img.gameObject, sprite);

          }
        }
        
      }
      
      if (img != null && KFFLODManager.IsLowFPS())
      {
        ApplyFastUIShaderToSingle(img);
      }
      
      
      

      if (olodLoadCallback != null)
      {
        olodLoadCallback(_texture_name, loadedTexture, callBackParam);
      }

    }

    public void LoadOnDemandLooseTextureToRawImageGenericCallBack(
      object loadedResource, object _params)
    {

      var loadParams = (Dictionary<string, object>)_params;

      var loadedTexture = loadedResource as Texture;
      RawImage img = null;
      Material material = null;
      GameObject loadingIconSpriteObject = null;
      string _texture_name = null;
      string _url = null;
      object callBackParam = null;
      Action<string, Texture, object> olodLoadCallback = null;

      if (loadParams.ContainsKey("texture_name"))
      {
        _texture_name = loadParams["texture_name"] as string;
      }

      if (loadParams.ContainsKey("url"))
      {
        _url = loadParams["url"] as string;
      }

      if (loadParams.ContainsKey("image"))
      {
        img = loadParams["image"] as RawImage;
        material = loadParams["image"] as Material;
      }

      if (loadParams.ContainsKey("loading_gc"))
      {
        loadingIconSpriteObject = loadParams["loading_gc"] as UnityEngine.GameObject;
      }

      if (loadParams.ContainsKey("callback"))
      {
        olodLoadCallback = (Action<string, Texture, object>)loadParams["callback"];
      }

      loadParams.TryGetValue("callbackParam", out callBackParam);

      if (loadingIconSpriteObject != null)
      {
        
        if(loadingIconSpriteObject.GetComponent<LoadingODLScript>() != null )
        {
           loadingIconSpriteObject.GetComponent<LoadingODLScript>().FadeAndDestroy();
        }
        else
        {
          Destroy(loadingIconSpriteObject);
        }
        
      }

      if (loadedTexture != null)
      {

        if (img != null)
        {
          img.enabled = true;
          img.texture = loadedTexture;

          StartCoroutine(RawImageFadeinSequence(img, 0.5f));
          
        }
        else
        {
          if (material != null)
          {
            material.mainTexture = loadedTexture;
          }
        }
        
      }
      else
      {
        string notFoundLogMessage = "ODL Not Found : ";
        notFoundLogMessage += "\n Texture Name : ";
        notFoundLogMessage += (!String.IsNullOrEmpty(_texture_name) ? _texture_name : "Texture Name Empty");
        notFoundLogMessage += "\n URL : ";
        notFoundLogMessage += (!String.IsNullOrEmpty(_url) ? _url : "URL Empty");
        notFoundLogMessage += "\n RawImage : ";
        notFoundLogMessage += (img != null ? this.GetParentPath(img.gameObject) : "Target RawImage is null");


      }
      if (img != null && KFFLODManager.IsLowFPS())
      {
        ApplyFastUIShaderToSingle(img);
      }
      if (olodLoadCallback != null)
      {
        olodLoadCallback(_texture_name, loadedTexture, callBackParam);
      }

    }

    public string FixPath(string path, bool forceHighRes = false,
      AssetBundleType assetBundleType = AssetBundleType.None)
    {
      if (assetBundleType == AssetBundleType.OnDemandBundle || assetBundleType == AssetBundleType.None)
      {
        forceHighRes = true;
      }

      if (path.Contains("UI/Gems"))
      {
        forceHighRes = false;
      }

			string prefix = !forceHighRes ? resourcePathPrefix : LORNETIASingleton<WPAssetBundleDownloader>.Instance.Hirez_ResourcePathPrefix;

      switch (assetBundleType)
      {
        case AssetBundleType.OnDemandLoose:
          if (prefix != null)
          {
            prefix = prefix.Replace("/Resources/", "/OnDemandLoose/Resources/");
          }
          break;

        case AssetBundleType.OnDemandBundle:
          if (prefix != null)
          {
            prefix = prefix.Replace("/Resources/", "/ODB/Resources/");
          }
          break;
      }

      if (prefix != null)
      {
        if (path != null && path.StartsWith("Assets/Resources/"))
        {
          path = path.Replace("Assets/Resources/", prefix);
        }
        else if (path != null && prefix != null && !path.StartsWith("Assets/"))
        {
          path = prefix + path;
        }
      }

      return path;
    }

    /// <summary>
    /// Loads a resource either from local resource folder or asset bundles
    /// </summary>
    /// <param name="path">resource path</param>
    /// <returns></returns>
    public UnityEngine.Object LoadResource(string path)
    {
      return this._LoadResource(path);
    }

    /// <summary>
    /// Loads a resource of specific type either from local resource folder or asset bundles
    /// </summary>
    /// <param name="path">resource path</param>
    /// <param name="t">resource type</param>
    /// <returns></returns>
    public UnityEngine.Object LoadResource(string path, Type t)
    {
      return this._LoadResource(path, t);
    }

    public UnityEngine.Object LoadResource(AssetBundle assetBundle, string path)
    {
      return this._LoadResource(path, assetBundle: assetBundle);
    }

    public UnityEngine.Object LoadResource(AssetBundle assetBundle, string path, AssetBundleType bundleType,
      bool forceHirez = false)
    {
      return this._LoadResource(path, assetBundle: assetBundle, bundleType: bundleType, forceHirez: forceHirez);
    }

    private UnityEngine.Object _LoadResource(string path, Type t = null,
      AssetBundle assetBundle = null,
      Action<object> loadAssetBundleCallback = null,
      AssetBundleType bundleType = AssetBundleType.None,
      bool forceHirez = false)
    {
      UnityEngine.Object resource;
      // resolve path with SD or HD prefix
      string fixedPath = FixPath(path, forceHirez, bundleType);

      if (!useLocalResources && assetBundle == null)
      {
        assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);

        if (assetBundle == null && KFFLODManager.IsLowEndDevice())
        {
          fixedPath = FixPath(path, true, AssetBundleType.None);
          assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
        }
      }

      if (assetBundle != null)
      {
        if (fixedPath != null)
        {
          fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);
        }

        resource = LoadAsset(assetBundle, fixedPath, t);

        if (resource == null && KFFLODManager.IsLowEndDevice())
        {
          resource = LoadAsset(assetBundle, path, t);
        }

        if (resource != null)
        {
          FixLoadedResource(resource);
          return resource;
        }
      }

      if (t != null)
      {
        resource = UnityEngine.Resources.Load(GetResourceName(path), t);
      }
      else
      {
        resource = UnityEngine.Resources.Load(GetResourceName(path));
      }

      if (resource != null)
      {
        FixLoadedResource(resource);
        return resource;
      }
      
      if (KFFLODManager.IsLowEndDevice())
      {
        if (t != null)
        {
          resource = UnityEngine.Resources.Load(path, t);
        }
        else
        {
          resource = UnityEngine.Resources.Load(path);
        }
      }
      
      if (resource != null)
      {
        FixLoadedResource(resource);
      }
      return resource;
    }

    public AsyncOperation LoadResourceAsync(string path, 
      AssetBundle assetBundle = null,
      System.Type t = null,
      AssetBundleType assetBundleType = AssetBundleType.None)
    {
      AsyncOperation request = null;

      var fixedPath = FixPath(path, false, assetBundleType);

      if (!useLocalResources && LoadSSFromODB())
      {
        if(assetBundle == null)
        {
          assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
        }
        
      }
      
      if (assetBundle != null)
      {
        if (fixedPath != null)
        {
          fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);
        }

        if (t != null)
        {
          request = assetBundle.LoadAssetAsync(fixedPath, t);
        }
        else
        {
          request = assetBundle.LoadAssetAsync(fixedPath);
        }

        if(request == null && KFFLODManager.IsLowEndDevice())
        {
          if (t != null)
          {
            request = assetBundle.LoadAssetAsync(path, t);
          }
          else
          {
            request = assetBundle.LoadAssetAsync(path);
          }
        }

        if (request != null)
        {
          return request;
        }
      } 

      request = UnityEngine.Resources.LoadAsync(GetResourceName(path));

      if (t != null)
      {
        request = UnityEngine.Resources.LoadAsync(GetResourceName(path), t);
      }
      else
      {
        request = UnityEngine.Resources.LoadAsync(GetResourceName(path));
      }

      if(request == null && KFFLODManager.IsLowEndDevice())
      {
        if (t != null)
        {
          request = UnityEngine.Resources.LoadAsync(path, t);
        }
        else
        {
          request = UnityEngine.Resources.LoadAsync(path);
        }
      }


      return request;
    }


    void ErrorRetryCallback()
    {
      retryDone = true;
      retryCancelled = false;
      if (showWaitIndicator)
      {
        showWaitIndicator = false;        
        Singleton<ICWaitIndicator>.Instance.Show();
      }
    }

        
    void ErrorCancelCallback()
    {
      retryDone = true;
      retryCancelled = true;
      if (showWaitIndicator)
      {
        showWaitIndicator = false;        
        Singleton<ICWaitIndicator>.Instance.Show();
      }
    }

    private class TrackedLoadResourceCoroutine {
      public string assetBundleName = string.Empty;
      public Coroutine coroutine;
      public bool doneWaiting = false;
      public float started = 0;
      public bool isODL = false;
      public float timeElapsed {
        get {
          return Time.realtimeSinceStartup - started;
        }
      }
    }
    
    public int StartLoadResourceCoroutine(string path,
      Type t,
      string assetBundleName,
      Action<object, object> loadResourceCallback,
      object loadResourceCallbackParam = null, 
      bool retryOnError = true,
      AssetBundleType assetBundleType = AssetBundleType.None,
      bool cacheAssetBundle = true,
      bool unloadAssetBundle = false,
      bool unloadAllLoadedObjects = false
      )
    {
     
      var coroutine = StartCoroutine(LoadResourceCoroutine(assetBundleType == AssetBundleType.OnDemandLoose, path, t, assetBundleName, loadResourceCallback, loadResourceCallbackParam, retryOnError, assetBundleType, cacheAssetBundle, unloadAssetBundle, unloadAllLoadedObjects));

      TrackedLoadResourceCoroutine tracker = null;
      if (TrackedLoadResourceCoroutines.TryGetValue(this.lastLoadId, out tracker))
      {
        if (tracker != null)
        {
          tracker.coroutine = coroutine;
        }
      }

      return this.lastLoadId;
    }

    public IEnumerator EnumerateLoadResourceCoroutine(int loadId) {
      
      TrackedLoadResourceCoroutine tracker = null;
      if (TrackedLoadResourceCoroutines.TryGetValue(loadId, out tracker)) {
        if (tracker != null && tracker.coroutine != null) {
          yield return tracker.coroutine;
        }
      }
    }
    public int currentlyLoadingCount {
      get {
        return TrackedLoadResourceCoroutines.Count(tracker => 
          tracker.Value != null && 
          tracker.Value.coroutine != null &&
          tracker.Value.doneWaiting);
      }
    }

    public List<string> currentlyLoadingBundleName {
      get {
        var currentBundleNames = new List<string>();

        foreach (var tracker in TrackedLoadResourceCoroutines) {
          if (tracker.Value != null && 
            tracker.Value.coroutine != null &&
            tracker.Value.doneWaiting) {
            currentBundleNames.Add(tracker.Value.assetBundleName);
          }
        }
        return currentBundleNames;
      }
    }
    public void ForceStopAllResourceCoroutine(bool _odlOnly = true)
    {
      // make a copy so its not being modified by the insiders
      var keysToRemove = TrackedLoadResourceCoroutines.Keys.ToList();
      for (var i = 0; i < keysToRemove.Count; i++) {
        var loadId = keysToRemove[i];
        StopLoadResourceCoroutine(loadId, _odlOnly);
      }
    }
    public void StopLoadResourceCoroutine(int loadId, bool _odlOnly = true) {

      TrackedLoadResourceCoroutine tracker = null;
      if (TrackedLoadResourceCoroutines.TryGetValue(loadId, out tracker)) {
        if (tracker != null) {

          bool stopCoroutine = true;

          if (_odlOnly && !tracker.isODL)
          {
            stopCoroutine = false;
          }

          if (stopCoroutine)
          {
            if (tracker.coroutine != null)
            {
              StopCoroutine(tracker.coroutine);
            }
          }
        }

        RemoveCoroutineFromTracker(loadId);
      }
    }

    public void RemoveCoroutineFromTracker(int _loadId)
    { 
      TrackedLoadResourceCoroutine tracker = null;
      if (TrackedLoadResourceCoroutines.TryGetValue(_loadId, out tracker))
      {
        if (tracker != null)
        {
          TrackedLoadResourceCoroutines.Remove(_loadId);
        }
      }
    }

    private IEnumerator AutoReleaseCoroutineCo(int _loadId)
    {
      TrackedLoadResourceCoroutine tracker = null;
      if (TrackedLoadResourceCoroutines.TryGetValue(_loadId, out tracker))
      {
        while(tracker.timeElapsed < 4)
        {
          yield return null;
        }

        StopLoadResourceCoroutine(_loadId, true);
      }
      yield return null;
    }

    private IEnumerator LoadResourceCoroutine(bool isODL, string path, Type t, string assetBundleName,
      Action<object, object> loadResourceCallback, object loadResourceCallbackParam,
      bool retryOnError, AssetBundleType assetBundleType = AssetBundleType.None,
      bool cacheAssetBundle = true,
      bool unloadAssetBundle = false,
      bool unloadAllLoadedObjects = false)
    {
      int thisLoadId = ++this.lastLoadId;

      var tracker = new TrackedLoadResourceCoroutine();
      tracker.assetBundleName = assetBundleName;
      tracker.isODL = isODL;
      tracker.started = Time.realtimeSinceStartup;

      try {
        var checkAssetBundleName = assetBundleName ?? string.Empty;
        TrackedLoadResourceCoroutines[thisLoadId] = tracker;

        while (LORNETIASingleton<LORNETIAMemoryManager>.Instance.busy || LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.isUnloading)
        {
          yield return null;
        }
        tracker.doneWaiting = true;

        AssetBundle assetBundle = null;
          
        
        var assetBundleDownloaded = false;

        var fixedPath = FixPath(path, false, assetBundleType);

        // only attempt to retrieve asset bundles from odb if we are forcing it through the game
        if ((!useLocalResources && (LoadSSFromODB() || isODL)) || assetBundleType == AssetBundleType.OnDemandBundle)
        {
          assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);

          if (assetBundle == null && !string.IsNullOrEmpty(assetBundleName))
          {
            yield return StartCoroutine(DownloadAssetBundle(isODL, 
              (AssetBundle oAssetBundle) => { 
                  assetBundle = oAssetBundle; 
                  assetBundleDownloaded = true;
              }, assetBundleName, 
              retryOnError,
              cacheAssetBundle: cacheAssetBundle,
              bundleType: assetBundleType));
          }
        }
        
        if (assetBundle != null)
        {
          AssetBundleRequest bundleRequest = null;

          if (fixedPath != null)
          {
            fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);
          }

          if (t != null)
          {
            bundleRequest = assetBundle.LoadAssetAsync(fixedPath, t);
          }
          else
          {
            bundleRequest = assetBundle.LoadAssetAsync(fixedPath);
          }

          if (bundleRequest == null && KFFLODManager.IsLowEndDevice())
          {
            if (t != null)
            {
              bundleRequest = assetBundle.LoadAssetAsync(path, t);
            }
            else
            {
              bundleRequest = assetBundle.LoadAssetAsync(path);
            }
          }

          if (bundleRequest != null)
          {
            yield return bundleRequest;

            var loadedAsset = assetBundle != null && bundleRequest != null ? bundleRequest.asset : null;
            if (loadedAsset != null)
            {
              FixLoadedResource(loadedAsset);
              if (loadResourceCallback != null)
              {
                loadResourceCallback(loadedAsset, loadResourceCallbackParam);
              }

              if (assetBundle != null)
              {
                if (assetBundleDownloaded)
                {
                  if (unloadAssetBundle)
                  {
                    LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(assetBundle,
                      unloadAllLoadedObjects);
                  }
                }
              }

              yield break;
            }
          }
        }

        if (assetBundle != null)
        {
          if (assetBundleDownloaded)
          {
            if (unloadAssetBundle)
            {
              LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(assetBundle, unloadAllLoadedObjects);
            }
          }
        }

        // go to default load path
        ResourceRequest resourceRequest = null;

        if (t != null)
        {
          resourceRequest = UnityEngine.Resources.LoadAsync(GetResourceName(path), t);
        }
        else
        {
          resourceRequest = UnityEngine.Resources.LoadAsync(GetResourceName(path));
        }

        if (resourceRequest == null && KFFLODManager.IsLowEndDevice())
        {
          if (t != null)
          {
            resourceRequest = UnityEngine.Resources.LoadAsync(path, t);
          }
          else
          {
            resourceRequest = UnityEngine.Resources.LoadAsync(path);
          }
        }

        if (resourceRequest != null)
        {
          yield return resourceRequest;

          var loadedAsset = resourceRequest != null ? resourceRequest.asset : null;

          if (loadedAsset != null)
          {
            FixLoadedResource(loadedAsset);
            if (loadResourceCallback != null)
            {
              loadResourceCallback(loadedAsset, loadResourceCallbackParam);
            }

            yield break;
          }
        }

        if (loadResourceCallback != null)
        {
          loadResourceCallback(null, loadResourceCallbackParam);
        }

      }
      finally {
        RemoveCoroutineFromTracker(thisLoadId);
      }
    }

    /// <summary>
    /// Loads a dependency-preserving asset bundle asynchronously and caches it in LORNETIAAssetBundleManager
    /// </summary>
    /// <returns>IEnumerator for coroutine</returns>
    /// <param name="assetBundleName">Asset bundle name.</param>
    /// <param name="retryOnError">If set to <c>true</c> retry on error.</param>
    /// <param name="cacheAssetBundle">If set to <c>true</c> cache asset bundle.</param>
    /// <param name="showProgressBar">If set to <c>true</c> show progress bar.</param>
    public IEnumerator LoadAssetBundleCoroutine(bool isODL, string assetBundleName, 
      Action<AssetBundle, object> loadAssetBundleCallback = null,
      object loadAssetBundleCallbackParam = null,
      bool cacheAssetBundle = true, bool showProgressBar = true,
      AssetBundleType bundleType = AssetBundleType.None,
			bool retryOnError = true)
    {
      AssetBundle assetBundle = null;

      if ((!useLocalResources && (LoadSSFromODB() || isODL)) || bundleType == AssetBundleType.OnDemandBundle)
      {
        assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(assetBundleName);

        if (assetBundle == null && !String.IsNullOrEmpty(assetBundleName))
        {
          yield return StartCoroutine(DownloadAssetBundle(isODL, 
            (AssetBundle oAssetBundle) => { assetBundle = oAssetBundle; },
            assetBundleName, 
            retryOnError,
            cacheAssetBundle: cacheAssetBundle,
            showProgressBar: showProgressBar,
            bundleType: bundleType));
        }

      }

      if (loadAssetBundleCallback != null)
      {
        loadAssetBundleCallback(assetBundle, loadAssetBundleCallbackParam);
      }
    }

    private IEnumerator DownloadAssetBundle(bool isODL, System.Action<AssetBundle> oOnDownloadComplete, string assetBundleName, 
      bool retryOnError,
      bool cacheAssetBundle = true,
      bool showProgressBar = true,
      AssetBundleType bundleType = AssetBundleType.None
      )
    {
        bool done = false;

       while (!done)
       {
            LORNETIAResourceManager.LoadAssetBundleCallbackParam param = new LoadAssetBundleCallbackParam();

            var bundleUrl = assetBundleBaseURL;

        if (bundleType == AssetBundleType.OnDemandBundle)
        {
          bundleUrl = ODBassetBundleBaseURL;
        }
        else if (isODL)
        {
          bundleUrl = ODLassetBundleBaseURL;
        }

            yield return StartCoroutine(LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.LoadAssetBundleCoroutine(isODL, 
                bundleUrl, assetBundleName, 
                LoadAssetBundleCallback, param, cacheAssetBundle: cacheAssetBundle, showProgressBar: showProgressBar, bundleType: bundleType));

            if ( retryOnError && !param.success)
            {

               if (!isRetryPopupShown)
               {

                 // need to hide it if we are retrying and showing the other popup
                 isRetryPopupShown = true;

                 retryDone = false;

                 showWaitIndicator = Singleton<ICWaitIndicator>.Instance != null ? Singleton<ICWaitIndicator>.Instance.Shown : false;
                 if (showWaitIndicator)
                 {
                   Singleton<ICWaitIndicator>.Instance.Hide();
                 }

                 ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"),
                   LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY") + "\n" + assetBundleName,
                   ErrorRetryCallback,
                   LORNETIALocalization.Get("!!BUTTON_RETRY"),
                   SimplePopupController.PopupPriority.Normal);
                 LORNETIADebug.LogCriticalError(LORNETIALocalization.Get("!!ERROR_LOADING_ASSET_TITLE") + " - " + LORNETIALocalization.Get("!!ERROR_LOADING_ASSET_BODY"));
               }

                while (!retryDone)
                {
                    yield return null;
                }

                isRetryPopupShown = false;

               if (retryCancelled)
               {
                  done = true;
               }
            }
            else
            {
                done = true;
                oOnDownloadComplete(param.assetBundle);
            }
       }
    }

    public bool LoadSSFromODB()
    {
      if (IsUsingAssetBundles())
      {
        return true;
      }
#if UNITY_ANDROID
      else if (ForceLoadODBSS)
      {
        return true;
      }
#endif
      return false;
    }

    private static void ApplyFastUIShaderForFPS(UnityEngine.Object resource)
    { 
      if (KFFLODManager.IsLowFPS())
      {
        var go = resource as GameObject;
        if (go != null)
        {
          ApplyFastUIShaderToChildren(go);
        }
      }
    }

    private static void FixAudioMixers(UnityEngine.Object[] resources) {

      if (resources == null) {
        return;
      }

      if (!LORNETIAResourceManager.Instance.IsUsingAssetBundles()) {
        return;
      }

      for (var i = 0; i < resources.Length; i++) {
        FixAudioMixers(resources[i]);
      }
    }

    public static void FixAudioMixers(UnityEngine.Object resource) {

      if (resource == null) {
        return;
      }

      if (!LORNETIAResourceManager.Instance.IsUsingAssetBundles()) {
        return;
      }

      var audioMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
      if (audioMixer == null) {
        return;
      }

      var root = resource as GameObject;

      if (root != null) {

        var components = root.GetComponentsInChildren(typeof(AudioSource), true);

        foreach (Component component in components) {

          var audioSource = component as AudioSource;

          if (audioSource != null && audioSource.outputAudioMixerGroup != null)
          {
            var allGroups = audioMixer.FindMatchingGroups(audioSource.outputAudioMixerGroup.name);

            if (allGroups != null && allGroups.Length > 0)
            {
              audioSource.outputAudioMixerGroup = allGroups[0];
            }
          }
        }

      }
    }

    static bool ApplyFastUIShaderToSingle(MaskableGraphic mg){
      try
      {
        if (mg == null)
        {
          return false;
        }

        var img = mg as Image;
        if (img != null)
        {
          if (img.sprite == null)
          {
            return false;
          }
        }

        // we dropped below fps
        // only apply fast shader on elements with default shaders
        if (mg.material != mDefaultUIMat && mg.material != mFastUIMat)
        {
          return false;
        }

        // reset material if not needed in low fps
        if (mg.material == mFastUIMat)
        {
          mg.material = mDefaultUIMat;
          
        }
        var mask = mg.gameObject.GetComponent<UnityEngine.UI.Mask>();

        if (mask != null)
        {
          return false;
        }

        var masks = mg.transform.GetComponentsInParent<UnityEngine.UI.Mask>(true);
        if (masks.Length > 0)
        {
          return false;
        }
      }
      catch (System.Exception) { }
      mg.material = mFastUIMat;

      return true;

    }

    private static void ApplyFastUIShaderToChildrenGame(GameObject parentObj = null)
    {
      if (!KFFLODManager.IsLowFPS())
      {
        return;
      }
      var uiFastShader = Shader.Find("LORNETIA/LORNETIA_UI_Fast-Default");

      if (uiFastShader != null)
      {
        // only need 1 mat
        if (mFastUIMat == null)
        {
          mFastUIMat = new Material(uiFastShader);
          mFastUIMat.name = "FastUI";
        }

        MaskableGraphic[] mgs = null;
        
        if(parentObj != null)
        {
          mgs = parentObj.GetComponentsInChildren<MaskableGraphic>(true);
        }

        if (mgs == null)
        {
          return;
        }

        var nChanged = 0;

        foreach (var mg in mgs)
        {
          if (mg.GetType() == typeof(TMPro.LORNETIATextMeshProUGUI)){
            continue;
          }
          if (mg.GetType() == typeof(TMPro.TextMeshProUGUI))
          {
            continue;
          }

          if (mg.GetType() == typeof(TMPro.TMP_SubMeshUI))
          {
            continue;
          }
          if (mDefaultUIMat == null && mg.material.name == "Default UI Material")
          {
            mDefaultUIMat = mg.material;
          }

          if (ApplyFastUIShaderToSingle(mg))
          {
            nChanged += 1;
          }
        }
      }
    }

    public static UnityEngine.Object GetAsset(AsyncOperation operation)
    {
      var resourceRequest = operation as ResourceRequest;
      if (resourceRequest != null) {


        var asset = resourceRequest.asset;
        FixLoadedResource(asset);
        return asset;
      }

      var bundleRequest = operation as AssetBundleRequest;
      if (bundleRequest != null) {
        var asset = bundleRequest.asset;
        FixLoadedResource(asset);
        return asset;
      }

      return null;
    }

    public static void FixLoadedResource(UnityEngine.Object resource)
    {
      //parse for bugs introduced with asset load here
      FixAudioMixers(resource);
      ApplyFastUIShaderForFPS(resource);
      ApplyLowVisibility(resource);
    }

    static void ApplyLowVisibility(UnityEngine.Object resource)
    {
      if (KFFLODManager.IsLowEndDevice())
      {
        var go = resource as GameObject;
        if (go != null)
        {
          var transforms = go.GetComponentsInChildren<Transform>();
          foreach (Transform child in transforms)
          {
            if (child.gameObject.tag == "DestroyInLow")
            {
              child.gameObject.SetActive(child.gameObject.tag != "DestroyInLow");
            }
          }


        }
      }
    }

    public static void DebugMobileShader(UnityEngine.Object resource)
    {
      var go = resource as GameObject;
      if(go !=  null)
      {
        var shader = UnityEngine.Shader.Find("LORNETIA/Mobile/Diffuse Color");
        var rnds = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach(var rnd in rnds)
        {
          rnd.sharedMaterial.shader = shader;
        }
      }
    }

    #region Popup

    private void ShowMessage(string titleText, string bodyText, SimplePopupController.PopupButtonCallback retryCallback, string retryButtonText,
     SimplePopupController.PopupPriority priority = SimplePopupController.PopupPriority.Normal, bool ignoreBackButton = false)
    {
      if (showingAndroidAlert)
      {
        StartCoroutine(WaitForAndroidAlertToClose(retryCallback));
      }
      else
      {
        ShowAndroidAlert(titleText, bodyText, retryCallback, retryButtonText);
      }

    }

    private List<SimplePopupController.PopupButtonCallback> alertRetryCallbackStack = new List<SimplePopupController.PopupButtonCallback>();

    private void AlertButtonClickedEvent(string button)
    {
      showingAndroidAlert = false;

      if (alertRetryCallbackStack.Count > 0)
      {
        var retryCallback = alertRetryCallbackStack[0];
        alertRetryCallbackStack.RemoveAt(0);

        if (retryCallback != null)
        {
          retryCallback();
        }
      }
    }

    IEnumerator WaitForAndroidAlertToClose(SimplePopupController.PopupButtonCallback retryCallback)
    {
      while(showingAndroidAlert)
      {
        yield return null;
      }

      if (retryCallback != null)
      {
        retryCallback();
      }
    }

    private void ShowAndroidAlert(string titleText, string bodyText, SimplePopupController.PopupButtonCallback retryCallback, string retryButtonText)
    {
      showingAndroidAlert = true;

      alertRetryCallbackStack.Insert(0, retryCallback);

      EtceteraAndroid.showAlert(titleText, bodyText, retryButtonText);
    }

    private void AlertCancelledEvent()
    {
      showingAndroidAlert = false;

      if (alertRetryCallbackStack.Count > 0)
      {
        var retryCallback = alertRetryCallbackStack[0];
        alertRetryCallbackStack.RemoveAt(0);

        if (retryCallback != null)
        {
          retryCallback();
        }
      }
    }

    #endregion
  }
}
