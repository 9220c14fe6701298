/*
 * Cuts rendering cost on weak devices. Init turns off light shadows, disables all lights except
 * those with "main" in their name, sets a brighter ambient colour and deactivates particle system
 * objects. SetResolution adds CameraResolution to a camera. The static shader helpers strip bump
 * maps, swap listed shaders for cheaper ones with an optional tint, and turn off shadows on every
 * renderer under a wrestler object. The two low-CPU flags decide which of those steps run.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class LowEndManager : MonoBehaviour
{
	private static LowEndManager mInstance;
	
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else a new GameObject carrying the
	/// component.
	/// </summary>
	public static LowEndManager Instance {
		get {
			if (mInstance) {
				return mInstance;
			}
			
			mInstance = FindObjectOfType<LowEndManager> ();
			if (mInstance) {
				return mInstance;
			}
			
			return mInstance = new GameObject ("LowEndManager")
				.AddComponent <LowEndManager> ();
		}
	}
	
	public List<Light> lights;
	private bool active = false;
	
	private static bool lowConfig1 { get { return KFFLODManager.IsLowCPU_1(); } }
	private static bool lowConfig2 { get { return KFFLODManager.IsLowCPU_2(); } }
	
	private static Color BODY_ACC_COLOR = new Color(0.75f, 0.75f, 0.75f, 1f);
    private static Color EYE_COLOR = new Color(1f, 1f, 1f, 1f);
	private static Color LOWEND_SCENE_AMBIENTCOLOR = new Color(0.7f, 0.7f, 0.75f, 1f);
	
	public class ShaderReplacementInfo
	{
		public string oldShaderName;
		public string newShaderName;
		public string colorName;
		public Color color;

		public ShaderReplacementInfo(string oldshadername, string newshadername, string colorname, Color c)
		{
			oldShaderName = oldshadername;
			newShaderName = newshadername;
			colorName = colorname;
			color = c;
		}
	}
	
	/// <summary>
	/// Maps an old shader name to a replacement shader, an optional colour property and the colour
	/// written there. Entries with an empty property name set no colour.
	/// </summary>
	static ShaderReplacementInfo[] wrestlerReplacedShaders = new ShaderReplacementInfo[] {
		new ShaderReplacementInfo ("Standard (Specular setup)", 
			"LORNETIA/Mobile/Diffuse Color", /* for body*/
			"_TintColor", BODY_ACC_COLOR),
		new ShaderReplacementInfo ("Standard (Specular setup) Double Side", 
			"LORNETIA/Mobile/Diffuse Color - double side", /* for body*/
			"_TintColor", BODY_ACC_COLOR),
		new ShaderReplacementInfo ("Mobile/Bumped Specular", 
			"LORNETIA/Mobile/Diffuse Color", /* for eyeballs */
			"_TintColor", EYE_COLOR),
		new ShaderReplacementInfo ("LORNETIA/Mobile/Bumped Specular Double Side", 
			"LORNETIA/Mobile/Diffuse Color - double side", /* for face */
			"_TintColor", EYE_COLOR),
		new ShaderReplacementInfo ("Toony Colors Pro 2/Mobile Specular", 
			"Mobile/Diffuse", string.Empty, Color.white),
		new ShaderReplacementInfo ("Toony Colors Pro 2/Mobile Specular Outline", 
			"Mobile/Diffuse", string.Empty, Color.white),
		new ShaderReplacementInfo ("Standard (Specular setup) NoGGX", 
			"Mobile/Diffuse", string.Empty, Color.white),
	};

	public void InitDelayed(float p_delay)
	{
		// Invoke looks the method up by name, so renaming Init breaks the delayed call.
		Invoke ("Init", p_delay);
	}

	public void Init()
	{
		// One-shot: after the first run, later calls return at once.
		if (active) {
            return;
        }
        
        name = "LowEndManager";
		
        // get all lights in scene, shadows are rendered at camera
        // per light with depth attachment - need to limit to only
        // one if possible
		lights = new List<Light> ((Light[]) FindObjectsOfType (typeof(Light)));
		
		for (int i=0; i<lights.Count; i++) {
			if (lights [i]) {
				lights [i].shadows = LightShadows.None;
			}
		}
		
		// keep any point lights/other than main light
		for (int i=0; i<lights.Count; i++) {
			if (lights [i].name.ToLower ().IndexOf ("main") >= 0) {
				lights.RemoveAt (i--);
			}
		}
		
		// turn off all unused lights
		for (int i=0; i<lights.Count; i++) {
			lights [i].enabled = false;
		}
		
		// the vertex lights from the models is not enough to
		// light the wrestlers, so we mod the environment lights
		// to partially compensate the lost realtime light
		
		RenderSettings.ambientLight = LOWEND_SCENE_AMBIENTCOLOR;
		
		// disable all particle systems
		var pss = FindObjectsOfType (typeof(ParticleSystem)) as ParticleSystem[];
		
		foreach (var ps in pss) {
			// Deactivates the whole GameObject, so any other components on it stop as well.
			ps.gameObject.SetActive (false);
		}
        
        active = true;
	}
	
	public void SetResolution(float p_quality, Camera p_camera = null)
	{
		var camera = !p_camera ? Camera.main : p_camera;
		var res = camera.gameObject.GetComponent <CameraResolution>();
		// A camera that already has the component keeps its first quality. Example: 0.5 then 0.75
		// leaves 0.5.
		if (res) {return;}
		res = camera.gameObject.AddComponent <CameraResolution>();
		res.quality = p_quality;
	}

	public static void FixShadersInWrestler(GameObject wrestler, bool forceLow = false)
	{
		if (KFFLODManager.IsLowEndDevice() || forceLow || lowConfig1 || lowConfig2)
		{
			ReplaceShadersInObject(wrestler, wrestlerReplacedShaders);
		}
	}
	
	public static void ReplaceShadersInObject(GameObject wrestler, ShaderReplacementInfo[] infoArray)
	{
        if (wrestler != null && infoArray != null)
		{
			// Passing true also collects renderers on inactive children.
			Renderer[] renderers = wrestler.GetComponentsInChildren<Renderer> (true);
			foreach (Renderer render in renderers)
			{
				// Renderer.materials returns per-renderer copies, so edits don't reach materials
				// shared with other objects.
				foreach (Material material in render.materials)
				{
					if (lowConfig1 && material.HasProperty("_BumpMap"))
						material.SetTexture ("_BumpMap", null);	
					
					// Shaders are swapped only under the second low-CPU flag. A call through
					// forceLow or the low-end device check alone only strips bump maps when the
					// first flag is set, and turns off shadows.
					if (lowConfig2)
					{	
						foreach (ShaderReplacementInfo info in infoArray)
						{
							if (material.shader.name == info.oldShaderName)
							{
								Shader newShader = Shader.Find(info.newShaderName);
								if(newShader != null)
								{
									material.shader = newShader;
									
									if (!string.IsNullOrEmpty(info.colorName) &&  material.HasProperty(info.colorName))
									{
										material.SetColor(info.colorName, info.color);
									}
									// The first entry whose replacement shader is found wins; if
									// Shader.Find fails, later entries are still tried.
									break;
								}
							}
						}
					}
				}
				
				render.receiveShadows = false;
				render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
	}
}
