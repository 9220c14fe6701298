/*
 * Loads an animation package for one wrestler and applies it to a list of override controllers.
 * ODBPackageInfo carries the request: package type, wrestler, player, opponent type and ability.
 * The manager finds the package object on the wrestler, in resources or in an asset bundle. It
 * makes a temporary copy when it loads one, passes it to LoadODBPackageToController and destroys
 * the copy afterwards. That method applies the clips to each controller, then sets ability sounds
 * or strike combo counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class ODBPackageInfo
{
    public RuntimeAnimatorController ctlr;
    public OverrideControllerType ctlrType;

    public ODBPackageType pkgType;
    public WrestlerItem wrestler;
    public CharacterType oppType;
    public int playerId;
    public int abilityId;

    /// <summary>
    /// Player and ability default to -1 and opponent to None; ctlr and ctlrType are left unset.
    /// </summary>
    public ODBPackageInfo(ODBPackageType _type, WrestlerItem _w, int _p = -1, 
    CharacterType _opp = CharacterType.None, int _ab = -1)
    {
        pkgType = _type;
        wrestler = _w;
        oppType = _opp;
        playerId = _p;
        abilityId = _ab;
    }
}

public class ODBManager : Singleton<ODBManager>
{
    public RuntimeAnimatorController RosterOverrideController;
    public RuntimeAnimatorController RosterCamOverrideController;

    public void LoadODBPackageFromResource(List<RuntimeAnimatorController> ctlrs, ODBPackageInfo info)
    {
        // These types use the live wrestler object indexed by playerId, so playerId must be a
        // valid index, and the object is not destroyed.
        if (info.pkgType == ODBPackageType.LEAFNODE ||
        info.pkgType == ODBPackageType.GENERIC_ANIM)
        {
            //LeafNode package is already attached to Wrestler prefab.
            //Generic Animations package is also already attached to Wrestler prefab.
            WrestlerModel model = WrestlerFightController.Instance.Wrestlers[info.playerId];
            LoadODBPackageToController(ctlrs, model.gameObject, info);
        }
        else
        {
            string resourcePath = MisaFen.Singleton<ODBManager>.Instance.GetODBResourcePath(info);
            
            GameObject orgPkg = LORNETIAResourceManager.Instance.LoadResource(resourcePath) as GameObject;
            GameObject pkg = gameObject.InstantiateAsChild(orgPkg);

            LoadODBPackageToController(ctlrs, pkg, info);
            GameObject.DestroyObject(pkg);
        }
    }

    /// <summary>
    /// Coroutine form. It waits for the ability or skin bundle to load, then falls back to
    /// placeholder prefabs for missing ability or strike bundles when LoadSSFromODB is set.
    /// </summary>
    public System.Collections.IEnumerator LoadODBPackageCo(List<RuntimeAnimatorController> ctlrs,  ODBPackageInfo info)
    {
        Object packagePrefab = null;
        WrestlerData data = info.wrestler.Form;
        string resourcePath = GetODBResourcePath(info);
        string assetbundleName = GetODBAssetBundleName(info);
        // Indexes AbilitySet by abilityId only for ability packages, so other types may keep
        // abilityId at -1.
        AbilityData ab = info.pkgType == ODBPackageType.ABILITY ? info.wrestler.AbilitySet[info.abilityId].Form : null;

        AssetBundle pkgBundle = null;
        if (info.pkgType == ODBPackageType.ABILITY)
        {
            yield return ab.LoadAbilityAssetBundleAsync(null, null, false);
            pkgBundle = ab.abilityAnimBundle;
        }
        else
        {
            yield return info.wrestler.EquipedSkinVisual.LoadODBAssetBundleAsync(info.pkgType, null, null, false);
            pkgBundle = info.wrestler.EquipedSkinVisual.GetODBPackage(info.pkgType);
        }

        bool forceHirez = false;
        // Every type except character, map and character prop forces high resolution.
        if (info.pkgType != ODBPackageType.CHARACTER && info.pkgType != ODBPackageType.MAP
            && info.pkgType != ODBPackageType.CHARACTER_PROP)
        {
            forceHirez = true;
        }

        if (LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            if (info.pkgType == ODBPackageType.ABILITY && pkgBundle == null)
            {
                packagePrefab = LORNETIAResourceManager.Instance.LoadResource("PlaceholderPackages/PH_AbilityPackage");
            }
            else if (info.pkgType == ODBPackageType.STRIKE && pkgBundle == null)
            {
                packagePrefab = LORNETIAResourceManager.Instance.LoadResource("PlaceholderPackages/PH_StrikePackage");
            }
        }

        // Uses UnityEngine.Object's null check, so a placeholder loaded above skips the bundle
        // load.
        if (!packagePrefab)
        {
            packagePrefab = LORNETIAResourceManager.Instance.LoadResource(pkgBundle, resourcePath, AssetBundleType.OnDemandBundle, forceHirez);
        }
        
        if(packagePrefab != null)
        {
            GameObject pkg = gameObject.InstantiateAsChild(packagePrefab) as GameObject;
            LoadODBPackageToController(ctlrs, pkg, info);

            GameObject.DestroyObject(pkg);
        }
    }

    public void LoadODBPackageToController(List<RuntimeAnimatorController> ctlrs, GameObject packageObj, ODBPackageInfo info)
    {
        AnimationPackage pkgComp = packageObj.GetComponent<AnimationPackage>();
        if(info.pkgType == ODBPackageType.LEAFNODE)
        {
            pkgComp = packageObj.GetComponent<LeafNodeAnimPackage>();
        }

        // GenericAnimSet is a class, so this loop clears clips on the component itself, leaving
        // only the current player's clips. Other player IDs clear nothing.
        if(info.pkgType == ODBPackageType.GENERIC_ANIM)
        {
            pkgComp = packageObj.GetComponent<GenericAnimPackage>();
            if(packageObj.GetComponent<GenericAnimPackage>())
            {
                GenericAnimPackage p = packageObj.GetComponent<GenericAnimPackage>();
                for(int li = 0 ; li < p.Clips.Length; li++)
                {   
                    var temp = p.Clips[li];
                    if(info.playerId == (int)PlayerType.PlayerOne && temp.IsForP2)
                    {
                        temp.Clip = null;
                    }
                    else if(info.playerId == (int)PlayerType.PlayerTwo && !temp.IsForP2)
                    {
                        temp.Clip = null;
                    }
                }
            }
        }

        if (pkgComp != null)
        {
            // The list order must match OverrideControllerType: only the entry at the RosterCam
            // index is loaded in camera mode.
            for (int ci = 0; ci < ctlrs.Count; ci++)
            {
                pkgComp.LoadAnimationPackage(ctlrs[ci], info, ci == (int)OverrideControllerType.RosterCam);
            }
        }

        if (info.pkgType == ODBPackageType.ABILITY)
        {
            AbilityAnimationPackage apkg = packageObj.GetComponent<AbilityAnimationPackage>();
            bool defaultSoundLoad = true;

            string wrestlerSSID = info.wrestler.Form.SSGroup.ID;
            // Every entry matching the wrestler's SS ID is passed on in turn; only when none match
            // are the default AbilityClips loaded.
            if(apkg.AbilitySpecificAudios.Length != 0)
            {
                foreach(var item in apkg.AbilitySpecificAudios)
                {
                    if(item.Character_SS_ID == wrestlerSSID)
                    {
                        LORNETIASoundPlayer.Instance.AbilityPackageSoundInit((PlayerType)info.playerId, info.abilityId, item.AbilityAudioClips);
                        defaultSoundLoad = false;
                    }
                }
            }

            if(defaultSoundLoad)
            {
                LORNETIASoundPlayer.Instance.AbilityPackageSoundInit((PlayerType)info.playerId, info.abilityId, apkg.AbilityClips);
            }
        }
        else if (info.pkgType == ODBPackageType.STRIKE)
        {
            StrikeAnimPackage spkg = packageObj.GetComponent<StrikeAnimPackage>();
            int[] strikes = spkg.GetComboVariationCount();
            // Any player ID other than player one writes the player-two counts.
            if (info.playerId == (int)PlayerType.PlayerOne)
            {
                WrestlerFightController.Instance.ComboVariationCount_P1 = strikes;
            }
            else
            {
                WrestlerFightController.Instance.ComboVariationCount_P2 = strikes;
            }
        }
    }

    /// <summary>
    /// Returns "(J)" or "(K)" for the two fighter types, and an empty string otherwise.
    /// </summary>
    public string GetStrikePackageSuffix(CharacterType type)
    {
        string suffix = string.Empty;
        if (type == CharacterType.Jaeger)
        {
            suffix = "(J)";
        }
        else if (type == CharacterType.Kaiju)
        {
            suffix = "(K)";
        }

        return suffix;
    }

    /// <summary>
    /// Only strike, common and ability packages have paths; other types get an empty string.
    /// Ability lookups need a valid abilityId.
    /// </summary>
    public string GetODBResourcePath(ODBPackageInfo info)
    {
        SSGroupData ssData = info.wrestler.Form.SSGroup;

        if (info.pkgType == ODBPackageType.STRIKE)
        {
            return "StrikePackages/" + ssData.StrikePackageName;
        }
        else if (info.pkgType == ODBPackageType.COMMON)
        {
            return "RosterPackages/" + info.wrestler.EquipedSkinVisual.IntroWrestlerAnimator;
        }
        else if (info.pkgType == ODBPackageType.ABILITY)
        {
            AbilityData ab = info.wrestler.AbilitySet[info.abilityId].Form;
            return "Abilities/" + ab.AnimTrigger;
        }

        return string.Empty;
    }
    public string GetODBAssetBundleName(ODBPackageInfo info)
    {
        if (info.pkgType == ODBPackageType.STRIKE || info.pkgType == ODBPackageType.COMMON)
        {
            return info.wrestler.EquipedSkinVisual.GetODBAssetBundleName(info.pkgType);
        }
        else if (info.pkgType == ODBPackageType.ABILITY)
        {
            AbilityData ab = info.wrestler.AbilitySet[info.abilityId].Form;
            return ab.GetAbilityAssetBundleName();
        }

        return string.Empty;
    }
}
