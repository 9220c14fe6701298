using System;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the current choice and owns the row grid, cancel layer and drawer tweens.
/// </summary>
public class DropDownDisplayScript : MonoBehaviour
{
	[SerializeField] public GameObject DropDownItemGrid;
	
	[SerializeField] public LORNETIATextMeshProUGUI TextA;
	[SerializeField] public LORNETIATextMeshProUGUI TextB;
	
	[SerializeField] public GameObject ArrowRoot;
	[SerializeField] public StackBubbleSpawner stackSpawner;

	[SerializeField] public GameObject FullScreenCancel;

	[SerializeField] public UITweenController OpenDrawerTween;
	[SerializeField] public UITweenController CloseDrawerTween;

	public Action onClickButton;
	public Action onClickCancel;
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

	public static DropDownDisplayScript CreateDropDownButton(Transform parent, string prefabName)
	{
		DropDownDisplayScript item = null;
		
		// The prefab must carry a DropDownDisplayScript with DropDownItemGrid set, or the next
		// lines throw.
		GameObject obj = parent.InstantiateAsChild(UIPrefabs.GetPrefab(prefabName));
		if (obj != null)
		{
			item = obj.GetComponent<DropDownDisplayScript>();
		}
		// Disable child grid
		item.DropDownItemGrid.SetActive(false);
		
		return item;
	}

	/// <summary>
	/// Populates this instance.
	/// </summary>
	/// <param name="textA"></param>
	/// <param name="textB"></param>
	/// <param name="stackCount"></param>
	public void Populate(string textA, string textB, int stackCount, bool isOpenable)
	{
		// Set up text if it's being used for this button.
		if (this.TextA != null)
		{
			this.TextA.text = textA;
		}
		if (this.TextB != null)
		{
			this.TextB.text = textB;
		}
		
		// Set a stack count if this has a special one
		if (this.stackSpawner != null)
		{
			this.stackSpawner.SetCount(stackCount);
		}

		if (this.ArrowRoot != null)
		{
			// isOpenable hides the arrow when there is nothing else to pick.
			this.ArrowRoot.gameObject.SetActive(isOpenable);
		}
	}

	/// <summary>
	/// Deal with the Button Clicked UI callback
	/// </summary>
	public void OnClickButton()
	{
		// The owner's callback runs before the click sound plays.
		this.onClickButton?.Invoke();
		
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.clickSound);
	}

	public void OnClickCancel()
	{
		this.onClickCancel?.Invoke();
		
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.clickSound);
	}
}
