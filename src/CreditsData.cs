/*
 * Holds one credits row loaded from the credits database: localized text, font size, and text and
 * outline colors. Missing fields fall back to size 30, opaque white text and an opaque black
 * outline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

//*********************************************************************
[Serializable]

public class CreditsData : LoadableData {

	public enum AffectedPlayer {Both, Owner, Opponent, Custom}
	public string Credit{ get; private set; }
	public int FontSize{ get; private set; } 
	public UnityEngine.Color TextColor{ get; private set; }
	public UnityEngine.Color OutlineColor{ get; private set; }

    public override void Populate(Dictionary<string, object> dict) {
        // The ID is read as-is, without localization.
        ID = dict.ContainsKey("ID") ? Convert.ToString(dict["ID"]) : string.Empty;
        Credit = TFUtils.LoadLocalizedString(dict, "Credit", string.Empty);
        FontSize = TFUtils.LoadInt(dict, "FontSize", 30);
        // Each color channel is read as a separate float in Unity's 0-to-1 color range.
        TextColor = new Color(
            TFUtils.LoadFloat(dict, "TextR", 1), 
            TFUtils.LoadFloat(dict, "TextG", 1), 
            TFUtils.LoadFloat(dict, "TextB", 1),
            TFUtils.LoadFloat(dict, "TextA", 1)
        );
        OutlineColor = new Color(
            TFUtils.LoadFloat(dict, "OutlineR", 0), 
            TFUtils.LoadFloat(dict, "OutlineG", 0), 
            TFUtils.LoadFloat(dict, "OutlineB", 0),
            TFUtils.LoadFloat(dict, "OutlineA", 1)
        );
    }
}
