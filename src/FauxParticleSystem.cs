/*
 * Fakes a particle system with UI Images. Source Images are cloned into a fixed pool, and each
 * spawned particle is one pool slot whose tween components get freshly randomized from and to
 * values and a lifetime before its controller plays. InitSystem sizes and builds the pool and
 * hides the sources. Update runs a spawn timer and calls CreateNewParticle, cycling
 * curParticleIndex through the pool. One-shot and die-out modes stop spawning, wait out the
 * lifetimes, then ResetFPS destroys the clones and clears all state. In the editor the preview
 * toggle drives the same path.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityEngine.UI;

// Update also runs in edit mode, and there it returns early unless the preview toggle is on.
[ExecuteInEditMode] //For preview in editor
#pragma warning disable CS0618 // Type or member is obsolete
public class FauxParticleSystem : MonoBehaviour {
    [Header("Previewing")]
    [Tooltip("Activate Ediotr Preview.  You may need to hit the PreviewTick box as well to get it started.  Note that Alphas tend to flicker at the start of Preview.")]
    public bool preview;

    /// <summary>
    /// Remembers whether a preview is running, so Update can react once each time the preview
    /// toggle flips.
    /// </summary>
    bool isPreviewing;


    [Tooltip("Changes something in the Editor allowing Update to fire.  Click this a few times if the Preview won't start.")]
    public bool previewTick;


    /// <summary>
    /// In play mode the system is built once here; in the editor, building waits for the preview
    /// toggle.
    /// </summary>
    void Start() {
        if (Application.isPlaying) {
            InitSystem();
        }
    }

    #region Private Vars

    /// <summary>
    /// The pool of cloned Images. It is null until InitSystem builds it and again after ResetFPS,
    /// and Update does nothing while it is null.
    /// </summary>
    private Image[] particles;
    #endregion Private Vars

    /// <summary>
    /// In a build, ResetFPS deactivates the object after teardown, so enabling it again rebuilds
    /// the pool and lets it play again.
    /// </summary>
    void OnEnable() {
        if(isDestroyed && Application.isEditor == false) {
            InitSystem();
        }
    }
    #region Header: Playback
    [Header("Playback")]

    [Tooltip("Used to pause new particle generation, or allow it to burn out naturally.")]
    public bool isPaused;

    [Tooltip("Simulates a system in progress at start, however there are some visual glitches with how curves are interpretted.")]
    public bool WarmUp;

    /// <summary>
    /// The value is in seconds. InitSystem uses it as the first spawn target, so the first particle
    /// appears once rateTicker has counted up to it.
    /// </summary>
    [Tooltip("Start Delay before system begins.  May break editor preview and not work well with WarmUp.")]
    public int StartDelay;

    /// <summary>
    /// Update draws a fresh wait from this range after every spawn tick.
    /// </summary>
    [Header("Random Delay Range Between Particles")]
    [Tooltip("Time in seconds between new particle creation.   Random range X - Y.")]
    public Vector2 delayRange;


    /// <summary>
    /// A lifetime is drawn per particle and used as the duration of all its tweens. Y also sizes
    /// the auto pool and sets the one-shot teardown wait.
    /// </summary>
    [Header("Random Lifetime Range in seconds")]
    [Tooltip("Time in seconds for Tween duration.   Random range X - Y.")]
    public Vector2 lifetimeRange;

    #endregion Header: Playback
    #region Header: Looping
    /// <summary>
    /// When this is not -1, the first spawn tick fires this many particles together, and the system
    /// then goes into teardown.
    /// </summary>
    [Header("Looping Options")]
    [Tooltip("Number of particle shot at once, then system deactivates itself.  -1 for FALSE.")]
    public int OneShotCount = -1;
    [Tooltip("Number of particles to generate before deactivating itself.  -1 for FALSE.")]
    public int DieOutCount = -1;

    /// <summary>
    /// Counts particles created in die-out or one-shot mode; Update compares it with DieOutCount.
    /// </summary>
    private int DieOutCounter;
    /// <summary>
    /// The longest lifetime handed out so far, or lifetimeRange.y in one-shot mode. Update waits
    /// this long after spawning stops before calling ResetFPS.
    /// </summary>
    private float DieOutCountDownTotal;
    /// <summary>
    /// Seconds elapsed since spawning stopped.
    /// </summary>
    private float DieOutCountDownCurrent;

    /// <summary>
    /// -1 turns this off. Otherwise it is used as a Lerp weight: 0 keeps the random offset and 1
    /// replaces it with a random value between 0 and that offset.
    /// </summary>
    [Tooltip("0 - 1, percent change to cluster new particle near center point of system")]
    public float chanceOffsetTowardsCenter = -1;
    /// <summary>
    /// -1 turns this off. Otherwise CreateNewParticle rerolls the X offset up to ten times to keep
    /// it at least this far from the previous one.
    /// </summary>
    [Tooltip("Minimum distance in which new Random Offset should be set in relation to the previous X.  Ensures particle system spreads out over time.")]
    public float offsetThresholdX = -1;
    [Tooltip("Minimum distance in which new Random Offset should be set in relation to the previous Y.  Ensures particle system spreads out over time.")]
    public float offsetThresholdY = -1;
    /// <summary>
    /// The pool slot that the next CreateNewParticle will fill; IncrementParticleIndex wraps it.
    /// </summary>
    private int curParticleIndex;
    /// <summary>
    /// Seconds counted since the last spawn tick. A tick fires once this reaches rateTarget.
    /// </summary>
    private float rateTicker;
    private float rateTarget;
    private bool OneShotFired;
    private bool isDestroyed;
    /// <summary>
    /// The previous random position offset, which the threshold rerolls compare against.
    /// </summary>
    private Vector2 lastOffsetPosition;
    #endregion Header: Looping

    #region Header: Particles
    [Header("Create Copies of Source to Max Amt")]
    [Tooltip("Limits number of partciles generated.  -1 to auto-caluclate based on delay & lifetime.")]
    public int maxParticles = -1;

    /// <summary>
    /// The pool size InitSystem settles on. The pool is only built while particles is null, so a
    /// new value takes effect only after ResetFPS.
    /// </summary>
    private int actualMaxParticles = 1;
    #endregion Header: Particles


    #region Position
    [Header("Tween Position")]
    [Tooltip("Applies Tween Position to particle")]
    public bool isTweenPos;

    [Tooltip("Amplitude of horizontal translation.  X is From value, Y is To vale.")]
    public Vector2 posXAmp;
    [Tooltip("Amplitude of vertical translation.  X is From value, Y is To vale.")]
    public Vector2 posYAmp;

    [Tooltip("Random Range X - Y added to the From value, affects X")]
    public Vector2 posXRandom;
    [Tooltip("Random Range X - Y added to the From value, affects Y")]
    public Vector2 posYRandom;

    [Tooltip("Random Range X - Y added to the To value, affects X")]
    public Vector2 posXToRandom;
    [Tooltip("Random Range X - Y added to the To value, affects Y")]
    public Vector2 posYToRandom;

    [Tooltip("Instead of using a random range, it will use either/or Ranom values.  The effect is particles travel from the edges of one bounding square to another.")]
    public bool isToOrFromRandomEdge;

    [Tooltip("Random Range X - Y added to both From and To values, affects X")]
    public Vector2 posXRandomOffset;
    [Tooltip("Random Range X - Y added to both From and To values, affects Y")]
    public Vector2 posYRandomOffset;

    [Tooltip("Animation Curve applied to the Tween.  No curve will result in error.")]
    public AnimationCurve posCurve;

    #endregion Position
    #region Rotation
    [Header("Tween Rotation")]
    [Tooltip("Applies Tween Rotation to particle")]
    public bool isTweenRotation;

    [Tooltip("Amplitude of rotation.  X is From value, Y is To vale.")]
    public Vector2 rotationAmp;

    [Tooltip("Random Range X - Y added to the From value.")]
    public Vector2 rotationRandom;

    [Tooltip("Random Range X - Y added to the To value.")]
    public Vector2 rotationToRandom;

    [Tooltip("Instead of Random Ranges, with use either Min or Max, but not both.  The effect create some particles moving clockwise, others counter clockwise, but never in between with a low movement range.")]
    public bool isRotEitherOrRandom;

    [Tooltip("Random Range X - Y added to both From and To values")]
    public Vector2 rotationRandomOffset;

    [Tooltip("Animation Curve applied to the Tween.  No curve will result in error.")]
    public AnimationCurve rotationCurve;

    /// <summary>
    /// Running balance of From picks in either-or rotation mode: +1 for a low-end pick and -1 for a
    /// high-end pick. It is kept near zero so that neither direction dominates for long.
    /// </summary>
    private int rotEitherOrMean;
    /// <summary>
    /// The same balance for the To picks.
    /// </summary>
    private int rotToEitherOrMean;
    #endregion Rotation
    #region Scale
    [Header("Tween Scale")]
    [Tooltip("Applies Tween Scale to particle")]
    public bool isTweenScale;

    [Tooltip("Amplitude of horizontal scale.  X is From value, Y is To vale.")]
    public Vector2 scaleXAmp;
    [Tooltip("Amplitude of vertical scale.  X is From value, Y is To vale.")]
    public Vector2 scaleYAmp;

    [Tooltip("Random Range X - Y added to the From value, affects X")]
    public Vector2 scaleXRandom;
    [Tooltip("Random Range X - Y added to the From value, affects Y")]
    public Vector2 scaleYRandom;

    [Tooltip("Random Range X - Y added to the To value, affects X")]
    public Vector2 scaleXToRandom;
    [Tooltip("Random Range X - Y added to the To value, affects Y")]
    public Vector2 scaleYToRandom;

    [Tooltip("Random Range X - Y added to both From and To values, affects X")]
    public Vector2 scaleXRandomOffset;
    [Tooltip("Random Range X - Y added to both From and To values, affects Y")]
    public Vector2 scaleYRandomOffset;

    [Tooltip("Randomly flips X scale for mirrored image, horizontally")]
    public bool isRandomFlipX;
    [Tooltip("Randomly flips Y scale for mirrored image, vertically")]
    public bool isRandomFlipY;

    [Tooltip("All Y values will match X values")]
    public bool isLockAspect;

    [Tooltip("Animation Curve applied to the Tween.  No curve will result in error.")]
    public AnimationCurve scaleCurve;
    #endregion Scale
    #region Alpha
    [Header("Tween Alpha")]
    [Tooltip("Applies Tween Alpha to particle")]
    public bool isTweenAlpha;

    [Tooltip("Amplitude of alpha range.  X is From value, Y is To vale.")]
    public Vector2 alphaAmp;

    [Tooltip("Random Range X - Y added to the From value.")]
    public Vector2 alphaRandom;

    [Tooltip("Random Range X - Y added to the To value.")]
    public Vector2 alphaToRandom;

    [Tooltip("Animation Curve applied to the Tween.  No curve will result in error.")]
    public AnimationCurve alphaCurve;

    #endregion Alpha
    #region Colors

    [Header("Tween Color")]
    [Tooltip("Applies Tween Color to particle If Tween Alpha is NOT set.  Otherwise randomly picks a color from colors array to tint the partcile, other parameters ignored and no Tween Color added.")]
    public bool isTweenColor;

    [Tooltip("Colors to use in the system.  If also using Tween Alpha, these colors are randomly applied to aprtciles, alpha values ignored.")]
    public Color[] colors;

    [Tooltip("Uses a random color from above in the From slot.  Else, uses first index.")]
    public bool isFromColorRandom;
    [Tooltip("Uses a random color from above in the To slot.  Else, uses last index.")]
    public bool isToColorRandom;

    [Tooltip("Animation Curve applied to the Tween.  No curve will result in error.")]
    public AnimationCurve colorCurve;
    #endregion Colors





    #region Source Particles
    [Header("Particle Source")]
    [Tooltip("Source Image(s) used to generate particles in the system")]
    public Image[] sourceParticles;

    #endregion Source Particles






    // Update is called once per frame
    void Update() {
        // A change of the preview toggle starts or stops the system and skips spawning for that
        // frame.
        if (preview && !isPreviewing) {
            //start preview
            isPreviewing = true;
            StartPreview();
            transform.position += Vector3.zero;
            return;
        } else if (!preview && isPreviewing) {
            //stop preview
            StopPreview();
            // Clearing isPreviewing only after ResetFPS keeps this branch from running again until
            // preview is turned back on.
            isPreviewing = false;
            return;
        } else {
            //updating at normal game time
            if (!Application.isPlaying && !isPreviewing && !preview) { return; }
        }


        // Nothing to drive before InitSystem builds the pool, or after teardown.
        if (particles == null || isDestroyed) {
            return;
        }

        // Once a die-out or one-shot system stops spawning, it waits for the longest lifetime
        // handed out, then tears itself down. A one-shot system enters this branch once its burst
        // has fired.
        if ((DieOutCount != -1 && DieOutCounter >= DieOutCount) || (OneShotCount != -1 && OneShotFired)) {//hit our die out limit
            // A positive total is needed before ResetFPS runs; until then the elapsed time keeps
            // adding up.
            if (DieOutCountDownCurrent > DieOutCountDownTotal && DieOutCountDownTotal > 0) {
                ResetFPS();
            } else {
                DieOutCountDownCurrent += Time.deltaTime;
            }
            return;
        }

        // Example: with delayRange (0.2, 0.5) a tick might draw 0.3, and the next spawn fires once
        // the summed frame times reach at least 0.3.
        if (rateTicker >= rateTarget) {
            //move to next particle
            IncrementParticleIndex();

            //reset ticker
            rateTicker = 0;
            rateTarget = Random.Range(delayRange.x, delayRange.y);

            // The burst advances the index after each particle, so OneShotCount particles land in
            // separate slots when the pool is at least that large; auto sizing makes it exactly
            // that size. While paused, a one-shot system neither fires nor enters teardown.
            if (OneShotCount != -1 && OneShotFired == false && !isPaused) {//one shot, play all at once
                OneShotFired = true;
                for (int x = 0; x < OneShotCount; x++) {
                    CreateNewParticle();
                    IncrementParticleIndex();
                }
            } else if (OneShotCount == -1 && !isPaused) {//normal behavior

                CreateNewParticle();
            }
        } else {
            // A frame that fires a tick does not add its deltaTime, so any overshoot past
            // rateTarget is dropped.
            rateTicker += Time.deltaTime;
        }





    }

    /// <summary>
    /// Sizes the pool, builds it if it is absent, hides the sources and clones, sets up the first
    /// spawn delay and optionally warms up. It is called from Start in play mode, from OnEnable
    /// after teardown, and from StartPreview.
    /// </summary>
    void InitSystem() {

        isDestroyed = false;

        if (maxParticles == -1) {//auto calculate
            if (OneShotCount != -1) {//Calculate for one shot
                actualMaxParticles = OneShotCount;
            } else if (delayRange.x > 0) {
                // Enough slots for every particle alive at once. A lifetime max of 2 s over a
                // minimum delay of 0.5 s gives ceil(4) = 4 slots, and the result is never below 1.
                actualMaxParticles = Mathf.Max(1, Mathf.CeilToInt(lifetimeRange.y / delayRange.x));
            } else {//default to something if Delay is 0
                // With a zero or negative minimum delay the pool holds a single slot, so every
                // spawn reuses it.
                actualMaxParticles = 1;
            }
        } else {//Use Deginated Max
            actualMaxParticles = maxParticles;
        }



        // The pool is only built when absent, so a repeat call while a pool exists just hides
        // everything again and resets the first delay.
        if (particles == null) {
            particles = new Image[actualMaxParticles];
            int sourceIndex = 0;

            for (int i = 0; i < actualMaxParticles; i++) {
                //Duplicate Images
                if ((sourceParticles != null) && (sourceParticles.Length > 0)) {
                    // Sources are reused in turn: with 2 sources and 5 slots, the clones come from
                    // sources 0, 1, 0, 1, 0.
                    if (sourceIndex > sourceParticles.Length - 1) {
                        sourceIndex = 0;
                    }
                    var particle = sourceParticles[sourceIndex].transform.parent.InstantiateAsChild(sourceParticles[sourceIndex].gameObject);
                    particles[i] = particle.GetComponent<Image>();
                    sourceIndex += 1;
                }
            }
        }
        //hide all source
        if (sourceParticles != null) {
            for (int i = 0; i < sourceParticles.Length; i++) {
                if (sourceParticles[i] != null) {
                    sourceParticles[i].gameObject.SetActive(false);
                }
            }
        }
        //make sure all copies are disabled too
        if (particles != null) {
            // Clones start hidden, and CreateNewParticle shows each slot when it spawns.
            for (int i = 0; i < particles.Length; i++) {
                if (particles[i] != null) {
                    particles[i].gameObject.SetActive(false);
                }
            }
        }
        //start ticker at start delay if applicable
        if (StartDelay > 0) {
            rateTarget = StartDelay;
        } else {
            rateTarget = 0;
        }

        // Warm-up runs only when not paused, and it fills the pool with particles that are already
        // partway through their tweens.
        if (WarmUp && !isPaused) { //Start the system as if it'd ran the full burn out time
            SimulatePastParticles();
        }
    }

    //this will prep all applicable tweens to exist in their relative to Lifetime positions BEFORE first positions appear
    void SimulatePastParticles() {
        // Example with 5 slots: maxParts is 4 and aggStep 0.25, so fromPct runs 0.75, 0.5, 0.25
        // and 0. The last value is skipped, so three particles start 75%, 50% and 25% of the way
        // through their tweens.
        int maxParts = actualMaxParticles - 1;
        if (maxParts <= 0) {
            return; //only one particle, can stop here
        }



        float aggStep = 1f / (maxParts); //allows us to get a 0 - 1 step correlation based on total count of particles & their desired offsets
        float fromPct = 1;

        for (int i = 0; i < maxParts; i++) { //run particles not scene by looping X backwards in time, incrementing index while we're at it
            fromPct -= aggStep;
            if (fromPct <= 0 || fromPct >= 1) {
                continue;
            }
            // Each warm particle takes the next slot, just as normal spawning does.
            IncrementParticleIndex();

            CreateNewParticle(fromPct);

        }

    }

    /// <summary>
    /// Fills slot curParticleIndex: it draws a lifetime, sets from, to and duration on each enabled
    /// tween, shows the Image and plays its controller. ffwdPct of -1 means a normal start; a value
    /// between 0 and 1 starts each tween that far along, with only the remaining share of the
    /// duration.
    /// </summary>
    void CreateNewParticle(float ffwdPct = -1) { //percent tells the fast forward what % forward it should be

        // Controllers are added to every clone on the first spawn and reused after that; ResetFPS
        // drops this list along with the pool.
        if (tweenControllers == null) {
            tweenControllers = new List<UITweenController>();
            for (int i = 0; i < particles.Length; i++) {
                UITweenController tCntrlParticle = particles[i].gameObject.AddComponent<UITweenController>();
                tCntrlParticle.DisableInput = false;
                tCntrlParticle.EnableOnPlayIfDisabled = false;
                tCntrlParticle.ResetOnPlay = true;
                tweenControllers.Add(tCntrlParticle);
            }
        }


        UITweenController controllerParticle = tweenControllers[curParticleIndex];

        // All tweens of this particle get the same duration.
        float duration = Random.Range(lifetimeRange.x, lifetimeRange.y);

        // Counts this spawn toward DieOutCount and stretches the teardown wait to the longest
        // lifetime so far. One-shot mode instead fixes the wait at lifetimeRange.y, the top of the
        // range.
        if ((DieOutCount != -1) || (OneShotCount != -1)) {
            DieOutCounter++;
            //drop out counter
            float max = duration;
            DieOutCountDownTotal = Mathf.Max(DieOutCountDownTotal, max);

            if (OneShotCount != -1) {
                DieOutCountDownTotal = lifetimeRange.y;
            }
        }



        if (isTweenPos) {

            float randomOffsetX = Random.Range(posXRandomOffset.x, posXRandomOffset.y);
            float randomOffsetY = Random.Range(posYRandomOffset.x, posYRandomOffset.y);

            int xCount = 0;
            int yCount = 0;
            // Rerolls happen only when the range is wider than twice the threshold, and at most
            // ten times, after which the last draw stands. Example: with range (-100, 100),
            // threshold 30 and a previous X of 10, a draw of 25 is within 30 and is drawn again.
            if (offsetThresholdX != -1 && GetDifference(posXRandomOffset.x, posXRandomOffset.y) > offsetThresholdX * 2) {
                while (Mathf.Abs(randomOffsetX - lastOffsetPosition.x) < offsetThresholdX && xCount < 10) {
                    xCount++;
                    randomOffsetX = Random.Range(posXRandomOffset.x, posXRandomOffset.y);
                }
            }
            if (offsetThresholdY != -1 && GetDifference(posYRandomOffset.x, posYRandomOffset.y) > offsetThresholdY * 2) {
                while (Mathf.Abs(randomOffsetY - lastOffsetPosition.y) < offsetThresholdY && yCount < 10) {
                    yCount++;
                    randomOffsetY = Random.Range(posYRandomOffset.x, posYRandomOffset.y);
                }
            }

            // This is stored before the pull toward the center below, so the next comparison uses
            // the offset before that pull.
            lastOffsetPosition = new Vector2(randomOffsetX, randomOffsetY);

            //global offsets to start position
            if (chanceOffsetTowardsCenter != -1) {
                // Example: weight 0.5, offset 80 and an inner draw of 20 give Lerp(80, 20, 0.5) =
                // 50.
                randomOffsetX = Mathf.Lerp(randomOffsetX, Random.Range(0, randomOffsetX), chanceOffsetTowardsCenter);
                randomOffsetY = Mathf.Lerp(randomOffsetY, Random.Range(0, randomOffsetY), chanceOffsetTowardsCenter);
            }



            // Position tweens are added to every clone the first time position tweening is used,
            // one per slot, and each targets its clone's RectTransform.
            if (posTweens == null) {
                posTweens = new List<TweenPosition>();
                for (int i = 0; i < particles.Length; i++) {
                    TweenPosition tPos = particles[i].gameObject.AddComponent<TweenPosition>();
                    tPos.target = particles[i].rectTransform;
                    posTweens.Add(tPos);
                }
            }
            TweenPosition tween = posTweens[curParticleIndex];
            tween.enabled = true;
            tween.animationCurve = posCurve;


            // xPosToVar feeds the From value and xPosFromVar the To value, matching the posXRandom
            // and posXToRandom tooltips.
            float xPosToVar = Random.Range(posXRandom.x, posXRandom.y);
            float yPosToVar = Random.Range(posYRandom.x, posYRandom.y);
            float xPosFromVar = Random.Range(posXToRandom.x, posXToRandom.y);
            float yPosFromVar = Random.Range(posYToRandom.x, posYToRandom.y);

            // Only one axis is snapped to range ends, chosen separately for From and To; the other
            // axis keeps its continuous draw.
            if (isToOrFromRandomEdge) { //get a random for X OR Y as 0, other one is randonly set as - or +
                bool isX = Random.Range(0f, 1f) > .5f;
                if (isX) {
                    xPosToVar = Random.Range(0f, 1f) > .5f ? posXRandom.x : posXRandom.y;
                    xPosFromVar = Random.Range(0f, 1f) > .5f ? posXToRandom.x : posXToRandom.y;
                } else {
                    yPosToVar = Random.Range(0f, 1f) > .5f ? posYRandom.x : posYRandom.y;
                    yPosFromVar = Random.Range(0f, 1f) > .5f ? posYToRandom.x : posYToRandom.y;
                }
            }



            // Example: X offset 5, posXAmp (0, 100), a From draw of 2 and a To draw of -3 give
            // from.x 7 and to.x 102.
            tween.from = new Vector3(randomOffsetX + posXAmp.x + xPosToVar,
                                    randomOffsetY + posYAmp.x + yPosToVar,
                                    0);
            tween.to = new Vector3(randomOffsetX + posXAmp.y + xPosFromVar,
                                    randomOffsetY + posYAmp.y + yPosFromVar,
                                    0);
            tween.duration = duration;

            // Example: at ffwdPct 0.25 with a 2 s duration, from moves a quarter of the way toward
            // to and the tween gets 1.5 s.
            if (ffwdPct != -1) {
                tween.from = Vector3.Lerp(tween.from, tween.to, ffwdPct);
                tween.duration = Mathf.Lerp(0, duration, 1f - ffwdPct); //draw out remaining duration
            }

            tween.disableWhenFinished = true;

        }



        if (isTweenRotation) {

            // One offset is shared by From and To, so it shifts the whole rotation without
            // changing its sweep.
            float randomOffset = Random.Range(rotationRandomOffset.x, rotationRandomOffset.y);


            if (rotTweens == null) {
                rotTweens = new List<TweenRotation>();
                for (int i = 0; i < particles.Length; i++) {
                    TweenRotation tRot = particles[i].gameObject.AddComponent<TweenRotation>();
                    tRot.target = particles[i].rectTransform;
                    rotTweens.Add(tRot);
                }
            }
            TweenRotation tween = rotTweens[curParticleIndex];
            tween.enabled = true;
            tween.animationCurve = rotationCurve;


            float rotVar = Random.Range(rotationRandom.x, rotationRandom.y);
            float rotToVar = Random.Range(rotationToRandom.x, rotationToRandom.y);



            // Example of the balance: after two low-end picks rotEitherOrMean is 2, above the cap
            // of 1, so the next pick is forced to the high end and the balance drops back to 1. It
            // therefore stays between -2 and 2.
            if (isRotEitherOrRandom) {//"clamped" to avoid sloppy code below.  This is lazy check/set I know.
                const int maxCap = 1;

                //First
                bool isMinRotMenMax = Random.Range(0f, 1f) > .5f;

                if (rotEitherOrMean > maxCap) { //beyond limit, force - direction to  kick back toward 0
                    isMinRotMenMax = false;
                } else if(rotEitherOrMean < -maxCap) {//beyond limit other way
                    isMinRotMenMax = true;
                }

                if (isMinRotMenMax) {
                    rotEitherOrMean += 1;
                } else {
                    rotEitherOrMean -= 1;
                }

                //secondary (running random range of tween/animation end rotation)
                bool isMinRotMenMaxTo = Random.Range(0f, 1f) > .5f; //choose max or min

                if (rotToEitherOrMean > maxCap) { //beyond limit, force - direction to  kick back toward 0
                    isMinRotMenMaxTo = false;
                } else if (rotToEitherOrMean < -maxCap) {//beyond limit other way
                    isMinRotMenMaxTo = true;
                }

                if (isMinRotMenMaxTo) {
                    rotToEitherOrMean += 1;
                } else {
                    rotToEitherOrMean -= 1;
                }

                // A true pick takes the range's X end and a false pick its Y end, chosen
                // separately for From and To.
                rotVar = isMinRotMenMax ? rotationRandom.x : rotationRandom.y;
                rotToVar = isMinRotMenMaxTo ? rotationToRandom.x : rotationToRandom.y;
            }






            // Rotation is tweened on the z axis only, which is the in-plane spin of a UI element.
            tween.from = new Vector3(0, 0, randomOffset + rotationAmp.x + rotVar);
            tween.to = new Vector3(0, 0, randomOffset + rotationAmp.y + rotToVar);
            tween.duration = duration;

            if (ffwdPct != -1) {
                tween.from = Vector3.Lerp(tween.from, tween.to, ffwdPct);
                tween.duration = Mathf.Lerp(0, duration, 1f - ffwdPct); //draw out remaining duration
            }

            tween.disableWhenFinished = true;

        }

        if (isTweenScale) {
            float randomOffsetX = Random.Range(scaleXRandomOffset.x, scaleXRandomOffset.y);
            float randomOffsetY = Random.Range(scaleYRandomOffset.x, scaleYRandomOffset.y);

            // A flip multiplies both From and To, so the mirrored image stays mirrored for the
            // whole tween.
            float flipX = 1, flipY = 1;

            if (isRandomFlipX && Random.Range(0f, 1f) > .5f) {
                flipX = -1f;
            }
            if (isRandomFlipY && Random.Range(0f, 1f) > .5f) {
                flipY = -1f;
            }

            float fromX = flipX * (randomOffsetX + scaleXAmp.x + Random.Range(scaleXRandom.x, scaleXRandom.y));
            float fromY = flipY * (randomOffsetY + scaleYAmp.x + Random.Range(scaleYRandom.x, scaleYRandom.y));
            float toX = flipX * (randomOffsetX + scaleXAmp.y + Random.Range(scaleXToRandom.x, scaleXToRandom.y));
            float toY = flipY * (randomOffsetY + scaleYAmp.y + Random.Range(scaleYToRandom.x, scaleYToRandom.y));

            // Y copies X after flipping, so with a locked aspect flipY has no effect.
            if (isLockAspect) {
                fromY = fromX;
                toY = toX;
            }

            if (scaleTweens == null) {
                scaleTweens = new List<TweenScale>();
                for (int i = 0; i < particles.Length; i++) {
                    TweenScale tScale = particles[i].gameObject.AddComponent<TweenScale>();
                    tScale.target = particles[i].rectTransform;
                    scaleTweens.Add(tScale);
                }
            }
            TweenScale tween = scaleTweens[curParticleIndex];
            tween.enabled = true;

            tween.animationCurve = scaleCurve;

            tween.from = new Vector3(fromX, fromY, 0);
            tween.to = new Vector3(toX, toY, 0);
            tween.duration = duration;
            if (ffwdPct != -1) {
                tween.from = Vector3.Lerp(tween.from, tween.to, ffwdPct);
                tween.duration = Mathf.Lerp(0, duration, 1f - ffwdPct); //draw out remaining duration
            }
            tween.disableWhenFinished = true;

        }



        if (isTweenAlpha) {
            if (alphaTweens == null) {
                alphaTweens = new List<TweenAlpha>();
                for (int i = 0; i < particles.Length; i++) {
                    TweenAlpha tAlpha = particles[i].gameObject.AddComponent<TweenAlpha>();
                    tAlpha.target = particles[i].rectTransform;
                    alphaTweens.Add(tAlpha);

                    // The color is set once per clone, when the alpha tweens are first built, so
                    // each clone keeps that random color until the pool is rebuilt.
                    if (isTweenColor) { //colors and alpha clobber each other, apply color here if that's enabled
                        int cIndex = Random.Range(0, colors.Length);
                        particles[i].color = colors[cIndex];
                    }
                }
            }
            TweenAlpha tween = alphaTweens[curParticleIndex];
            tween.enabled = true;

            tween.animationCurve = alphaCurve;
            // Example: alphaAmp (1, 0) with draws of -0.2 and 0.1 fades from 0.8 to 0.1.
            tween.from = alphaAmp.x + Random.Range(alphaRandom.x, alphaRandom.y);
            tween.to = alphaAmp.y + Random.Range(alphaToRandom.x, alphaToRandom.y);
            tween.duration = duration;

            if (ffwdPct != -1) {
                tween.from = Mathf.Lerp(tween.from, tween.to, ffwdPct);
                tween.duration = Mathf.Lerp(0, duration, 1 - ffwdPct); //draw out remaining duration
            }

            tween.disableWhenFinished = true;

        }

        //ignore this if using Alpha, can't have two tweens on same target, colors and alphas clobber each other!
        if (isTweenColor && !isTweenAlpha) {
            if (colorTweens == null) {
                colorTweens = new List<TweenColor>();
                for (int i = 0; i < particles.Length; i++) {
                    TweenColor tColor = particles[i].gameObject.AddComponent<TweenColor>();
                    tColor.target = particles[i].rectTransform;
                    colorTweens.Add(tColor);
                }
            }
            TweenColor tween = colorTweens[curParticleIndex];
            tween.enabled = true;

            tween.animationCurve = colorCurve;


            // By default the tween runs from the first color to the last; with a single color both
            // ends match.
            Color from = colors[0];
            Color to = colors[colors.Length - 1];

            if (isFromColorRandom) {
                int rComp1 = Random.Range(0, colors.Length);
                from = colors[rComp1];
            }

            if (isToColorRandom) {
                int rComp2 = Random.Range(0, colors.Length);
                to = colors[rComp2];
            }


            tween.from = from;
            tween.to = to;
            tween.duration = duration;

            if (ffwdPct != -1) {
                tween.from = Color.Lerp(tween.from, tween.to, ffwdPct);
                tween.duration = Mathf.Lerp(0, duration, 1f - ffwdPct); //draw out remaining duration
            }

            tween.disableWhenFinished = true;
        }







        // When the pool is smaller than the number of live particles, this reuses a slot whose
        // previous particle may still be playing, since its tween values were just overwritten.
        particles[curParticleIndex].gameObject.SetActive(true);

        controllerParticle.Play();

    }

    /// <summary>
    /// Wraps to 0 at the pool size, so slots are reused oldest first.
    /// </summary>
    void IncrementParticleIndex() {
        curParticleIndex += 1;
        if (curParticleIndex >= particles.Length) {
            curParticleIndex = 0;
        }
    }

    /// <summary>
    /// Per-kind tween lists, each built lazily in CreateNewParticle with one entry per clone and
    /// indexed like particles.
    /// </summary>
    List<UITweenController> tweenControllers;
    List<TweenPosition> posTweens;
    List<TweenRotation> rotTweens;
    List<TweenScale> scaleTweens;
    List<TweenAlpha> alphaTweens;
    List<TweenColor> colorTweens;
    /// <summary>
    /// Tears the system down: destroys every clone, resets counters and timers, and drops the pool
    /// and tween lists so that the next InitSystem rebuilds from scratch. DestroyImmediate is used
    /// whenever running in the editor, play mode included.
    /// </summary>
    private void ResetFPS() {

        isDestroyed = true;
        isPreviewing = false;
        // Clearing preview keeps Update from restarting a preview that has just torn itself down.
        preview = false;

        if (particles != null) {
            foreach (Image particle in particles) {
                if (particle != null) {
                    if (Application.isEditor) {
                        DestroyImmediate(particle.gameObject);
                    } else {
                        Destroy(particle.gameObject);
                    }
                }
            }
        }




        DieOutCounter = 0;
        DieOutCountDownTotal = 0;
        DieOutCountDownCurrent = 0;

        curParticleIndex = 0;

        rateTicker = 0; ///reset ticker
        rateTarget = 0;

        OneShotFired = false;

        particles = null;
        tweenControllers = null;
        posTweens = null;
        rotTweens = null;
        scaleTweens = null;
        alphaTweens = null;
        colorTweens = null;

        // Only builds deactivate the object; in the editor it stays active.
        if (Application.isEditor == false) {
            gameObject.SetActive(false);
        }

    }

    void StartPreview() {
        InitSystem();
    }

    void StopPreview() {
        ResetFPS();
    }

    /// <summary>
    /// Returns the absolute gap between two numbers in either order, so (30, -10) gives 40.
    /// </summary>
    public float GetDifference(float numA, float numB) {
        var absNumA = Mathf.Max(numA, numB);
        var absNumB = Mathf.Min(numA, numB);
        return absNumA - absNumB;
    }

}
#pragma warning restore CS0618 // Type or member is obsolete
