/*
 * Fills a class and style info popup for the wrestler passed under the "wrestler" key. It sets the
 * wrestler's class icon, upper-cased class and style names, and localized descriptions. It then
 * looks up the strong-against and weak-against colours for the wrestler's class data ID and maps
 * each to a gem type for the icon and class name. All setup runs before the base push routine
 * takes over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class RosterSuperstarClassStyleInfoScript : PopupContentScreen
{
	public Image ClassIcon;
	public Image StyleIcon;
	public Image StrongAgainstIcon;
	public Image WeakAgainstIcon;

	public LORNETIATextMeshProUGUI UserClassnameText;
	public LORNETIATextMeshProUGUI UserStyleNameText;

	public LORNETIATextMeshProUGUI StrongClassNameText;
	public LORNETIATextMeshProUGUI StrongStyleNameText;

	public LORNETIATextMeshProUGUI WeakClassNameText;
	public LORNETIATextMeshProUGUI WeakStyleNameText;

	public LORNETIATextMeshProUGUI ClassDescText;
	public LORNETIATextMeshProUGUI StyleDescText;

	WrestlerItem mCurrentWrestler = null;

	public override void Setup()
	{
		base.Setup();
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		mCurrentWrestler = info.Get<WrestlerItem>("wrestler");
		
		ClassIcon.sprite = SharedSpritesHolder.Instance.GetClassIcon(mCurrentWrestler.GetMainGemType());

		// The two name labels are optional and null-checked; the other fields are used without
		// checks.
		if(UserClassnameText != null)
		{
			UserClassnameText.text = mCurrentWrestler.GetClassName().ToUpper();
		}

		if(UserStyleNameText != null)
		{
			UserStyleNameText.text = mCurrentWrestler.GetSubclassName().ToUpper();
		}

		string classInfo = mCurrentWrestler.GetClassInfo();
		string styleInfo = mCurrentWrestler.GetClassAndStyleInfo();

		ClassDescText.text = LORNETIALocalization.Get(classInfo);
		StyleDescText.text = LORNETIALocalization.Get(styleInfo);

		EraAndStableData data = mCurrentWrestler.GetClassData();
		// With no class data, both matchup rows keep whatever they showed before.
		if (data != null)
		{
			SSGroupData.Style userWrestlerStyle = mCurrentWrestler.GetAgainstStyle();			
			
			// The wrestler's own style string is used for the style name in both the strong and
			// the weak rows.
			string colourStyle = userWrestlerStyle.ToString();			
			string strongAgainstColour = RPS.GetStrongAgainstColor(data.ID);
			GemType strongAgainstGemType = GemType.None;
			if(!string.IsNullOrEmpty(strongAgainstColour))
			{
				strongAgainstGemType = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetGemTypeForClass(strongAgainstColour);	
				StrongAgainstIcon.sprite = SharedSpritesHolder.Instance.GetClassIcon(strongAgainstGemType);
				StrongClassNameText.text = WrestlerItem.GetClassName(strongAgainstGemType);
				StrongStyleNameText.text = WrestlerItem.GetSubclassName(colourStyle);
			}
			
			// The same variables are reused for the weak-against lookup; an empty or null colour
			// leaves the weak row unchanged.
			strongAgainstColour = RPS.GetWeakAgainstColor(data.ID);
			if(!string.IsNullOrEmpty(strongAgainstColour))
			{
				strongAgainstGemType = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetGemTypeForClass(strongAgainstColour);	
				WeakAgainstIcon.sprite = SharedSpritesHolder.Instance.GetClassIcon(strongAgainstGemType);
				WeakClassNameText.text = WrestlerItem.GetClassName(strongAgainstGemType);
				WeakStyleNameText.text = WrestlerItem.GetSubclassName(colourStyle);
			}
		}
		
		SetTitle("!!CLASSINFO_TITLE");
		// All fields are set synchronously before the base routine's enumerator is returned.
		return base.PushRoutine(info);
	}
}
