using System;
using MisaFen;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One row in the drawer; reports its index, its key, or both when clicked.
/// </summary>
public class DropDownItemScript : MonoBehaviour
{
	[SerializeField] public LORNETIATextMeshProUGUI TextA;
	[SerializeField] public LORNETIATextMeshProUGUI TextB;
	[SerializeField] public Image SelectedRoot;
	[SerializeField] public StackBubbleSpawner stackSpawner;

	//---------------------------
	// Local Data:
	//---------------------------
	private int index;
	private string key;

	//---------------------------
	// Delegates and Callbacks 
	//---------------------------
	public Action<int> onClickIndex;
	public Action<string> onClickKey;
	public AudioClip clickSound;
	
	//---------------------------
	// Lifecycle:
	//---------------------------
	
	/// <summary>
	/// Start is called before the first frame update or any Update() method is called.
	/// </summary>
	private void Start()
	{
	}

	/// <summary>
	/// Update is called once per frame by the game engine.
	/// </summary>
	private void Update()
	{
	}

	//---------------------------
	// Public API:
	//---------------------------
	public static DropDownItemScript CreateDropDownItem(Transform parent, string prefabName)
	{
		DropDownItemScript item = null;
		
		// Returns null if the prefab does not instantiate or lacks this component.
		GameObject obj = parent.InstantiateAsChild(UIPrefabs.GetPrefab(prefabName));
		if (obj != null)
		{
			item = obj.GetComponent<DropDownItemScript>();
		}

		return item;
	}

	/// <summary>
	/// Populates this instance.
	/// </summary>
	public void Populate(int index, string key, string textA, string textB, bool isSelected, int stackCount)
	{
		// Set Data
		this.index = index;			
		this.key = key;
		
		// Set UI Text 
		if (this.TextA != null)
		{
			this.TextA.text = textA;
		}
		if (this.TextB != null)
		{
			this.TextB.text = textB;
		}
		
		// Set Selected State 
		if (this.SelectedRoot != null)
		{
			// The highlight marks the current choice.
			this.SelectedRoot.gameObject.SetActive(isSelected);
		}
		
		// Set a stack count if this has a special one
		if (this.stackSpawner != null)
		{
			this.stackSpawner.SetCount(stackCount);
		}
	}

	/// <summary>
	/// Deal with the Button Clicked UI callback
	/// </summary>
	public void OnClickItemButton()
	{
		// Both callbacks fire when both are set.
		if (this.onClickIndex != null)
		{
			this.onClickIndex.Invoke(this.index);
		}
		if (this.onClickKey != null)
		{
			this.onClickKey.Invoke(this.key);
		}
		
		// The sound plays after the callbacks, even with none set.
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.clickSound);
	}
}
