using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MisaFen;
using UnityEngine.UI;

#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif
using TMPro;

/// <summary>
/// This is the controller that controls the Tutorial Panel. 
/// The Tutorial Panel is used by all tutorial states that appear on screen.
/// </summary>
public class TutorialPanel : MonoBehaviour
{
    private static string FRONT_CAM_UI = "FrontEnd UI Tutorial Camera";
    private static string FRONT_CAM_3D = "MapCylinderCamera";
    private static string FRONT_CAM_GACHA = "FrontEnd GachaCam";

    private static string BATTLE_CAM_UI = "UI TutorialCamera";
    private static string BATTLE_CAM_3D = "Fight_Camera";

    public float PopupArrowSpacing;
    public float PopupSpacingCornerFactor;
    public Vector2 CharacterTextureOffset;

    [SerializeField]
    private UITweenController[] ShowPopupTweens;
    [SerializeField]
    private UITweenController[] HidePopupTweens;
    [SerializeField]
    private Transform[] PopupObjects;
    [SerializeField]
    private LORNETIATextMeshProUGUI[] PopupTexts;
    [SerializeField]
    private LORNETIATextMeshProUGUI[] PopupTextHeaders;
    [SerializeField]
    private GameObject DialogContinueButtonRoot;
    [SerializeField]
    private UITweenController ShowTapToContinueTween;
    [SerializeField]
    private Image[] PopupBackgrounds;

    [SerializeField]
    private RawImage[] CharacterTextures;
    [SerializeField]
    private Image[] CharacterSpritesForLowEnd;
    [SerializeField]
    private RuntimeAnimatorController TutorialAnimatorController;

    private enum HandAnimationType
    {
        Classic = 0,
        TapEnhancedBottomToTop,
        TapEnhancedTopToBottom,
    }

    public GameObject[] mHandPointers;

    public UITweenController[] mHandPointerTweens;
	
	public GameObject FXIconFingerGlowObject;
	public Animator FXIconFingerGlow;
	public float FXIconFingerGlowInitialWait = 0.5f;

    public enum PopupType
    {
        Reguler_Left = 0,
        Reguler_Right = 1,
        Big_Left = 2,
        Big_Right = 3,
    }
    private PopupType mPopupType = PopupType.Reguler_Left;

    private Transform mCurrentPopupObject;
    private LORNETIATextMeshProUGUI mCurrentPopupText;
    private LORNETIATextMeshProUGUI mCurrentPopupTextHeader;
    private Image mCurrentPopupBackground;
    private RawImage mCurrentCharacterTexture;

    public UITweenController ShowArrowTween;
    public UITweenController HideArrowTween;
    public Transform PointerObject;
    public GameObject FullScreenCollider;

    public GameObject arrowPrefab;

    private List<GameObject> arrows = new List<GameObject>();

    private int mLayerCylinderMap;
    private int mLayerWrestlerInBattle;
    private int mLayerGacha;

    public delegate void RestrictedColliderClickDelegate();

    public UnityEngine.Camera mUICam
    {
        get
        {
            string camName = string.Empty;
            if (SceneFlowManager.Instance.InBattleScene())
            {
                camName = BATTLE_CAM_UI;
            }
            else if (SceneFlowManager.Instance.InFrontEnd())
            {
                camName = FRONT_CAM_UI;
            }
			UnityEngine.Camera[] cameraArray = (UnityEngine.Camera[])UnityEngine.Camera.FindObjectsOfType(typeof(UnityEngine.Camera));
			UnityEngine.Camera _cam = Array.Find<UnityEngine.Camera>(cameraArray, match => match.name == camName);
            if (_cam != null)
            {
                return _cam;
            }
            return null;
        }
    }

    private UnityEngine.Camera m3DCam
    {
        get
        {
            string camName = string.Empty;
            if (SceneFlowManager.Instance.InBattleScene())
            {
                camName = BATTLE_CAM_3D;
            }
            else if (SceneFlowManager.Instance.InFrontEnd())
            {
                camName = FRONT_CAM_3D;
            }
			UnityEngine.Camera[] cameraArray = (UnityEngine.Camera[])UnityEngine.Camera.FindObjectsOfType(typeof(UnityEngine.Camera));
			UnityEngine.Camera _cam = Array.Find<UnityEngine.Camera>(cameraArray, match => match.name == camName);
            if (_cam != null)
            {
                return _cam;
            }
            return null;
        }
    }

    private UnityEngine.Camera mGachaCam
    {
        get
        {
            string camName = string.Empty;
            if (SceneFlowManager.Instance.InBattleScene())
            {
                return null;
            }
            else if (SceneFlowManager.Instance.InFrontEnd())
            {
                camName = FRONT_CAM_GACHA;
            }
			UnityEngine.Camera[] cameraArray = (UnityEngine.Camera[])UnityEngine.Camera.FindObjectsOfType(typeof(UnityEngine.Camera));
			UnityEngine.Camera _cam = Array.Find<UnityEngine.Camera>(cameraArray, match => match.name == camName);
            if (_cam != null)
            {
                return _cam;
            }
            return null;
        }
    }

	[SerializeField]
	public bool IsReady { get; private set; }

	public void ResetTapObjectOffset()
	{
		mTapObjectOffset = Vector3.zero;
	}
	

	private TutorialState mDisplayedState
	{
		get { return TutorialController.mDisplayedState; }
	}

    private Vector3 mTapObjectOffset = Vector3.zero;
    public Vector3 mObjectOffsetPosition = Vector3.zero;

	public Canvas TUTORIAL_CANVAS { get { return mCanvas; } }

    private TutorialChevron chev;
	
	private string loadedPortraitFilename = string.Empty;
	private Sprite loadedPortraitSprite;
	private bool deactivateFullScreenCollider;

    private void Awake()
    {
		IsReady = false;
        chev = GetComponentInChildren(typeof(TutorialChevron)) as TutorialChevron;
	}
	
	public void OnClickFullScreenCollider()
	{
		OnEventEntered(FullScreenCollider);	
	}
	
	public void OnEventEntered(GameObject go)
	{
        if (TutorialController.ColliderRestrictionList.Count > 0 && !TutorialController.ColliderRestrictionList.Contains(go))
        {
            return;
        }

        if (TutorialController.ColliderRestrictionList.Contains(go))
        {
            if (restrictedColliderClickDelegate != null)
            {
                restrictedColliderClickDelegate();
            }
        }
	}
	
    public static RestrictedColliderClickDelegate restrictedColliderClickDelegate;

    private void Start()
    {
        restrictedColliderClickDelegate = OnClickAllowedButton;

        mLayerWrestlerInBattle = LayerMask.NameToLayer("Default");
        mLayerGacha = LayerMask.NameToLayer("GachaCam");
        mLayerCylinderMap = LayerMask.NameToLayer("FrontEndCylinderMap");
        
        if (chev != null)
        {
            chev.SetVisible(false);
        }

        mPopupType = PopupType.Reguler_Left;
        SetPopupComponents();		
		
		IsReady = true;
	}
	

    private void SetPopupComponents()
    {
        mCurrentPopupObject = PopupObjects[(int)mPopupType];
        mCurrentPopupText = PopupTexts[(int)mPopupType];
        mCurrentPopupTextHeader = PopupTextHeaders[(int)mPopupType];
        mCurrentPopupBackground = PopupBackgrounds[(int)mPopupType];
        mCurrentCharacterTexture = CharacterTextures[(int)mPopupType];
    }

    private void OnClickAllowedButton()
    {
        TutorialController.Instance.AdvanceTutorialState();
    }

    public void ProcessTutorial2dPortrait(TutorialState state)
    {
		WrestlerData wData = null;
		for (int index = 0; index < DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDataCount(); index++)
		{
			if (DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(index).GroupID == state.ActorGroupID)
			{
				wData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(index);
				break;
			}
		}
        if (wData != null)
		{
			ProcessTutorial2dPortrait(state, wData);
		}
    }
    
	public void ProcessTutorial2dPortrait(TutorialState state, WrestlerData data)
    {
		if (CharacterSpritesForLowEnd.Length == 0)
		{
			return;
		}
		for (int i = 0; i < CharacterSpritesForLowEnd.Length; i++)
		{
			CharacterSpritesForLowEnd[i].gameObject.SetActive(true);
		}
		if (CharacterSpritesForLowEnd[(int)mPopupType] != null)
		{
			string resourceName = null;
			if (data != null)
			{
				resourceName = data.PortraitTextureBig;
			}
			else if (!string.IsNullOrEmpty(state.CharacterTexture))
			{
				resourceName = state.CharacterTexture;
			}
			if (resourceName != loadedPortraitFilename)
			{
				if (loadedPortraitSprite != null)
				{
					Destroy(loadedPortraitSprite);
					loadedPortraitFilename = null;
				}
				CharacterSpritesForLowEnd[(int)mPopupType].sprite = null;
				if (!string.IsNullOrEmpty(resourceName))
				{
					List<object> loadTextureCallbackParams = new List<object> ();
					loadTextureCallbackParams.Add(resourceName);
					loadTextureCallbackParams.Add(CharacterSpritesForLowEnd[(int)mPopupType]);
					LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(resourceName, CharacterSpritesForLowEnd[(int)mPopupType], null, ODLLoaded, false, true, loadTextureCallbackParams, 0.5f);
				}
				else
				{
					CharacterSpritesForLowEnd[(int)mPopupType].enabled = false;
				}
			}
		}
	}
	
	private void ODLLoaded(string textureName, Texture loadedTexture, object loadTextureCallbackParam)
	{
		List<object> callBackData = loadTextureCallbackParam as List<object>;
		string resourceName = callBackData[0] as string;
		Image potraitImage = callBackData[1] as Image;
		
		loadedPortraitFilename = resourceName;
		loadedPortraitSprite = (potraitImage == null) ? null : potraitImage.sprite;
	}
	
    private class LoadResourceCallbackParam
    {
        public object loadedResource = null;
    }
    private void LoadResourceCallback(object obj, object param)
    {
        LoadResourceCallbackParam l = param as LoadResourceCallbackParam;
        l.loadedResource = obj;
    }

    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null)
            return;
        obj.layer = newLayer;
        obj.ChangeLayer(newLayer);
    }

    public bool IsFullScreenColliderActive()
    {
        return (FullScreenCollider != null && FullScreenCollider.activeInHierarchy);
    }

    public void ShowChevron(List<PZGameGridCell> tutorialGridCells, bool onlyallowTappingOnFirstGridCell = true)
    {
        if (chev != null)
        {
            bool visible = ((tutorialGridCells != null) && (tutorialGridCells.Count > 0));
            chev.SetVisible(visible);
            if (visible)
            {
                chev.Setup(tutorialGridCells, onlyallowTappingOnFirstGridCell);
            }
        }
    }

    public void ShowChevron(List<GameObject> tutorialGridCells, bool move_1_way)
    {
        if (chev != null)
        {
            bool visible = ((tutorialGridCells != null) && (tutorialGridCells.Count > 0));
            chev.SetVisible(visible);
            if (visible)
            {
                chev.Setup(tutorialGridCells, move_1_way);
            }
        }
    }

    public void SetChevronVisible(bool b)
    {
        if (chev != null)
        {
            chev.SetVisible(b);
        }
    }
    public bool IsChevronVisible()
    {
        return (chev != null && chev.visiblilityRoot != null && chev.visiblilityRoot.activeInHierarchy);
    }


    public void DisplayState(TutorialState mDisplayedState)
    {
        if (mDisplayedState.UseFullScreenCollider())
        {
            FullScreenCollider.SetActive(true);
            deactivateFullScreenCollider = false;
            TutorialController.ColliderRestrictionList.Add(FullScreenCollider);
        }
        else
        {
            foreach (TutorialObject tutObject in mDisplayedState.ObjectList)
            {
                if (tutObject != null)
                {
                    TutorialController.ColliderRestrictionList.Add(tutObject.gameObject);
                }
            }
        }
        TutorialController.Instance.Func_LockButtonInput();

        if (!mDisplayedState.PanelReverse && !mDisplayedState.BigPanel)
        {
            mPopupType = PopupType.Reguler_Left;
        }
        else if (mDisplayedState.PanelReverse && !mDisplayedState.BigPanel)
        {
            mPopupType = PopupType.Reguler_Right;
        }
        if (!mDisplayedState.PanelReverse && mDisplayedState.BigPanel)
        {
            mPopupType = PopupType.Big_Left;
        }
        else if (mDisplayedState.PanelReverse && mDisplayedState.BigPanel)
        {
            mPopupType = PopupType.Big_Right;
        }
        SetPopupComponents();

        if (mDisplayedState.Text != string.Empty)
        {
            ShowPopupTweens[(int)mPopupType].Play();
            mCurrentPopupText.text = TutorialController.Instance.GetLORNETIALocalizationAndReplaceUserName(mDisplayedState.Text);
            mCurrentPopupTextHeader.text = LORNETIALocalization.Get(mDisplayedState.TextHeader);

            bool showSkipButton = mDisplayedState.PopupType == TutorialState.PopupTypeEnum.Dialog;
            DialogContinueButtonRoot.SetActive(showSkipButton);
            if (showSkipButton)
            {
                StartTapToContinueCo();
            }
        }

        if (mDisplayedState.ActorPrefab.ToLower() == "<playerwrestler>" && SceneFlowManager.Instance.InBattleScene())
        {
            ProcessTutorial2dPortrait(mDisplayedState, WPGame.Instance.Players[0].Wrestler.Form);
        }
        else if (mDisplayedState.ActorPrefab.ToLower() == "<opponentwrestler>" && SceneFlowManager.Instance.InBattleScene())
        {
            ProcessTutorial2dPortrait(mDisplayedState, WPGame.Instance.Players[1].Wrestler.Form);
        }
        else
        {
            ProcessTutorial2dPortrait(mDisplayedState, null);
        }

        for (int i = 0; i < mDisplayedState.DisplayFunctionCalls.Count; i++)
        {
            string nameSpaceString, displayMethodString;
            TutorialController.Instance.ParseFunctionCall(mDisplayedState.DisplayFunctionCalls[i], out nameSpaceString, out displayMethodString);
            SendMessage("Func_" + nameSpaceString, displayMethodString);
        }
    }

    Coroutine tapToContinueCo;

    void StopTapToContinueCo()
    {
        if(tapToContinueCo != null)
        {
            StopCoroutine(tapToContinueCo);
        }
        tapToContinueCo = null;
    }

    void StartTapToContinueCo()
    {
        StopTapToContinueCo();
        tapToContinueCo = StartCoroutine(TapToContinueSequence());
    }

    IEnumerator TapToContinueSequence()
    {
        yield return new WaitForSeconds(10f);
        ShowTapToContinueTween.Play();
    }

    public void PassCurrentState(TutorialState currentState)
    {
        mTapForcedObject = null;
		deactivateFullScreenCollider = true;
        TutorialController.ColliderRestrictionList.Clear();

        InputLock.StopButtonLock();

        PointerObject.gameObject.SetActive(false);

        if (currentState.Text != string.Empty)
        {
            if (CharacterTextures[(int)mPopupType] != null)
            {
                CharacterTextures[(int)mPopupType].enabled = false;
            }
            HidePopupTweens[(int)mPopupType].Play();
        }
    }

    private HandAnimationType mHandAnimationType = HandAnimationType.Classic;

    public void SetHandAnimation(string _param)
    {
        mHandAnimationType = HandAnimationType.Classic; // Default will be classic.
        if (!string.IsNullOrEmpty(_param))
        {
            mHandAnimationType = (HandAnimationType)Enum.Parse(typeof(HandAnimationType), _param);
        }
        SetHandPointerVisibility();
    }

    public IEnumerator AttachTutorialObjectToBuffedItem(string param)
    {
        string[] split = param.Split(',');

        List<GameObject> lobj = new List<GameObject>();

        while (lobj.Count <= 0)
        {
            RosterSuperstarHubController ss_hub = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();

            if (ss_hub != null)
            {

                RosterSuperstarTrainersController tc = ss_hub.GetTrainerTabGameObject();
                if (tc != null)
                {
                    lobj = tc.GetBuffedObject();
                }
            }

            yield return new WaitForSeconds(0.05f);
        }
        foreach (GameObject o in lobj)
        {
            if (arrowPrefab != null)
            {
                StartCoroutine(AttachArrowCoRoutine(o));
            }
        }
    }


    void SetHandPointerVisibility()
    {
        PointerObject.gameObject.SetActive(true);

        if (FXIconFingerGlowObject != null)
            FXIconFingerGlowObject.SetActive(false);

        int pointerIndex = (int)mHandAnimationType;

        foreach (UITweenController htc in mHandPointerTweens)
        {
            if (htc != null)
            {
                htc.End();
            }
        }

        foreach (GameObject hp in mHandPointers)
        {
            if (hp != null)
            {
                hp.SetActive(false);
            }
        }

        if (mHandPointerTweens[pointerIndex] != null)
        {
            mHandPointerTweens[pointerIndex].Play();
        }

        if (mHandPointers[pointerIndex] != null)
        {
            mHandPointers[pointerIndex].SetActive(true);
        }

		if (FXIconFingerGlow != null)
		{
			StartCoroutine(StartFingerGlowFXSequence(FXIconFingerGlowInitialWait));
		}
	}
	
	// Usefull when we need to add a delay to the FX glow so it starts when the tails on the pointer finger stops animating. This always works (Art files looped and animation dont).
	IEnumerator StartFingerGlowFXSequence(float _wait_time)
	{
		yield return new WaitForSeconds(_wait_time);
		
        FXIconFingerGlow.Play("FX_TutorialPointerGlow", -1, 0.0f);
		
		if (FXIconFingerGlowObject != null)
			FXIconFingerGlowObject.SetActive(true);
	}

    public void ShowArrows(Vector3 v, GameObject target, float arrowAngle = 0.0f)
    {
        if (arrowPrefab != null)
        {
            GameObject arrow = gameObject.transform.InstantiateAsChild(arrowPrefab);
            if (arrow != null)
            {
                arrows.Add(arrow);
                LORNETIAUtils.SetLayerRecursive(arrow, gameObject.layer);
                
                if (Singleton<UIManager>.Instance.FTUE_V2)
                {
                    TutorialObjectFollower follower = arrow.AddComponent<TutorialObjectFollower>();
                    follower.StartFollow(target, false);
                }
                else
                {
                    UnityEngine.Object[] allCameras = FindObjectsOfType(typeof(UnityEngine.Camera));
                    UnityEngine.Camera targetCamera = LORNETIAUtils.FindCameraForLayer(target.layer, allCameras);
                    UnityEngine.Camera arrowCamera = LORNETIAUtils.FindCameraForLayer(arrow.layer, allCameras);
                    Vector3 adjustedPosition = target.transform.position;
                    if (targetCamera != arrowCamera)
                    {
                        // Convert to screen coords.
                        adjustedPosition = targetCamera.WorldToScreenPoint(adjustedPosition);
                        adjustedPosition = arrowCamera.ScreenToWorldPoint(adjustedPosition);
                    }
                    arrow.transform.position = adjustedPosition;
                    arrow.transform.localPosition = arrow.transform.localPosition + v;
                    arrow.transform.localPosition = new Vector3(arrow.transform.localPosition.x, arrow.transform.localPosition.y, 0.0f);
                    Transform root = arrow.transform.Find("ArrowRoot");
                    if (root != null)
                    {
                        root.localEulerAngles = new Vector3(0, 0, arrowAngle);
                    }
                }
            }
        }
    }

    private List<GameObject> highlights = new List<GameObject>();
    public Transform HighlightParent;

    [Space(10f)]
    [Header("FTUE v2 members")]
    public UITweenController ShowFadeForHiglightTween;
    public UITweenController HideFadeForHiglightTween;

    public void ShowHighlight(GameObject target, TutorialState _ts) {
        GameObject highlight = HighlightParent.InstantiateAsChild(target);
        SetLayerRecursively(highlight, gameObject.layer);
        highlights.Add(highlight);
        
        { 
            var grp = highlight.GetComponentsInChildren<CanvasGroup>(true);
            foreach (CanvasGroup canvasGroup in grp)
            {
                canvasGroup.blocksRaycasts = false;
            }
        }
        { 
            var grp = highlight.GetComponentsInChildren<MaskableGraphic>(true);
            foreach (MaskableGraphic canvasGroup in grp)
            {
                canvasGroup.raycastTarget = false;
            }
        }
        {
            var objs = highlight.GetComponentsInChildren<Component>(true);
            foreach (Component ob in objs)
            {
                if (ob.GetType() == typeof(TutorialObject) || ob.GetType() == typeof(AbilityFillTileScript) || ob.GetType() == typeof(PinMeter))
                {
                    Destroy(ob);
                }
            }
        }
        {
            var imgsSrc = target.GetComponentsInChildren<Image>(true);
            var imgsTgt = highlight.GetComponentsInChildren<Image>(true);
            if( imgsSrc.Length > 0 && imgsTgt.Length > 0 && imgsSrc.Length == imgsTgt.Length)
            {
                if (ImageCopy_Coroutine != null)
                {
                    StopCoroutine(ImageCopy_Coroutine);
                }
                ImageCopy_Coroutine = StartCoroutine(coImageCopy(imgsSrc, imgsTgt, _ts));
            }
        }
        {
            TutorialObjectFollower follower = highlight.AddComponent<TutorialObjectFollower>();
            follower.StartFollow(target, true);
        }

        ShowFadeForHiglightTween.Play();
    }
    Coroutine ImageCopy_Coroutine;

    IEnumerator coImageCopy(Image[] _source, Image[] _target, TutorialState _ts)
    {
        bool done = false;
        while (!done)
        {
            if( _ts != null && _ts.Passed)
            {
                ImageCopy_Coroutine = null;
                yield break;
            }
            done = true;
            for (int i=0; i < _source.Length;i++)
            {
                if (_source[i] == null)
                    continue;
                if (!_source[i].gameObject.activeSelf)
                    continue;
                if (_source[i].sprite == null)
                {
                    done = false;
                }
                else if(_target[i].sprite == null)
                {
                    _target[i].sprite = _source[i].sprite;
                }
                _target[i].color = _source[i].color;
            }
            yield return null;
        }
        ImageCopy_Coroutine = null;
    }

    private GameObject FindNonUIParent(GameObject target)
    {
        if (target.GetComponent<Button>())
            return target;

        Transform t = target.transform.parent;
        MaskableGraphic g = t.GetComponent<MaskableGraphic>();
        while (g != null && t != null)
        {
            if (t.GetComponent<Button>() != null)
            {
                g = null;
            }
            else
            {
                t = t.parent;
                g = t.GetComponent<MaskableGraphic>();
            }
        }
        if (t != null)
        {
            return t.gameObject;
        }
        return target;
    }

    public void HideArrows()
    {
        foreach (GameObject a in arrows)
        {
            if (a != null)
            {
                Destroy(a);
            }
        }
        arrows.Clear();
    }

    public void HideHighlight()
    {
        if (Singleton<UIManager>.Instance.FTUE_V2)
        {
            foreach (GameObject a in highlights)
            {
                if (a != null)
                {
                    Destroy(a);
                }
            }
            highlights.Clear();
            HideFadeForHiglightTween.Play();
        }
    }


    IEnumerator AttachArrowCoRoutine(GameObject obj)
    {
        GameObject arrow = gameObject.transform.InstantiateAsChild(arrowPrefab);

        if (arrow != null)
        {
            arrows.Add(arrow);
            LORNETIAUtils.SetLayerRecursive(arrow, gameObject.layer);

            UnityEngine.Camera cam1 = LORNETIAUtils.FindCameraForLayer(obj.layer);
            UnityEngine.Camera cam2 = LORNETIAUtils.FindCameraForLayer(arrow.layer);

            float mTimer = 0.0f;
            while (mTimer < 0.5f && arrows.Count > 0)
            {
                Vector3 pos = obj.transform.position;
                if (cam1 != cam2)
                {
                    pos = cam1.WorldToScreenPoint(pos);
                    pos = cam2.ScreenToWorldPoint(pos);
                }
                arrow.transform.position = pos;
                arrow.transform.localPosition = arrow.transform.localPosition + (Vector3)mDisplayedState.TargetOffset;
                yield return new WaitForSeconds(0.05f);
                mTimer += 0.05f;
            }
        }
    }

    private GameObject mTapForcedObject = null;

    public IEnumerator AttachTutorialObjectToTapTarget(string param)
    {
        TutorialState tutState = TutorialController.GetActiveState();
        tutState.TargetRequired = true;
        mTapForcedObject = null;

        string[] split = param.Split(',');
        if (split.Length < 1)
        {
            yield break;
        }

        string objName = split[0].Trim();

        GameObject obj = null;
        while (obj == null)
        {
			obj = TutorialController.Instance.FindTargetObj(objName);
            yield return null;
        }

        while (SceneFlowManager.Instance.InBattleScene() && !WPGame.Instance.CanAcceptUserInput(true, true, true))
        {
            yield return null;
        }

        TutorialController.ColliderRestrictionList.Add(obj);
        tutState.TargetReady = true;

        if (split.Length > 1)
        {
            string handAniString = split[1].Trim();
            mHandAnimationType = (HandAnimationType)Enum.Parse(typeof(HandAnimationType), handAniString);
        }

        SetHandPointerVisibility();


        mTapForcedObject = obj;

        if (obj != null)
        {
            Button b = obj.GetComponentInChildren(typeof(Button)) as Button;
            if (b == null)
            {
                for (Transform t = obj.transform.parent; t != null && b == null; t = t.parent)
                {
                    b = t.gameObject.GetComponent(typeof(Button)) as Button;
                }
            }
            if (b != null)
            {

                string id = string.Empty;
                if (tutState != null)
                {
                    id = tutState.ID;
                }
                AttachTutorialObjectForTapForcedObject(b.gameObject, id);
            }
        }
    }

    public void AttachTutorialObjectForTapForcedObject(GameObject _obj, string _id)
    {
        TutorialObject.Attach(_obj, _id);
        Button b = _obj.GetComponentInChildren(typeof(Button)) as Button;
        if (b != null)
        {
            UnityEngine.Events.UnityAction action = null;
            action = () => {
                OnForcedButtonClickCallback(b, ref action);
            };
            b.onClick.AddListener(action);
        }
    }

    private void OnForcedButtonClickCallback(Button button, ref UnityEngine.Events.UnityAction action)
    {
        button.onClick.RemoveListener(action);
        TutorialObject to = button.gameObject.GetComponent(typeof(TutorialObject)) as TutorialObject;
        if (to != null)
        {
            Destroy(to);
        }
    }

    public void SetTapObjectOffset(string param)
    {
        string[] split = param.Split(',');
        if (split.Length < 1)
        {
            return;
        }

        float x = split.Length >= 1 ? float.Parse(split[0]) : 0.0f;
        float y = split.Length >= 2 ? float.Parse(split[1]) : 0.0f;
        float z = split.Length >= 3 ? float.Parse(split[2]) : 0.0f;
        mTapObjectOffset = new Vector3(x, y, z);
    }
	
	public void ResetForceObjects()
	{
		mTapForcedObject = null;
	}
    private void Update()
    {
        if (deactivateFullScreenCollider)
        {
            deactivateFullScreenCollider = false;
            FullScreenCollider.SetActive(false);
        }
        if (mTapForcedObject != null)
        {
            TutorialObject to = mTapForcedObject.GetComponent<TutorialObject>();
            if (to == null)
            {
                AttachTutorialObjectForTapForcedObject(mTapForcedObject, TutorialController.GetActiveState().ID);
            }
        }

        if (mDisplayedState != null)
        {
            Vector3 objPosition = Vector3.zero;

            if (mDisplayedState.ObjectList.Count > 0)
            {
                if (mTapObjectOffset == Vector3.zero)
                {
                    mTapObjectOffset = new Vector3(mDisplayedState.TargetOffset.x, mDisplayedState.TargetOffset.y, 0.0f);
                }

                if (mDisplayedState.ObjectList[0] != null)
                {
                    Vector3 animationOffset = Vector3.zero;
                    if (mHandAnimationType == HandAnimationType.TapEnhancedTopToBottom)
                    {
                        animationOffset = new Vector3(0.0f, 1.0f, 0.0f);
                    }

                    TutorialObject tapTutObject = mDisplayedState.ObjectList[0];

                    PointerObject.position = GetObjectPosition(tapTutObject.gameObject);
                    PointerObject.position += mTapObjectOffset;
                    PointerObject.position += animationOffset;
                    objPosition = PointerObject.position;
                    PointerObject.position += mObjectOffsetPosition;
                }
            }
            Vector3 pO = PointerObject.position;
            pO.z = 0.0f;
            PointerObject.position = pO;

            switch(mHandAnimationType)
            {
                case HandAnimationType.Classic:
                {
                    float targetAngle = (PointerObject.position == Vector3.zero) ? 360.0f : Vector3.Angle(new Vector3(1,0, 0), PointerObject.position);
                    if (PointerObject.position.y < 0) // Only consider y or z.
                        targetAngle = 360.0f - targetAngle;

                    targetAngle -= 90.0f;

                    Vector2 size = RectTransformUtility.WorldToScreenPoint(mCanvas.worldCamera, objPosition);

                    float w = (mCanvas.pixelRect.width / 2.0f);
                    float h = (mCanvas.pixelRect.height / 2.0f);
                    size.x -= w;
                    size.y -= h;

                    float percentSizeX = size.x / w;
                    float percentSizeY = size.y / h;

                    if (Mathf.Abs(percentSizeX) > 0.65f || Mathf.Abs(percentSizeY) > 0.65f)
                    {
                        targetAngle += 180.0f;
                    }
                    PointerObject.rotation = Quaternion.Euler(0, 0, targetAngle);
                }
                break;
            case HandAnimationType.TapEnhancedTopToBottom:
                {
                    PointerObject.rotation = Quaternion.Euler(0, 0, 0);
                }
                break;
            case HandAnimationType.TapEnhancedBottomToTop:
                {
                    PointerObject.rotation = Quaternion.Euler(0, 0, 0);
                }
                break;
            }

            if (mDisplayedState.Text != string.Empty)
            {
                if (mDisplayedState.PositionSet)
                {
                    mCurrentPopupObject.localPosition = new Vector3(mDisplayedState.PopupPos.x, mDisplayedState.PopupPos.y, mDisplayedState.PopupPos.z);
                }
                else
                {
                    Vector3 targetDirection = PointerObject.localPosition;
                    targetDirection.z = 0;
                    Vector3 positionFactor = Vector3.Normalize(targetDirection);

                    Vector3 vArrowSpacing = positionFactor * PopupArrowSpacing;

                    // Factor in rounded corners.
                    if (positionFactor.x != 0.0f && positionFactor.y != 0.0f)
                    {
                        float baseDistance = 1.0f / (1.0f - Mathf.Abs(positionFactor.x * positionFactor.y)) - 1.0f;
                        baseDistance *= PopupSpacingCornerFactor;
                        positionFactor *= (1.0f + baseDistance);
                    }

                    Vector3 newLocalPosition = Vector3.zero;
                    newLocalPosition.x = PointerObject.localPosition.x - vArrowSpacing.x - (positionFactor.x * mCurrentPopupBackground.rectTransform.rect.width) / 2.0f;
                    newLocalPosition.y = PointerObject.localPosition.y - vArrowSpacing.y - (positionFactor.y * mCurrentPopupBackground.rectTransform.rect.height) / 2.0f;
                    mCurrentPopupObject.localPosition = newLocalPosition;
                }
            }
        }
    }

	private Vector3 GetObjectPosition(GameObject tutObject)
	{
		Vector3 objectPos = tutObject.transform.position;

		// Objects with an attached RectTransform.
        Button b = tutObject.GetComponent(typeof(Button)) as Button;
		
		if (b != null && b.targetGraphic != null)
		{
			RectTransform t = b.targetGraphic.transform as RectTransform;
			if (t != null)
			{
				objectPos = t.TransformPoint(t.rect.center);
			}
			else
			{
				objectPos = b.targetGraphic.transform.position;
			}
		}

        if (tutObject.layer == mLayerWrestlerInBattle)
        {
            if (SceneFlowManager.Instance.GetCurrentScene() == SceneFlowManager.Scene.FrontEnd)
            {
                if (TutorialController.Instance.IsStateActive("Backstage2_DailyGachaTapBox") || TutorialController.Instance.IsStateActive("Backstage3_QuestGacha"))
                {
                    Vector2 newPos = (Vector2)mGachaCam.WorldToScreenPoint(objectPos);

                    return mUICam.ScreenToWorldPoint(newPos);
                }
            }

            Vector2 newPos2 = (Vector2)m3DCam.WorldToScreenPoint(objectPos);

            return mUICam.ScreenToWorldPoint(newPos2);
        }
        else if (tutObject.layer == mLayerCylinderMap)
        {
            Vector2 newPos = (Vector2)MapCylinderController.Instance.MapCam.WorldToScreenPoint(objectPos);
            return mUICam.ScreenToWorldPoint(newPos);
        }
        else if (tutObject.layer == mLayerGacha)
        {
            Vector2 newPos = (Vector2)mGachaCam.WorldToScreenPoint(objectPos);
            return mUICam.ScreenToWorldPoint(newPos);
        }

		Vector3 offset = GetRootObject(gameObject).transform.position - GetRootObject(tutObject).transform.position; 
		return objectPos + offset ;

	}

	public GameObject GetRootObject(GameObject _obj)
	{
		Transform t = _obj.transform;
		Transform res = t;
		while (t != null)
		{
            res = t;
			t = t.parent;
		}
		return res.gameObject;
	}
	
    [SerializeField]
    private Canvas mCanvas;
}
