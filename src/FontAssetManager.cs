/*
 * When the current language needs a font bundle, Start runs a coroutine on LORNETIAResourceManager
 * that finds or loads the FONT_ASSET bundle for that language and keeps it in a field. The
 * coroutine then calls Language.LoadFontAsset through the callback and unloads the bundle
 * afterwards. If the asset bundle manager already holds the bundle, it is reused. Otherwise a
 * concurrent caller waits on loadingSS until the running load finishes. The callback gets the
 * cached bundle, which can be null.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FontAssetManager : Singleton<FontAssetManager>
{
    public List<TMP_FontAsset> FallbackFonts;
	

    public void Start()
    {
        if (Language.DoesNeedFontAssetODB())
        {
            LoadFontAssetBundleAsync(LoadFontAssetCallback);
        }
    }

    public void AssignFallbackFonts(TMP_FontAsset _baseFont)
    {
        _baseFont.fallbackFontAssets = FallbackFonts;
    }

	public Coroutine LoadFontAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null)
    {
		// The coroutine is started on LORNETIAResourceManager's instance, not on this component.
		return LORNETIAResourceManager.Instance.StartCoroutine(LoadFontAssetBundleCoroutine(callback, param));
	}

    /// <summary>
    /// Lets the coroutine read the bundle after the nested load has finished.
    /// </summary>
    void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam cParam = param as LoadAssetBundleCallbackParam;

		if(cParam != null) {
			cParam.assetBundle = assetBundle;
		}
    }

    class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    private AssetBundle cached;
	private bool loadingSS = false;

	IEnumerator LoadFontAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object param = null, string visualId = "")
    {
        string assetBundleName = string.Empty;
		if(cached == null) {
			assetBundleName = WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.FONT_ASSET, Language.CurrentLanguage().ToString());

			AssetBundle ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(assetBundleName);
			if (ab != null) {
				cached = ab;
			}
			else {
				// Keeps to one bundle load at a time; later callers yield each frame until the
				// flag clears.
				while (loadingSS) {
					yield return null;
				}
				loadingSS = true;

				LoadAssetBundleCallbackParam callbackParam = new LoadAssetBundleCallbackParam ();

				bool useODB = LORNETIAResourceManager.Instance.LoadSSFromODB();
				AssetBundleType bundleType = useODB ? AssetBundleType.WOO_STATIC_BUNDLE : AssetBundleType.WOO;

				yield return LORNETIAResourceManager.Instance.StartCoroutine(LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(false, assetBundleName, LoadAssetBundleCallback, callbackParam, true, false, bundleType, false));
				// Stays null if the load callback never set the bundle.
				cached = callbackParam.assetBundle;

				loadingSS = false;
			}
		}
		if(callback != null) {
			callback(cached, param);
		}
	}
	
	public void UnloadFontAssetBundle()
	{
        // Unity's object bool check also treats a destroyed bundle as absent.
        if(cached)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(cached, false);
            cached = null;
        }
	}

    public void LoadFontAssetCallback(AssetBundle _ab, object _object)
    {
		Language.LoadFontAsset(Language.CurrentLanguage());
		// The bundle is unloaded only after the font asset has been loaded from it.
		if(_ab != null)
		{
			UnloadFontAssetBundle();
		}
    }
}
