/*
 * Holds one mystery grab-bag entry read from a dictionary row. The ID, title and description are
 * loaded as localized strings, and the texture name is turned into a sprite path under a fixed UI
 * folder.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class GrabBagMysteryData : LoadableData
{
	public enum AffectedPlayer
	{
		Both = 0,
		Owner,
		Opponent,
		Custom
	};

	public string TextureName
	{
		get;
		set;
	}

	public string Title
	{
		get;
		set;
	}

	public string Description
	{
		get;
		set;
	}

	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadLocalizedString(dict, "ID", string.Empty);
		// The folder prefix is always added, so if the loader yields its empty default, the path
		// is only "UI/GrabBagMysterySprites/".
		TextureName = "UI/GrabBagMysterySprites/" + TFUtils.LoadLocalizedString(dict, "TextureName", string.Empty);
		Title = TFUtils.LoadLocalizedString(dict, "Title", string.Empty);
		Description = TFUtils.LoadLocalizedString(dict, "Description", string.Empty);
	}
}
