/*
 * Maps this component's assigned clips to placeholder clip names and swaps them into an Animator's
 * override controller. The first LoadAnimationPackage call builds the name-to-clip dictionary
 * through Init, and later calls reuse it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;



public class VictoryAnimationPackage : MonoBehaviour
{
	public AnimationClip Victory;
	public AnimationClip Camera_Normal; 

	private bool initDone;

	public Dictionary<string,AnimationClip> VictoryDict = new Dictionary<string, AnimationClip>();

	public string GetMappedClipName(string fieldName)
	{
		switch(fieldName)
		{
			case "Victory":
				return "Gen_Victory_Dummy_0";
			case "Camera_Normal":
				return "Gen_Victory_Cam_Dummy_0";
		}

		return string.Empty;
	}



	private void Init()
	{
		FieldInfo[] fields = typeof(VictoryAnimationPackage).GetFields();
		foreach(FieldInfo field in fields)
		{
			object cur_value = field.GetValue(this);
			// The extra Equals(null) check also skips clips that Unity treats as null, such as
			// destroyed or missing assets, and only fields of type AnimationClip are kept.
			if(cur_value != null && !cur_value.Equals(null) && cur_value.GetType() == typeof(AnimationClip) )
			{
				string key = GetMappedClipName(field.Name);
				VictoryDict.Add(key, cur_value as AnimationClip);
			}
		}

		initDone = true;
	}

	public void LoadAnimationPackage(Animator targetSource, int index, bool exclude_a = false)
	{
		if (!initDone)
		{
			Init();
		}


		// The Animator must already use an AnimatorOverrideController, or this cast throws.
		AnimatorOverrideController controller = (AnimatorOverrideController)targetSource.runtimeAnimatorController;
		var newOverrides = new MisaFen.AnimationClipOverrides(controller.overridesCount);
		controller.GetOverrides(newOverrides);

		var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(VictoryDict.Count);


        foreach (var animPair in newOverrides)
        {
			// Removes every occurrence of the index's digits before matching against the
			// placeholder names: with index 1, a name such as Gen_Victory_Dummy_01 becomes
			// Gen_Victory_Dummy_0.
			string curClipName = animPair.Key.name.Replace(index.ToString(), string.Empty);

            if (curClipName == "Gen_Victory_Tag_A_Dummy_0" || curClipName == "Gen_Victory_Tag_A_Face_Dummy_0")
            {
				if(exclude_a)
				{
					continue;
				}
			}

			if (VictoryDict.ContainsKey(curClipName))
			{
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(newOverrides.GetOriginalClip(animPair.Key.name), VictoryDict[curClipName]));
			}
			else if (curClipName == "Gen_Victory_Rope_Dummy_0")
            {
				overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(newOverrides.GetOriginalClip(animPair.Key.name), null));
			}
		}

		controller.ApplyOverrides(overrides);


	}
}
