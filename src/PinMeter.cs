/*
 * Turns a notch index shared by two players into a smoothly eased meter position, with fill, glow
 * and lock visuals. Init builds a row of notch objects whose two end notches are the pinned ones,
 * then centres the index. IncrementNotchIndex and SetCurrentNotchIndex clamp and store the index,
 * and show a running match count on each notch the index passes. MoveToCurrentNotchIndex turns the
 * index into a 0–1 target; FixedUpdate eases toward it, and UpdateUIElements pushes the value to
 * the scrollbar, fills and glows. A freeze counter and an ability flag block index changes, and
 * the remaining methods play lock, danger and domination tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using MisaFen;

public class PinMeter : MonoBehaviour 
{
	//========================================
	private static PinMeter the_instance;

	public static PinMeter Instance
	{
		get
		{
			if( the_instance == null )
			{
				// The result is cached on first success. Until a meter is found, every access
				// searches the scene again.
				the_instance = FindObjectOfType( typeof( PinMeter ) ) as PinMeter;
			}
			
			return the_instance;
		}
	}

	//========================================
	public Scrollbar scrollbar;

	//========================================
	public PinMeterNotch pinMeterNotchPrefab;
	public Transform pinNotchesParent;

	private List<PinMeterNotch> notches = new List<PinMeterNotch>();

	/// <summary>
	/// A value of -1 means no notch has been chosen yet. GetScrollbarValue maps it to the middle,
	/// 0.5, until Center succeeds.
	/// </summary>
	private int currentNotchIndex = -1;

	//p1 & p2 pinned lights containers
	public GameObject pinnedLightP1;
	public GameObject pinnedLightP2;

	public GameObject pinnedFXP1;
	public GameObject pinnedFXP2;

	//p1 & p2 pin meter handle lights
	public GameObject[] handleGlowsP1;
	public GameObject[] handleGlowsP2;
	
	//p1 & p2 glow fx - should scale in width
	public Image p1Glowfx;
	public Image p2Glowfx;

	//p1 & p2 fill indicators
	public Image p1Fill;
	public Image p2Fill;

    public AudioClip pinMeterSound;

	//
	public Color notchColor_Normal = new Color(44.0f/255.0f, 201.0f/255.0f, 71.0f/255.0f);
	public Color notchColor_Pinned = new Color(165.0f/255.0f, 19.0f/255.0f, 5.0f/255.0f);

	//this is what gets added to currentScrollbarValue to set p1's fill amount
	public float p1FillOffset = 0.05f;
	
	//these are the min/max widths for the glow fx
	public float glowFXMinWidth = 2.0f;
	public float glowFXMaxWidth = 1200.0f;

	//used for tracking combo
	int currentMatchCount = 0;

	//
	public void Init()
	{
		// The combo count restarts for each match; ResetCurrentMatchCount does the same between
		// moves.
		currentMatchCount = 0;
		
		if( WPGame.Instance.IsUsingPinMeter() )
		{
			gameObject.SetActive( true );

			SetupNotches( WPGame.Instance.GetNotchCount() );
			// Snaps without animation so no match counts pop up at the start. If
			// SetCurrentNotchIndex refuses the move because the meter is frozen or the match is
			// over, the index keeps its old value.
			Center( false );
		}
		else
		{
			Destroy( gameObject );
		}
	}

	//
	public void Center( bool animate = true )
	{
		// Picks the middle index. For example, 7 notches give floor(3.5) = 3, the true centre, and
		// 6 notches give floor(3) = 3, one step toward player 2's end.
		SetCurrentNotchIndex( Mathf.FloorToInt( notches.Count*0.5f ), animate );
		MoveToCurrentNotchIndex( animate );
	}

	/// <summary>
	/// Refuses any change while the match is over, a health countdown runs, a passive battle phase
	/// is active, or the meter is frozen. Otherwise it clamps the index, stores it and updates the
	/// pin alert; the visual move is left to MoveToCurrentNotchIndex.
	/// </summary>
	public void SetCurrentNotchIndex( int idx, bool animate = true )
	{
		WPGame wpGame = WPGame.Instance;

		//if match is over, don't change the notch position
		if( wpGame.isMatchOver
			|| wpGame.isInHealthCountdown ) //do not move pin meter while we are performing health countdown in the fx queue
		{
			return;
		}

		//if current player has been pinned, don't change notch position
		if( wpGame.isInPassiveBattlePhase() )
		{
			return;
		}

		if( IsFrozen() )
		{
			return;
		}

		//clamp to bounds of notches arrays
		if( wpGame.Players != null
			&& wpGame.Players.Length >= 2
			&& wpGame.Players[1].cantBePinned )
		{
			// Player 2 is pinned at the last notch, so a player 2 marked cantBePinned is held one
			// short of it. For example, with 7 notches a requested 9 becomes 5, not 6.
			if( idx > notches.Count-2 )
			{
				idx = notches.Count-2;
			}
		}
		else if( idx > notches.Count-1 )
		{
			idx = notches.Count-1;
		}
		
		if( wpGame.Players != null
			&& wpGame.Players.Length >= 2
			&& wpGame.Players[0].cantBePinned )
		{
			// In the same way, player 1 is pinned at notch 0, so a player 1 who cannot be pinned
			// stops at notch 1.
			if( idx < 1 )
			{
				idx = 1;
			}
		}
		else if( idx < 0 )
		{
			idx = 0;
		}
		
		//
		if( currentNotchIndex != idx )
		{
			//New code. Not toggling pinned notges, instead toggling pin match count images.
			if( currentNotchIndex == 0 || currentNotchIndex == notches.Count-1 )
			{
                if (notches[currentNotchIndex] != null)
                {
                    notches[currentNotchIndex].HideMatchCount();
                }
			}

			//
			if( animate )
			{
				// Every notch crossed, up to and including the target but not the start, shows the
				// next combo number. For example, moving from 3 to 5 with count 0 shows X1 on
				// notch 4 and X2 on notch 5, leaving the count at 2. Upward moves pass flipped =
				// true so the label is mirrored.
				if( currentNotchIndex < idx )
				{
					for( int i = currentNotchIndex+1; i <= idx; i++ )
					{
                        if (i < notches.Count) // hardening: bug 21777
                        {
                            if (notches[i] != null)
                            {
                                notches[i].ShowMatchCount(currentMatchCount + 1, true);
                                currentMatchCount++;
                            }
                        }
					}
				}
				else
				{
					// The downward pass also counts each notch it crosses. Because idx is at least
					// 0 here, a start index of -1 never enters this loop.
					for( int i = currentNotchIndex-1; i >= idx; i-- )
					{
                        if (i < notches.Count) // hardening: bug 21777
                        {
                            if (notches[i] != null)
                            {
                                notches[i].ShowMatchCount(currentMatchCount + 1, false);
                                currentMatchCount++;
                            }
                        }
					}
				}
			}
						
			//save new notch index
			currentNotchIndex = idx;

			// Danger means the new index sits on an end notch. The alert is refreshed only when
			// the index actually changed.
			bool inDanger = currentNotchIndex == 0 || currentNotchIndex == notches.Count-1;

			WrestlerFightController wrestlerFightController = MisaFen.Singleton<WrestlerFightController>.Instance;
			wrestlerFightController.SetPinAlert( inDanger );
		} //end of if changes notch index
	}
	#region increment notch override
	//
	public void IncrementNotchIndex( int notchCount, bool animate = true, bool disableBoost = false )
	{
		WPGame wpGame = WPGame.Instance;

		// Reads Players[0] and Players[1] directly, so two players must exist. A submission or
		// passive battle blocks the move before any clamping happens.
		if( wpGame.Players[0].inSubmission || wpGame.Players[1].inSubmission )
		{
			return;
		}

		if( wpGame.isInPassiveBattlePhase() )
		{
			//do not allow the pin meter to be increased while anyone has passive battle
			return;
		}

		if( IsFrozen() )
		{
			return;
		}

		//is this the opponent's turn?
		bool isOpponent = wpGame.CurrentPlayer.Type == MisaFen.PlayerType.Opponent;

		//
		int count = notchCount;

		//
		SetCurrentNotchIndex( currentNotchIndex + count, animate );
		
		//move to notch index
		if( animate )
		{
			// The string form is used because StopCoroutine(string) only stops coroutines started
			// by name. Restarting this way keeps a single wait active when increments arrive
			// quickly.
			StopCoroutine( "MoveToCurrentNotchIndexCoroutine" );
			StartCoroutine( "MoveToCurrentNotchIndexCoroutine" );
		}
		else
		{
			// Without animation the handle jumps at once; FixedUpdate then has no gap left to
			// ease.
			MoveToCurrentNotchIndex( false );
		}
	}
	
	//
	IEnumerator MoveToCurrentNotchIndexCoroutine()
	{
		WPGame wpGame = WPGame.Instance;

		if( wpGame.isMatchOver
			|| wpGame.isInHealthCountdown ) //do not play pin meter move FX while we are doing a health countdown
		{
			yield break;
		}
		
		//
		while( true )
		{
			//
			bool shown = false;
			
			// Skips the two end notches, since their pinned marker stays shown until the index
			// leaves them and would otherwise keep this wait going. Inner labels hide themselves
			// after one second.
			for( int i = 1; i < notches.Count-1; i++ )
			{
				PinMeterNotch notch = notches[i];
				if( notch != null && notch.IsMatchCountShown() )
				{
					shown = true;
					break;
				}
			}
			
			if( !shown )
			{
				break;
			}

			// Checks again next frame, so the handle starts moving only after every inner combo
			// label has gone.
			yield return null;
		}

		//
		MoveToCurrentNotchIndex( true );

		// Needs an AudioSource on this object. The two tutorial steps are requested after each
		// animated move.
		GetComponent<AudioSource>().PlayOneShot(pinMeterSound);
        TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight2_ExplainAbilityCharge");
        TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_ExplainPinMeter");
	}
	#endregion
	
	//
	public void ForcePin( int playerIndex)
	{
		// Moving by the full notch count always overshoots, so clamping lands on an end notch.
		// playerIndex 1 moves up, toward player 2's pin; any other value moves down, toward player
		// 1's. For example, with 7 notches at index 3, a value of 1 gives 3 + 7 = 10, clamped to
		// 6. cantBePinned can still stop it one notch short.
		IncrementNotchIndex( WPGame.Instance.GetNotchCount()*(playerIndex == 1 ? 1 : -1), true, true );
	}

	//
	public bool IsPlayerPinned( int playerIndex )
	{
		// Player index 0 is pinned at notch 0 and index 1 at the last notch; any other player
		// index returns false.
		if( playerIndex == 0
			&& currentNotchIndex == 0 )
		{
			return true;
		}
		
		if( playerIndex == 1
			&& currentNotchIndex == notches.Count-1 )
		{
			return true;
		}
		
		//
		return false;
	}
	
	//
	public void MoveToCurrentNotchIndex( bool animate = true )
	{
		// When animating, only the target changes; FixedUpdate eases the displayed value toward
		// it.
		destScrollbarValue = GetScrollbarValue( currentNotchIndex );
		
		if( !animate )
		{
			// Setting the current value equal to the target leaves FixedUpdate nothing to ease.
			currentScrollbarValue = destScrollbarValue;

			if( scrollbar != null )
			{
				scrollbar.value = currentScrollbarValue;
			}
		}
	}

	public void ResetCurrentMatchCount()
	{
		currentMatchCount = 0;
	}
	
	/// <summary>
	/// The target position and the displayed position, both in the scrollbar's 0–1 range.
	/// </summary>
	private float destScrollbarValue;
	private float currentScrollbarValue;
	
	//
	private float GetScrollbarValue( int notchIndex )
	{
		// Maps the index linearly, so with 7 notches index 3 becomes 3/6 = 0.5. An index out of
		// range, such as the initial -1, or a meter with fewer than two notches falls back to the
		// middle.
		if( notchIndex >= 0 && notchIndex < notches.Count && notches.Count > 1 )
		{
			return notchIndex/(notches.Count-1.0f);
		}
		
		return 0.5f;
	}

	//| ---------------------------------------------------------------------
	//| 
	//| 
	public void SetupNotches( int count )
	{
		// Old notches are removed first, so repeated calls never stack rows.
		ClearNotches();

		if( pinMeterNotchPrefab != null )
		{
			Transform parent = ( pinNotchesParent != null ) ? pinNotchesParent : this.transform;
			
			for( int i = 0; i < count; i++ )
			{
				// Only the first and last notches are built as pinned and get the pinned colour.
				bool pinned = i == 0 || i == count - 1;
				
				GameObject go = parent.InstantiateAsChild( pinMeterNotchPrefab.gameObject );
				
				if( go != null )
				{
					PinMeterNotch pinMeterNotch = go.GetComponent( typeof(PinMeterNotch) ) as PinMeterNotch;
			
					if( pinMeterNotch != null )
					{
						pinMeterNotch.Init( pinned, !pinned ? notchColor_Normal : notchColor_Pinned );
						notches.Add( pinMeterNotch );
					}
				}
			}

			// Records the requested count so Update can notice when the game's notch count
			// changes. The count stays unchanged when no prefab is set.
			notchCount = count;
		}
	}

	private void ClearNotches()
	{
		//clear list of PinMeterNotch
		foreach( PinMeterNotch pinMeterNotch in notches )
		{
			if( pinMeterNotch != null )
			{
				// Destroy takes effect at the end of the frame, while the list itself is emptied
				// at once.
				Destroy( pinMeterNotch.gameObject );
			}
		}
		
		notches.Clear();
	}
	
	//| ---------------------------------------------------------------------
	//| 
	//| 
	void Update()
	{
		if( gameObject.activeInHierarchy )
		{
			UpdateUIElements();
		}

		// A notchCount of 0 means SetupNotches has not built anything yet, which stops rebuilds
		// before Init.
		if( notchCount != 0 && WPGame.Instance.GetNotchCount() != notchCount )
		{
			SetNotchCount( WPGame.Instance.GetNotchCount() );
		}
	}

	//| ---------------------------------------------------------------------
	//| 
	//| 
	void FixedUpdate()
	{
		if( gameObject.activeInHierarchy )
		{
			if( scrollbar != null )
			{
				if( currentScrollbarValue != destScrollbarValue )
				{
					// Easing: each fixed step covers 8% of the remaining gap and snaps once the
					// gap is 0.002 or less. For example, going from 0.5 to 1.0 gives 0.54, then
					// 0.5768, and so on.
					float speed = 0.08f;
					float lowBound = 0.002f;
					
					float diff = destScrollbarValue - currentScrollbarValue;
					
					float newValue = currentScrollbarValue;
					if( Mathf.Abs( diff ) <= lowBound )
					{
						newValue = destScrollbarValue;
					}
					else
					{
						newValue += diff*speed;
					}
					
					currentScrollbarValue = newValue;
					
					//check if close enough to finish
					if( Mathf.Abs( destScrollbarValue - currentScrollbarValue ) <= lowBound )
					{
						// The second check snaps right after a step, so the next FixedUpdate finds
						// the values equal and stops refreshing.
						currentScrollbarValue = destScrollbarValue;
					}

					//
					UpdateUIElements();
				}
			}
		}
	}

	//
	private void UpdateUIElements()
	{
		WPGame wpGame = WPGame.Instance;
		
		if( wpGame == null || wpGame.Players == null || wpGame.Players.Length < 2 )
		{
			return;
		}
		
		//
		if( scrollbar != null )
		{
			scrollbar.value = currentScrollbarValue;
		}
			
		//
		if( p1Fill != null )
		{
			// fillAmount is clamped to 0–1, so the two fills always add up to one. At 0.5 with
			// offset 0.05, p1 is 0.55 and p2 is 0.45; at 1.0, p1 clamps to 1 and p2 becomes 0.
			p1Fill.fillAmount = (currentScrollbarValue + p1FillOffset);
		}
		
		if( p2Fill != null )
		{
			p2Fill.fillAmount = 1.0f - p1Fill.fillAmount;
		}
		
		//
		if( p1Glowfx != null
			&& p2Glowfx != null )
		{
			RectTransform p1GlowfxTransform = p1Glowfx.transform as RectTransform;
			RectTransform p2GlowfxTransform = p2Glowfx.transform as RectTransform;
			// The two glows grow in opposite directions. At 0.5 both are (2 + 1200) / 2 = 601
			// tall.
			p1GlowfxTransform.SetHeight( Mathf.Lerp( glowFXMinWidth, glowFXMaxWidth, currentScrollbarValue ) );
			p2GlowfxTransform.SetHeight( Mathf.Lerp( glowFXMinWidth, glowFXMaxWidth, 1.0f - currentScrollbarValue ) );
		}
	}

	//
	public int GetNotchesLeftToPin( int playerIndex )
	{
		// Returns the distance to the player's pin notch. For example, with 7 notches at index 2,
		// player 0 gets 2 and player 1 gets 4; any other index gets 0.
		switch( playerIndex )
		{
			case 0:
				return currentNotchIndex; //can you pin player 1?
			
			case 1:
				return (notches.Count-1)-currentNotchIndex; //can you pin player 2?
		}

		return 0;
	}

	//
	public int GetNotchCount()
	{
		return notches != null ? notches.Count : 0;
	}

	private int notchCount = 0;

	//
	public void SetNotchCount( int count )
	{
		// Ratio is taken against the old last index before the rebuild: index 3 of 6 becomes
		// floor(9 * 0.6) = 5 on a 10-notch meter.
		float notchRatio = notchCount > 1 ? currentNotchIndex/(float)(notchCount-1) : 0.5f;

		SetupNotches( count );

		// notchCount already holds the rebuilt count here. The move is non-animated, so no combo
		// labels appear.
		int newIndex = Mathf.FloorToInt( (notchCount-1)*notchRatio );
		SetCurrentNotchIndex( newIndex, false );
		MoveToCurrentNotchIndex( false );
	}

	private int freezeCounter = 0;

	public void AddFreezeCounter( int amount )
	{
		// The lock tween plays only when a positive amount starts a freeze from zero. The unlock
		// tween plays only when a negative amount brings the counter to zero. The counter never
		// goes below zero.
		if( freezeCounter == 0 && amount > 0 && lockMeterTween != null )
		{
			UpdateLockTweenParams();
			lockMeterTween.Play();
		}

		freezeCounter += amount;

		if( freezeCounter < 0 )
		{
			freezeCounter = 0;
		}
		
		//
		if( lockedTurnsText != null )
		{
			lockedTurnsText.text = freezeCounter.ToString();
		}

		if( freezeCounter == 0 && amount < 0 && unlockMeterTween != null  )
		{
			unlockMeterTween.Play();
		}
	}

	private bool frozenForAbilityUsage = false;

	public void FreezeForAbilityUsage()
	{
		// This flag is separate from the turn counter and is cleared by ProcessPinMeterFreeze.
		frozenForAbilityUsage = true;
	}

	public void UnfreezeForAbilityUsage()
	{
		frozenForAbilityUsage = false;
	}

	public bool IsFrozen()
	{
		return frozenForAbilityUsage || freezeCounter > 0;
	}

	/// <summary>
	/// Per-turn tick: takes one turn off the counter, plays the unlock tween when it reaches zero,
	/// refreshes the text, and always clears the ability freeze.
	/// </summary>
	public void ProcessPinMeterFreeze()
	{
		if( freezeCounter > 0 )
		{
			freezeCounter--;

			if( freezeCounter == 0 
				&& unlockMeterTween != null )
			{
				unlockMeterTween.Play();
			}
		}

		if( lockedTurnsText != null )
		{
			lockedTurnsText.text = freezeCounter.ToString();
		}

		frozenForAbilityUsage = false;
	}
	
	//----------------------------------------------------------------------------------------
	//Tween Stuff for Pinned Meter Lock
	[Header("Pin Meter Lock FX")]
	public GameObject hudCanvas;
	
	public GameObject unlockFXPrefab;
	
	public LORNETIATextMeshProUGUI lockedTurnsText;
	
	public Transform[] lockChainsTransforms;
	public Transform[] lockChainsTargets;
	public UITweenController lockMeterTween;
	public UITweenController unlockMeterTween;
	
	private void UpdateLockTweenParams()
	{
		//Escape if there is no lockTween
		if( lockMeterTween == null ) {return;}
		
		// Chains 2 and 3 start at the handle. Positions are converted to centred canvas units:
		// viewport value times canvas size, minus half the size. For example, viewport x 0.75 on a
		// 1000-wide canvas gives 250. This needs at least four chains, four targets, four
		// TweenWidth components and two TweenRotation components.
		Vector3 handlePos = scrollbar.handleRect.position;
		
		lockChainsTransforms[2].position = handlePos;
		lockChainsTransforms[3].position = handlePos;
		
		//
		RectTransform hudCanvasRect = hudCanvas.GetComponent<RectTransform>();
		Canvas theCanvas = hudCanvas.GetComponent<Canvas>();
		Camera theCam = theCanvas.worldCamera;
		
		Vector3[] originPosConvert = new Vector3[4];
		Vector3[] destPosConvert = new Vector3[4];
		
		for( int i = 0; i < 4; i++ )
		{
			Vector3 v3Origin = theCam.WorldToViewportPoint( lockChainsTransforms[i].position );
			Vector3 v3Pos = new Vector3(
				( ( v3Origin.x * hudCanvasRect.sizeDelta.x ) - ( hudCanvasRect.sizeDelta.x * 0.5f ) ),
				( ( v3Origin.y * hudCanvasRect.sizeDelta.y ) - ( hudCanvasRect.sizeDelta.y * 0.5f ) ),
				0 );
			
			originPosConvert[i] = v3Pos;
			
			Vector3 v3Dest = theCam.WorldToViewportPoint( lockChainsTargets[i].position );
			v3Pos = new Vector3(
				( ( v3Dest.x * hudCanvasRect.sizeDelta.x ) - ( hudCanvasRect.sizeDelta.x * 0.5f ) ),
				( ( v3Dest.y * hudCanvasRect.sizeDelta.y ) - ( hudCanvasRect.sizeDelta.y * 0.5f ) ),
				0 );
			destPosConvert[i] = v3Pos;
		}
		
		//
		float[] fromWidthTween = new float[4];
		float[] rotDegreesTween = new float[4];
		
		for( int i = 0; i < 4; i++ )
		{
			// Each chain's tween width is the canvas distance from its start to its target.
			fromWidthTween[i] = Vector3.Distance( originPosConvert[i], destPosConvert[i] );
			
			Vector3 pos = destPosConvert[i] - originPosConvert[i];
			rotDegreesTween[i] = Vector3.Angle( pos, transform.right );
		}
		
		// Vector3.Angle is unsigned (0–180), so each chain's angle is remapped for its side: chain
		// 0 mirrored, chain 2 negated, chain 3 turned by 180.
		rotDegreesTween[0] = (180 - rotDegreesTween[0]);
		rotDegreesTween[2] *= -1;
		rotDegreesTween[3] -= 180;
		
		//
		TweenWidth[] tweenWidths = lockMeterTween.GetComponents<TweenWidth>();
		
		for( int i = 0; i < 4; i++ )
		{
			tweenWidths[i].to = fromWidthTween[i];
		}
		
		TweenRotation[] tweenRots = lockMeterTween.GetComponents<TweenRotation>();
		tweenRots[0].to = new Vector3( 0f, 0f, rotDegreesTween[0] );
		tweenRots[1].to = new Vector3( 0f, 0f, rotDegreesTween[1] );
		
		// Chains 2 and 3 are rotated directly instead of tweened. Rotate adds to their current
		// rotation.
		lockChainsTransforms[2].Rotate( 0, 0, rotDegreesTween[2] );
		lockChainsTransforms[3].Rotate( 0, 0, rotDegreesTween[3] );
	}
	
	public void FireUnlockParticle()
	{
		if( unlockFXPrefab != null )
		{
			scrollbar.handleRect.InstantiateAsChild( unlockFXPrefab );
		}
	}
	
	//
	public void SetPinnedFX( bool isP1, bool isPinned = true )
	{
		// Each call changes only one side. The pinned light follows isPinned and that side's
		// handle glows do the opposite.
		if( isP1 )
		{
			if( pinnedLightP1 != null )
			{
				pinnedLightP1.SetActive( isPinned );
			}

			foreach( GameObject handleGlowP1 in handleGlowsP1 )
			{
				if( handleGlowP1 != null )
				{
					handleGlowP1.SetActive( !isPinned );
				}
			}
		}

		if( !isP1 )
		{
			if( pinnedLightP2 != null )
			{
				pinnedLightP2.SetActive( isPinned );
			}

			foreach( GameObject handleGlowP2 in handleGlowsP2 )
			{
				if( handleGlowP2 != null )
				{
					handleGlowP2.SetActive( !isPinned );
				}
			}
		}

	}

	//
	public void SetWarningLight( bool isP1, bool lightOn )
	{
		// Uses the same light objects as SetPinnedFX but leaves the handle glows alone.
		if( isP1 )
		{
			if( pinnedLightP1 != null )
			{
				pinnedLightP1.SetActive( lightOn );
			}
		}

		if( !isP1 )
		{
			if( pinnedLightP2 != null )
			{
				pinnedLightP2.SetActive( lightOn );
			}
		}
	}

	//
	#region danger fx
	public UITweenController dangerState_1_Tween;
	public UITweenController dangerState_2_Tween;
	public UITweenController dangerState_3_Tween;

	public void updateDangerIcons( int pinCount )
	{
		// Only counts 1 to 3 play a tween; other values do nothing.
		switch( pinCount )
		{
			//mark1
			case 1:
				dangerState_1_Tween.Play();
				break;

			//mark2
			case 2:
				dangerState_2_Tween.Play();
				break;

			//mark3
			case 3:
				dangerState_3_Tween.Play();
				break;
		}
	}
	#endregion
	#region domination sequence
	//
	[Header( "DOMINATION! Sequence" )]
	public LORNETIATextMeshProUGUI breakoutDamageText;
	public UITweenController showDominationPlayer;
	public UITweenController hideDominationPlayer;
	public UITweenController showDominationOpp;
	public UITweenController hideDominationOpp;
	public UITweenController pulseTargetDomNumberTween;

	public bool setBreakoutDamage( int pinnedGemCount, bool allowPulse )
	{
		// Returns true whenever the text is active, even if unchanged, and false when it is
		// missing or hidden. The pulse plays only when the number changes.
		if( breakoutDamageText != null
		   && breakoutDamageText.gameObject.activeSelf )
		{
			if( breakoutDamageText.text == pinnedGemCount.ToString() )
			{
				return true;
			}
			
			breakoutDamageText.text = pinnedGemCount.ToString();
			
			if( allowPulse && pulseTargetDomNumberTween != null )
			{
				pulseTargetDomNumberTween.Play();
			}
			
			return true;
		}
		
		return false;
	}

	private PlayerType pinnedPlayerShownTween;

	public void showDominationTween( PlayerType pinnedPlayer )
	{
		// Remembered so hideDominationTween plays the hide tween for the same side.
		pinnedPlayerShownTween = pinnedPlayer;

		var tween = pinnedPlayer == PlayerType.User ? showDominationPlayer : showDominationOpp;

		if( tween != null )
		{
			tween.Play();
		}
	}

	public bool IsDominationTweenPlaying()
	{
		return showDominationOpp != null && showDominationOpp.AnyTweenPlaying();
	}

	public void hideDominationTween()
	{
		var tween = pinnedPlayerShownTween == PlayerType.User ? hideDominationPlayer : hideDominationOpp;
		
		if( tween != null )
		{
			tween.Play();
		}
	}
	#endregion
}
