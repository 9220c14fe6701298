/*
 * Caches this object's Camera and the scene's PZGameBoard in Start, then retries Setup every frame
 * until the camera reports a positive orthographic size; at that point the board is told once that
 * camera setup is done. Every frame it also copies this object's local position, rotation, scale
 * and orthographic size onto each non-null camera in copies, so they stay aligned with it.
 */
using UnityEngine;

public class PZGameCamera : MonoBehaviour
{
    private const float DEFAULT_ORTHOGRAPHIC_SIZE = 284.16f;

    private static PZGameCamera the_instance;

    public static PZGameCamera Instance
    {
        get
        {
            // The scene search runs only while no instance is cached, so it repeats on every
            // access if none exists.
            if (the_instance == null)
            {
                the_instance = FindObjectOfType<PZGameCamera>();
            }
            return the_instance;
        }
    }
    public Camera theCamera { get; private set; }
    public Camera[] copies;

    private PZGameBoard board;
    private bool gotBounds;

    void Start()
    {
        board = FindObjectOfType<PZGameBoard>();
        theCamera = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!gotBounds)
        {
            Setup();
        }

        if (theCamera != null)
        {
            foreach (Camera copy in copies)
            {
                if (copy != null)
                {
                    copy.transform.localPosition = transform.localPosition;
                    copy.transform.localRotation = transform.localRotation;
                    copy.transform.localScale = transform.localScale;
                    copy.orthographicSize = theCamera.orthographicSize;
                }
            }
        }
    }

    public void Setup()
    {
        if (board != null && theCamera != null)
        {
            // While the size is still zero, gotBounds stays false and Update keeps calling Setup.
            gotBounds = theCamera.orthographicSize > 0f;
            if (gotBounds)
            {
                board.OnCameraSetupDone();
            }
        }
    }
}
