/*
 * Singleton background canvas for asset bundle downloading. It survives scene loads, keeps a
 * single copy, loads its background texture by resource name, and reports readiness one frame
 * after Start. On each scene load it deletes a configured camera once and rebinds the canvas to
 * the camera that renders its layer. The handler is registered in Awake and removed in OnDestroy.
 */
using System.Collections;
using MisaFen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WPAssetBundleDownloaderBackground : Singleton<WPAssetBundleDownloaderBackground>
{
    // ========================================================== PUBLIC

    public RawImage background;
    public string backgroundTextureResourceName;
    public Camera cameraToDelete;
    public UITweenController fadeInTween;

    // ========================================================== CONSTRUCTORS

    protected override void Awake()
    {
        SceneManager.sceneLoaded += OnLevelLoaded;

        base.Awake();
    }

    void Start()
    {
        canvas = gameObject.GetComponent(typeof(Canvas)) as Canvas;

        WPAssetBundleDownloaderBackground monitor = WPAssetBundleDownloaderBackground.Instance;

        Object[] monitors = FindObjectsOfType(typeof(WPAssetBundleDownloaderBackground));
        // If another instance exists, this copy destroys itself instead of loading the texture and
        // persisting.
        if (monitors.Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            if (background != null)
            {
                background.texture = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(backgroundTextureResourceName) as Texture;
            }
            DontDestroyOnLoad(gameObject);
        }
        StartCoroutine(FadeIn());

    }

    IEnumerator FadeIn()
    {
        // let a frame and background stretching run
        yield return null;

        if (fadeInTween != null)
        {
        }

        // Set only after one frame has passed, so IsReadyToDownload returns false during the first
        // frame.
        ready = true;
    }

    void OnLevelLoaded(Scene scenename, LoadSceneMode SceneMode)
    {
        if (cameraToDelete != null)
        {
            Destroy(cameraToDelete.gameObject);
            // Cleared so that later scene loads do not try to destroy it again.
            cameraToDelete = null;
        }

        if (canvas != null)
        {
            canvas.worldCamera = LORNETIAUtils.FindCameraForLayer(gameObject.layer);
        }
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnLevelLoaded;
    }

    public bool IsReadyToDownload()
    {
        return ready;
    }

    Canvas canvas;
    bool ready;
}
