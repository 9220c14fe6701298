/*
 * Renders the attached camera into a reduced-size RenderTexture and shows that texture on a quad
 * in front of a second, orthographic camera. Start lowers the main camera's depth by one and keeps
 * the old value for the second camera, so the quad is drawn after the reduced render. Update calls
 * Resize every frame. Resize rebuilds the texture, the second camera and the quad only when the
 * screen size changes or the texture has lost its contents.
 */
using UnityEngine;

public class CameraResolution : MonoBehaviour
{
    public RenderTexture target;
    public Material material;
    public Camera aux;
    public Transform plane;
    public float quality = 0.1f;
    float m_screen_w;
    float m_screen_h;
	/// <summary>
	/// Depth the camera had before Start lowered it; the second camera reuses it.
	/// </summary>
	float camDepth;

    public new Camera camera {
        get { return (this.GetComponent < Camera > ()); }
    }

    protected void Start ()
    {
        // force recalculate next frame
        m_screen_w = m_screen_h = 0;
		camDepth = this.camera.depth;
		this.camera.depth -= 1;
    }
    
    public void Resize (float p_quality)
    {
        var cam = this.camera;
        if (!cam) {
            return;
        }
		
        // A null target leaves this false, so the first pass depends on the zeroed stored size
        // differing from the real screen.
        bool uninitialized = target && !target.IsCreated ();
		int sw = Screen.width;
		int sh = Screen.height;
        if (!uninitialized
		    && Mathf.Abs (sw - (int)m_screen_w) == 0
		    && Mathf.Abs (sh - (int)m_screen_h) == 0) {
			
            return;
        }
		
		// store current screen
		m_screen_w = sw;
		m_screen_h = sh;
		// match quality var to inspector
		quality = p_quality;
		
		if (target) {
            Destroy (target);
            target = null;
		}
		
		if(aux != null){
			Destroy(aux.gameObject);
			aux = null;
		}
		
		if(plane != null) {
			Destroy(plane.gameObject);
			plane = null;
		}
		
		// create low res buffer
		int w = (int)(sw * quality);
		int h = (int)(sh * quality);
		
		if (w <= 2) {w = 2;}
		if (h <= 2) {h = 2;}
		
		target = new RenderTexture
			(w, h, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
		target.name = cam.name + "RT";

		// this will make sure that we can sample the
		// buffer from the shader - can't do it without!
		target.Create ();
		cam.targetTexture = target;
		
		// create shadow camera
		if (!aux) {
			var g = new GameObject (this.camera.name + "@Low")
				.AddComponent < Camera > ();
			// Far from the scene and clipped to 0.1–1.1, so this camera sees the quad parented at
			// distance 1.
			g.transform.localPosition = new Vector3 (0, 10000f, 0);
			g.transform.localScale = Vector3.one;
			g.transform.localRotation = Quaternion.identity;
			g.nearClipPlane = 0.1f;
			g.farClipPlane = 1.1f;
			g.clearFlags = cam.clearFlags;
			g.orthographic = true;
			g.orthographicSize = 1f;
			g.depth = camDepth;
			aux = g;
		}
		
		if (!plane) {
			var g = GameObject.CreatePrimitive (PrimitiveType.Quad);
			g.transform.parent = aux.transform;
			g.transform.localPosition = new Vector3
                (0, 0, 1);
			g.transform.localRotation = Quaternion.identity;
            plane = g.transform;
			var r = g.GetComponent<MeshRenderer> ();
			r.sharedMaterial = Instantiate
				(r.sharedMaterial);
			r.sharedMaterial.name = "MaterialRT";
		}
		
		// With orthographic size 1 and aspect a, viewport x from -1 to 1 maps to -3a..+a, so half
		// that 4a span is the full view width 2a. Height works the same way and gives 2. The quad
		// is new with unit scale, so its local space matches the camera's.
		var coord = new Vector3 (-1f, 0);
		coord = aux.ViewportToWorldPoint(coord);
		coord = plane.InverseTransformPoint(coord);
		var x1 = coord.x;
		
		coord = new Vector3 (1f, 0);
		coord = aux.ViewportToWorldPoint(coord);
		coord = plane.InverseTransformPoint(coord);
		var x2 = coord.x;
		
		coord = new Vector3 (0, 1f);
		coord = aux.ViewportToWorldPoint(coord);
		coord = plane.InverseTransformPoint(coord);
		var y1 = coord.y;
		
		coord = new Vector3 (0, -1f);
		coord = aux.ViewportToWorldPoint(coord);
		coord = plane.InverseTransformPoint(coord);
		var y2 = coord.y;
		
        var width = Mathf.Abs (x2 - x1) * 0.5f;
		var height = Mathf.Abs (y2 - y1) * 0.5f;
		plane.localScale = new Vector3 (width, height, 1);

        // use our post processing shader to draw the buffer
        var psh = plane.GetComponent<MeshRenderer> ()
      		.sharedMaterial;
		
		psh.mainTexture = target;
    }

    // Update is called once per frame
    void Update ()
    {
		Resize (quality);
    }
}
