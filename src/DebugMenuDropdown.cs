/*
 * Shows a debug popup that lists text options as buttons under a layout group and reports which
 * one is picked. Init rebuilds the buttons from the given strings, sets the header and chooses a
 * starting selection. Open shows the popup only after Init has run, and Close hides it. Clicking
 * an option makes it the selection and raises onSelect with its index. The selected button is made
 * non-interactable and the previous one is re-enabled, so the current choice cannot be clicked
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class DebugMenuDropdown
	: MonoBehaviour
{
	public class OnSelectEvent : UnityEvent<int> { }
	public OnSelectEvent onSelect = new OnSelectEvent();

	[SerializeField]
	private LORNETIATextMeshProUGUI header;
	[SerializeField]
	private LayoutGroup dropdownHolder;
	[SerializeField]
	private Button dropdownItemPrefab;
	[SerializeField]
	private Button buttonClose;

	private bool isInited;

	/// <summary>
	/// -1 means nothing is selected; any index outside the child range reads as no selection.
	/// </summary>
	int _selectionIdx = -1;

	private void Awake()
	{
		RegisterWidgetListeners();
		Close();
	}


	void RegisterWidgetListeners()
	{
		if (buttonClose != null)
		{
			buttonClose.onClick.AddListener(Close);
		}
	}

	public int selectionIdx
	{
		get
		{
			return _selectionIdx;
		}

		set
		{
			if (_selectionIdx == value)
			{
				return;
			}

			// SetItemEnabled ignores out-of-range indices, so moving from or to -1 only changes
			// the one valid button.
			SetItemEnabled(_selectionIdx, true);
			SetItemEnabled(value, false);
			
			_selectionIdx = value;
		}
	}

	public string selectionText
	{
		get
		{
			var dh = dropdownHolder.transform;
			if (selectionIdx < 0 || selectionIdx >= dh.childCount)
			{
				return string.Empty;
			}

			// The child's name is the option text, because BuildDropdownItem names each button
			// after its text.
			return dh.GetChild(selectionIdx).name;
		}
	}

    public void Init(
		string menuName,
		IEnumerable<string> optionText,
		int selectedIdx = 0)
    {
		dropdownHolder.transform.DestroyAllChildren();
		// Destroy only takes effect at the end of the frame, so the old options are also detached
		// now and the new ones take their indices.
		while (dropdownHolder.transform.childCount > 0)
		{
			dropdownHolder.transform.GetChild(0).SetParent(null, false);
		}
		// Written to the field, not the setter, so the setter below never touches the old buttons.
		// It also cannot return early when the new index equals the old one.
		_selectionIdx = -1;

		if (string.IsNullOrEmpty(menuName))
        {
			menuName = "Menu";
        }
		header.text = menuName;

		int idx = 0;
		foreach (var text in optionText)
        {
			Button dropdownItem = BuildDropdownItem(idx, text);
			dropdownItem.transform.SetParent(dropdownHolder.transform, false);

			++idx;
		}

		// The index is clamped to the last option: with 5 options and selectedIdx 9 it becomes 4.
		// With no options it is -1, and the setter leaves the selection empty.
		selectionIdx = Math.Min(selectedIdx, dropdownHolder.transform.childCount - 1);
		isInited = true;
	}

    public void Open()
    {
		if (!isInited)
        {
			return;
        }
		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	Button BuildDropdownItem(int itemIdx, string itemText)
	{
		Button item = Instantiate(dropdownItemPrefab);
		item.name = itemText;

		var itemLabel = item.GetComponentInChildren<LORNETIATextMeshProUGUI>();
		if (itemLabel != null)
		{
			itemLabel.text = itemText;
		}

		// Each lambda captures its own itemIdx, so every button reports the index it was built
		// with.
		item.onClick.AddListener(
			() => OnDropdownItemClick(
				itemIdx,
				itemText));

		return item;
	}

	void OnDropdownItemClick(int itemIdx, string itemText)
	{
		selectionIdx = itemIdx;
		onSelect.Invoke(itemIdx);
	}
	void SetItemEnabled(int itemIdx, bool enabled)
	{
		Transform dh = dropdownHolder.transform;
		if (itemIdx >= dh.childCount || itemIdx < 0)
        {
			return;
        }

		Transform itemObj = dh.GetChild(itemIdx);
		Button itemButton = itemObj.GetComponent<Button>();

		itemButton.interactable = enabled;
	}
}
