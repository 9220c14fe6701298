/*
 * Drives the cutscene that plays when a poster recruits a wrestler. Populate stores the poster and
 * wrestler, prepares the intro controller and starts lowering the music. FinishPopulate spawns the
 * poster tile and a hidden shatter object and requests the poster texture. The texture callback
 * applies it and then, once the black fade hides, runs RecruitSequence: recruit music, stamp,
 * shatter, wrestler reveal, recruit UI and input unlock. OnClickScreenToDismiss fades out the
 * recruit music and restores the music volume, then under a black fade turns off the lights and
 * tears the scene down. The intended call order is Populate, FinishPopulate, then dismissal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;

public class WrestlerRecruitSequenceController : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Set to true in FinishPopulate and back to false in HideRecruitCam.
    /// </summary>
    public bool SequenceActive { get; private set; }

    public GameObject PosterTilePrefab;
    public GameObject PosterSpawnPoint;
    public GameObject ShatterPrefab;

    public AudioClip StampSound;

    public AudioClip RecruitStartSound;
    public AudioClip RecruitCrowedSound;
    public AudioClip RecruitPosterZoomsound;

    public Light LightBack;
    public Light LightFront;
    public GameObject LightGroup;

    private GameObject mPosterTileObj;
    private GameObject mShatterObj;
    private PosterData mPoster;
    private WrestlerData mWrestlerToRecruit;
    private WrestlerIntroController IntroController;
    private AudioSource audioSource;
    private AudioClip mBGMClip;

    #endregion

    #region Events
    public event System.Action OnClickScreenToDismissEvent;
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        // Swaps the serialized prefab reference for the one FixPrefab returns, before
        // FinishPopulate instantiates it.
        ShatterPrefab = LORNETIAPrefabManager.Instance.FixPrefab(ShatterPrefab, false) as GameObject;
    }
    #endregion

    #region Public Methods

    public void Populate(PosterData _poster)
    {
        mPoster = _poster;
        mWrestlerToRecruit = _poster.WrestlerToRecruit;
        // The intro controller is looked up among the children of the scene loader's controller,
        // so that controller must already exist.
        IntroController = WrestlerRecruitSceneLoader.Instance.GetController().gameObject.GetComponentInChildren<WrestlerIntroController>();
        IntroController.InitForRecruit(mWrestlerToRecruit);

        // Also records the original music volume, which RestoreMusicVolume fades back to on
        // dismissal.
        StartCoroutine(LowerMusicVolume(2f));
    }

    public void FinishPopulate()
    {
        SequenceActive = true;
        IntroController.RecruitWrestlerUnit.Cam.enabled = true;

        // In Unity a destroyed object compares equal to null, so a tile destroyed by an earlier
        // sequence is created again here.
        if (mPosterTileObj == null)
        {
            mPosterTileObj = PosterSpawnPoint.InstantiateAsChild(PosterTilePrefab);
        }

        PosterTileScript tileScript = mPosterTileObj.GetComponent<PosterTileScript>();
        tileScript.Populate(mPoster, 1);
        mPosterTileObj.ChangeLayer(PosterSpawnPoint.layer);
        mPosterTileObj.SetActive(true);

		if(mShatterObj == null)
		{
			mShatterObj = PosterSpawnPoint.InstantiateAsChild(ShatterPrefab);
		}

		mShatterObj.ChangeLayer(PosterSpawnPoint.layer);
		// Kept hidden until PlayPosterShatter activates it.
		mShatterObj.SetActive(false);

        // The sequence continues in LoadTextureCallback once the texture arrives.
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mPoster.PosterTexture, null, null, LoadTextureCallback, false, true, null, 0.5f);

    }

    private void LoadTextureCallback(string str, Texture loadedTexture, object obj)
    {
        // The true argument includes renderers on inactive objects, which is needed because the
        // shatter object is still inactive here.
        Renderer[] renderers = mShatterObj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            // In Unity, reading material gives each renderer its own material instance, so the
            // poster texture is set on every shard.
            r.material.SetTexture("_MainTex", loadedTexture);
        }
        mShatterObj.AddComponent<AutoReleaseMaterial>();
        // Once the fade has hidden, TriggerRecruitCo hides the current UI screen and starts
        // RecruitSequence.
        ScreenFadeController.Instance.HideBlackFade(TriggerRecruitCo, false);

    }

    private void TriggerRecruitCo()
    {
        UIManager.Instance.DisplayCurrentScreen(false);
        StartCoroutine("RecruitSequence");
    }

    private void LoadRecruitMusicClipCallback(object loadedResource, object _params)
    {
        // _params is the AudioSource that RecruitSequence passes in. The clip is kept in mBGMClip
        // so dismissal can refer to it.
        AudioSource _as = _params as AudioSource;
        AudioClip theResource = loadedResource as AudioClip;
        if (theResource != null)
        {
            mBGMClip = theResource;
            _as.clip = mBGMClip;
            _as.Play();
        }
    }


    IEnumerator RecruitSequence()
    {

        audioSource = GetComponent<AudioSource>();
        // A clip already on the source is replayed directly. Otherwise the clip is loaded and
        // plays from the callback.
        if (audioSource.clip == null)
        {
            LORNETIAMusicController.Instance.LoadRecruitMusicClip(0, LoadRecruitMusicClipCallback, audioSource);
        }
        else
        {
            audioSource.Play();
        }
       
        // Timing: after 0.9 s the stamp shows, after 0.8 s more the shatter starts, after 0.3 s
        // the zoom sound and fade begin, and after 0.5 s the wrestler is revealed. That is 2.5 s
        // in total, followed by 1.2 s to the UI and 1.0 s to the unlock.
        yield return new WaitForSeconds(0.9f);

        PosterTileScript tileScript = mPosterTileObj.GetComponent<PosterTileScript>();
        tileScript.ShowShatterOverlay();
        LORNETIASoundPlayer.Instance.PlayOneShot(StampSound);

        yield return new WaitForSeconds(0.8f);
        Destroy(mPosterTileObj);

        // Runs alongside this coroutine and is not waited on.
        StartCoroutine(PlayPosterShatter());

        yield return new WaitForSeconds(0.3f);
        LORNETIASoundPlayer.Instance.PlayOneShot(RecruitPosterZoomsound);
        ScreenFadeController.Instance.ShowBlackFade(null, true);

        yield return new WaitForSeconds(0.5f);
        Destroy(mPosterTileObj);
        ScreenFadeController.Instance.HideBlackFade(null, true);

        if (LightFront != null)
        {
            LightFront.enabled = true;
        }
        if (LightGroup != null)
        {
            LightGroup.SetActive(true);
        }

        // The cameras and background switch on while the screen fades back in.
        IntroController.EnableIntroCameras(true);
        IntroController.ShowBackgroundObjects(true);

        if (mWrestlerToRecruit != null)
        {
            IntroController.PlayWrestlerAnims(mWrestlerToRecruit.IntroP1Trigger, IntroController.RecruitWrestlerUnit);

        }

        yield return new WaitForSeconds(1.2f);

        WrestlerRecruitSceneLoader.Instance.GetController_UI().Populate(mPoster);
        

        yield return new WaitForSeconds(1.0f);
        InputLock.Unlock();
    }

    IEnumerator PlayPosterShatter()
    {
        // The object is activated and one frame passes before its audio source and animation are
        // used.
        mShatterObj.SetActive(true);

        yield return null;
            
        AudioSource audioSource = mShatterObj.GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.Play();
        }

        LORNETIASoundPlayer.Instance.PlayOneShot(StampSound);
        iTween.ShakePosition(mShatterObj, Vector3.one * 0.05f, 0.1f);

        Animation anim =  mShatterObj.GetComponentInChildren<Animation>();

        anim.Play();

        // The shatter object is destroyed only after its animation stops playing.
        while (anim.isPlaying)
        {
            yield return null;
        }

        Destroy(mShatterObj);

    }

    public void ResetRecruitScene()
    {
        IntroController.EnableIntroCameras(false);
        IntroController.ResetWrestlerUnits();
        // The gacha scene camera is refreshed only in Gacha mode, before the recruit controllers
        // are destroyed and unused assets are unloaded.
        if(GachaSequenceController.Instance.GachaMode == GachaModeEnum.Gacha)
        {
            GachaSequenceController.Instance.UpdateGachaSceneCam();
        }
        WrestlerRecruitSceneLoader.Instance.DestroyController();
        WrestlerRecruitSceneLoader.Instance.DestroyController_UI();
        LORNETIAMemoryManager.Instance.UnloadUnusedAssetsAsync();
    }

    public void OnClickScreenToDismiss()
    {
        UIManager.Instance.DisplayCurrentScreen(true);
        // Uses the audioSource that RecruitSequence set. The volume drops by fadespeed per second,
        // so from full volume at 1.0 it takes about one second.
        StartCoroutine(FadeOutRecruitBGM(mBGMClip, 1.0f));

        StartCoroutine(RestoreMusicVolume(1.0f));
        // HideRecruitCam runs once the black fade is fully shown, so the teardown happens off
        // screen.
        ScreenFadeController.Instance.ShowBlackFade(HideRecruitCam, true);
        if (OnClickScreenToDismissEvent != null)
        {
            OnClickScreenToDismissEvent();
        }
    }

    public IEnumerator FadeOutRecruitBGM(AudioClip clip, float fadespeed)
    {
        while (audioSource.volume > 0)
        {
            audioSource.volume -= Time.deltaTime * fadespeed;
            yield return null;
        }
        audioSource.Stop();
    }

    private void HideRecruitCam()
    {
        if (LightFront != null)
        {
            LightFront.enabled = false;
        }
        if (LightGroup != null)
        {
            LightGroup.SetActive(false);
        }

        // The poster management screen is closed only when the front end is active.
        if (SceneFlowManager.Instance.InFrontEnd())
        {
            PosterManagementController posterScreen = UIManager.Instance.TryGetScreen<PosterManagementController>();
            if (posterScreen)
            {
                posterScreen.CloseScreen();
            }
        }

        // Input unlocks and the gacha flow resumes only after the fade hides, while
        // ResetRecruitScene runs right away.
        ScreenFadeController.Instance.HideBlackFade(EnableInputDelay, true);

        SequenceActive = false;
        ResetRecruitScene();
    }

    private void EnableInputDelay()
    {
        InputLock.Unlock();
        GachaSequenceController.Instance.PauseFlow = false;
    }


    private float  mOriginalVolume;
    /// <summary>
    /// The level that LowerMusicVolume brings the music down to.
    /// </summary>
    public float   TargetVolume;
    private AudioSource mMusicAudioSource; 
     

    public IEnumerator LowerMusicVolume(float fadespeed = 2.0f)
    {
        mMusicAudioSource = LORNETIAMusicController.Instance.GetMusicSource();
        mOriginalVolume = mMusicAudioSource.volume;
        while (mMusicAudioSource.volume > TargetVolume)
        {
            // Here fadespeed divides: with 2.0 the volume falls 0.5 per second, so going from 1.0
            // to a TargetVolume of 0.2 takes about 1.6 s.
            mMusicAudioSource.volume -= Time.deltaTime/ fadespeed;
            yield return null;
        }
    }

    public IEnumerator RestoreMusicVolume(float fadespeed = 1.0f)
    {
        // If LowerMusicVolume never ran, the source is null and nothing is restored.
        if(mMusicAudioSource!= null)
        while (mMusicAudioSource.volume < mOriginalVolume) 
        {
            mMusicAudioSource.volume += Time.deltaTime / fadespeed;
            yield return null;
        }
    }

	#endregion
}
