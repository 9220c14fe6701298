/*
 * Shows a busy indicator by fading a CanvasGroup in or out, and keeps its canvas bound to a camera
 * across scene loads. Awake hooks the scene-loaded event so that each new scene reruns the camera
 * search, and OnDestroy unhooks it. Start keeps the object alive between scenes, hides the group
 * at zero alpha, then fades it in. Each fade request stops the previous coroutine through the
 * shared handle before starting its own.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BusyIcon3DController : Singleton<BusyIcon3DController>
{
    public GameObject busyIconRoot;
    public GameObject spinningRoot;
    public CanvasGroup alphaRoot;

    Coroutine fadingCo;

    Canvas canvas;

    Camera targetCam;

    protected override void Awake()
    {
        SceneManager.sceneLoaded += RemapIconToCam;
        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        alphaRoot.gameObject.SetActive(false);
        alphaRoot.alpha = 0;

        EnableBusyIcon(true);
    }

    protected override void OnDestroy()
    {
        SceneManager.sceneLoaded -= RemapIconToCam;
        base.OnDestroy();
    }

    public void EnableBusyIcon(bool e)
    {
        StartFade(e ? 1f : 0f);
    }

    void StartFade(float targetAlpha)
    {
        // Stopping first keeps two coroutines from pushing alpha in opposite directions.
        StopFade();
        fadingCo = StartCoroutine(FadingSequence(targetAlpha));
    }

    void StopFade()
    {
        if (fadingCo != null)
            StopCoroutine(fadingCo);
        fadingCo = null;
    }

    System.Collections.IEnumerator FadingSequence(float targetAlpha)
    {
        alphaRoot.gameObject.SetActive(true);
        if (alphaRoot.alpha != targetAlpha)
        {
            // Alpha moves 0.2 per frame, so a fade from 0 to 1 takes about five frames.
            while (alphaRoot.alpha != targetAlpha)
            {
                float direction = targetAlpha > alphaRoot.alpha ? 1f : -1f;
                alphaRoot.alpha += (0.2f * direction);
                yield return 0;
            }
        }

        // The group is deactivated only after fading out; after fading in it stays active.
        if (alphaRoot.alpha == 0)
            alphaRoot.gameObject.SetActive(false);

        StopFade();
        yield break;
    }

    #region Cam Mapping

    public void RemapIconToCam(Scene scenename, LoadSceneMode SceneMode)
    {
        RemapPanelToCam();
    }

    public void RemapPanelToCam()
    {
        Canvas myCanvas = GetComponent<Canvas>();
        const string ServerLoadingLayer = "UI ServerLoadingCam";
        // Tries three layers in order. targetCam persists between calls, so once it is set, a
        // failed first lookup keeps the earlier camera and skips the fallbacks.
        int layer = LayerMask.NameToLayer(ServerLoadingLayer);
        Camera cam = LORNETIAUtils.FindCameraForLayer(layer);

        if (cam != null)
        {
            targetCam = cam;
        }

        if (targetCam == null)
        {
            const string ParticleLayer = "UI Particle";
            layer = LayerMask.NameToLayer(ParticleLayer);
            cam = LORNETIAUtils.FindCameraForLayer(layer);
            if (cam != null)
            {
                targetCam = cam;
            }
        }

        if (targetCam == null)
        {
            const string UILayer = "UI";
            layer = LayerMask.NameToLayer(UILayer);
            cam = LORNETIAUtils.FindCameraForLayer(layer);
            if (cam != null)
            {
                targetCam = cam;
            }
        }
        myCanvas.worldCamera = targetCam;
        // layer holds the last name looked up before targetCam was non-null, or the UI layer if no
        // camera was found at all.
        gameObject.ChangeLayer(layer);
    }

    public static Camera FindCameraForLayer(int layer)
    {
        Object[] cams = FindObjectsOfType(typeof(Camera));
        return FindCameraForLayer(layer, cams);
    }
    public static Camera FindCameraForLayer(int layer, Object[] cameras)
    {
        if (cameras != null)
        {
            // A camera matches when its culling mask includes the layer bit; for layer 5 the mask
            // is 32. The first match in array order is returned.
            int layerMask = 1 << layer;
            for (int i = 0; i < cameras.Length; i++)
            {
                Camera cam = cameras[i] as Camera;
                if (cam != null && (cam.cullingMask & layerMask) == layerMask)
                    return cam;
            }
        }
        return null;
    }

    #endregion
}
