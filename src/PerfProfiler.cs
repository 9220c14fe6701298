/*
 * A debug overlay that measures frame rate and lets the user switch scene cameras, canvases,
 * lights and shadows on or off. Start hides it and schedules Setup five seconds later. Setup shows
 * it, gathers the objects and stores each one's enabled state and shadow mode, keyed by instance
 * ID. Enable methods restore those stored values, while Disable methods force everything off.
 * OnGUI buttons route to LowEndManager for the reduced-rendering mode and resolution, and one
 * hides the overlay.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PerfProfiler : MonoBehaviour
{
    /// <summary>
    /// Cameras, canvases and lights share this table; instance IDs are unique per object, so their
    /// keys don't collide.
    /// </summary>
    public Dictionary<int, bool> boolsTable;
    public Dictionary<int, LightShadows> shadowsTable;

    public Camera[] cameras;
    public Canvas[] canvases;
    public Light[] lights;

    public bool cameraEnable;
    public bool canvasEnable;
    public bool lightEnable;
    public bool shadowEnable;

    public Toggle[] toggles;

    public LORNETIATextMeshProUGUI fpsField;

    private float frames;
    private float time;

    // Use this for initialization
    void Start ()
    {
        var cg = GetComponent<CanvasGroup>();
        cg.alpha = 0f;

        boolsTable = new Dictionary<int, bool>();
        shadowsTable = new Dictionary<int, LightShadows>();

        cameraEnable = true;
        canvasEnable = true;
        lightEnable = true;
        shadowEnable = true;

        fpsField = transform.Find("fps").GetComponent<LORNETIATextMeshProUGUI>();
        fpsField.text = "0fps";

        frames = 0;
        time = 0;

        // Until Setup runs, the arrays are null, and the toggle methods below would fail on their
        // Length.
        Invoke("Setup", 5f);
    }
	
	// Update is called once per frame
	void Update () {
        // Unscaled time keeps the frame-rate figure independent of Time.timeScale.
        time += Time.unscaledDeltaTime;
        
        frames += 1;
        
        if (time >= 1.0f)
        {
            // Counted frames are divided by the elapsed time; for example, 30 frames in one second
            // shows as 30fps.
            int f = Mathf.RoundToInt(frames / time);
            fpsField.text = ""+f+"fps";
            frames = 0;
            time = 0;
        }
        
        if (toggles != null)
        {
            // Removes IgnoreButtonInput from the toggles each frame, so they keep accepting input
            // if one is added later.
            foreach (Toggle toggle in toggles)
            {
                IgnoreButtonInput ignorable = toggle.GetComponent<IgnoreButtonInput>();
                if (!ignorable) continue;

                if (ignorable)
                {
                    Destroy(ignorable);
                }
            }
        }
    }

    public void Setup()
    {
        var cg = GetComponent<CanvasGroup>();
        cg.alpha = 1f;

        var canvas = GetComponentInParent<Canvas>();

        canvases = FindObjectsOfType<Canvas>();
        var cl = new List<Canvas>(canvases);
        // Excludes the canvas holding this overlay, so disabling canvases leaves the overlay
        // visible.
        cl.Remove(canvas);
        canvases = cl.ToArray();

        cameras = FindObjectsOfType<Camera>();
        var cal = new List<Camera>(cameras);

        foreach (var canv in canvases)
        {
            if (canv.worldCamera)
                cal.Remove(canv.worldCamera);

            boolsTable[canv.GetInstanceID()] = canv.enabled;
        }

        cameras = cal.ToArray();

        foreach (var cam in cameras)
        {
            boolsTable[cam.GetInstanceID()] = cam.enabled;
        }


        // Objects created after Setup are in neither table nor any array, so the toggles never
        // touch them.
        lights = FindObjectsOfType<Light>();

        foreach (var light in lights)
        {
            boolsTable[light.GetInstanceID()] = light.enabled;
            shadowsTable[light.GetInstanceID()] = light.shadows;
        }

        toggles = transform.Find("buttons").GetComponentsInChildren<Toggle>();
    }

    public void EnableCameras()
    {
        cameraEnable = true;
        for (int i = 0; i < cameras.Length; ++i)
        {
            if (cameras[i])
            {
                // Restores the state recorded in Setup rather than forcing true, so a camera that
                // was off stays off.
                cameras[i].enabled = boolsTable[cameras[i].GetInstanceID()];
            }
        }
    }

    public void DisableCameras()
    {
        cameraEnable = false;
        for (int i = 0; i < cameras.Length; ++i)
        {
            if (cameras[i])
            {
                cameras[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Overload taking a Toggle so a UI event can pass the control itself.
    /// </summary>
    public void SetCameras(Toggle v)
    {
        SetCameras(v.isOn);
    }

    public void SetCameras(bool v)
    {
        if (v) EnableCameras();
        else DisableCameras();
    }

    public void EnableCanvases()
    {
        canvasEnable = true;
        for (int i = 0; i < canvases.Length; ++i)
        {
            if (canvases[i])
            {
                canvases[i].enabled = boolsTable[canvases[i].GetInstanceID()];
            }
        }
    }

    public void DisableCanvases()
    {
        canvasEnable = false;
        for (int i = 0; i < canvases.Length; ++i)
        {
            if (canvases[i])
            {
                canvases[i].enabled = false;
            }
        }
    }

    public void SetCanvases(Toggle v)
    {
        SetCanvases(v.isOn); 
    }
    
    public void SetCanvases(bool v)
    {
        if (v) EnableCanvases();
        else DisableCanvases();
    }

    public void EnableLights()
    {
        lightEnable = true;
        for (int i = 0; i < lights.Length; ++i)
        {
            if (lights[i])
            {
                lights[i].enabled = boolsTable[lights[i].GetInstanceID()];
            }
        }
    }

    public void DisableLights()
    {
        lightEnable = false;
        for (int i = 0; i < lights.Length; ++i)
        {
            if (lights[i])
            {
                lights[i].enabled = false;
            }
        }
    }

    public void SetLights(Toggle v)
    {
        SetLights(v.isOn);
    }

    public void SetLights(bool v)
    {
        if (v) EnableLights();
        else DisableLights();
    }

    public void EnableShadows()
    {
        shadowEnable = true;
        for (int i = 0; i < lights.Length; ++i)
        {
            if (lights[i])
            {
                // Puts back each light's original shadow mode, recorded when Setup ran.
                lights[i].shadows = shadowsTable[lights[i].GetInstanceID()];
            }
        }
    }

    public void DisableShadows()
    {
        shadowEnable = false;
        for (int i = 0; i < lights.Length; ++i)
        {
            if (lights[i])
            {
                lights[i].shadows = LightShadows.None;
            }
        }
    }

    public void SetShadows(Toggle v)
    {
        SetShadows(v.isOn);
    }

    public void SetShadows(bool v)
    {
        if (v) EnableShadows();
        else DisableShadows();
    }
    
    void OnGUI()
    {
        GUILayout.BeginVertical(GUILayout.Width(200f));

        if (GUILayout.Button("Add LowEndMgr", GUILayout.Height(40f)))
        {
            // Init runs once, so later presses have no effect.
            LowEndManager.Instance.Init();
        }

        if (GUILayout.Button("Resolution 50%", GUILayout.Height(40f)))
        {
            // Only the first resolution pressed takes effect on a camera; later presses are
            // ignored by SetResolution.
            LowEndManager.Instance.SetResolution(0.5f);
        }

        if (GUILayout.Button("Resolution 75%", GUILayout.Height(40f)))
        {
            LowEndManager.Instance.SetResolution(0.75f);
        }

        if (GUILayout.Button("Resolution 85%", GUILayout.Height(40f)))
        {
            LowEndManager.Instance.SetResolution(0.85f);
        }

        if (GUILayout.Button("Hide", GUILayout.Height(40f)))
        {
            // Deactivating the object stops Update and OnGUI, and nothing shown here turns it back
            // on.
            gameObject.SetActive(false);
        }

        GUILayout.EndVertical();
    }
}
