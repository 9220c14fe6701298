/*
 * Fills one tooltip row for an ability. An active move gets a display-only move tile and a
 * gem-colored background. A passive gets its icon sprite and a translucent description.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MovesTooltipItemScript : MonoBehaviour
{
	[SerializeField]
	private GameObject MoveTilePrefab;

	[SerializeField]
	private GameObject MoveAttachPoint;

	[SerializeField]
	private LORNETIATextMeshProUGUI val_Desc;

	[SerializeField]
	private Image PassiveIcon;

	[SerializeField]
	private Image bgFill;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Populate(AbilityItem ability, bool isPassive = false)
	{
		// Stays empty for active moves, so only passives wrap the description in a translucent
		// white color tag.
		string descriptionColorTag = string.Empty;
		if (!isPassive)
		{
			GameObject moveTileObject = MoveAttachPoint.InstantiateAsChild(MoveTilePrefab);
			MoveTileScript moveTile = moveTileObject.GetComponent<MoveTileScript>();
			moveTile.CardType = MoveCardType.DisplayOnly;
			moveTile.Populate(ability);
			// The passive icon is hidden by making its color clear rather than by deactivating it.
			PassiveIcon.color = Color.clear;
			bgFill.color = ability.Form.GetGemColor();
		}
		else
		{
			if (!string.IsNullOrEmpty(ability.Form.MoveCardIconTexture))
			{
				PassiveIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(ability.Form.MoveCardIconTexture, typeof(Sprite));
			}
			descriptionColorTag = "<color=#ffffff80>";
			bgFill.color = Color.clear;
		}
		// Builds a bold title in the form's text gem color from the localized name, the localized
		// level label and the ability level. The optional color tag and the parsed description
		// follow it.
		val_Desc.text = string.Format("<color=#{0}><b>{1}</b></color>" + descriptionColorTag + "{2}", ability.Form.GetGemColorForText().ToHexString(), LORNETIALocalization.Get(ability.Form.Name) + " " + LORNETIALocalization.Get("!!LV") + ability.AbilityLevel + "\\n", ability.GetParsedDescription());
	}
}
