/*
 * Shows a loading overlay that persists across scene loads and is torn down when the FrontEnd or
 * Battle scene arrives. Start keeps a single surviving instance and shows the panel right away in
 * the StartUp scene. Showing picks a logo by system language, plays the show tweens one after
 * another and binds the canvas to a camera. Each later scene load either destroys the showing
 * panel or rebinds it to a camera looked up again.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LoadingAnimPanelController : Singleton<LoadingAnimPanelController>
{
    public GameObject GameLogo_EN;
    public GameObject GameLogo_KO;
    public GameObject GameLogo_JA;
    public UITweenController[] ShowTweens;
    public UITweenController HideTween;

    int tweenIndex;

    Canvas canvas;
    Camera targetCam;

    bool isShowing = false;

    protected override void Awake()
    {

        SceneManager.sceneLoaded += LevelLoadedCallback;

        base.Awake();
    }

    void Start()
    {       
        canvas = GetComponent<Canvas>();
        // The result includes this instance, so a length above one means another panel already
        // exists and this copy removes itself.
        Object[] objs = FindObjectsOfType(typeof(LoadingAnimPanelController));
        if (objs.Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);

            string currLevel = SceneManager.GetActiveScene().name;
            string startUpScene = SceneFlowManager.Instance.GetNameFromScene(SceneFlowManager.Scene.StartUp);
            
            if (currLevel.ToLower() == startUpScene.ToLower())
            {
                ShowAnimPanel();
            }
        }
    }

    void LevelLoadedCallback(Scene scenename, LoadSceneMode SceneMode)
    {

        // A panel that was never shown is not destroyed here, because DestroyAnimPanel checks
        // isShowing.
        if (scenename.name == SceneFlowManager.Instance.GetNameFromScene(SceneFlowManager.Scene.FrontEnd) ||
           scenename.name == SceneFlowManager.Instance.GetNameFromScene(SceneFlowManager.Scene.Battle))
        {
            DestroyAnimPanel();
        }
        else
        {
            RemapIconToCam();
        }
    }

    void OnDestroy()
    {
        // The sceneLoaded event is static, so the handler must be removed or it would still fire
        // for this destroyed object.
        SceneManager.sceneLoaded -= LevelLoadedCallback;
    }

    public void RemapIconToCam()
    {
        canvas = GetComponent<Canvas>();
        int Layer = LayerMask.NameToLayer("UI Particle");
        Camera EffectUICam = LORNETIAUtils.FindCameraForLayer(Layer);

        if (EffectUICam != null)
        {
            targetCam = EffectUICam;
        }

        // The UI-layer lookup runs only while no camera has been stored yet; after that, a failed
        // "UI Particle" lookup keeps the earlier camera.
        if( targetCam == null)
        {
            Layer = LayerMask.NameToLayer("UI");
            EffectUICam = LORNETIAUtils.FindCameraForLayer(Layer);
        }

        if (EffectUICam != null)
        {
            targetCam = EffectUICam;
        }


        canvas.worldCamera = targetCam;

        // The layer set here is whichever layer was looked up last.
        gameObject.ChangeLayer(Layer);
    }

    public bool SHOWING { get { return isShowing; } }

    public void ShowAnimPanel()
    {
        if (!isShowing)
        {
            SetLocalizedLogo();

            PlayShowTweens();

            RemapIconToCam();

            isShowing = true;
        }
    }


    public void DestroyAnimPanel()
    {
        if (isShowing)
        {
            Destroy(gameObject);
        }
    }

    void SetShowing()
    {
        isShowing = false;
    }

    void SetLocalizedLogo()
    {
        GameLogo_KO.SetActive(Application.systemLanguage == SystemLanguage.Korean);
        GameLogo_JA.SetActive(Application.systemLanguage == SystemLanguage.Japanese);
        GameLogo_EN.SetActive(!GameLogo_KO.activeSelf && !GameLogo_JA.activeSelf);        
    }

    void PlayShowTweens()
    {
        // Each tween's completion callback re-enters this method, so with three tweens they play
        // as 0, 1, 2 and stop at index 3; tweenIndex is never reset.
        if (tweenIndex < ShowTweens.Length)
        {
            ShowTweens[tweenIndex].PlayWithCallback(PlayShowTweens, true);
            tweenIndex++;
        }
    }
}
