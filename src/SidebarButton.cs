/*
 * Holds one sidebar button's scene references. InstantiateFx creates the highlight effect under
 * fxAttachNode and applies spriteAlt as the image's override sprite, and DestroyFx removes the
 * effect and clears the override. LoadButtonImage loads a texture on demand into the button Image
 * and skips redundant requests.
 */
using MisaFen;

[System.Serializable]
public class SidebarButton
{
	public UnityEngine.GameObject ButtonParent;
	public UnityEngine.UI.Button button;
	public UnityEngine.Sprite spriteAlt; // if you want to use a different normal sprite for the highlighted state, override on this one
	public UnityEngine.GameObject fxPrefab;
	protected UnityEngine.GameObject fxInstance;
	public TMPro.LORNETIATextMeshProUGUI label;
	public TMPro.LORNETIATextMeshProUGUI stackCount;
	public StackBubbleSpawner stackSpawner;
	public StackBubbleController stackController;
	public UnityEngine.GameObject stackObject;
	public UnityEngine.Transform fxAttachNode;
	private bool isPrefabFixed = false;
	private string loadedButtonImagePath;

	public virtual void InstantiateFx()
	{
		// can be used by inherited classes as well
		if (this.fxInstance == null && fxPrefab!=null)
		{
			// FixPrefab runs once per instance and its result replaces fxPrefab, so later calls
			// instantiate the fixed prefab; the fxInstance check keeps repeat calls from stacking
			// instances.
			if(!isPrefabFixed)
			{
				isPrefabFixed = true;
				fxPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(fxPrefab, false) as UnityEngine.GameObject;
			}
			this.fxInstance = this.fxAttachNode.InstantiateAsChild(fxPrefab);
		}
		if (spriteAlt != null)
		{
			button.image.overrideSprite = spriteAlt;
		}
	}

	public void LoadButtonImage(string path)
	{
		if (loadedButtonImagePath == path)
			return;

		UnityEngine.UI.Image image = button.GetComponent<UnityEngine.UI.Image>();
		if (image == null)
			return;

		if (image.sprite != null && !string.IsNullOrEmpty(image.sprite.name) && image.sprite.name == path)
			return;

		if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsODLLoading(path, image))
			return;

		// The path is stored before the load starts, so a repeat call with the same path returns
		// at the first check, while the sprite-name and in-progress checks skip other redundant
		// loads.
		loadedButtonImagePath = path;
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, image, null, null, false, true, null, 0.5f);
	}

	public void DestroyFx()
	{
		if (fxInstance != null)
		{
			UnityEngine.Object.Destroy(fxInstance);
			fxInstance = null;
		}

		button.image.overrideSprite = null;
	}
}
