/*
 * Tints a set of images and texts between NormalColor and DisabledColor to follow a button's
 * interactable state. Start applies the colour for the current state at once. Update polls the
 * button each frame, and on a change starts a coroutine that eases from the old colour to the new
 * one over ColorTintTime seconds, then sets the final colour exactly.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ButtonColorController : MonoBehaviour
{
	[SerializeField]
	private Button mButton;

	[SerializeField]
	private Image[] mImages;

	[SerializeField]
	private TMPro.LORNETIATextMeshProUGUI[] mTexts;

	private bool mButtonStatus;

	private float mTimer;

	private Color mColor1 = Color.black;

	private Color mColor2 = Color.black;

	public float ColorTintTime = 0.2f;

	public Color NormalColor;

	public Color DisabledColor;

	private void Start()
	{
		// With no button assigned, the status stays false, so the disabled colour is applied and
		// Update never animates.
		if (this.mButton != null)
		{
			this.mButtonStatus = this.mButton.IsInteractable();
		}
		Color color = this.NormalColor;
		if (!this.mButtonStatus)
		{
			color = this.DisabledColor;
		}
		foreach (Image image in this.mImages)
		{
			if (image != null)
			{
				image.color = color;
			}
		}
		foreach (TMPro.LORNETIATextMeshProUGUI kfftextMeshProUGUI in this.mTexts)
		{
			if (kfftextMeshProUGUI != null)
			{
				kfftextMeshProUGUI.color = color;
			}
		}
	}

	private void Update()
	{
		if (this.mButton != null)
		{
			bool interactable = this.mButton.IsInteractable();
			if (this.mButtonStatus != interactable)
			{
				this.mButtonStatus = interactable;
				this.StartColorBannerTween();
			}
		}
	}

	public void StartColorBannerTween()
	{
		// The timer and both endpoint colours are fields, so calling this again restarts from zero
		// with the new endpoints.
		this.mTimer = 0f;
		if (this.mButtonStatus)
		{
			this.mColor1 = this.DisabledColor;
			this.mColor2 = this.NormalColor;
		}
		else
		{
			this.mColor1 = this.NormalColor;
			this.mColor2 = this.DisabledColor;
		}
		base.StartCoroutine(this.ColorBannerTweenCoroutine());
	}

	private System.Collections.IEnumerator ColorBannerTweenCoroutine()
	{
		float rate = 0f;
		while (this.mTimer < this.ColorTintTime)
		{
			rate = this.mTimer / this.ColorTintTime;
			// Sine ease-out: with ColorTintTime 0.2, at 0.1 seconds the blend factor is sin(pi/4),
			// about 0.71.
			rate = Mathf.Sin(rate * 3.14159274f * 0.5f);
			foreach (Image image in this.mImages)
			{
				if (image != null)
				{
					image.color = Color.Lerp(this.mColor1, this.mColor2, rate);
				}
			}
			foreach (TMPro.LORNETIATextMeshProUGUI textMeshProUGUI in this.mTexts)
			{
				if (textMeshProUGUI != null)
				{
					textMeshProUGUI.color = Color.Lerp(this.mColor1, this.mColor2, rate);
				}
			}
			this.mTimer += Time.deltaTime;
			yield return null;
		}
		foreach (Image image in this.mImages)
		{
			if (image != null)
			{
				image.color = this.mColor2;
			}
		}
		foreach (TMPro.LORNETIATextMeshProUGUI kfftextMeshProUGUI in this.mTexts)
		{
			if (kfftextMeshProUGUI != null)
			{
				kfftextMeshProUGUI.color = this.mColor2;
			}
		}
		yield break;
	}
}
