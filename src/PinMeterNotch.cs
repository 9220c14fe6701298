/*
 * A single notch that shows either a pinned marker, for end notches, or an "X<count>" combo label.
 * ShowMatchCount runs at most one coroutine per notch: it mirrors the notch to show direction and
 * plays a show tween. On normal notches it hides the label again after one second. HideMatchCount
 * stops that coroutine and plays the matching hide tween, and matchCountShown makes show and hide
 * tweens alternate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

using MisaFen;

public class PinMeterNotch : MonoBehaviour 
{
	//
	public Image notchImage;

	public LORNETIATextMeshProUGUI matchCountText;
	public UITweenController showComboCountTween;
	public UITweenController hideComboCountTween;
	public UITweenController showPinStateActiveTween;
	public UITweenController hidePinStateActiveTween;

	public bool pinned { get; private set; }

	private bool matchCountShown = false;

	private UnityEngine.Coroutine mShowMatchRot;

	//
	public void Init( bool _pinned, UnityEngine.Color c )
	{
		pinned = _pinned;
	
		if( notchImage != null )
		{
			notchImage.color = c;
		}	
		
		UpdateMatchCountText( 0 );	
	}

	//
	public void UpdateMatchCountText( int matchCount )
	{
		if( matchCountText != null )
		{
			// Zero or a negative count clears the label; 3 gives "X3".
			if( matchCount <= 0 )
			{
				matchCountText.text = string.Empty;
			}
			else
			{
				matchCountText.text = "X" + matchCount.ToString();
			}
		}
	}

	//
	public void ShowMatchCount( int matchCount, bool flipped )
	{
		// A restart stops the previous run but keeps matchCountShown. While a label is up, the
		// show tween does not replay and only the text changes.
		if( mShowMatchRot != null )
			StopCoroutine( mShowMatchRot );

		mShowMatchRot = StartCoroutine( ShowMatchCountCoroutine( matchCount, flipped ) );
	}

	//
	IEnumerator ShowMatchCountCoroutine( int matchCount, bool flipped )
	{
		if( flipped)
		{
			// A negative x scale mirrors the notch horizontally.
			transform.localScale = new Vector3( -1f, 1f, 1f );
		}
		else
		{
			transform.localScale = Vector3.one;
		}

		//
		if( pinned )
		{
			//force text to 0 in this condition
			UpdateMatchCountText( 0 );
			
			// A pinned marker stays shown until HideMatchCount is called, which PinMeter does when
			// the index leaves this end.
			if( !matchCountShown && showPinStateActiveTween != null )
			{
				showPinStateActiveTween.Play();
				matchCountShown = true;
			}
			
			yield return null;
		}
		else
		{
			UpdateMatchCountText( matchCount );
			
			if( !matchCountShown && showComboCountTween != null )
			{
				showComboCountTween.Play();
				matchCountShown = true;
			}

			//
			yield return new WaitForSeconds( 1.0f );
			HideMatchCount();
		}
		
		mShowMatchRot = null;
	}

	//
	public void HideMatchCount()
	{
		if( mShowMatchRot != null )
			StopCoroutine( mShowMatchRot );
		
		// The flag resets only when the matching hide tween exists and the label was shown.
		if( pinned )
		{
			if( matchCountShown && hidePinStateActiveTween != null )
			{
				hidePinStateActiveTween.Play();
				matchCountShown = false;
			}
		}
		else
		{
			if( matchCountShown && hideComboCountTween != null )
			{
				hideComboCountTween.Play();
				matchCountShown = false;
			}
		}
	}

	public bool IsMatchCountShown()
	{
		return matchCountShown;
	}
}
