/*
 * Turns single-finger drags into rotation of the map cylinder about the world x axis, with
 * inertia, limits and a springback to those limits. Each frame Update decides whether input is
 * handled. If it is, Update reads touches into theSpeed and decays the speed once the finger lifts
 * or the angle passes a limit. It then applies the speed to CurrentAngleEuler in the direction
 * InputAllowStatus permits. When the cylinder comes to rest past a limit, Update starts a
 * coroutine that eases it back. While an adjust coroutine runs it narrows InputAllowStatus to one
 * sign of drag speed, and it restores both when done; SetMaxAngle also restores both.
 * UseEulerLimit always returns true, so the Euler-angle branches are the ones taken. Objects in
 * ObjectsToSpinIndividually are given the cylinder's rotation by UpdateChildRotation.
 */
using UnityEngine;
using MisaFen;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// Plain copy of the Touch fields the spin logic reads, so a frame's touches can be kept in
/// prevTouches for the next frame.
/// </summary>
public class TouchInfo
{
    public Vector2 position;
    public Vector2 deltaPosition;
    public UnityEngine.TouchPhase phase;
    public float deltaTime;
}

public class MapCylinderSpinWithMouse : MonoBehaviour
{
    // Clamp
    public float MinClamp = 3.0f;
    /// <summary>
    /// Limits in degrees about the x axis. During a fling CurrentAngleEuler may pass MinClamp or
    /// MaxClamp, and it is then eased back to whichever was crossed. SetMaxAngle overwrites
    /// MaxClamp.
    /// </summary>
    public float MaxClamp = 260.0f;
    /// <summary>
    /// Source of the cylinder's rotation on the Euler path: transform.rotation is rebuilt from this
    /// value rather than read back.
    /// </summary>
    public float CurrentAngleEuler = 3.0f;

    // Speed Stuff
    public float RotationSpeed = 5f;
    /// <summary>
    /// SpeedDecay multiplies theSpeed each frame when not dragging inside the limits, and
    /// SpeedDecay2 replaces it outside them. A speed of 10 falls to 7 then 4.9 inside the limits,
    /// but to 3 then 0.9 past a limit.
    /// </summary>
    public float SpeedDecay = 0.7f;
    public float SpeedDecay2 = 0.3f;

    // Quaternion Stuff
    public Quaternion MinAngle;
    public Quaternion MaxAngle;
    public Quaternion CurrentAngle;

    // Spin Sky objects individually
    public List<GameObject> ObjectsToSpinIndividually = new List<GameObject>();
    public float InnerSpinDelayRatio = 0.8f;

    /// <summary>
    /// Per-frame angular step; only its y component turns the cylinder.
    /// </summary>
    private Vector3 theSpeed;
    private Vector3 avgSpeed;
    private Vector3 targetSpeedX;

    /// <summary>
    /// Which sign of theSpeed.y may move the cylinder. The adjust coroutines narrow it while easing
    /// back, and restore both when they finish.
    /// </summary>
    private InputAllowDirection InputAllowStatus;
    public bool useTouchInput = true;
    /// <summary>
    /// Pixels of finger movement per degree: a 70-pixel vertical move in one frame gives a
    /// theSpeed.y of 10.
    /// </summary>
    public float TouchDragSensitivity = 7f;

    private Camera TargetCam;

    /// <summary>
    /// Constant true, so every branch on it takes the Euler path.
    /// </summary>
    public static bool UseEulerLimit { get { return true; } }
    /// <summary>
    /// Spin handling runs only while MapCylinderController's MapCam is enabled; otherwise Update
    /// resets the rotation once and syncs the children.
    /// </summary>
    public bool UseCylinderSpin { get { return MapCylinderController.Instance.MapCam.enabled; } }

    // Default Information
    public Vector3 DefaultPos;
    public Quaternion DefaultRot;
    public CapsuleCollider CylinderCol;

    public Quaternion CylinderMaxAngle;


    /// <summary>
    /// Previous frame's touches, used for the drag delta and to skip the first single-finger frame
    /// after a multi-finger frame.
    /// </summary>
    TouchInfo[] prevTouches;
    bool dragging = false;
    /// <summary>
    /// Lets a non-forced ResetRotation apply once per stretch of disabled spin; it is cleared each
    /// frame that input handling runs.
    /// </summary>
    bool mResetDone = false;
    Vector3 mInputPos;

    /// <summary>
    /// Handle of the latest adjust coroutine; each adjust coroutine and SetMaxAngle set it back to
    /// null.
    /// </summary>
    Coroutine mAngleAdjustProcess = null;

    [SerializeField]
    private float LerpRatio = 0.2f;

    /// <summary>
    /// Returns null for null input, otherwise one TouchInfo per touch in the same order.
    /// </summary>
    public static TouchInfo[] ConvertToTouchInfo(Touch[] touches)
    {
        if (touches == null)
        {
            return null;
        }

        TouchInfo[] ret = new TouchInfo[touches.Length];
        for (int i = 0; i < touches.Length; i++)
        {
            ret[i] = new TouchInfo();
            ret[i].position = touches[i].position;
            ret[i].deltaPosition = touches[i].deltaPosition;
            ret[i].phase = touches[i].phase;
            ret[i].deltaTime = touches[i].deltaTime;
        }

        return ret;
    }

    // Use this for initialization
    void Start ()
    {
        TargetCam = MapCylinderController.Instance.MapCam;
    }

    public void ResetRotation(bool _force = false)
    {
        // Without _force, the rotation and CurrentAngleEuler are zeroed only while mResetDone is
        // false.
        if (!mResetDone || _force)
        {
            transform.rotation = Quaternion.Euler(Vector3.zero);
            mResetDone = true;
            if (UseEulerLimit)
            {
                CurrentAngleEuler = 0.0f;
            }
        }
    }

    public void SetMaxAngle(float _x_euler)
    {

        // On the Euler path only MaxClamp changes and the current angle is left in place; a later
        // resting frame past the new limit then eases it back.
        if (UseEulerLimit)
        {
            MaxClamp = _x_euler;
        }
        else
        {
            CylinderMaxAngle = Quaternion.Euler(new Vector3(_x_euler, 0.0f, 0.0f));
        }
        mAngleAdjustProcess = null;
        InputAllowStatus = InputAllowDirection.both;
    }

    // Update is called once per frame
    void Update ()
	{
        // Do a cache if it's null
        if (CylinderCol == null)
        {
            // Cached because the touch hit test below compares hits against this collider's
            // transform.
            CylinderCol = GetComponent<CapsuleCollider>();
        }

        // No Special Treatment, just rotate the cylinder when it ain't controller
        if (!UseCylinderSpin)
        {
            // A non-forced reset applies only once, so the cylinder stays at rest while spin is
            // off.
            ResetRotation();
            UpdateChildRotation();
            return;
        }

        if (!UseEulerLimit)
        {
            CurrentAngle = transform.rotation;
        }
        // Any of the three conditions below stops input for this frame. Child rotations are still
        // synced, and theSpeed keeps its value without decaying.
        bool ChangeControl = false;

        // Map is not enabled; no Mouse and touch input for you!.
        if (TargetCam != null && !TargetCam.enabled)
        {
            // Overachieving: Multiple Camera Support
            ChangeControl = true;
        }

        // Force Change Mouse
        if (!useTouchInput)
        {
            ChangeControl = true;
        }

        if (InputLock.IsLocked())
        {
            ChangeControl = true;
        }

        if (ChangeControl)
        {
            UpdateChildRotation();
            return;
        }
        else
        {
            // Clearing this lets the next stretch of disabled spin reset the rotation again.
            mResetDone = false;
            TouchInfo[] inputTouches = ConvertToTouchInfo(Input.touches);

            if (inputTouches.Length > 0)
            {
                if (inputTouches.Length == 1)
                {
                    // Only one finger drives the spin, and only when the previous frame did not
                    // have two or more fingers.
                    if (prevTouches == null || prevTouches.Length <= 1)
                    {
                        // First Tuch Down is onto this cylinder collider
                        mInputPos = inputTouches[0].position;
                        // On touch begin, every UI raycast hit must lie under the cylinder
                        // collider's transform. A hit on any other object, or no hit at all,
                        // returns before dragging starts.
                        if (inputTouches[0].phase == UnityEngine.TouchPhase.Began)
                        {
                            bool is_hit = false;
                            PointerEventData p = new PointerEventData(EventSystem.current);
                            p.position = mInputPos;
                            List<RaycastResult> results = new List<RaycastResult>();
                            EventSystem.current.RaycastAll(p, results);

                            foreach (RaycastResult r in results)
                            {
                                if (r.gameObject.transform.IsChildOf(CylinderCol.transform))
                                {
                                    is_hit = true;
                                }
                                else
                                {
                                    return;
                                }
                            }

                            if (!is_hit)
                            {
                                return;
                            }
                        }

                        // Dragging starts on Began and continues through later phases until the
                        // touch ends or no touches remain.
                        if (inputTouches[0].phase == UnityEngine.TouchPhase.Began || dragging)
                        {
                            dragging = true;
                            if (inputTouches[0].phase == UnityEngine.TouchPhase.Moved)
                            {
                                // Example: moving from y 400 to 435 with a TouchDragSensitivity of
                                // 7 gives a theSpeed.y of 5, which lowers CurrentAngleEuler by 5
                                // degrees.
                                Vector2 delta = prevTouches != null && prevTouches.Length > 0 ? (inputTouches[0].position - prevTouches[0].position) : Vector2.zero;
                                theSpeed = new Vector3(-delta.x / TouchDragSensitivity, delta.y / TouchDragSensitivity, 0);
                            }
                            else if (inputTouches[0].phase == UnityEngine.TouchPhase.Stationary)
                            {
                                // Holding the finger still zeroes the speed, so a release without
                                // movement gives no fling.
                                theSpeed = Vector3.zero;
                            }
                            else if (inputTouches[0].phase == UnityEngine.TouchPhase.Ended)
                            {
                                dragging = false;
                            }
                        }
                    }
                }
            }
            else
            {
                dragging = false;
            }
            prevTouches = inputTouches;

            float dx;
            if (UseEulerLimit)
            {
                // Positive when the angle is past MaxClamp; tmp keeps this value for the
                // over-limit tests below.
                dx = (CurrentAngleEuler) - MaxClamp;
            }
            else
            {
                Quaternion temp = transform.rotation;
                dx = temp.x - CylinderMaxAngle.x;
            }

            float tmp = dx;

            float tmpspeed = SpeedDecay;
            bool DecayRateModify = false;
            if (UseEulerLimit)
            {
                // Any out-of-range angle switches to the faster decay and ends the drag, so the
                // finger cannot keep pulling the cylinder further out.
                DecayRateModify |= CurrentAngleEuler > MaxClamp || CurrentAngleEuler < MinClamp || (tmp > 0.001f);
            }
            else
            {
                DecayRateModify |= (transform.rotation.x < 0.0f) || (tmp > 0.001f) || (transform.rotation.w < 0.0f);
            }

            if (DecayRateModify)
            {
                tmpspeed = SpeedDecay2;
                dragging = false;
            }

            if (!dragging)
            {
                theSpeed *= tmpspeed;
                // Speeds below 0.01 snap to zero; only a zero speed lets the springback below
                // start.
                if (theSpeed.magnitude < 0.01f)
                {
                    theSpeed = Vector3.zero;
                }
            }

            // y_plus applies only positive speed and y_minus only negative speed; in both cases
            // the applied step lowers CurrentAngleEuler by the speed's size.
            switch (InputAllowStatus)
            {
                case InputAllowDirection.both:
                    if (UseEulerLimit)
                    {
                        CurrentAngleEuler -= theSpeed.y;
                        // Rebuilding the rotation from the stored angle avoids reading angles back
                        // out of the quaternion.
                        transform.rotation = Quaternion.AngleAxis(CurrentAngleEuler, Vector3.right);
                    }
                    else
                    {
                        transform.Rotate(transform.right * theSpeed.y * RotationSpeed, Space.World);
                    }
                    break;
                case InputAllowDirection.y_plus:
                    if (theSpeed.y > 0.0f)
                    {
                        if (UseEulerLimit)
                        {
                            CurrentAngleEuler -= theSpeed.y;
                            transform.rotation = Quaternion.AngleAxis(CurrentAngleEuler, Vector3.right);
                        }
                        else
                        {
                            transform.Rotate(transform.right * theSpeed.y * RotationSpeed, Space.World);
                        }
                    }
                    break;

                case InputAllowDirection.y_minus:
                    if (theSpeed.y < 0.0f)
                    {
                        if (UseEulerLimit)
                        {
                            CurrentAngleEuler += theSpeed.y; ;
                            transform.rotation = Quaternion.AngleAxis(CurrentAngleEuler, Vector3.right);
                        }
                        else
                        {
                            transform.Rotate(transform.right * theSpeed.y * RotationSpeed, Space.World);
                        }
                    }
                    break;
            }

            // Springback waits until the inertia has fully died, so a fling past a limit finishes
            // decaying first.
            if (theSpeed.magnitude <= 0.0f)
            {
                if (UseEulerLimit)
                {
                    if (CurrentAngleEuler < MinClamp)
                    {
                        // Example: at -4 degrees with MinClamp 3, AngleAdjust eases toward 3 while
                        // only positive drag speed is accepted.
                        mAngleAdjustProcess = StartCoroutine(AngleAdjust(MinClamp, InputAllowDirection.y_plus));
                    }
                    else if (CurrentAngleEuler > MaxClamp)
                    {
                        mAngleAdjustProcess = StartCoroutine(AngleAdjust(MaxClamp, InputAllowDirection.y_minus));
                    }
                }
                else
                {
                    if (transform.rotation.x < 0.0f)
                    {
                        mAngleAdjustProcess = StartCoroutine(AngleAdjustMinus(new Quaternion(0.0f, 0.0f, 0.0f, 1.0f)));
                    }
                    else if (tmp > 0.001f)
                    {
                        mAngleAdjustProcess = StartCoroutine(AngleAdjustPlus(CylinderMaxAngle));
                    }
                    else if (transform.rotation.w < 0.0f)
                    {
                        mAngleAdjustProcess = StartCoroutine(AngleAdjustPlus(CylinderMaxAngle));
                    }
                }
            }
            UpdateChildRotation();
        }
    }

    /// <summary>
    /// These objects were re-parented away from the cylinder, so their rotation is copied here
    /// instead of inherited.
    /// </summary>
    private void UpdateChildRotation()
    {
        foreach (GameObject g in ObjectsToSpinIndividually)
        {
            if (g == null)
                continue;
            // Unparented all Objects, setting rotation to the same as self.
            // It's time to do manual inheritance
            g.transform.rotation = transform.rotation;

        }
    }

    /// <summary>
    /// Manual angle adjust when it steps over.
    /// </summary>
    public IEnumerator AngleAdjust(float target, InputAllowDirection y_dir)
    {
        // Each frame moves LerpRatio of the way toward target along the shortest arc. From 270
        // toward 260 with 0.2 this gives 268, 266.4, 265.12 and so on, until the gap is under 0.5
        // and the angle snaps to target.
        InputAllowStatus = y_dir;

        while (CurrentAngleEuler != target)
        {
            float newAngle = Mathf.LerpAngle(CurrentAngleEuler, target, LerpRatio);
            // The % operator keeps the sign in C#, so a negative angle stays negative.
            newAngle = newAngle % 360;
            transform.rotation = Quaternion.AngleAxis(newAngle, Vector3.right);
            CurrentAngleEuler = newAngle;
            yield return null;

            if (Mathf.Abs((CurrentAngleEuler) - target) < 0.5f)
            {
                CurrentAngleEuler = target;
            }
        }

        transform.rotation = Quaternion.AngleAxis(CurrentAngleEuler, Vector3.right);

        InputAllowStatus = InputAllowDirection.both;
        mAngleAdjustProcess = null;
    }

    /// <summary>
    /// Manual angle adjust when it steps over.
    /// Because this is Quaternion and it sucks.
    /// </summary>
    private IEnumerator AngleAdjustMinus(Quaternion target)
    {
        // Slerps toward target until rotation.x is no longer below -0.0001, then snaps to target
        // if x is still negative.
        InputAllowStatus = InputAllowDirection.y_plus;

        while (transform.rotation.x < -0.0001f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, target, LerpRatio);
            yield return null;
        }

        if (transform.rotation.x < 0.0f)
            transform.rotation = new Quaternion(target.x, target.y, target.z, target.w);

        InputAllowStatus = InputAllowDirection.both;
        mAngleAdjustProcess = null;
    }

    private IEnumerator AngleAdjustPlus(Quaternion target)
    {
        // Slerps until rotation.x is within 0.0001 above target.x, then snaps to target if x is
        // still larger.
        InputAllowStatus = InputAllowDirection.y_minus;
        float target_x = target.x + 0.0001f;
        while (transform.rotation.x > target_x)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, target, LerpRatio);
            yield return null;
        }

        if (transform.rotation.x > target.x)
            transform.rotation = new Quaternion(target.x, target.y, target.z, target.w);

        InputAllowStatus = InputAllowDirection.both;
        mAngleAdjustProcess = null;
    }

    private IEnumerator AngleAdjustWhenWorldEnd(Quaternion target)
    {
        // Same pattern on the w component: slerps until w is within 0.0001 below target.w, then
        // snaps.
        InputAllowStatus = InputAllowDirection.y_minus;
        float target_w = target.w - 0.0001f;
        while (transform.rotation.w < target_w)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, target, LerpRatio);
            yield return null;
        }

        if (transform.rotation.w < target.w)
            transform.rotation = new Quaternion(target.x, target.y, target.z, target.w);

        InputAllowStatus = InputAllowDirection.both;
        mAngleAdjustProcess = null;
    }
}
