/*
 * Drives one gem on the puzzle board: its gem type, its modifier state and counter, the labels and
 * sprites drawn for them, its movement and squash animation, and the damage and healing it adds to
 * matches. Modifier changes go through SetGemModifier, which checks the gem type against
 * GemModifierData, fills in default parameters for each modifier, sets the raw counter, and then
 * refreshes labels and sprites unless setupSprite is false. Movement is queued: MoveTo adds easing
 * destinations and FallTo adds gravity-driven waypoints, both in the parent's local space.
 * FixedUpdate consumes them in order while the board is not dropping blocks and fires OnBlockMoved
 * and destinationReachedCallback on arrival. Springs fed by Bounce, landing and SetHeld stretch
 * the scale in Update, while Shake and FlipGem move translationRoot or the transform. DestroyBlock
 * either strips a Reinforced modifier or unlinks the block from its cell, the board and the game
 * before the destroy animation runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using UnityEngine.UI;
using TMPro;

public class PZGameBlock : MonoBehaviour
{
    // block movement constants
    protected const float BOUNCE_SPRING_FORCE_X = 200f;
    protected const float BOUNCE_SPRING_FORCE_Y = 200f;
    /// <summary>
    /// Fraction of the saved scale added or removed per unit of spring position in Update: a spring
    /// position of 1 makes the block 10% wider and 5% shorter.
    /// </summary>
    protected const float BOUNCE_SIZE_X = 0.1f;
    protected const float BOUNCE_SIZE_Y = 0.05f;
    /// <summary>
    /// Added to the springs on every FixedUpdate while SetHeld(true) is in effect, so the block
    /// stays squeezed for as long as it is held.
    /// </summary>
    protected const float HELD_SPRINGFORCE_X = 20f;
    protected const float HELD_SPRINGFORCE_Y = 20f;
    protected const float PARTICLE_Z = -1f;
    /// <summary>
    /// Together these make Shake do three full sine cycles of translationRoot over 0.5 seconds,
    /// starting at 10 units and fading linearly to zero.
    /// </summary>
    protected const float SHAKE_SCALE_X = 10f;
    protected const float SHAKE_TIME = 0.5f;
    protected const float SHAKE_COUNT = 3f;

    public Image blockImage;
    public Image modifierImage;
    public Image gemFXMaskImage;
    public LORNETIASpring xSpring;
    public LORNETIASpring ySpring;
    public LORNETIATextMeshProUGUI counterLabel;
    public LORNETIATextMeshProUGUI countdownLabel;
    public UITweenController submissionHighlightTween;
    public UITweenController showGemModifierTween;
    public UITweenController hideGemModifierTween;
    public GameObject submissionModifier;
    public Image[] imagesToColorize;
    public Transform translationRoot;
    public Transform modifierParent;
    /// <summary>
    /// UpdateGemSize switches the three images between this size and OriginalSpriteSize, 60 versus
    /// 64 units square by default.
    /// </summary>
    public float SmallSpriteSize = 60;
    float OriginalSpriteSize = 64;
    protected GemType _gemType;
    protected GemModifier _gemModifier;
    protected GemModifierData gemModifierData;
    /// <summary>
    /// -1 means the gem has no owner; the code treats 0 and 1 as the two player indices and
    /// anything else as unowned when picking label colors.
    /// </summary>
    protected int _ownerPlayerIndex = -1;
    /// <summary>
    /// Multiplies the RGB of every colorized image in DoUpdateSpriteColor; any value other than 1
    /// also swaps blockImage onto the board's opponent material.
    /// </summary>
    protected float playerTurnColorScale = 1f;
    /// <summary>
    /// Non-null only while _FlipGemCoroutine is running; the coroutine clears it when it finishes
    /// and CancelFlipGem clears it when stopping early, which IsFlippingGem relies on.
    /// </summary>
    protected IEnumerator flippingGemCoroutine = null;
    protected int flipGemPlayerIndex;
    protected Vector3 origPosBeforeFlipGem;
    /// <summary>
    /// Filled on the first DoUpdateSpriteColor call so later tints always multiply the images'
    /// starting colors rather than compounding onto earlier tints.
    /// </summary>
    protected Color[] origColorsOfImagesToColorize = null;
    /// <summary>
    /// Instance created by SetupSprite under the modifier parent; it is destroyed whenever the
    /// modifier sprite changes or ChangeGemType runs.
    /// </summary>
    protected PZGameGemModifierIcon gemModifierIcon = null;

    // Gem modifiers
    protected Sprite modifierSprite = null;
    /// <summary>
    /// FX instances owned by this block; DestroyGemModifierFX destroys both, and SetupSprite
    /// recreates them when the modifier sprite changes.
    /// </summary>
    protected GameObject gemModifierInitiateFX = null;
    protected GameObject gemModifierIdleFX = null;

    // normal block sprites
    protected Sprite blockSprite;
    /// <summary>
    /// Blank base sprite drawn under a modifier texture so the modifier icon does not sit on top of
    /// the normal gem art.
    /// </summary>
    protected Sprite blockSprite_Blank;
    protected Sprite gemFXMaskSprite;

    protected PZGameBoard board;
    protected Vector3 origPos;
    protected Vector3 origScale;
    /// <summary>
    /// Last scale written by Update; starting at zero guarantees the first Update writes
    /// localScale, and later frames write it only when it changes.
    /// </summary>
    protected Vector3 currScale = Vector3.zero;
    protected float xSpringForce, ySpringForce;
    /// <summary>
    /// Time.time when Shake was called, or -1 when no shake is running.
    /// </summary>
    protected float shakeStartTime = -1;
    protected bool selected = false;
    protected bool done = false;
    protected Color? spriteColorOverride = null;
    protected bool held = false;

    // information on falling
    [System.Serializable]
    protected class WaypointInfo
    {
        #region Variables

        /// <summary>
        /// Both points are in the parent's local space; MoveToGridCell re-expresses them whenever
        /// the block is reparented so the world positions stay the same.
        /// </summary>
        public Vector2 start;
        public Vector2 dest;

        #endregion

        #region Constructors

        public WaypointInfo(Vector2 s, Vector2 d)
        {
            start = s;
            dest = d;
        }

        #endregion
    }
    /// <summary>
    /// fallWaypoints are consumed only after the destinations queue is empty, so an easing move
    /// always finishes before a fall starts.
    /// </summary>
    protected List<WaypointInfo> fallWaypoints = new List<WaypointInfo>();
    protected List<Vector2> destinations = new List<Vector2>();

    // handling the sprite inside this block
    protected Vector3 origImageScale = Vector3.zero;
    protected Vector3 origImageEulerAngles = Vector3.zero;

    public delegate void BlockDestroyedCallback(PZGameBlock block);
    public delegate void DestinationReachedCallback(PZGameBlock block);
    /// <summary>
    /// Invoked only when the last fall waypoint is reached, not when a MoveTo destination is
    /// reached.
    /// </summary>
    public DestinationReachedCallback destinationReachedCallback { get; set; }
    public GemType respawnGemType { get; set; }

    public enum DestroyType
    {
        None,
        ColorMatch,
        Ability,
        Match4,
        Directional,
        Blast
    }

    // MOVE SPEED
    public const float DEFAULT_SPEED = 0.16f;
    /// <summary>
    /// Fraction of the remaining distance covered per FixedUpdate when easing toward a destination;
    /// every MoveTo call overwrites it, so one speed applies to the whole queue.
    /// </summary>
    protected float SPEED = DEFAULT_SPEED;

    // EPSILON
    public const float DEFAULT_EPSILON = 0.08f;
    /// <summary>
    /// Once a destination is within this distance on an axis, FixedUpdate snaps that axis exactly
    /// onto it.
    /// </summary>
    protected float EPSILON = DEFAULT_EPSILON;

    /// <summary>
    /// Raw counter value; the Counter getter applies ability boosts on top for owned modifiers, and
    /// the labels in UpdateGemText show this raw value for Countdown and Submission.
    /// </summary>
    protected int counter = 0;
    protected bool needToUpdateSpriteColor = false;

    public bool TestShrinkGem = false;

	/// <summary>
	/// Indexed by the bit position returned by GetBlockColorIndex; a zero type or a position of 7
	/// or more falls back to white in the callers.
	/// </summary>
	public static Color[] blockColors = new Color[] {
		new Color(1f, 0.5f, 0f), // ORANGE
		new Color(0.98431373f, 0f, 0.08235294f), // RED
		new Color(0.003921569f, 0.3529412f, 0.94509804f), // BLUE
		new Color(0.29411766f, 0.8039216f, 0.05882353f), // GREEN
		new Color(0.9490196f, 0.84705883f, 0.18039216f), // YELLOW
		new Color(0.59607846f, 0.13333334f, 1f), // PURPLE
		new Color(1f, 1f, 1f),	// WHITE	
	};

    /// <summary>
    /// Label tints chosen in UpdateGemText, depending on whether the modifier affects the owner,
    /// the opponent or both players.
    /// </summary>
    public static Color ownerMultiplierColor = new Color(0, 0, 1f);
    public static Color opponentMultiplierColor = new Color(1f, 0, 0);
    public static Color bothMultiplierColor = new Color(0, 0, 0);

    /// <summary>
    /// Current fall velocity in local units per second; gravity accumulates into it while falling,
    /// and it resets to zero on landing.
    /// </summary>
    protected Vector2 velocity;

    public PZGameGridCell gridCell { get; set; }

    //gem stuff
    public GemType gemType 
    {
        get { return _gemType; }
        set { _gemType = value; } 
    } 

    public GemModifier gemModifier
    {
        get { return _gemModifier; }
        set 
        {
            // Assigning through the property always refreshes the gem text and sprites;
            // SetGemModifier can skip that by passing setupSprite false.
            _SetGemModifier(value, true);
        }
    }

    private void _SetGemModifier(GemModifier value, bool setupSprite)
    {
        // Leaving a Multiplier resets the counter to 1 so an old multiplier value is not carried
        // over to the new modifier.
        if (_gemModifier == GemModifier.Multiplier && value != GemModifier.Multiplier)
        {
            _SetCounter(1, setupSprite);
        }

        gemModifierData = null;

        // Modifier data is attached only when the data manager knows the modifier and it accepts
        // this gem type; otherwise gemModifierData stays null while _gemModifier is still set.
        if (value != GemModifier.None && DataManager<GemModifierDataManager, GemModifierData>.Instance.ContainsKey(value.ToString()))
        {
            var d = DataManager<GemModifierDataManager, GemModifierData>.Instance.GetData(value.ToString(), true);
            if (d == null || d.IsValidGemType(gemType))
            {
                gemModifierData = d;
            }
        }

        _gemModifier = value;
        if (setupSprite)
        {
            UpdateGemText();
            SetupSprite();
        }

    }

    public GemModifier GetGemModifier()
    {
        // Uses the player whose turn it is, so the result can change between turns for modifiers
        // that affect only one side.
        return GetGemModifier(WPGame.Instance.CurrentPlayer.Type.IntValue);
    }

    public GemModifierData GetGemModifierData()
    {
        return gemModifierData;
    }

    public GemModifier GetGemModifier(int targetPlayerIndex)
    {
        // Reports None when the modifier data says it does not affect the target player relative
        // to the owner; without data, the stored modifier is returned unchanged.
        if (gemModifierData != null && !gemModifierData.AffectsPlayer(targetPlayerIndex, ownerPlayerIndex))
        {
            return GemModifier.None;
        }

        return gemModifier;
    }

    public GemModifier GetGemModifierForOwner(int ownerplayerindex)
    {
        // Unowned gems report their modifier to every owner index; owned gems report it only to a
        // matching index.
        if (ownerPlayerIndex < 0 || ownerPlayerIndex == ownerplayerindex)
        {
            return gemModifier;
        }
        else
        {
            return GemModifier.None;
        }
    }

    public object gemModifierParam1 { get; set; }

    public object gemModifierParam2 { get; set; }

    public AbilityState gemModifierAbilityState { get; set; }

    //gem modifier multiplier
    public int GetMultiplier()
    {
        int playerType = WPGame.Instance.CurrentPlayer.Type.IntValue;
        // Returns 1 for any non-Multiplier gem, or for a Multiplier that does not affect the
        // current player; otherwise returns the boosted Counter.
        if (gemModifier != GemModifier.Multiplier || (gemModifierData != null && !gemModifierData.AffectsPlayer(playerType, ownerPlayerIndex)))
        {
            return 1;
        }

        return Counter;
    }

    public int ownerPlayerIndex
    {
        get { return _ownerPlayerIndex; }
        set 
        {
            _ownerPlayerIndex = value;
            UpdateGemText();
        }
    }

    /// <summary>
    /// Returns false and changes nothing when CanReceiveGemModifier rejects the modifier for this
    /// gem type. An ownerplayerindex below 0 leaves the current owner unchanged. The counter is set
    /// from the parameters for each modifier kind after the modifier itself is applied.
    /// </summary>
    public bool SetGemModifier(GemModifier value, object param1, object param2 = null, AbilityState abilityState = null, int ownerplayerindex = -1, bool setupSprite = true)
    {
        if (!CanReceiveGemModifier(value))
        {
            return false;
        }

        gemModifierData = null;

        if (ownerplayerindex >= 0)
        {
            // Going through the property refreshes the gem text right away; writing the field
            // skips it for the no-visuals path used by RestoreBlock.
            if (setupSprite)
            {
                ownerPlayerIndex = ownerplayerindex;
            }
            else
            {
                _ownerPlayerIndex = ownerplayerindex;
            }
        }

        _SetGemModifier(value, setupSprite);

        gemModifierParam1 = param1;
        gemModifierParam2 = param2;
        gemModifierAbilityState = abilityState;

		switch (value)
		{
			case GemModifier.Strike:
			case GemModifier.Block:
			case GemModifier.Heal:
				{
					if (gemModifierAbilityState != null && gemModifierAbilityState.Item != null)
					{
                        // Non-int parameters are forced to 0 so the interpolation below can unbox
                        // them; the counter becomes param1 + (param2 - param1) * LevelGrowth.
                        if (gemModifierParam1 == null || gemModifierParam1.GetType() != typeof(int)) gemModifierParam1 = 0;
                        if (gemModifierParam2 == null || gemModifierParam2.GetType() != typeof(int)) gemModifierParam2 = 0;
						int counter = (int)GetInterpolatedParamsValue();
                        _SetCounter(counter, setupSprite);
					}
					else
					{
						// Without an ability item, the counter falls back to the owner's stat for
						// this gem type, but only for owner 0 or 1; an unowned gem keeps its
						// previous counter.
						PlayerState player = (ownerPlayerIndex >= 0 && ownerPlayerIndex < 2) ? WPGame.Instance.Players[ownerPlayerIndex] : null;
						if (player != null)
						{
							_SetCounter((int)player.GetStatForGemType(gemType), setupSprite);
						}
					}
				}
                break;
            case GemModifier.Countdown:
				{
					// A missing or non-int param1 starts the countdown at 1.
					int counterValue = gemModifierParam1 != null && gemModifierParam1.GetType() == typeof(int) ? (int)gemModifierParam1 : 1;
					_SetCounter(counterValue, setupSprite);
				}
				break;
			case GemModifier.Submission:
			{
				if (gemModifierParam1 == null)
				{
					gemModifierParam1 = 0;
				}

				// A non-int param1 counts as strength -1. param2 is replaced by a bool recording
				// whether strength is positive, which UpdateGemText reads to decide whether the
				// number is shown; strength 3 shows 3, while 0 or less stores counter 1 with the
				// label hidden.
				int strength = gemModifierParam1.GetType() == typeof(int) ? (int)gemModifierParam1 : -1;

				gemModifierParam2 = strength > 0 ? true : false;

				if (strength > 0)
				{
					_SetCounter((int)gemModifierParam1, setupSprite);
				}
				else
				{
					_SetCounter(1, setupSprite);
				}

			}
			break;
			case GemModifier.Multiplier:
			{
				// Defaults to a multiplier of 2, and param2 copies param1 so the interpolated
				// range collapses to a single value.
				if (gemModifierParam1 == null || gemModifierParam1.GetType() != typeof(int))
				{
					gemModifierParam1 = 2;
				}
				if (gemModifierParam2 == null || gemModifierParam2.GetType() != typeof(int))
				{
					gemModifierParam2 = gemModifierParam1;
				}
				// With param1 2 and param2 2, any LevelGrowth gives 2; without an ability state
				// holding an item, GetInterpolatedParamsValue returns 0 and the counter becomes 0.
				int counter = (int)GetInterpolatedParamsValue();
				_SetCounter(counter, setupSprite);
			}
            break;
		}
				
		return true;
    }

    public int Counter
    {
        get 
        {
            // Have to query the current ability boosts
            if (_gemModifier != GemModifier.None && _ownerPlayerIndex >= 0)
            {
                // Ability boosts are applied on every read, so Counter can differ from
                // GetRawCounterCount while an owned modifier is set.
                return BoostController.Instance.ApplyGemModifierEffectBoost((PlayerType)_ownerPlayerIndex, counter, false, _gemModifier);
            }
            else
            {
                return counter;
            }
                
        }
        set
        {
            _SetCounter(value, true);
        }

    }

    public int GetRawCounterCount()
    {
        return counter;
    }

    private void _SetCounter(int value, bool updateText)
    {
        // Stores the unboosted value; updateText false is used when visuals are to be refreshed
        // later or not at all.
        counter = value;

        if (updateText)
        {
            UpdateGemText();
        }
    }

    public bool Done
    {
        get { return done; }
        set { done = value; }
    }

    public bool isBeingDestroyed { get; set; }

    public bool directionalGemTriggered { get; set; }

	public virtual void Awake()
    {
        if (modifierImage != null)
        {
            modifierImage.gameObject.SetActive(false);
			modifierImage.enabled = false;
        }

        board = PZGameBoard.Instance;

        if (Application.isPlaying)
        {
            // Only in play mode does a missing blockImage get filled from the first child Image.
            if (blockImage == null) blockImage = GetComponentInChildren<Image>();
        }

        if (blockImage != null)
        {
            origImageScale = blockImage.transform.localScale;
            origImageEulerAngles = transform.localEulerAngles;
        }

		// Captures the starting scale and position; Update builds every frame's scale from
		// origScale, so a later rescale needs SaveScale again.
		SaveScale();
		SavePosition();
	}

	public virtual void Start()
    {
        // Passes -1 to get the board's scale for no particular player, then tints and labels the
        // gem once.
        playerTurnColorScale = PZGameBoard.Instance.GetPlayerTurnColorScale(-1);
        UpdateSpriteColor();
        UpdateGemText();

		// We want to do some cleanup of particles, ensure they all have this class attached for auto destruction
        foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            // Adds the cleanup component to every child particle system, including inactive ones.
            ps.gameObject.AddComponent<VFX_ParticleCleanup>();
        }

    }

    public void SaveScale()
    {
        origScale = this.transform.localScale;
    }

    public void SavePosition()
    {
        // Also clears both movement queues, so any pending fall or move is dropped.
        fallWaypoints.Clear();
        destinations.Clear();
        origPos = transform.position;
    }

    // for falling blocks to an empty spot
    public void FallTo(Vector2 p)
    {
        // The target is given in world space and stored in parent-local space; each waypoint's
        // start is the block's local position at the time of the call.
        p = transform.parent.InverseTransformPoint(p);
        fallWaypoints.Add(new WaypointInfo(new Vector2(transform.localPosition.x, transform.localPosition.y), p));
    }

    public virtual void Update()
    {
		const float EPSIL = 0.01f;
		Vector3 s = this.origScale;
		// Spring positions within 0.01 of rest are ignored so the saved scale is restored exactly;
		// y shrinks as x grows, giving a squash.
		if (xSpring != null && Mathf.Abs(xSpring.GetPosition()) > EPSIL)
		{
			s.x = origScale.x + (xSpring.GetPosition() * (origScale.x * BOUNCE_SIZE_X));
		}
		if (ySpring != null && Mathf.Abs(ySpring.GetPosition()) > EPSIL)
		{
			s.y = origScale.y - (ySpring.GetPosition() * (origScale.y * BOUNCE_SIZE_Y));
		}

		if (this.currScale != s)
		{
			this.currScale = s;
			this.transform.localScale = s;
		}

        if (shakeStartTime >= 0 && translationRoot != null)
        {
            // Example: at dt = 0.125 the phase is 0.25 * 2π * 3 = 1.5π, so sin is -1 and the
            // amplitude is 10 * 0.75, putting x at -7.5; after 0.5 s the root returns to zero.
            float dt = Time.time - shakeStartTime;
            if (dt <= SHAKE_TIME)
            {
                Vector3 pos = translationRoot.localPosition;
                pos.x = Mathf.Sin((dt / SHAKE_TIME) * Mathf.PI * 2 * SHAKE_COUNT) * SHAKE_SCALE_X * (1 - dt / SHAKE_TIME);
                translationRoot.localPosition = pos;
            }
            else
            {
                shakeStartTime = -1;
                translationRoot.localPosition = Vector3.zero;
            }
        }

        // If the block has ended up below its next waypoint target, it is snapped up onto the
        // target instead of waiting for FixedUpdate.
        if (fallWaypoints.Count > 0 && destinations.Count <= 0 && PZGameBoard.isDroppingBlocks == false)
        {
            var nextInfo = fallWaypoints[0];
            Vector2 nextwaypoint = nextInfo.dest;
            Vector3 currentpos = transform.localPosition;
            if (currentpos.y < nextwaypoint.y)
            {
                transform.localPosition = new Vector3(nextwaypoint.x, nextwaypoint.y, transform.localPosition.z);
            }
        }

        if (blockImage != null)
        {
            // The image scale is reset every frame, so other code cannot leave it altered beyond a
            // single frame.
            blockImage.transform.localScale = origImageScale;
        }

        if (gridCell != null)
        {
            // Recolors every frame while the cell is highlighted or faded, so tint changes on the
            // cell show without an explicit call.
            if (gridCell.Highlighted || gridCell.Faded)
            {
                UpdateSpriteColor();
            }
        }
        
		// A deferred recolor waits until the puzzle is in its Play state, and then runs once.
		if (needToUpdateSpriteColor && PZGame.Instance != null && PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play) 
		{
			needToUpdateSpriteColor = false;
			DoUpdateSpriteColor ();
		}

    }

    void FixedUpdate()
    {
        // check to see if we need to move to a destination
        if (destinations.Count > 0 && PZGameBoard.isDroppingBlocks == false)
        {
            // Each step moves SPEED of the remaining distance on each axis: with 1 unit left and
            // SPEED 0.16, the block moves 0.16, then 0.134, and so on, until it is within EPSILON
            // and snaps.
            Vector3 dest = destinations[0];
            float xdiff = dest.x - transform.localPosition.x;
            dest.z = transform.localPosition.z;
            
            if (Mathf.Abs(xdiff) <= EPSILON)
            {
                transform.localPosition = new Vector3(dest.x, transform.localPosition.y, transform.localPosition.z);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x + xdiff * SPEED, transform.localPosition.y, transform.localPosition.z);
            }

            float ydiff = dest.y - transform.localPosition.y;
            if (Mathf.Abs(ydiff) <= EPSILON)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, dest.y, transform.localPosition.z);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + ydiff * SPEED, transform.localPosition.z);
            }

            // A destination is reached only when both axes are within EPSILON; the exact position
            // is then set, including the current z, and the next queued destination starts on the
            // following step.
            if (Mathf.Abs(dest.x - transform.localPosition.x) <= EPSILON)
            {
                if (Mathf.Abs(dest.y - transform.localPosition.y) <= EPSILON)
                {
                    transform.localPosition = dest;
                    destinations.RemoveAt(0);
                    OnBlockMoved();
                }
            }
        }
        
        // Falling runs only when no easing destinations remain and the board is not dropping
        // blocks.
        if (fallWaypoints.Count > 0 && destinations.Count <= 0 && PZGameBoard.isDroppingBlocks == false)
        {
            var nextInfo = fallWaypoints[0];
            Vector2 start = nextInfo.start;
            Vector2 next = nextInfo.dest;
            Vector3 currentpos = transform.localPosition;
			// The next step is taken only if it would still land above the target; otherwise the
			// else branch lands the block exactly on the target.
			if (currentpos.y + velocity.y * Time.deltaTime > next.y)
            {
                transform.localPosition = transform.localPosition + (Vector3)velocity * Time.deltaTime;
                // The gravity value's sign is ignored, so the velocity always grows downward.
                velocity += new Vector2(0, -Mathf.Abs(PZGame.Instance.FALL_GRAVITY)) * Time.deltaTime;

                // adjust x so it moves diagonally
                float xdiff = next.x - start.x;
                // x follows the vertical progress so the block moves diagonally: from (0,10) to
                // (2,0), at y = 5 the fraction is (5 - 10) / (0 - 10) = 0.5, giving x = 1. The
                // fraction is clamped to 0..1.
                if (xdiff != 0)
                {
                    float ydiff = next.y - start.y;
                    float percent = ydiff != 0 ? (transform.localPosition.y - start.y) / ydiff : 0;
                    if (percent < 0)
                    {
                        percent = 0;
                    }
                    else if (percent > 1)
                    {
                        percent = 1;
                    }
                    transform.localPosition = new Vector3(start.x + xdiff * percent, transform.localPosition.y, transform.localPosition.z);
                }
            }
            else
            {
                // The velocity is kept between waypoints; only after the final one does the block
                // stop, bounce its springs, refresh its sprite and fire the callback.
                transform.localPosition = new Vector3(next.x, next.y, transform.localPosition.z);
                fallWaypoints.RemoveAt(0);
                if (fallWaypoints.Count <= 0)
                {
                    velocity = Vector2.zero;
                    if (xSpring != null)
                    {
                        xSpring.AddForce(BOUNCE_SPRING_FORCE_X);
                    }
                    if (ySpring != null)
                    {
                        ySpring.AddForce(BOUNCE_SPRING_FORCE_Y);
                    }
                    OnBlockMoved();
                    if (destinationReachedCallback != null)
                    {
                        destinationReachedCallback(this);
                    }
                }                
            }
        }

        // apply the held-squeeze spring force to hold the blocks in a pressed location while the player is interacting with the blocks.
        if (xSpring != null && xSpringForce != 0)
        {
            xSpring.AddForce(xSpringForce);
        }
        if (ySpring != null && ySpringForce != 0)
        {
            ySpring.AddForce(ySpringForce);
        }    
    }

    #region Select/Unselect

    public void Select(int matchcount = 0)
    {
        selected = true;
        SetupSprite();
    }

    public void Unselect(int matchcount = 0)
    {
        selected = false;

        SetupSprite();
    }

    #endregion

	#region -= Destroy =-
    public virtual void DestroyBlock(GemMatch match, int matchIndex, BlockDestroyedCallback callback, DestroyType destroyType, bool silent = false)
    {
        // A Reinforced gem, as seen by the current player, only loses its reinforcement and adds
        // to the loot gem count; it stays on the board and isBeingDestroyed ends up false.
        if (GetGemModifier() == GemModifier.Reinforced)
        {
            gemModifier = GemModifier.None;
            // This like adds to a grid gem count which may be used later for things like Loot Gems
            WPGame.Instance.AddUserLootGemCount(this);

            isBeingDestroyed = false;
        }
        else
        {
            isBeingDestroyed = true;

            bool destroyBlock = true;

            if (destroyBlock)
            {
                // Silent destruction skips trap scripts and the game's destroy notification.
                if (!silent)
                {
					ProcessTrapTrigger();

                    WPGame.Instance.OnDestroyBlock(this, match, matchIndex);
                }

				// The cell is told before its block reference is cleared, so the cell can still
				// inspect this block in OnBlockDestroyed.
				if (gridCell != null) 
				{
					gridCell.OnBlockDestroyed(this, destroyType, silent);
					gridCell.block = null;
				}
				if (board != null) 
				{
					board.RemoveBlock(this);
				}

				PZGame.Instance.OnBlockDestroyed (this, destroyType, silent);

				// remove from board's overall list of blocks
				board.RemoveBlock (this);
				PlayDestroyAnim (destroyType, silent);
            }
            else
            {
                isBeingDestroyed = false;
            }
        }

        // The callback runs whether or not the block was actually destroyed.
        if (callback != null)
        {
            callback(this);
        }
    }
	#endregion -= Destroy =-

	#region  Movement / Falling

	public bool IsDropping()
    {
        return fallWaypoints.Count > 0;
    }

    public void MoveToGridCell(PZGameGridCell newcell)
    {
        // Nothing happens when the block is already in the new cell. Otherwise the old cell
        // releases the block, the new cell takes it, and the transform is reparented under the new
        // cell.
        if (newcell != gridCell)
        {
            if (gridCell != null)
            {
                gridCell.block = null;
            }

            if (newcell != null)
            {
                newcell.block = this;
            }            

            gridCell = newcell;

            // Waypoints go to world space under the old parent and back to local space under the
            // new one, so a fall in progress keeps heading to the same world points.
            foreach (WaypointInfo wi in fallWaypoints)
            {
                wi.start = transform.parent.TransformPoint(wi.start);
                wi.dest = transform.parent.TransformPoint(wi.dest);
            }
            if (gridCell != null)
            {
                transform.parent = gridCell.transform;
            }

            if (transform.parent != null)
            {
                foreach (WaypointInfo wi in fallWaypoints)
                {
                    wi.start = transform.parent.InverseTransformPoint(wi.start);
                    wi.dest = transform.parent.InverseTransformPoint(wi.dest);
                }
            }
            UpdateSpriteColor();
        }
    }

    public void SetHeld(bool b)
    {
        held = b;
        // Holding sets a constant spring force that FixedUpdate applies every step; releasing sets
        // it to zero so the springs relax.
        xSpringForce = held == false ? 0 : HELD_SPRINGFORCE_X;
        ySpringForce = held == false ? 0 : HELD_SPRINGFORCE_Y;

        SetupSprite();
    }

    public void ShowHint()
    {
        Bounce();
    }

    public void Bounce()
    {
        if (xSpring != null)
        {
            xSpring.AddForce(BOUNCE_SPRING_FORCE_X);
        }
        if (ySpring != null)
        {
            ySpring.AddForce(BOUNCE_SPRING_FORCE_Y);
        }
    }

    public void Shake()
    {
        shakeStartTime = Time.time;
    }

    public void MoveTo(Vector2 pos, float speed = DEFAULT_SPEED)
    {
        // A negative speed teleports the block in world space, keeping its z and skipping the
        // queue; otherwise the world target is converted to parent-local space and queued.
        if (speed < 0)
        {
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }
        else
        {
            SPEED = speed;
            destinations.Add(transform.parent.InverseTransformPoint(pos));
        }
    }

    public bool IsMoving()
    {
        // An inactive block never reports moving, even with destinations queued.
        return gameObject.activeInHierarchy && destinations.Count > 0;
    }

	#endregion

    public void UpdateSpriteColor()
    {
		DoUpdateSpriteColor ();
    }

    private void DoUpdateSpriteColor()
    {
        // Example: override white, playerTurnColorScale 0.5 and a faded cell give RGB of original
        // * 0.4 * 0.5, while alpha is original * 0.4, because the turn scale does not touch alpha.
        Color color = new Color (1f, 1f, 1f, 1f);
        if (spriteColorOverride != null)
        {
            color = spriteColorOverride.Value;
        }
        color.r *= playerTurnColorScale;
        color.g *= playerTurnColorScale;
        color.b *= playerTurnColorScale;
        Color cellColor;

        if (gridCell == null || gridCell.Highlighted)
        {
            cellColor = Color.white;
        }
        else if (gridCell != null && gridCell.Faded)
        {
            cellColor = new Color(0.4f, 0.4f, 0.4f, 0.4f);
        }
        else
        {
            cellColor = Color.white;
        }

        if (blockImage != null)
        {
            // Any turn scale other than 1 puts blockImage on the board's opponent material; a
            // scale of 1 clears it back to the default.
            blockImage.material = (playerTurnColorScale != 1 && board != null) ? board.opponentGemMaterial : null;
        }

        bool doInitialization = false;
        // imagesToColorize must be assigned, since its length is read here; a null entry is
        // skipped and its cached color stays at its default.
        if (origColorsOfImagesToColorize == null)
        {
            origColorsOfImagesToColorize = new Color[imagesToColorize.Length];
            doInitialization = true;
        }

        for (int i = 0; i < imagesToColorize.Length; i++)
        {
            Image image = imagesToColorize[i];
            if (image != null)
            {
                if (doInitialization)
                {
                    origColorsOfImagesToColorize[i] = image.color;
                }

                image.color = new Color(origColorsOfImagesToColorize[i].r * cellColor.r * color.r,
                                        origColorsOfImagesToColorize[i].g * cellColor.g * color.g,
                                        origColorsOfImagesToColorize[i].b * cellColor.b * color.b,
                                        origColorsOfImagesToColorize[i].a * cellColor.a * color.a);
            }
        }
    }

    public void UpdateGemSize(bool use)
    {
        // All three images must be assigned: passing true shrinks them to SmallSpriteSize, and
        // passing false restores OriginalSpriteSize.
        float size = !use ? OriginalSpriteSize : SmallSpriteSize;

        Vector2 sizeDelta = new Vector2(size, size);
        blockImage.rectTransform.SetSize(sizeDelta);
        modifierImage.rectTransform.SetSize(sizeDelta);
        gemFXMaskImage.rectTransform.SetSize(sizeDelta);
    }

    public virtual Vector3 GetBlockFXPosition()
    {
        return this.transform.position;
    }

    public virtual void SetupSprite()
    {
        // The texture path depends on the owner and the boosted Counter, so a boost or owner
        // change can pick a different modifier texture.
        string modifierPath = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;


        // base (blocktile) layer, this set to either default block tile or special blocktile (blank base for special gem modifiers)
        if (blockImage)
        {
            // The blank base is used only when a modifier with data has a non-empty texture path
            // and a blank sprite is available; any other case shows the normal gem sprite.
            if (gemModifier == GemModifier.None || gemModifierData == null || string.IsNullOrEmpty(modifierPath) || blockSprite_Blank == null)
            {
                blockImage.sprite = blockSprite;
            }
            else
            {
                blockImage.sprite = blockSprite_Blank;
            }
        }

        // top (modifier) layer
        if(modifierImage)
        {
            Sprite newModifierSprite = null;

            if (gemModifierData != null && !string.IsNullOrEmpty(modifierPath))
            {
                // Trap textures are loaded only for an unowned trap or one owned by player 0; for
                // owner index 1, no modifier sprite is shown.
                if(gemModifier != GemModifier.Trap || ownerPlayerIndex <= 0)
                {
                    newModifierSprite = LORNETIAResourceManager.Instance.LoadResource(modifierPath, typeof(Sprite)) as Sprite;
                }
            }

            // Only update modification sprite if the sprite of the modifier changed
            if (newModifierSprite != modifierSprite)
            {
                // Comparing sprite references means the icon and FX are rebuilt only when the
                // texture actually changes, not on every SetupSprite call.
                modifierSprite = newModifierSprite;

                if(gemModifierIcon != null)
                {
                    Destroy(gemModifierIcon.gameObject);
                    gemModifierIcon = null;
                }
                DestroyGemModifierFX();

                if(newModifierSprite != null)
                {
                    // Icons and FX go under modifierParent when it is set, else under the modifier
                    // image's parent.
                    Transform parentTransform = modifierParent != null ? modifierParent : modifierImage.transform.parent;

                    PZGameGemModifierIcon icon = SharedSpritesHolder.Instance.GetGemModifierIconPrefab(gemModifier);
                    if(icon != null)
                    {
                        gemModifierIcon = parentTransform.InstantiateAsChild(icon);
                        if (gemModifierIcon != null)
                        {
                            gemModifierIcon.transform.localPosition = Vector3.zero;
                            gemModifierIcon.transform.localScale = icon.transform.localScale;
                            gemModifierIcon.transform.localRotation = icon.transform.localRotation;
                            gemModifierIcon.SetSprite(newModifierSprite);
                        }
                    }

                    GameObject modifierFXPrefab = SharedSpritesHolder.Instance.GetGemModifierInitiateFXPrefab(gemModifier);
                    if(modifierFXPrefab != null)
                    {
                        gemModifierInitiateFX = parentTransform.InstantiateAsChild(modifierFXPrefab);
                        if (gemModifierInitiateFX != null)
                        {
                            gemModifierInitiateFX.transform.localPosition = Vector3.zero;
                            gemModifierInitiateFX.transform.localScale = modifierFXPrefab.transform.localScale;
                            gemModifierInitiateFX.transform.localRotation = modifierFXPrefab.transform.localRotation;
                        }
                    }

                    // The idle FX is chosen by gem type, not by modifier, and its image is tinted
                    // with the gem's match sprite and color.
                    modifierFXPrefab = SharedSpritesHolder.Instance.GetGemModifierIdleFXPrefab(gemType);
                    if(modifierFXPrefab != null)
                    {
                        gemModifierIdleFX = parentTransform.InstantiateAsChild(modifierFXPrefab);
                        if (gemModifierIdleFX != null)
                        {
                            gemModifierIdleFX.transform.localPosition = Vector3.zero;
                            gemModifierIdleFX.transform.localScale = modifierFXPrefab.transform.localScale;
                            gemModifierIdleFX.transform.localRotation = modifierFXPrefab.transform.localRotation;

                            Image img = gemModifierIdleFX.GetComponentInChildren<Image>();
                            if (img != null)
                            {
                                img.sprite = VFXManager.Instance.GetGemMatchSprite(gemType);
                                img.color = VFXManager.Instance.GetGemColor(gemType);
                            }
                        }
                    }
                }
            }
        }

        if (gemFXMaskImage != null)
        {
            gemFXMaskImage.sprite = gemFXMaskSprite;
        }

        if (submissionModifier != null)
        {
            // The submission overlay is shown exactly when the modifier is Submission.
            this.submissionModifier.SetActive(this.gemModifier == GemModifier.Submission);
        }

    }

    public virtual void OnBeginTurn()
    {
    }

    public virtual void OnEndTurn(bool matched)
    {
    }

    public virtual void OnBlockMoved()
    {
        SetupSprite();
    }

    protected virtual void DoDestroyBlock(DestroyType destroyType, bool silent)
    {
        if (silent)
        {
            // Silent destruction removes the object at once; otherwise Destroy defers removal to
            // the end of the frame, or the shrink tween runs when TestShrinkGem is set.
            DestroyImmediate(gameObject);
        }
		else if (TestShrinkGem)
		{
			ShrinkGemThenDestroy();
		}
        else
        {
            Destroy(gameObject);
        }
    }

	private void ShrinkGemThenDestroy()
	{
		// iTween scales the block to zero over one second and then calls DestroyGem on this
		// object, with the object as its argument.
		Hashtable iTweenArgs = new Hashtable ();
		iTweenArgs.Add("oncompleteparams", gameObject);
		iTweenArgs.Add("oncomplete", "DestroyGem");
		iTweenArgs.Add("oncompletetarget", gameObject);
		iTweenArgs.Add("scale", Vector3.zero);
		iTweenArgs.Add("time", 1f);
		iTween.ScaleTo(gameObject, iTweenArgs);
	}

	private void DestroyGem(GameObject _obj)
	{
		Destroy(_obj);
	}

    // block scores
    public int GetBlockScore(int matchIndex)
    {
        // Every block scores 100, whatever the match index.
        return 100;
    }

    // Colors
    public enum BlockColorMatchType
    {
        MatchAny,
        MatchAll,
        ExactMatch
    }

    public static bool DoBlockColorsMatch(GemType blockColor, GemType tileColor, BlockColorMatchType matchType = BlockColorMatchType.MatchAny)
    {
        // Gem types are combined as bit flags. MatchAll needs every bit of tileColor present in
        // blockColor; ExactMatch needs equal values; MatchAny needs one shared bit, so a two-color
        // block matches either single color.
        switch (matchType)
        {
            case BlockColorMatchType.MatchAll:
                return (blockColor & tileColor) == tileColor;

            case BlockColorMatchType.ExactMatch:
                return blockColor == tileColor;

            default: // MatchAny
                return (blockColor & tileColor) != GemType.None;
        }
    }

    public static Color GetTweenedColor(GemType C1, GemType C2, float percent)
    {
        // Linear blend with an unclamped percent: 0 gives col1, 1 gives col2, and 0.5 between
        // orange (1, 0.5, 0) and white gives (1, 0.75, 0.5). Unknown types count as white.
        Color col1 = Color.white;
        int i = GetBlockColorIndex(C1);
        if (i >= 0 && i < blockColors.Length)
        {
            col1 = blockColors[i];
        }

        if (C1 == C2)
        {
            return col1;
        }

        Color col2 = Color.white;
        i = GetBlockColorIndex(C2);
        if (i >= 0 && i < blockColors.Length)
        {
            col2 = blockColors[i];
        }

        return new Color(
            col1.r + (col2.r - col1.r) * percent,
            col1.g + (col2.g - col1.g) * percent,
            col1.b + (col2.b - col1.b) * percent,
            col1.a + (col2.a - col1.a) * percent
        );
    }

    public static Color GetBlockColor(GemType c)
    {
        int i = GetBlockColorIndex(c);
        if (i >= 0 && i < blockColors.Length)
        {
            return blockColors[i];
        }
        return Color.white;
    }

	/// <summary>
	/// Returns the bit position when exactly one bit is set, else -1. Example: 8 (1&lt;&lt;3) gives
	/// 3; 12 clears bit 2 at index 2, stays 8 != 4, then gives -1 at index 3 once nothing matches
	/// before remainingBits empties... in practice any multi-bit or zero flag returns -1, so blended
	/// types fall back to white.
	/// </summary>
	static int GetBlockColorIndex(GemType color)
	{
		// Bits are cleared from the lowest upward until only one remains, so the result is the
		// index of the highest set bit: 8 gives 3, and 12 also gives 3 once bit 2 is cleared. Only
		// zero returns -1.
		int index = 0;
		int remainingBits = (int)color;
		while (remainingBits != 0)
		{
			if (remainingBits == (1 << index))
			{
				return index;
			}
			remainingBits &= ~(1 << index);
			++index;
		}
		return -1;
	}
    
    public void ResetSprings()
    {
        if (xSpring != null)
        {
            xSpring.Reset();
        }
        if (ySpring != null)
        {
            ySpring.Reset();
        }
        // Also ends any running shake.
        shakeStartTime = -1;
    }

    public bool IsInPlay()
    {
        // The base class never reports a destroy animation as playing, so this is true unless a
        // subclass overrides IsPlayingDestroyAnim.
        return !IsPlayingDestroyAnim();
    }

    public void SetColorOverride(GemType? c)
    {
        // Both branches clear any color override; a non-null type also replaces gemType, but the
        // sprites are not reloaded here.
        if (c != null)
        {
            this.gemType = c.Value;
            spriteColorOverride = null;
        }
        else
        {
            spriteColorOverride = null;
        }

        DoUpdateSpriteColor();
    }

    protected virtual void PlayDestroyAnim(DestroyType destroyType, bool silent)
    {
        DoDestroyBlock(destroyType, silent);
    }

    protected virtual bool IsPlayingDestroyAnim()
    {
        return false;
    }

    public Vector3 GetSpriteScale()
    {
        // The block's scale multiplied component-wise by its image's scale.
        Vector3 scale = transform.localScale;
        if (blockImage != null)
        {
            Vector3 imageScale = blockImage.transform.localScale;

            scale.x *= imageScale.x;
            scale.y *= imageScale.y;
            scale.z *= imageScale.z;
        }
        return scale;
    }

    void OnDestroy()
    {
        if (board != null)
        {
            // Lets the board drop its references to this block whenever it is destroyed, by any
            // path.
            board.OnDestroyBlock(this);
        }
    }

    public void OnBlockClicked()
    {
    }

    public void CancelDrag(bool resetSprings)
    {
        // Cancel visuals in case when it was interrupted while new player was getting turn.
        SetHeld(false);

        // Releasing the hold always happens; resetting the springs and shake is optional.
        if (resetSprings)
        {
            ResetSprings();
        }
    }

    public void FinishFalling()
    {
        // parachute dropping is faster and the blocks sometimes stop short due to Time.deltaTime either being too small or too big.
        // this check will make sure we don't have any off by one pixel scenarios.
        if (fallWaypoints.Count > 0)
        {
            // Snaps to the final waypoint's target and drops the rest of the fall, without firing
            // the landing callback.
            Vector2 p = fallWaypoints[fallWaypoints.Count - 1].dest;
            transform.localPosition = new Vector3(p.x, p.y, transform.localPosition.z);
            fallWaypoints.Clear();
        }
    }

    private void UpdateGemText()
    {
        if (countdownLabel != null)
        {
            // Countdown always shows the raw counter; Submission shows it only when SetGemModifier
            // stored true in param2.
            GemModifier modType = gemModifier;
            switch (modType)
            {
                case GemModifier.Countdown:
                    {
                        countdownLabel.gameObject.SetActive(true);
                        countdownLabel.text = counter.ToString();
                    }
                    break;

                case GemModifier.Submission:
                    {
                        if (gemModifierParam2 != null && gemModifierParam2.GetType() == typeof(bool) && (bool)gemModifierParam2)
                        {
                            countdownLabel.gameObject.SetActive(true);
                            countdownLabel.text = counter.ToString();
                        }
                        else
                        {
                            countdownLabel.gameObject.SetActive(false);
                        }
                    }
                    break;

                case GemModifier.None:
                default:
                    {
                        countdownLabel.gameObject.SetActive(false);

                    }
                    break;
            }

            if (gemModifierData != null)
            {
                // Both, or an owner outside 0..1, gives the neutral color. Otherwise Owner maps to
                // 0 and Opponent to 1: if that matches the owner index, the owner color is used,
                // else the opponent color, so an Owner modifier on an owner-0 gem is tinted with
                // ownerMultiplierColor.
                countdownLabel.color = gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Both || ownerPlayerIndex < 0 || ownerPlayerIndex > 1 ? bothMultiplierColor :
                    (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Owner ? 0 : gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Opponent ? 1 : -1) != ownerPlayerIndex ? opponentMultiplierColor : ownerMultiplierColor;
            }
        }

        if (counterLabel != null)
        {
            GemModifier modType = gemModifier;

            switch (modType)
            {
                case GemModifier.None:
                    {
                        this.counterLabel.gameObject.SetActive(false);
                    }
                    break;

                case GemModifier.Multiplier:
                    {
                        string multTexture = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;
                        // The multiplier number appears only when the boosted Counter is not 1 and
                        // no modifier texture exists for it; otherwise the texture carries the
                        // value.
                        this.counterLabel.gameObject.SetActive(Counter != 1 && (multTexture == null || LORNETIAResourceManager.Instance.LoadResource(multTexture, typeof(Sprite)) == null));
                        this.counterLabel.text = Counter.ToString();
                    }
                    break;

                default:
                    // Any other modifier hides the counter label.
                    string modifierPath = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;
                    this.counterLabel.gameObject.SetActive(false);
                    break;
            }
            if (gemModifierData != null)
            {
                counterLabel.color = gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Both || ownerPlayerIndex < 0 || ownerPlayerIndex > 1 ? bothMultiplierColor :
                    (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Owner ? 0 : gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Opponent ? 1 : -1) != ownerPlayerIndex ? opponentMultiplierColor : ownerMultiplierColor;
            }
        }

    }

    public bool ChangeToRandomGemType()
    {
        // Only RandomColor gems that are not Rainbow change; a random result of None, Rainbow or
        // the current type leaves the gem as it is and returns false.
        if (gemModifier == GemModifier.RandomColor && gemType != GemType.Rainbow)
        {
            GemType type = PZGame.GetRandomGemType(gemType);

            switch(type)
            {
                case GemType.None:
                case GemType.Rainbow:
                break;

                default:
                if (type != gemType)
                {
                    ChangeGemType(type);
                    return true;
                }
                break;
            }
        }

        return false;
    }

    public void ChangeGemType(GemType newGemType)
    {
        // The icon and modifierSprite are cleared so SetupSprite treats the modifier sprite as new
        // and rebuilds the icon and FX for the new type.
        this.gemType = newGemType;

        if(this.gemModifierIcon != null)
        {
            Destroy(gemModifierIcon.gameObject);
            gemModifierIcon = null;
        }
        DestroyGemModifierFX();
        modifierSprite = null;

        int rawCount = GetRawCounterCount();

        // Reapplying checks that the modifier is valid for the new gem type, and drops it when it
        // is not; on success, the raw counter saved before is restored, since SetGemModifier
        // recomputes it.
        if (!SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState, ownerPlayerIndex, true))
        {
            // Try clearing out the modifier
            SetGemModifier(GemModifier.None, null, null, null, ownerPlayerIndex, true);
        }
        else
        {
            Counter = rawCount;
        }

        SetupBlockSprites();
    }

    public void SetupBlockSprites()
    {
        // With no GemData for the type, nothing changes; a missing sprite leaves the previous one
        // in place, while a missing FX mask path clears the mask.
        GemData d = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(gemType);
        if (d != null)
        {
            Sprite s = SharedSpritesHolder.Instance.GetIconGemSprite(d.BlockColor);
            if (s != null)
            {
                blockSprite = s;
            }
            s = SharedSpritesHolder.Instance.GetBlankGemSprite(d.BlockColor);
            if (s != null)
            {
                blockSprite_Blank = s;
            }

            if (!string.IsNullOrEmpty(d.TexturePath_FXMask))
            {
                gemFXMaskSprite = SharedSpritesHolder.Instance.GetGemFXMaskSprite(d.BlockColor);
            }
            else
            {
                gemFXMaskSprite = null;
            }

            SetupSprite();
        }
    }

    public bool CanChargeAbility(int playerIndex)
    {
        // True when any of the player's abilities of this gem's type could be charged by this gem.
        PlayerState player = WPGame.Instance.Players[playerIndex];

        foreach (AbilityState ability in player.AbilitySet)
        {
            if(ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.CType == gemType)
            {
                if(CanChargeAbility(ability))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool CanChargeAbility(AbilityState ability = null)
    {
        return CanChargeAbility(gemModifier, ability);
    }

    public static bool CanChargeAbility(GemModifier gemModifier, AbilityState ability = null)
    {
        // Silenced gems never charge abilities.
        if (gemModifier == GemModifier.Silenced)
        {
            return false;
        }

        // While an ability is being used and none was passed in, the ability in the HUD's selected
        // slot is checked.
        if (ability == null && WPGame.Instance.usingAbility)
        {
            ability = WPGame.Instance.GetAbilityState(BattleHudController.Instance.SelectedSlot);
        }

        // An ability whose form does not generate MP cannot be charged.
        if (ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.GenerateMP == false)
        {
            return false;
        }

        return true;
    }

    public bool CanBreakPin()
    {
        return CanBreakPin(gemModifier);
    }

    public static bool CanBreakPin(GemModifier gemModifier)
    {
        // Every modifier allows pin breaking.
        return true;
    }

    public bool CanBreakSubmission()
    {
        return CanBreakSubmission(gemModifier);
    }

    public static bool CanBreakSubmission(GemModifier gemModifier)
    {
        // Only Submission gems can break a submission.
        return gemModifier == GemModifier.Submission;
    }

    public bool CanDealDamage()
    {
        return CanDealDamage(GetGemModifier());
    }

    public static bool CanDealDamage(GemModifier gemModifier)
    {
        // Injured and Heal gems deal no damage; the instance overload checks the modifier as seen
        // by the current player.
        return gemModifier != GemModifier.Injured && gemModifier != GemModifier.Heal;
    }

    public bool CanHeal()
    {
        return CanHeal(this.GetGemModifier());
    }

    public static bool CanHeal(GemModifier gemModifier)
    {
        // With the pin meter, only Heal and HealthSteal gems heal; with the ladder UI, every gem
        // except Injured heals.
        if((WPGame.Instance.IsUsingPinMeter() && (gemModifier == GemModifier.Heal || gemModifier == GemModifier.HealthSteal)) ||
            (WPGame.Instance.IsUsingLadderUI() && gemModifier != GemModifier.Injured))
        {
            return true;
        }

        return false;
    }

    public bool CanReceiveGemModifier(GemModifier modifier)
    {
        if(modifier == GemModifier.None)
        {
            return true;
        }

        // None is always accepted; any other modifier needs data that accepts this gem type.
        var d = DataManager<GemModifierDataManager, GemModifierData>.Instance.GetData(modifier.ToString(), true);
        return d != null && d.IsValidGemType(gemType);
    }

    public int CalculateDamage(PlayerState player, GemMatch gemMatch)
    {
        // Passes the stored modifier, not GetGemModifier, so modifiers that do not affect the
        // current player still count here.
        return CalculateDamage(player, gemType, gemModifier, GetMultiplier(), gemMatch);
    }

    public static int CalculateDamage(PlayerState player, GemMatch gemMatch, int matchIndex, GemMatch gemMatchOverride = null)
    {
        // Reads type, modifier and multiplier from the match at matchIndex, but sums over
        // gemMatchOverride's unique types when one is given.
        return CalculateDamage(player, gemMatch.GetGemType(matchIndex), gemMatch.GetGemModifier(matchIndex, player.Type.IntValue), gemMatch.GetMultiplier(matchIndex), gemMatchOverride == null ? gemMatch : gemMatchOverride);
    }

    public float CalculateDamage(PlayerState player)
    {
        // Single-type damage for this gem with no extra boost percent; GetDamageString shows it
        // truncated.
        return CalculateDamage(player, gemType, GetMultiplier(), 0, gemModifier);
    }

    public static float CalculateDamage(PlayerState player, GemType gt, int multiplier, int additionalDamageBoostPercent = 0,  GemModifier _gem_mod = GemModifier.None)
    {
        // Example: a stat boosted to 50 by ApplyDamage, multiplier 2 and a 10% boost give 50 * 2 =
        // 100, then 100 + 100 * 10 * 0.01 = 110. Pinned players also get both pinned multipliers
        // before the multiplier is applied.
        float damageBase = player.GetStatForGemType(gt);
        float damageModified = damageBase;

        {
            int RPSBonus = 0;

            if (WPGame.Feature_RockPaperScissors_Version >= 1)
            {
                WrestlerItem playerWrestler = player.Wrestler;
                // The opposing wrestler is the other of the two players; the bonus uses the first
                // stable of the player's wrestler and is 0 when not strong against them.
                bool isStrongagainst = RPS.IsStrongAgainst(playerWrestler, WPGame.Instance.Players[player.Type.IntValue == 0 ? 1 : 0].Wrestler);
                RPSBonus = isStrongagainst ? (int)DataManager<RPSDataManager, RPSData>.Instance.GetRPSBonus(playerWrestler.Form.Stables[0].ID) : 0;
            }

            damageModified = BoostController.Instance.ApplyDamage(player, damageModified, false, gt, RPSBonus, _gem_mod);
        }

        if ((bool)player.pinned)
        {
            damageModified *= BoostController.Instance.GetPinnedDamageUniversalMultiplier(player);
            damageModified *= BoostController.Instance.GetPinnedDamageBonusMultiplier(player);
        }

        damageModified *= multiplier;
        int damageBoostPercent = player.CalculateDamageBoostPercent(gt);
        damageModified += damageModified * (damageBoostPercent + additionalDamageBoostPercent) * 0.01f;

        return damageModified;
    }

    public static int CalculateDamage(PlayerState player, GemType gemtype, GemModifier modifier, int multiplier, GemMatch gemMatch)
    {
        float totalDamage = 0;

        bool isBlackBlock = gemtype == GemType.Black ? true : false;
        // Under the ladder UI, only black gems deal damage; in other modes every gem can.
        if (WPGame.Instance.IsUsingLadderUI() == false || isBlackBlock)
        {
            if (CanDealDamage(modifier))
            {
                // Damage is summed over every distinct type in the match that shares a bit with
                // this gem, so a gem of several colors can count once for each color; the total is
                // truncated to int.
                List<GemType> uniqueGemTypes = gemMatch.GetUniqueGemTypes();

                int uniqueGemTypesCount = uniqueGemTypes.Count;

                for (int i = 0; i < uniqueGemTypesCount; i++)
                {
                    GemType matchType = uniqueGemTypes[i];

                    if (DoBlockColorsMatch(gemtype, matchType, BlockColorMatchType.MatchAny))
                    {
                        totalDamage += CalculateDamage(player, matchType, multiplier, 0, modifier);
                    }
                }
            }
        }

        return (int)totalDamage;
    }

    public int CalculateHealing(PlayerState player, GemMatch gemMatch)
    {
        return CalculateHealing(player, gemType, GetGemModifier(), gemModifierParam1, gemModifierParam2, gemModifierAbilityState, GetMultiplier(), gemMatch);
    }

    public static int CalculateHealing(PlayerState player, GemMatch gemMatch, int matchIndex, GemMatch gemMatchOverride = null)
    {
        return CalculateHealing(player, gemMatch.GetGemType(matchIndex), gemMatch.GetGemModifier(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierParam1(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierParam2(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierAbilityState(matchIndex, player.Type.IntValue), gemMatch.GetMultiplier(matchIndex), gemMatchOverride == null? gemMatch : gemMatchOverride);
    }

    public static int CalculateHealing(PlayerState player, GemType gemtype, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState modifierAbilityState, int multiplier, GemMatch gemMatch)
    {
        float totalHealth = 0;

        if (CanHeal(modifier))
        {
            bool isBlackBlock = gemtype == GemType.Black ? true : false;
            // Healing applies in pin-meter mode, or in ladder mode for gems that are not black.
            if (WPGame.Instance.IsUsingPinMeter() || ( WPGame.Instance.IsUsingLadderUI() && !isBlackBlock ))
            {
                List<GemType> uniqueGemTypes = gemMatch.GetUniqueGemTypes();

                int uniqueGemTypesCount = uniqueGemTypes.Count;

                for(int i = 0; i < uniqueGemTypesCount; i++)
                {
                    GemType matchType = uniqueGemTypes[i];

                    if (DoBlockColorsMatch(gemtype, matchType, BlockColorMatchType.MatchAny))
                    {
                        // draw raw grid gems as 1x healing rather than the player mods
                        float totalAmount;
                        // Heal and HealthSteal need int parameters and a non-null ability state
                        // holding an item; their amount is the interpolated range times the
                        // multiplier, while other gems heal by their stat times the multiplier.
                        if (modifier == GemModifier.Heal || modifier == GemModifier.HealthSteal)
                        {
                            totalAmount = multiplier * GetInterpolatedParamsValue((int)modifierParam1, (int)modifierParam2, modifierAbilityState.Item.LevelGrowth);
                        }
                        else
                        {
                            float damage = player.GetStatForGemType(matchType);
                            totalAmount = multiplier * damage;
                        }
                        totalHealth += totalAmount;
                    }
                }
            }
        }

        return (int)totalHealth;
    }

    public static bool CanMatchMultipleColors(GemType gt)
    {
        // Only Rainbow counts as matching several colors.
        return gt == GemType.Rainbow;
    }

    public bool HasOwnership()
    {
        // Needs an owner, modifier data, and data that declares ownership.
        return _ownerPlayerIndex >= 0 && gemModifierData != null && gemModifierData.HasOwnership();
    }

	private void ProcessTrapTrigger()
	{
		if (gemModifier == GemModifier.Trap)
		{
			string triggerScriptId = null;

            // On the owner's own turn the trap runs the script id in param2; on the opponent's
            // turn it runs param1. An unowned trap runs nothing.
            if (ownerPlayerIndex >= 0 && gemModifierData != null)
            {
                if (WPGame.Instance.CurrentPlayer.Type.IntValue == ownerPlayerIndex)
				{
                    var p2 = gemModifierParam2 as string;
					if (!string.IsNullOrEmpty( p2 ) )
                    {
                        triggerScriptId = p2;
                    }
				}
				else
				{
                    var p1 = gemModifierParam1 as string;
					if (!string.IsNullOrEmpty( p1 ) )
                    {
                        triggerScriptId = p1;
                    }
				}
			}

			// Clean up the modifier
            var abilityState = this.gemModifierAbilityState;
			SetGemModifier(GemModifier.None, null, null, null, -1);

			if (!string.IsNullOrEmpty(triggerScriptId) && abilityState != null)
            {
                // use the abilityState saved before the modifier was cleared, since gemModifierAbilityState was set to null above.
                TriggerScriptData triggerScript = TriggerScriptLookup.GetTriggerScript(triggerScriptId, abilityState);

				if (triggerScript != null)
                {
                    abilityState.CallScriptFunction(ScriptTriggerType.Trap, triggerScript);
                }
			}
		}
	}

    public bool SetGemOwner(int ownerplayerindex)
    {
        bool changed = false;

        // Only a real change refreshes the sprite and plays match FX at the cell; the return value
        // reports whether it changed.
        if(ownerPlayerIndex != ownerplayerindex)
        {
            ownerPlayerIndex = ownerplayerindex;
            SetupSprite();
            if(gridCell != null)
            {
                BattleHudController.Instance.InstantiateGemMatchFX(gridCell, DestroyType.None);
            }
            changed = true;
        }

        return changed;
    }

    public float GetInterpolatedParamsValue()
    {
        // Returns 0 unless an ability state with an item and both parameters are present and of a
        // numeric type.
        if (gemModifierAbilityState != null &&
            gemModifierAbilityState.Item != null &&
            gemModifierParam1 != null &&
            gemModifierParam2 != null)
        {
            if ((gemModifierParam1.GetType() == typeof(int) || gemModifierParam1.GetType() == typeof(float)) &&
                 (gemModifierParam2.GetType() == typeof(int) || gemModifierParam2.GetType() == typeof(float)))
            {
                int min = (int)gemModifierParam1;
                int max = (int)gemModifierParam2;
                float growth = gemModifierAbilityState.Item.LevelGrowth;

                return GetInterpolatedParamsValue(min, max, growth);
            }
        }
        return 0;
    }

    static float GetInterpolatedParamsValue(int min, int max, float levelGrowth)
    {
        // Example: min 2, max 6 and LevelGrowth 0.5 give 2 + 4 * 0.5 = 4.
        return min + ( (max - min) * levelGrowth );
    }

    public bool WillBeDestroyed(int targetPlayerIndex)
    {
        // Only a Reinforced gem, as seen by the target player, survives a destroy.
        return GetGemModifier(targetPlayerIndex) != GemModifier.Reinforced;
    }

    public string GetDamageString(PlayerState player)
    {
        // Rainbow gems show "???" since their damage depends on what they are matched with.
        return gemType != GemType.Rainbow ? ((int)CalculateDamage(player)).ToString() : "???";
    }

    public PZGameBoard.SavedBlockInfo SaveBlock()
    {
        // Records the raw counter, not the boosted one, so RestoreBlock reproduces the exact
        // stored state.
        var info = new PZGameBoard.SavedBlockInfo();
        info.block = this;
        info.gemType = gemType;
        info.modifier = gemModifier;
        info.param1 = gemModifierParam1;
        info.param2 = gemModifierParam2;
        info.abilityState = gemModifierAbilityState;
        info.ownerPlayerIndex = ownerPlayerIndex;
        info.counter = counter;
        return info;
    }

    public void RestoreBlock(PZGameBoard.SavedBlockInfo info)
    {
        if (info != null)
        {
            gemType = info.gemType;
            // Restoring skips visual refresh, and the counter is written after SetGemModifier,
            // which would otherwise recompute it; a modifier the gem type rejects is not
            // reapplied.
            SetGemModifier(info.modifier, info.param1, info.param2, info.abilityState, info.ownerPlayerIndex, false);
            counter = info.counter;
        }
    }

    public void FlipGem(int playerIndex)
    {
        // A flip already running is stopped and the block's position and rotation reset before the
        // new one starts.
        CancelFlipGem();
        flippingGemCoroutine = _FlipGemCoroutine(playerIndex);
        if (flippingGemCoroutine != null)
        {
            StartCoroutine(flippingGemCoroutine);
        }

    }

    IEnumerator _FlipGemCoroutine(int playerIndex)
    {
        flipGemPlayerIndex = playerIndex;

        // Disable this for low-end devices since it gives a severe performance hit
        if (KFFLODManager.IsLowEndDevice())
        {
            // Low-end devices skip the animation and only switch the turn color.
            origPosBeforeFlipGem = transform.localPosition;
            playerTurnColorScale = board.GetPlayerTurnColorScale(playerIndex);
            UpdateSpriteColor();
        }
        else
        {
            float flipAngle = 0;
            float offsetAmount = 0;
            Vector3 v = Vector3.zero;
            Vector3 offset = Vector3.zero;
            origPosBeforeFlipGem = transform.localPosition;

            Vector3 center = Vector3.zero;

            // Calculate approximate center of the board
            if (board.gridWidth % 2 == 0)
            {
                // The center is the midpoint of the two middle cells for even dimensions, or the
                // middle cell for odd ones; the block then pushes away from it.
                center.x = board.GetGridCell(board.gridWidth / 2 - 1, 0).transform.position.x + ((board.GetGridCell(board.gridWidth / 2, 0).transform.position.x - board.GetGridCell(board.gridWidth / 2 - 1, 0).transform.position.x) * 0.5f);
            }
            else
            {
                center.x = board.GetGridCell(board.gridWidth / 2, 0).transform.position.x;
            }

            if (board.gridHeight % 2 == 0)
            {
                center.y = board.GetGridCell(0, board.gridHeight / 2).transform.position.y + ((board.GetGridCell(0, board.gridHeight / 2 - 1).transform.position.y - board.GetGridCell(0, board.gridHeight / 2).transform.position.y) * 0.5f);
            }
            else
            {
                center.y = board.GetGridCell(0, board.gridHeight / 2).transform.position.y;
            }

            // Calculate direction from board center -> us
            Vector3 dir = (transform.position - center).normalized;


            // At 150 units per second the five-unit push takes about 0.033 seconds before the spin
            // begins.
            while (offsetAmount < 5)
            {
                offsetAmount += Time.deltaTime * 150;
                if (offsetAmount > 5)
                {
                    offsetAmount = 5;
                }
                offset = dir * offsetAmount;
                transform.localPosition = origPosBeforeFlipGem + offset;
                yield return null;
            }

            while (flipAngle < 90)
            {
                flipAngle += Time.deltaTime * 1500;
                // On crossing 90 degrees the angle jumps to 270 plus the overshoot, skipping the
                // back half, and the turn color switches at that moment: 85 plus 24 gives 109,
                // which becomes 289.
                if (flipAngle >= 90)
                {
                    flipAngle = 270 + (flipAngle - 90);
                    playerTurnColorScale = board.GetPlayerTurnColorScale(playerIndex);
                    UpdateSpriteColor();
                }

                v.y = flipAngle;
                transform.localEulerAngles = v;
                yield return null;
            }

            while (flipAngle < 360)
            {
                flipAngle += Time.deltaTime * 1500;
                if (flipAngle >= 360)
                {
                    flipAngle = 360;
                }

                v.y = flipAngle;
                transform.localEulerAngles = v;
                yield return null;
            }

            while (offsetAmount > 0)
            {
                offsetAmount -= Time.deltaTime * 150;
                if (offsetAmount < 0)
                {
                    offsetAmount = 0;
                }
                offset = dir * offsetAmount;
                transform.localPosition = origPosBeforeFlipGem + offset;
                yield return null;
            }
        }

        // The position and rotation are restored exactly, whichever path ran.
        transform.localPosition = origPosBeforeFlipGem;
        transform.localEulerAngles = Vector3.zero;

        flippingGemCoroutine = null;
    }

    public bool IsFlippingGem()
    {
        return flippingGemCoroutine != null;
    }

    public void CancelFlipGem()
    {
        if (flippingGemCoroutine != null)
        {
            // Stopping mid-flip leaves whatever turn color was already applied, but resets
            // position and rotation.
            StopCoroutine(flippingGemCoroutine);
            flippingGemCoroutine = null;

            transform.localPosition = origPosBeforeFlipGem;
            transform.localEulerAngles = Vector3.zero;
        }
    }

    public void DestroyGemModifierFX()
    {
        // Destroys both FX instances and clears the references so SetupSprite can create new ones.
        if (gemModifierInitiateFX != null)
        {
            Destroy(gemModifierInitiateFX);
            gemModifierInitiateFX = null;
        }
        if (gemModifierIdleFX != null)
        {
            Destroy(gemModifierIdleFX);
            gemModifierIdleFX = null;
        }
    }

    public void RemoveSubmissionMod(PlayerState player)
    {
        if (gemModifier == GemModifier.Submission)
        {
            // The Submission modifier is replaced by the player's configured replacement, owned by
            // the other player: player 1 gives owner 0, and anything else gives owner 1.
            int ownerplayerindex = player.Type.IntValue;
            SetGemModifier(player.submissionReplaceGemModifier, player.submissionReplaceGemModifierParam1, player.submissionReplaceGemModifierParam2, this.gemModifierAbilityState, ownerplayerindex == 1 ? 0 : 1, true);
        }
    }
}
