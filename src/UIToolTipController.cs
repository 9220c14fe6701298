/*
 * Drives a single on-screen tooltip bubble that points a tail at a target and holds either text or
 * an instantiated prefab. Each Show moves the root to the target, resolves the tail direction,
 * sizes and fills the body, then sets a flag the next Update turns into the show tweens and starts
 * a coroutine that sets the pivot once layout has run. OnClickClose, reached from the back button,
 * the timeout or outside, flags the hide tween, whose callback runs Cleanup only if no newer Show
 * has bumped showSerial. An optional end time appends a countdown that Update refreshes every
 * frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MisaFen;
using TMPro;
using System;

public class UIToolTipController : Singleton<UIToolTipController>
{
	/// <summary>
	/// The three Auto values are resolved to one of the four fixed sides in SetTargetAndConfig from
	/// the target's position.
	/// </summary>
	public enum TailDirection
	{
		Left,
		Right,
		Up,
		Down,
		AutoLeftRight,
		AutoUpDown,
		Auto,
	}
	
	/// <summary>
	/// Values of 0 or below mean unset: no timeout, layout-controlled width or height, and a
	/// maxWidth of -1 falls to the 250 default.
	/// </summary>
	[System.Serializable]
	public class Config
	{
		public TailDirection tailDirection = TailDirection.Down;
		public float timeout = 0;
		public Image flickerFrame = null;
		public int fixedWidth = -1;
		public int fixedHeight = -1;
		public float maxWidth = -1;
	}

	[Header("Tooltip")]
	[SerializeField] private UITweenController showTween;
	[SerializeField] private UITweenController hideTween;
	[SerializeField] private UITweenController flickerFrameShowTween;
	[SerializeField] private UITweenController flickerFrameHideTween;
	[SerializeField] private Transform root;
	[SerializeField] private LORNETIATextMeshProUGUI text;
	[SerializeField] private GameObject body;
	[SerializeField] private RectTransform tailTransform;
    [SerializeField] private RectTransform tailFlyout;
    [SerializeField] private RectTransform tailFlyoutRot;
	[SerializeField] private Image flickerFrameCurrent;
	[SerializeField] private Image flickerFramePlaceholder;
	[SerializeField] private Color outlineColor;

	/// <summary>
	/// The text as shown, kept so Update can rebuild it with a fresh countdown line instead of
	/// appending to the last one.
	/// </summary>
	private string textOrigin = string.Empty;
    private float defaultMaxWidth = 250;

	/// <summary>
	/// Set by Show and OnClickClose and consumed by the next Update; if both are set, the show
	/// tweens play first and the hide waits for the following frame.
	/// </summary>
	private bool playShowTweens = false;
    private bool playHideTweens = false;
	private DateTime? endTime = null;

	private TailDirection _TailDirection;
	private TailDirection tailDirection
	{
		get
		{
			return _TailDirection;
		}
		set
		{
			_TailDirection = value;
			// The Auto values match no case and leave the rotations as they were.
			switch (_TailDirection)
			{
			case TailDirection.Left:
				tailTransform.localRotation = Quaternion.Euler(0f,0f,-180f);
                tailFlyoutRot.localRotation = Quaternion.Euler(0f, 0f, 90f);
				break;
			case TailDirection.Right:
				tailTransform.localRotation = Quaternion.Euler(0f,0f,0f);
                tailFlyoutRot.localRotation = Quaternion.Euler(0f, 0f, -90f);
                break;
			case TailDirection.Up:
				tailTransform.localRotation = Quaternion.Euler(0f,0f,90f);
                tailFlyoutRot.localRotation = Quaternion.Euler(0f, 0f, 0f);
                break;
			case TailDirection.Down:
				tailTransform.localRotation = Quaternion.Euler(0f,0f,-90f);
                tailFlyoutRot.localRotation = Quaternion.Euler(0f, 0f, 180f);
                break;
			}
		}
	}
	private GameObject screen = null;

	/// <summary>
	/// Seconds until auto-close; 0 means none.
	/// </summary>
	private float timeoutRemain = 0;
	/// <summary>
	/// Incremented by each Show; a hide callback compares its captured copy to tell whether the
	/// bubble it hid has been replaced.
	/// </summary>
	private int showSerial = 0;

	void Start() 
	{
	}
	
	void Update()
	{
		// tick time-out
		if (timeoutRemain > 0)
		{
			timeoutRemain -= Time.deltaTime;
			if (timeoutRemain <= 0)
				OnClickClose();
		}

		//keep tail length same as body length when tweening
		if (showTween.AnyTweenPlaying() || hideTween.AnyTweenPlaying())
		{
			tailFlyout.SetHeight(body.GetComponent<RectTransform>().GetHeight());
		}
	   
		if (playShowTweens)
		{
			playShowTweens = false;
			showTween.Play();

            if (flickerFrameCurrent != null)
			{
				CopyAndPlayTweenController(flickerFrameShowTween, flickerFrameCurrent.gameObject);
			}
		}
        else if (playHideTweens)
        {
            playHideTweens = false;
            // Captured now, so a Show during the tween makes the callback skip Cleanup for the new
            // bubble.
            var hideSerial = showSerial;
            hideTween.PlayWithCallback(() => { if (hideSerial == showSerial) Cleanup(); });
			if(flickerFrameCurrent != null)
			{
				CopyAndPlayTweenController(flickerFrameHideTween,flickerFrameCurrent.gameObject);
			}
        }

		if (endTime.HasValue)
		{
			// Seconds left against server time; once past the end the text switches to the ended
			// label and endTime is cleared so it stops updating.
			var timespan = endTime.Value.UnixTimestamp() - (long)TFUtils.ServerTimeUtc.UnixTimestamp();
            if (timespan >= 0)
            {
                string timer = LORNETIALocalization.Get("!!TIMER_COUNTDOWN");

                timer = timer.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)timespan));
                text.text = textOrigin + "\n\n" + timer;
            }
            else
            {
                text.text = textOrigin + "\n\n" + LORNETIALocalization.Get("!!ENDED");
                endTime = null;
            }
		}
	}

    public bool IsActive()
    {
        if (root == null)
        {
            return false;
        }
        return root.gameObject.activeInHierarchy;
    }

	public void Show(GameObject targetObject, Config config, string text, float maxWidth = -1, DateTime? _end = null)
	{
		endTime = _end;
		Show(targetObject.transform.position, config, text, maxWidth);
	}

	public void Show(Vector3 targetPosition, Config config, string text, float maxWidth = -1)
	{
		// Text bubbles get 16 px padding on each side and prefab bubbles 4, so each Show resets
		// both width and padding.
		body.GetComponent<LayoutElement>().preferredWidth = -1.0f;
		body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.left = 16;
		body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.right = 16;
		body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.top = 16;
		body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.bottom = 16;

		SetTargetAndConfig(targetPosition, config);

		this.textOrigin = text;
		this.text.transform.SetParent(body.transform);
		// A -1 argument defers to config.maxWidth; if that is also -1, updateMaxWidth uses the 250
		// default.
		if ( maxWidth == -1 )
		{
			updateMaxWidth(config.maxWidth);
		} 
		else 
		{
			updateMaxWidth(maxWidth);
		}

		this.text.text = text;
		
		playShowTweens = true;
		AssignFlickerFrameToTweens(config);

		StartCoroutine(UpdatePivot());

		// Lets the back button close the tooltip; OnClickClose unregisters it.
		if ( Singleton<BackButtonManager>.HasInstance )
		{
			Singleton<BackButtonManager>.Instance.AddBackCall(OnClickClose);
		}
    }

	public void Show(GameObject target, Config config, string prefabName, UIScreen.ScreenInfo info, float maxWidth = -1)
	{
		Show(target , config, UIPrefabs.GetPrefab(prefabName), info, maxWidth );
	}

	public void Show(Vector3 targetPosition, Config config, string prefabName, UIScreen.ScreenInfo info, float maxWidth = -1)
	{
		Show(targetPosition , config, UIPrefabs.GetPrefab(prefabName), info, maxWidth );
	}

    public void Show(GameObject target, Config config, GameObject prefab, UIScreen.ScreenInfo info, float maxWidth = -1)
    {
		Show(target.transform.position , config, prefab, info, maxWidth );
	}

    public void Show(Vector3 targetPosition, Config config, GameObject prefab, UIScreen.ScreenInfo info, float maxWidth = -1, bool ignorePadding = false)
    {
        body.GetComponent<LayoutElement>().preferredWidth = -1.0f;
        body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.left = 4;
        body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.right = 4;
        body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.top = 4;
        body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.bottom = 4;

        SetTargetAndConfig(targetPosition, config);

		screen = body.InstantiateAsChild(prefab);

		var screenScript = screen.GetComponent<UIToolTipScreen>();
		if(screenScript != null)
		{
			screenScript.Populate(info);
		}
		// Prefab content sets the bubble width: a 300 px prefab with 4+4 padding gives a max width
		// of 308, or 300 with ignorePadding.
		var screenMaxWidth = defaultMaxWidth;
		if(screen != null)
		{
			screenMaxWidth = screen.gameObject.GetComponent<RectTransform>().GetWidth();
		}

		//sum up left and right padding value
		var bodyPadding = body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.left + body.GetComponent<HorizontalOrVerticalLayoutGroup>().padding.right;
		if(ignorePadding)
		{
			updateMaxWidth(screenMaxWidth);
		} 
		else 
		{
			updateMaxWidth(screenMaxWidth + bodyPadding);
		}

		//dont show string
		text.text = string.Empty;

		playShowTweens = true;
		AssignFlickerFrameToTweens(config);

		StartCoroutine(UpdatePivot());
    }

	private void SetTargetAndConfig(Vector3 target, Config config)
	{
		this.root.position = target;
		showSerial++;
		// A close asked for in this same frame must not hide the new bubble next frame.
		playHideTweens = false;
		// The last bubble's prefab content goes now; a hide still playing skips its Cleanup.
		if( screen != null )
		{
			GameObject.Destroy(screen);
			screen = null;
		}
		var resolvedDirection = config.tailDirection;

		if (config.tailDirection == TailDirection.AutoLeftRight)
		{
			// Uses the root's world position: x at or below 0 gives Left, otherwise Right;
			// AutoUpDown below does the same on y.
			resolvedDirection = (this.root.position.x <= 0f ? TailDirection.Left : TailDirection.Right);
		}
		else if (config.tailDirection == TailDirection.AutoUpDown)
		{
			resolvedDirection = (this.root.position.y <= 0f ? TailDirection.Down : TailDirection.Up);
		}
		else if (config.tailDirection == TailDirection.Auto)
		{
			// convert
			var position = Camera.main.WorldToScreenPoint(this.root.position);
			var mapping = new TailDirection[2][] {
				new TailDirection[2] { TailDirection.Left, TailDirection.Up },
				new TailDirection[2] { TailDirection.Down, TailDirection.Right }
			};
			TailDirection[] rowDirections;
			// Auto splits the screen by its two diagonals and picks the side of the triangle the
			// target falls in. On 1920x1080 the ratio is 0.5625: (100,540) is above the rising
			// diagonal (56) and below the falling one (1024), giving Left; (960,1000) is above
			// both, giving Up; (1850,540) is below the rising one and above the falling one,
			// giving Right.
			float rowRatio = Camera.main.pixelHeight / (float) Camera.main.pixelWidth;
			if (position.y > (rowRatio * position.x))
			{
				rowDirections = mapping[0];
			}
			else
			{
				rowDirections = mapping[1];
			}
			
			if (position.y < (-(rowRatio * position.x) + Camera.main.pixelHeight))
			{
				resolvedDirection = rowDirections[0];
			}
			else
			{
				resolvedDirection = rowDirections[1];
			}
		}

		// ApplyConfig writes the raw config direction, so the resolved one must be assigned after
		// it; in the other order an Auto value would stay and UpdatePivot would leave pivot and
		// offset untouched.
		ApplyConfig(config);
		tailDirection = resolvedDirection;
	}

	private void ApplyConfig(Config config)
	{
		tailDirection = config.tailDirection;

		this.timeoutRemain = config.timeout;

		var layoutGroup = body.GetComponent<HorizontalOrVerticalLayoutGroup>();

		// A fixed size stops the layout group from driving the text's width or height and sets it
		// directly instead.
		if ( config.fixedWidth <= 0 )
		{
			layoutGroup.childControlWidth = true;
		}
		else
		{
			layoutGroup.childControlWidth = false;
			text.rectTransform.SetWidth(config.fixedWidth);
		}

		if ( config.fixedHeight <= 0 )
		{
			layoutGroup.childControlHeight = true;
		}
		else
		{
			layoutGroup.childControlHeight = false;
			text.rectTransform.SetHeight(config.fixedHeight);
		}
	}

	private IEnumerator UpdatePivot()
	{
		// Waits a frame so the body rect read below reflects the content just set.
		yield return null;

		var localPos = this.root.localPosition;
		var bodyLayoutGroup = body.GetComponent<HorizontalOrVerticalLayoutGroup>();
		var bodyRectTransform = body.GetComponent<RectTransform>();
		var anchoredPos = bodyRectTransform.anchoredPosition;
		var pivot = bodyRectTransform.pivot;

		var tailRect = tailTransform.rect;
		var halfTailWidth = tailRect.width / 2;
		if (tailDirection == TailDirection.Up || tailDirection == TailDirection.Down)
		{
			// adjust pivot to fit inside screen
			var pMin = (bodyLayoutGroup.padding.left + halfTailWidth) / bodyRectTransform.rect.width;
			var pMax = (bodyRectTransform.rect.width - bodyLayoutGroup.padding.right - halfTailWidth) / bodyRectTransform.rect.width;
			var screenPos = Camera.main.WorldToScreenPoint(this.root.position);

			pivot.x = Mathf.Clamp(screenPos.x / Camera.main.pixelWidth, pMin, pMax);
		}
		else if (tailDirection == TailDirection.Left || tailDirection == TailDirection.Right)
		{
			// adjust pivot to fit inside screen
			var pMin = (bodyLayoutGroup.padding.bottom + halfTailWidth) / bodyRectTransform.rect.height;
			var pMax = (bodyRectTransform.rect.height - bodyLayoutGroup.padding.top - halfTailWidth) / bodyRectTransform.rect.height;
			var screenPos = Camera.main.WorldToScreenPoint(this.root.position);

			pivot.y = Mathf.Clamp(screenPos.y / Camera.main.pixelHeight, pMin, pMax);
		}

		// adjust offset by 1 tail length
		var tailOffset = tailTransform.rect.width;
		switch (tailDirection)
		{
		case TailDirection.Left:
			pivot.x = 0;
			anchoredPos.x = tailOffset;
			anchoredPos.y = 0;
			break;
		case TailDirection.Right:
			pivot.x = 1;
			anchoredPos.x = -tailOffset;
			anchoredPos.y = 0;
			break;
		case TailDirection.Up:
			pivot.y = 1;
			anchoredPos.x = 0;
			anchoredPos.y = -tailOffset;
			break;
		case TailDirection.Down:
			pivot.y = 0;
			anchoredPos.x = 0;
			anchoredPos.y = tailOffset;
			break;
		}

		// apply changes
		bodyRectTransform.pivot = pivot;
		bodyRectTransform.anchoredPosition = anchoredPos;

		UpdatePrefferedWidth();
	}

	void UpdatePrefferedWidth()
	{
	}

	private void updateMaxWidth(float maxWidth)
	{
		// Without a ContentSizeFitterMaxWidthField on the body the width limit is left as is; -1
		// maps to the 250 default.
		if ( body.GetComponent<ContentSizeFitterMaxWidthField>() != null )
		{
			if ( maxWidth == -1 )
			{
				body.GetComponent<ContentSizeFitterMaxWidthField>().maxWidth = defaultMaxWidth;
			} 
			else 
			{
				body.GetComponent<ContentSizeFitterMaxWidthField>().maxWidth = maxWidth;
			}
		}
	}

	/// <summary>
	/// Points the first two tweens of both flicker templates, color then alpha, at the config's
	/// frame, or at the placeholder when there is none.
	/// </summary>
	private void AssignFlickerFrameToTweens(Config config)
	{
		if(config.flickerFrame != null)
		{
			flickerFrameCurrent = config.flickerFrame;

			// Starts the frame at zero alpha before its tween plays.
			if( flickerFrameCurrent.GetComponent<CanvasGroup>() != null )
				flickerFrameCurrent.GetComponent<CanvasGroup>().alpha = 0;

			flickerFrameShowTween.Tweens[0].target = flickerFrameCurrent.rectTransform;
			flickerFrameHideTween.Tweens[0].target = flickerFrameCurrent.rectTransform;

			flickerFrameShowTween.Tweens[1].target = flickerFrameCurrent.rectTransform;
			flickerFrameHideTween.Tweens[1].target = flickerFrameCurrent.rectTransform;
		}
		else
		{
			flickerFrameCurrent = null;

			flickerFrameShowTween.Tweens[0].target = flickerFramePlaceholder.rectTransform;
			flickerFrameHideTween.Tweens[0].target = flickerFramePlaceholder.rectTransform;

			flickerFrameShowTween.Tweens[1].target = flickerFramePlaceholder.rectTransform;
			flickerFrameHideTween.Tweens[1].target = flickerFramePlaceholder.rectTransform;
		}
	}

	public void OnClickClose()
	{
		// Clears the countdown, back-button entry and timeout first, so none of them calls this
		// again.
		endTime = null;

		if ( Singleton<BackButtonManager>.HasInstance )
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickClose);
		}

		this.timeoutRemain = 0;

		// Without a hide tween the bubble is cleaned up at once instead of on the next Update.
		if(hideTween != null)
			playHideTweens = true;
		else
			Cleanup();
	}

	/// <summary>
	/// Returns the bubble to its idle state: scale reset, flicker frame hidden, tweens pointed back
	/// at the placeholder and prefab content destroyed.
	/// </summary>
	private void Cleanup()
	{
        root.transform.localScale = Vector3.one;

		if(flickerFrameCurrent != null)
		{
			flickerFrameCurrent.gameObject.SetActive(false);
		}
		flickerFrameCurrent = null;

		flickerFrameShowTween.Tweens[0].target = flickerFramePlaceholder.rectTransform;
		flickerFrameHideTween.Tweens[0].target = flickerFramePlaceholder.rectTransform;

		flickerFrameShowTween.Tweens[1].target = flickerFramePlaceholder.rectTransform;
		flickerFrameHideTween.Tweens[1].target = flickerFramePlaceholder.rectTransform;

		if( screen != null )
		{
			GameObject.Destroy(screen);
			screen = null;
		}
		

	}

	/// <summary>
	/// Replaces the target's TweenColor and TweenAlpha with fresh copies of the template's
	/// Tweens[0] and Tweens[1]; the casts need that order, color first.
	/// </summary>
	private void CopyAndPlayTweenController(UITweenController copyTweenController, GameObject taregtObj)
	{
		// destroy previous tween if there is
		if(taregtObj.GetComponent<TweenColor>() != null)
			Destroy(taregtObj.GetComponent<TweenColor>());
		if(taregtObj.GetComponent<TweenAlpha>() != null)
			Destroy(taregtObj.GetComponent<TweenAlpha>());

		// Reactivates the frame, which Cleanup deactivates.
		taregtObj.gameObject.SetActive(true);

		var tweenC = taregtObj.AddComponent<TweenColor>();
		tweenC.duration = copyTweenController.Tweens[0].duration;
		tweenC.animationCurve = copyTweenController.Tweens[0].animationCurve;
		tweenC.from = ((TweenColor)copyTweenController.Tweens[0]).from;
		tweenC.to = ((TweenColor)copyTweenController.Tweens[0]).to;
		tweenC.PlayForward();

		var tweenA = taregtObj.AddComponent<TweenAlpha>();
		tweenA.duration = copyTweenController.Tweens[1].duration;
		tweenA.animationCurve = copyTweenController.Tweens[1].animationCurve;
		tweenA.from = ((TweenAlpha)copyTweenController.Tweens[1]).from;
		tweenA.to = ((TweenAlpha)copyTweenController.Tweens[1]).to;
		tweenA.PlayForward();
	}
}
