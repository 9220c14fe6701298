/*
 * Drives a tutorial hand image that slides from target to target. Setup loads the targets and
 * places the hand on the first one. Update fades the alpha first and moves the hand only once the
 * fade has finished, while FixedUpdate ramps the velocity up to a cap. After the last target the
 * hand fades out, and then Reset restarts the pass, reversing direction unless only the first grid
 * cell may be tapped. Requests to show the hand while the puzzle is not in play are held back
 * until it is.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class TutorialHand : MonoBehaviour {

	public float ACCELERATION = 0.5f;
	public float MAX_VELOCITY = 0.3f;
	public float FADE_SPEED = 1f;

    public AudioClip HandHideSound;
    public AudioClip HandShowSoundOnce;
    public AudioClip HandShowSoundRepeat;

	// target slide positions for tutorial hand
	private List<GameObject> tutorialHandSlideTargets;
    private List<PZGameGridCell> tutorialGridCells;

	// current slide target index (-1 if not sliding)
	int gcIndex;

	// current slide direction (-1, 0, or 1)
	int currDir = 1;
	
	// movement related
	float velocity;
	Vector3 dest;

	// fade related
	float alpha, destAlpha;

	// ui
	UnityEngine.UI.Image handImage;

	bool needToSetVisible;
	bool visible;
    private bool onlyAllowTappingOnFirstGridCell;

    void Awake() {
		handImage = GetComponentInChildren(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;
	}
 
    /// <summary>
    /// Grid-cell paths override the speed tuning. tutorialGridCells is assigned after the inner
    /// Setup because that call nulls it; otherwise the cells that get bounced would be lost.
    /// </summary>
    public void Setup(List<PZGameGridCell> list, bool onlyallowTappingOnFirstGridCell) {
        ACCELERATION = 200;
        MAX_VELOCITY = 200;
        List<GameObject> gOList = new List<GameObject>();
        foreach (PZGameGridCell gc in list)
        {
            gOList.Add(gc.gameObject);
        }
        Setup(gOList, onlyallowTappingOnFirstGridCell);
        tutorialGridCells = list;
    }


    public void Setup(List<GameObject> list, bool onlyallowTappingOnFirstGridCell) {
        tutorialHandSlideTargets = list;
        tutorialGridCells = null;
        onlyAllowTappingOnFirstGridCell = onlyallowTappingOnFirstGridCell;
        currDir = 1;
        gcIndex = 0;
        GetDest();
        transform.position = dest;
        alpha = 0f;
        destAlpha = 1f;
        LORNETIASoundPlayer.Instance.PlayOneShot(HandShowSoundOnce, false);
        UpdateAlpha();
    }

    private void GetDest()
    {
        // If gcIndex is out of range, dest stays at the current position, so the hand holds still.
        dest = transform.position;
        if (tutorialHandSlideTargets != null && gcIndex >= 0 && gcIndex < tutorialHandSlideTargets.Count)
        {
            GameObject go = tutorialHandSlideTargets[gcIndex];
            dest = go.transform.position;

            Object[] cams = FindObjectsOfType(typeof(Camera));

            Camera srcCam = LORNETIAUtils.FindCameraForLayer(go.gameObject.layer, cams);
            Camera dstCam = LORNETIAUtils.FindCameraForLayer(gameObject.layer, cams);

            // When the target and the hand are drawn by different cameras, the target's position
            // goes through screen space, so the hand lands over the target on screen.
            if (srcCam != null && dstCam != null && srcCam != dstCam)
            {
                dest = srcCam.WorldToScreenPoint(dest);
                dest = dstCam.ScreenToWorldPoint(dest);
            }
        }
    }

	// Update is called once per frame
	void Update () {
		if (needToSetVisible && 
		    PZGame.Instance != null && 
		    PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play) {

			needToSetVisible = false;
			SetVisible(visible);
		}

		if (handImage != null && 
		    handImage.enabled && 
		    tutorialHandSlideTargets != null && 
		    tutorialHandSlideTargets.Count > 0) {

			if (alpha != destAlpha) {
				float alphaA = destAlpha - alpha;

				// Alpha moves toward destAlpha at FADE_SPEED per second; with FADE_SPEED 1, fading
				// from 0 to 1 takes about one second.
				alpha += Mathf.Sign(alphaA) * FADE_SPEED * Time.deltaTime;

				float alphaB = destAlpha - alpha;
				
				// A sign flip means this step overshot, so alpha snaps exactly to destAlpha.
				// Without the snap, movement would never start, because it waits for alpha to
				// equal destAlpha.
				if (System.Math.Sign(alphaA) != System.Math.Sign(alphaB)) {
					alpha = destAlpha;
				}

				UpdateAlpha();

			} else if ((currDir > 0 && gcIndex < tutorialHandSlideTargets.Count) ||
			           (currDir < 0 && gcIndex >= 0)) {
				Vector3 currPos = transform.position;

				Vector3 dir = dest - currPos;
				
				currPos += dir.normalized * velocity * Time.deltaTime;
				
				Vector3 newDir = dest - currPos;
				
				// A negative dot product means this frame's step passed dest, so the hand snaps to
				// dest instead of jittering around it.
				float dot = Vector3.Dot(dir, newDir);
				
				if (dot < 0f || currPos == dest) {
					// snap and move on to next target
					transform.position = dest;
					
                    if(tutorialGridCells != null) {
                        // This is read before gcIndex advances, so the bounced cell is the one
                        // just reached.
                        PZGameGridCell gc = tutorialGridCells[gcIndex];
                        if(gc != null && gc.block != null) {
                            gc.block.Bounce();
                        }
                    }

					gcIndex += currDir;
					
					GetDest();

					// Past the end of the path, the hand fades out and stops. Once alpha reaches
					// 0, the else branch below restarts the pass.
					if ((currDir > 0 && gcIndex >= tutorialHandSlideTargets.Count) ||
					    (currDir < 0 && gcIndex < 0)) {

						destAlpha = 0f;
						velocity = 0f;

                        LORNETIASoundPlayer.Instance.PlayOneShot(HandHideSound, false);

					}
				} else {

					transform.position = currPos;
				}
			} else {
                // The direction flips before Reset, because Reset reads currDir to choose the
                // first or the last target.
                if (!onlyAllowTappingOnFirstGridCell) {
                    currDir *= -1;
                }
                Reset();				
			}
		}
	}

	void FixedUpdate() {
		// In FixedUpdate, Time.deltaTime is the fixed step, so velocity grows by ACCELERATION per
		// second up to MAX_VELOCITY. Reset and the end of a pass set it back to 0.
		velocity += ACCELERATION * Time.deltaTime;
		
		if (velocity > MAX_VELOCITY) {
			velocity = MAX_VELOCITY;
		}
	}

	public void SetVisible(bool v) {
		// Only showing is deferred; hiding takes effect at once.
		if (PZGame.Instance != null && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play && v) {
			needToSetVisible = true;
			visible = v;
		} else {
			DoSetVisible (v);
		}
	}

	void DoSetVisible(bool v) {
		if (handImage != null) {
			handImage.enabled = v;
		}
		needToSetVisible = false;
	}

	public void Reset() {
        if (currDir > 0)
        {
		    gcIndex = 0;
        }
        else
        {
            // tutorialHandSlideTargets must already be set by Setup.
            gcIndex = tutorialHandSlideTargets.Count - 1;
        }
        GetDest();
		transform.position = dest;

		velocity = 0;

		alpha = 0f;
		destAlpha = 1f;
		UpdateAlpha();

        LORNETIASoundPlayer.Instance.PlayOneShot(HandShowSoundRepeat, false);

	}

	void UpdateAlpha() {
		Color col = handImage.color;
		col.a = alpha;
		handImage.color = col;
	}
}
