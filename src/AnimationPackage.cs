/*
 * Turns the public clip fields of a package component into named animation overrides and applies
 * them to an AnimatorOverrideController. Init walks the concrete component's public fields by
 * reflection, down to three levels, builds a key from the field path and files each clip into one
 * of four dictionaries by name suffix. LoadAnimationPackage runs Init lazily once per component,
 * then picks a dictionary and adds player and ability tags to each key. It looks up the matching
 * original clip and applies all found pairs in one call.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using UnityEngine;
using MisaFen;

/// <summary>
/// When a package field holds one of these, Init keys the clips by the field name plus "_A" or
/// "_B", so a field Grab_J yields "Grab_J_A", which lands in AnimDictJ as "Grab_A".
/// </summary>
[Serializable]
public class PairedAnimationSet
{
    public AnimationClip A;
    public AnimationClip B;
}

/// <summary>
/// A field holding this set yields keys ending in "_P1" and "_P2", so in camera mode only the half
/// whose key contains the current player tag is applied.
/// </summary>
[Serializable]
public class PairedCamAnimationSet
{
    public AnimationClip P1;
    public AnimationClip P2;
}

/// <summary>
/// Ability packages hold entries with these two fields; the manager applies the clips of each entry
/// whose ID equals the wrestler's SS group ID, instead of the default ability clips.
/// </summary>
[Serializable]
public class AbilityAudio
{
    public string           Character_SS_ID;
    public AudioClip[]      AbilityAudioClips;
}

public class AnimationPackage : MonoBehaviour
{
    /// <summary>
    /// Keys in AnimDictJ and AnimDictK have every "_J" or "_K" removed; AnimDictCam keeps full
    /// names; AnimDict gets everything else, plus generic entries keyed by ClipNameToMap.
    /// </summary>
    public Dictionary<string, AnimationClip> AnimDictJ = new Dictionary<string, AnimationClip>();
    public Dictionary<string, AnimationClip> AnimDictK = new Dictionary<string, AnimationClip>();
    public Dictionary<string, AnimationClip> AnimDictCam = new Dictionary<string, AnimationClip>();
    public Dictionary<string, AnimationClip> AnimDict = new Dictionary<string, AnimationClip>();

	/// <summary>
	/// Set by the first Init, so dictionaries are built once per component and later loads reuse
	/// them.
	/// </summary>
	private bool initDone = false;

	public void Init()
	{
        Type objType = this.GetType();
        FieldInfo[] fields = objType.GetFields();
        foreach (FieldInfo info in fields)
        {
            object objInfo = info.GetValue(this);
            // Reference checks keep the J, K and Cam dictionaries from being reflected into;
            // AnimDict has no public fields, so walking it adds nothing.
            if (objInfo == this.AnimDictJ || objInfo == this.AnimDictK || objInfo == this.AnimDictCam)
            {
                continue;
            }
            if (objInfo == null)
            {
                continue;
            }

            if (info.Name == "TriggerType")
            {
                continue;
            }
            else if (objInfo.GetType() == typeof(AnimationClip))
            {
                AnimationClip tmpClip = objInfo as AnimationClip;
                if (tmpClip != null)
                {
                    AddToDict(info.Name, tmpClip);
                }
            }
            else if (info.FieldType == typeof(GenericAnimPackage.GenericAnimSet[]))
            {
                Array objArray = objInfo as Array;
                foreach (var item in objArray)
                {
                    var generic = item as GenericAnimPackage.GenericAnimSet;
                    AddToDict(generic.ClipNameToMap, generic.Clip, true);
                }
            }
            else
            {
                // Nested objects get keys "Field_Sub", and a third level "Field_Sub_Leaf"; only
                // AnimationClip values are taken, and anything deeper is ignored.
                FieldInfo[] fieldClips = objInfo.GetType().GetFields();
                foreach (FieldInfo subInfo in fieldClips)
                {
                    object subObjInfo = subInfo.GetValue(objInfo);
                    if (subObjInfo == null)
                    {
                        continue;
                    }
                    if (subObjInfo.GetType() == typeof(AnimationClip))
                    {
                        AnimationClip tmpClip = subObjInfo as AnimationClip;
                        if (tmpClip != null)
                        {
                            AddToDict(info.Name + "_" + subInfo.Name, tmpClip);
                        }
                    }
                    else
                    {
                        FieldInfo[] extremeFields = subObjInfo.GetType().GetFields();
                        foreach (FieldInfo extremeInfo in extremeFields)
                        {
                            object extremeObjInfo = extremeInfo.GetValue(subObjInfo);
                            if (extremeObjInfo == null)
                            {
                                continue;
                            }
                            if (extremeObjInfo.GetType() == typeof(AnimationClip))
                            {
                                AnimationClip tmpClip = extremeObjInfo as AnimationClip;
                                if (tmpClip != null)
                                {
                                    AddToDict(info.Name + "_" + subInfo.Name + "_" + extremeInfo.Name, tmpClip);
                                }
                            }
                        }
                    }
                }
            }
        }

		initDone = true;
	}

    /// <summary>
    /// Any duplicate key throws ArgumentException from Add. The suffix checks run in order, so a
    /// name holding both "_K" and "_Cam" goes to AnimDictK. Example: "Taunt_K" becomes key "Taunt"
    /// in AnimDictK.
    /// </summary>
    private void AddToDict(string fieldName, AnimationClip clip, bool isGeneric = false)
    {
        if (isGeneric)
        {
            AnimDict.Add(fieldName, clip);
        }
        else if (fieldName.Contains("_J"))
        {
            AnimDictJ.Add(fieldName.Replace("_J", string.Empty), clip);
        }
        else if (fieldName.Contains("_K"))
        {
            AnimDictK.Add(fieldName.Replace("_K", string.Empty), clip);
        }
        else if (fieldName.Contains("_Cam"))
        {
            AnimDictCam.Add(fieldName, clip);
        }
        else
        {
            AnimDict.Add(fieldName, clip);
        }
    }

	/// <summary>
	/// The second argument must be an AnimatorOverrideController; otherwise the cast yields null
	/// and the override count read throws.
	/// </summary>
	public void LoadAnimationPackage(RuntimeAnimatorController targetSource, ODBPackageInfo info, bool isCam = false)
    {
        if(!initDone)
		{
			Init(); initDone = true;
		}
		
		AnimatorOverrideController aniOverride = targetSource as AnimatorOverrideController;
        AnimationClipOverrides clipOverrides = new AnimationClipOverrides(aniOverride.overridesCount);
        aniOverride.GetOverrides(clipOverrides);

        Dictionary<string, AnimationClip> animDict = AnimDictJ;
        if (isCam)
        {
            animDict = AnimDictCam;
        }
        else
        {
            if (info.pkgType == ODBPackageType.COMMON
                || info.pkgType == ODBPackageType.LEAFNODE
                || info.pkgType == ODBPackageType.GENERIC_ANIM)
            {
                animDict = AnimDict;
            }

            // Runs after the package-type check, so a Jaeger or Kaiju opponent overrides the
            // AnimDict choice.
            if (info.oppType == CharacterType.Jaeger)
            {
                animDict = AnimDictJ;
            }
            else if (info.oppType == CharacterType.Kaiju)
            {
                animDict = AnimDictK;
            }
        }

        // Player IDs other than one and two leave the tag empty; Contains("") is then true, so
        // every camera key passes the filter below.
        string tag = string.Empty;
        if (info.playerId == (int)PlayerType.PlayerOne)
        {
            tag = "_P1";
        }
        else if (info.playerId == (int)PlayerType.PlayerTwo)
        {
            tag = "_P2";
        }

        string abTag = string.Empty;
        if (info.abilityId == 0)
        {
            abTag = "_01";
        }
        else if (info.abilityId == 1)
        {
            abTag = "_02";
        }
        else if (info.abilityId == 2)
        {
            abTag = "_03";
        }

        var animTargets = new List<System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>>(animDict.Count);
        foreach (var item in animDict)
        {
            // Recorded before the tag filter, so P2 keys are flagged even when they are not
            // applied.
            if(isCam && info.pkgType == ODBPackageType.STRIKE && info.playerId == (int)PlayerType.PlayerTwo 
            && item.Key.Contains("P2") && item.Value.name.Contains("_P2"))
            {
                WrestlerFightController fightCtr = MisaFen.Singleton<WrestlerFightController>.Instance;
                fightCtr.P2_Strike_P2_Cam_Check[item.Key] = true;
            }

            if (isCam && !item.Key.Contains(tag)) continue;

            if (item.Value != null)
            {
                string originalClipName = item.Key;

                // Example for player one with abilityId 1: body key "Ability_Slam" becomes
                // "Ability_Slam_02_P1", and camera key "Ability_Cam_P1" becomes
                // "Ability_Cam_02_P1". Generic packages get no player tag because their clips are
                // already filtered per player.
                if (!isCam)
                {
                    if (originalClipName.Contains("Ability"))
                    {
                        originalClipName = originalClipName + abTag;
                    }

					if (info.pkgType != ODBPackageType.GENERIC_ANIM)
					{
						originalClipName = originalClipName + tag;
					}
                }
                else
                {
                    if (originalClipName.Contains("Ability"))
                    {
                        originalClipName = originalClipName.Replace("Cam", "Cam" + abTag);
                    }
                }

                // Keys with no matching original clip in the controller are dropped.
                AnimationClip orgClip = clipOverrides.GetOriginalClip(originalClipName);
                if (orgClip != null)
                {
					animTargets.Add(new System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>(orgClip, item.Value));
                }
            }
        }
		aniOverride.ApplyOverrides(animTargets);

        // Runs after every call for a player-two strike package, camera or not.
        if (info.pkgType == ODBPackageType.STRIKE && info.playerId == (int)PlayerType.PlayerTwo)
        {
            WrestlerFightController fightCtr = MisaFen.Singleton<WrestlerFightController>.Instance;
            fightCtr.StrikeP2CamInfoAssign();
        }
    }
}
