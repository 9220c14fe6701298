/*
 * Spins the object about its up axis in response to a single-touch horizontal drag that starts on
 * a box collider added at start and not over UI. The spin is active only while the roster camera
 * is enabled. When the roster camera is off, the rotation is reset once, with cloth disabled
 * during the snap.
 */
using UnityEngine;
using MisaFen;

public class RosterSpinWithMouse : MonoBehaviour
{
	public float RotationSpeed = 5.0f;
	public float TouchDragSensitivity = 7.0f;
	
	Vector3 theSpeed;
	Vector3 avgSpeed;
	Vector3 targetSpeedX;
	
	public bool UseRosterSpin
	{
		get
		{
			return Singleton<FrontEndWrestlerController>.Instance.RosterCamEnabled;
		}
	}
	
	
	Camera TargetCam;
	
	public Vector3 DefaultPos;
	public Quaternion DefaultRot;
	BoxCollider CharCollider;
	
	TouchInfo[] prevTouches = null;
	bool dragging = false;
	
	void Start()
	{
		// The collider is 80 units tall and centered 40 up, so it spans from the object's origin
		// upward.
		CharCollider = gameObject.AddComponent<BoxCollider>();
		CharCollider.size = new Vector3(40.0f, 80.0f, 40.0f);
		CharCollider.center = new Vector3(0.0f, 40.0f, 0.0f);
		
		// Raycasts use the second wrestler camera.
		TargetCam = Singleton<FrontEndWrestlerController>.Instance.WrestlerCams[1];
	}

	/// <summary>
	/// Makes the reset run once for each stretch where the roster spin is off; it is cleared on
	/// every frame the spin is on.
	/// </summary>
	bool mResetDone = false;
	public void ResetRotation()
	{
		if(!mResetDone)
		{
			MisaFen.Singleton<FrontEndWrestlerController>.Instance.EnableCloth(false);
			transform.rotation = Quaternion.Euler(Vector3.zero);
			MisaFen.Singleton<FrontEndWrestlerController>.Instance.EnableCloth(true);
				
			mResetDone = true;
		}
	}


	Vector3 mInputPos;

	// Update is called once per frame
	void Update()
	{
		if(UseRosterSpin == false)
		{
			ResetRotation();
			return;
		}

		mResetDone = false;
		
		TouchInfo[] sTouches = MapCylinderSpinWithMouse.ConvertToTouchInfo(Input.touches);
		
		if (sTouches.Length > 0)
		{
			if (sTouches.Length == 1)
			{
				// Input is read only when the previous frame had at most one touch.
				if (prevTouches == null || prevTouches.Length <= 1)
				{
					mInputPos = sTouches[0].position;

					RaycastHit hit = new RaycastHit();
					bool overUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
					bool didhit = CharCollider.Raycast(TargetCam.ScreenPointToRay(mInputPos), out hit, 10000.0f);

					if (sTouches[0].phase == TouchPhase.Began)
					{
						// A drag must start on the collider and away from UI; otherwise the
						// frame's rotation is skipped.
						if (!didhit || overUI)
							return;
					}

					if (sTouches[0].phase == TouchPhase.Began || dragging)
					{
						dragging = true;
						if (sTouches[0].phase == TouchPhase.Moved)
						{
							Vector2 delta = prevTouches != null && prevTouches.Length > 0 ? sTouches[0].position - prevTouches[0].position : Vector2.zero;
							// Example: a delta.x of 14 with sensitivity 7 gives -2, then times
							// RotationSpeed 5 gives a -10 degree turn that frame. Only the x
							// component drives rotation.
							theSpeed.x = -delta.x / TouchDragSensitivity;
							theSpeed.y = delta.y / TouchDragSensitivity;
							theSpeed.z = 0.0f;
						}
						else
						{
							theSpeed = Vector3.zero;
							if (sTouches[0].phase == TouchPhase.Ended)
							{
								dragging = false;
							}
						}
					}
				}
			}
		}
		else
		{
			dragging = false;
		}

		// When there is not exactly one touch, the spin stops right away, with no inertia.
		if (sTouches.Length != 1)
		{
			theSpeed = Vector3.zero;
		}
		
		prevTouches = sTouches;
		
		// Rotates about the world-space vector transform.up by a fixed amount per frame, not
		// scaled by frame time.
		transform.Rotate(transform.up * theSpeed.x * RotationSpeed, Space.World);	
	}
}
