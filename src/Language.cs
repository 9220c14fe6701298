using System;
using System.Globalization;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's language: kept in PlayerPrefs under M2H_lastLanguage (English when unset or
/// unknown) and applied to LORNETIALocalization's table.
/// </summary>
public static class Language
{
    private const string PREFS_KEY = "M2H_lastLanguage";

    private static LanguageCode? mCurrent = null;

    public static LanguageCode CurrentLanguage()
    {
        if (mCurrent == null)
        {
            mCurrent = Parse(PlayerPrefs.GetString(PREFS_KEY, LanguageCode.EN.ToString()));
        }
        return mCurrent.Value;
    }

    /// <summary>
    /// Rebuilds the text table for the current language from the loaded localization rows.
    /// </summary>
    public static void ReloadLanguage()
    {
        LORNETIALocalization.Load(CurrentLanguage());
    }

    /// <summary>
    /// Makes the named language (a LanguageCode name) current and reloads the text.
    /// </summary>
    public static void SwitchLanguage(string name)
    {
        mCurrent = Parse(name);
        ReloadLanguage();
    }

    /// <summary>
    /// Codes of the languages the game offers.
    /// </summary>
    public static string[] GetLanguages()
    {
        return Enum.GetNames(typeof(LanguageCode));
    }

    /// <summary>
    /// The language's name in itself, e.g. "English" for EN.
    /// </summary>
    public static string GetLanguageName(string code)
    {
        try
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(code.ToLowerInvariant());
            string name = culture.Parent == CultureInfo.InvariantCulture || culture.Parent == null ? culture.NativeName : culture.Parent.NativeName;
            return string.IsNullOrEmpty(name) ? code : char.ToUpper(name[0]) + name.Substring(1);
        }
        catch (CultureNotFoundException)
        {
            return code;
        }
    }

    public static string Get(string key)
    {
        return LORNETIALocalization.Get(key);
    }

    /// <summary>
    /// English text uses the fonts built into the app; every other language takes its font from
    /// the FONT_ASSET bundle.
    /// </summary>
    public static bool DoesNeedFontAssetODB()
    {
        return CurrentLanguage() != LanguageCode.EN;
    }

    /// <summary>
    /// Adds the fonts of the language's loaded FONT_ASSET bundle to the fallback fonts that
    /// FontAssetManager lends to text.
    /// </summary>
    public static void LoadFontAsset(LanguageCode language)
    {
        string bundleName = WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.FONT_ASSET, language.ToString());
        AssetBundle bundle = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(bundleName);
        if (bundle == null || !FontAssetManager.HasInstance)
        {
            return;
        }
        FontAssetManager manager = FontAssetManager.Instance;
        if (manager.FallbackFonts == null)
        {
            manager.FallbackFonts = new System.Collections.Generic.List<TMP_FontAsset>();
        }
        foreach (UnityEngine.Object asset in bundle.LoadAllAssets())
        {
            TMP_FontAsset font = asset as TMP_FontAsset;
            if (font != null && !manager.FallbackFonts.Contains(font))
            {
                manager.FallbackFonts.Add(font);
            }
        }
    }

    private static LanguageCode Parse(string name)
    {
        LanguageCode code;
        if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out code) && Enum.IsDefined(typeof(LanguageCode), code))
        {
            return code;
        }
        return LanguageCode.EN;
    }
}
