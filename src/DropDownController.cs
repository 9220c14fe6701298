/*
 * Drives a drop-down: the controller keeps a list of DropDownData entries, spawns a display button
 * from a prefab, and builds one item per entry in the display's grid whenever the drawer opens.
 * Callers fill the list with ResetDropDownData and DefineDropDownDataItem, call InitDropDown, then
 * show the chosen entry with UpdateDropDownSelectionData. Picking an item updates the selection
 * flags, forwards the choice through onSelectIndex or onSelectKey, and closes the drawer; the
 * close tween then removes the spawned items.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class DropDownData
{
	/// <summary>
	/// index is the caller's own value, handed back on click, and it need not equal the entry's
	/// position in the list.
	/// </summary>
	public int index;
	public string key;
	public string textA;
	public string textB;
	public bool isSelected;
	public int stackCount;

	public DropDownData(int index, string key, string textA, string textB, bool isSelected, int stackCount)
	{
		this.index = index;
		this.key = key;
		this.textA = textA;
		this.textB = textB;
		this.isSelected = isSelected;
		this.stackCount = stackCount;
	}
}

public class DropDownControllerScript : MonoBehaviour
{
	[SerializeField] public string DropDownDisplayPrefabName;
	[SerializeField] public string DropDownItemPrefabName;
	
	[SerializeField] public GameObject buttonRoot;
	[SerializeField] public DropDownDisplayScript dropDownDisplay;

	// Defines which type of callback is required
	public bool onClickReturnsIndex = false;
	/// <summary>
	/// Either flag, or both, wires the matching item callback in OpenDrawer; if neither is set,
	/// items are still created but clicking them selects nothing.
	/// </summary>
	public bool onClickReturnsKey = false;
	
	// Callbacks
	public Action<int> onSelectIndex;
	public Action<string> onSelectKey;
	

	// OverRide Dropdown Data that is Passed in
	public List<DropDownData> DropDownDataList;

	/// <summary>
	/// This is set in OpenDrawer and cleared only in ClearDrawer, after the close tween, so it
	/// stays true while the drawer animates shut.
	/// </summary>
	private bool isOpen;
	
	//---------------------------
	// Lifecycle:
	//---------------------------
	
	/// <summary>
	/// Start is called before the first frame update or any Update() method is called.
	/// </summary>
	private void Start()
	{
		// Root undefined? Use self
		if (this.buttonRoot == null)
		{
			this.buttonRoot = this.gameObject;
		}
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

	public void InitDropDown()
	{
		// Uses buttonRoot, which Start replaces with this object when it is unset; the display's
		// button and cancel clicks route back to this controller.
		this.dropDownDisplay = DropDownDisplayScript.CreateDropDownButton(this.buttonRoot.transform,
			DropDownDisplayPrefabName);
		
		this.dropDownDisplay.onClickButton = this.OnClickButton;
		this.dropDownDisplay.onClickCancel = this.OnClickCancel;
	}

	public void ResetDropDownData()
	{
		if (this.DropDownDataList == null)
		{
			this.DropDownDataList = new List<DropDownData>();
		}

		this.DropDownDataList.Clear();
	}

	public void DefineDropDownDataItem(int index, string key, string textA, string textB, bool isSelected, int stackCount = 0)
	{
		this.DropDownDataList.Add(new DropDownData(index, key, textA, textB, isSelected, stackCount));
	}

	/// <summary>
	/// -1 and an empty key each skip their pass; if both are given, the key pass runs last and
	/// decides. Example: newIndex 2 marks only list position 2 as selected.
	/// </summary>
	public void UpdateDropDownSelectionData(int newIndex = -1, string newKey = "")
	{
		// Select by Index
		if (newIndex != -1)
		{
			for (int i = 0; i < this.DropDownDataList.Count; i++)
			{
				this.DropDownDataList[i].isSelected = (i == newIndex);
			}
		}

		// Select by Key
		if (string.IsNullOrEmpty(newKey) == false)
		{
			for (int i = 0; i < this.DropDownDataList.Count; i++)
			{
				this.DropDownDataList[i].isSelected = (this.DropDownDataList[i].key == newKey);
			}
		}

		this.UpdateButtonDisplay();
	}

	public void UpdateButtonDisplay()
	{
		for (int i = 0; i < this.DropDownDataList.Count; i++)
		{
			if (this.DropDownDataList[i].isSelected == false)
			{
				continue;
			}
			
			// Each selected entry is written to the display in turn, so with several selected the
			// last one wins; the arrow shows only when the list has more than one entry.
			this.dropDownDisplay.Populate(this.DropDownDataList[i].textA,
				this.DropDownDataList[i].textB,
				this.DropDownDataList[i].stackCount,
				DropDownDataList.Count > 1);
		}
	}

	public void OpenDrawer()
	{
		DeleteChildDropDownItems();
		
		for (int i = 0; i < this.DropDownDataList.Count; i++)
		{
			var item = DropDownItemScript.CreateDropDownItem(this.dropDownDisplay.DropDownItemGrid.transform,
				DropDownItemPrefabName);
			
			item.Populate(this.DropDownDataList[i].index, this.DropDownDataList[i].key,
				this.DropDownDataList[i].textA, this.DropDownDataList[i].textB,
				this.DropDownDataList[i].isSelected, this.DropDownDataList[i].stackCount);

			if (this.onClickReturnsIndex)
			{
				item.onClickIndex = this.OnSelectIndex;
			}

			if (this.onClickReturnsKey)
			{
				item.onClickKey = this.OnSelectKey;
			}
		}
		this.dropDownDisplay.DropDownItemGrid.SetActive(true);
		this.dropDownDisplay.OpenDrawerTween.Play();
		this.isOpen = true;

		if (this.dropDownDisplay.FullScreenCancel != null)
		{
			this.dropDownDisplay.FullScreenCancel.SetActive(true);
		}
		
		if (BackButtonManager.HasInstance)
		{
			BackButtonManager.Instance.AddBackCall(this.OnClickCancel);
		}
	}

	public void OnSelectIndex(int index)
	{
		// FindIndex turns the item's index value into its list position: for entries with index
		// 10, 20 and 30, a click on 20 gives position 1. An unknown value gives -1, which leaves
		// the selection unchanged.
		this.UpdateDropDownSelectionData(this.DropDownDataList.FindIndex(d => d.index == index));
		this.onSelectIndex?.Invoke(index);
		this.CloseDrawer();
	}

	public void OnSelectKey(string key)
	{
		this.UpdateDropDownSelectionData(-1, key);
		this.onSelectKey?.Invoke(key);
		this.CloseDrawer();
	}

	public void CloseDrawer()
	{
		if (this.dropDownDisplay.FullScreenCancel != null)
		{
			this.dropDownDisplay.FullScreenCancel.SetActive(false);
		}
		
		if (BackButtonManager.HasInstance)
		{
			BackButtonManager.Instance.RemoveBackCall(this.OnClickCancel);
		}
		
		// ClearDrawer is handed to the close tween, so the items stay visible until the animation
		// ends.
		this.dropDownDisplay.CloseDrawerTween.PlayWithCallback(this.ClearDrawer, true);
	}

	public void ClearDrawer()
	{
		DeleteChildDropDownItems();
		this.dropDownDisplay.DropDownItemGrid.SetActive(false);
		this.isOpen = false;
	}

	public void DeleteChildDropDownItems()
	{
		for (int i = 0; i < this.dropDownDisplay.DropDownItemGrid.transform.childCount; i++)
		{
			// Unity defers Destroy to the end of the frame, so children stay in place and this
			// index loop still reaches each one; only objects carrying DropDownItemScript are
			// removed.
			GameObject child = this.dropDownDisplay.DropDownItemGrid.transform.GetChild(i).gameObject;
			if (child.GetComponent<DropDownItemScript>() != null)
			{
				GameObject.Destroy(child);
			}
		}
	}

	public void OnClickButton()
	{
		if (this.isOpen)
		{
			this.OnClickCancel();
		}
		else
		{
			this.OpenDrawer();
		}
	}

	public void OnClickCancel()
	{
		this.CloseDrawer();
	}
}
