/*
 * Plays a short badge effect for one changed stat. Populate sets the gem sprite, glow color and
 * value text, then starts a coroutine. The coroutine waits until the trainer selection screen is
 * gone, adds a short random delay and plays the increase or decrease tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RosterSuperstarTrainersGemStatAnim : MonoBehaviour
{
	public Image GemImage;
	public Image GlowImage;
	public TMPro.LORNETIATextMeshProUGUI val_NewValue;
	
    public Sprite[] GemSprites; 
    public Color[] GemColors;

	bool IsIncreased;

	public UITweenController IncreaseStatTween;
	public UITweenController DecreaseStatTween;

	// Use this for initialization
	void Start()
	{
		
	}
	// Update is called once per frame
	void Update()
	{
		
	}
	/// <summary>
	/// Sprite and color are set only when gemIndex falls inside their arrays; the glow shows only
	/// for increases.
	/// </summary>
	public void Populate(int gemIndex, string NewValueString, bool isIncreased)
	{
		if (GemSprites.Length > gemIndex && GemSprites[gemIndex] != null)
		{
			GemImage.sprite = GemSprites[gemIndex];
		}
		if (GemColors.Length > gemIndex)
		{
			GlowImage.color = GemColors[gemIndex];
		}
		GlowImage.gameObject.SetActive(isIncreased);
		val_NewValue.text = NewValueString;
		IsIncreased = isIncreased;
		StartCoroutine(PlayAnimation());
	}
	IEnumerator PlayAnimation()
	{
		RosterSuperstarTrainersSelectController scr = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarTrainersSelectController>();
		while (scr != null)
		{
			yield return new WaitForSeconds(0.05f);
			scr = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarTrainersSelectController>();
		}
		yield return new WaitForSeconds(0.25f);
		// The random extra delay staggers badges that were spawned together.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.03f, 0.3f));
		if (IsIncreased)
		{
			IncreaseStatTween.Play();
		}
		else
		{
			DecreaseStatTween.Play();
		}
	}
}
