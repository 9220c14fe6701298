/*
 * Reduces camera rendering cost in one of two ways. In Blit mode the camera keeps rendering, but
 * its output is copied into a saved texture only every everyNframe frames, and the saved copy is
 * shown on every frame. In Skip mode the camera is disabled and rendered by hand about every
 * everyNframe/60 seconds, so a value of 20 gives roughly every 0.33 seconds.
 */
using UnityEngine;

public class CameraBlits : MonoBehaviour 
{
    public RenderTexture mSavedTexture;

    public int everyNframe = 20;

    public CameraBlitMode Mode;

    float elapsed;
    Camera cam;

	void Start () 
    {
	    cam = GetComponent<Camera>();

        if(Mode == CameraBlitMode.Skip)
        {
            cam.enabled = false;
        }
	}

    void OnRenderImage (RenderTexture source, RenderTexture destination) 
    {
        if(Mode != CameraBlitMode.Blit)
        {
            return;
        }

        if(mSavedTexture == null)
        {
            // The first frame creates a render texture copied from the source, giving it matching
            // settings.
            mSavedTexture = Instantiate(source);
        }

        // On frames that are not multiples of everyNframe, the last saved image is shown again.
        if(Time.frameCount % everyNframe == 0)
        {
            Graphics.Blit(source, mSavedTexture);
        }

        Graphics.Blit(mSavedTexture, destination);
     }

    void Update()
    {
        if(Mode != CameraBlitMode.Skip)
        {
            return;
        }

        elapsed += Time.deltaTime;

        if(elapsed > everyNframe / 60f)
        {
            elapsed = 0;
            // Because the camera is disabled in Skip mode, this manual render is the only time it
            // draws.
            cam.RenderDontRestore();
        }
    }
}
