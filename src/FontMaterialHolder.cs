/*
 * Holds a language's TMP font asset and its material variants; fallback fonts are set on the asset
 * once, on first request, if FontAssetManager exists.
 */
using System;
using TMPro;
using UnityEngine;

public class FontMaterialHolder : MonoBehaviour
{
	public LanguageCode Language;
	public TMP_FontAsset FontAsset;
	public Material[] FontMaterials;
    bool mIsFallbackSet = false;
    public void AssignFallbackFonts()
    {
		if(mIsFallbackSet)
        {
            return;
        }
        if(FontAssetManager.HasInstance)
        {
            FontAssetManager.Instance.AssignFallbackFonts(FontAsset);
            mIsFallbackSet = true;
        }
    }

	public TMP_FontAsset GetFontAsset()
    {
        AssignFallbackFonts();
		return FontAsset;
	}

	public Material GetFontMaterial(Material _originalMat)
    {
		string sourceName = _originalMat.name;
		// Matches from the first underscore on: for "Title_Outline" the suffix "_Outline" selects
		// a FontMaterials entry ending with it; without an underscore null is returned.
		int idx = sourceName.IndexOf('_');
		string suffix = string.Empty;
		Material matOut = null;
		if (idx != -1 && idx < sourceName.Length)
		{
			suffix = sourceName.Substring(idx);
			matOut = UnityExtensions.Find(FontMaterials, match => match != null && match.name.EndsWith(suffix));
		}

        return matOut;
	}
}
