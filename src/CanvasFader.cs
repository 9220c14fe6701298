/*
 * Fades a GameObject's CanvasGroup to transparent and back. It reuses an existing group and its
 * alpha, or adds a new group that starts at alpha 1. FadeBackIn ends by removing a group it added
 * and destroying this component.
 */
using System;
using UnityEngine;

public class CanvasFader : MonoBehaviour
{
	private bool mHadAlready;

	private bool mInitDone;

	private float mStartAlpha = 1f;

	public CanvasGroup TargetCanvasGroup;

	public void Init()
	{
		if (!this.mInitDone)
		{
			this.TargetCanvasGroup = base.GetComponent<CanvasGroup>();
			if (this.TargetCanvasGroup == null)
			{
				this.TargetCanvasGroup = base.gameObject.AddComponent<CanvasGroup>();
			}
			else
			{
				this.mHadAlready = true;
				this.mStartAlpha = this.TargetCanvasGroup.alpha;
			}
		}
		this.mInitDone = true;
	}

	public void FadeStart(float time)
	{
		this.Init();
		base.StartCoroutine(this.FadeStartCo(time));
	}

	private System.Collections.IEnumerator FadeStartCo(float duration)
	{
		float time = 0f;
		float rate = 0f;
		while (rate < 1f)
		{
			time += Time.deltaTime;
			rate = time / duration;
			// Mathf.Lerp clamps its factor, so the frame where rate passes 1 lands exactly on the
			// target alpha.
			float val = Mathf.Lerp(this.mStartAlpha, 0f, rate);
			this.TargetCanvasGroup.SetAlpha(val);
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Relies on TargetCanvasGroup already being set, normally by Init through FadeStart.
	/// </summary>
	public void FadeBackIn(float time)
	{
		base.StartCoroutine(this.FadeBackInCo(time));
	}

	private System.Collections.IEnumerator FadeBackInCo(float duration)
	{
		float time = 0f;
		float rate = 0f;
		while (rate < 1f)
		{
			time += Time.deltaTime;
			rate = time / duration;
			float val = Mathf.Lerp(0f, this.mStartAlpha, rate);
			this.TargetCanvasGroup.SetAlpha(val);
			yield return null;
		}
		if (!this.mHadAlready)
		{
			UnityEngine.Object.DestroyImmediate(this.TargetCanvasGroup);
		}
		UnityEngine.Object.Destroy(this);
		yield break;
	}
}
