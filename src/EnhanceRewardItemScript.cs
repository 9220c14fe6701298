/*
 * Fills one reward row with an icon sprite and a description text, skipping any UI field that is
 * not assigned.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnhanceRewardItemScript : MonoBehaviour
{
    public Image iconImage;

    public LORNETIATextMeshProUGUI descText;

    public EnhanceRewardItemScript()
    {
    }

    public void Populate(Sprite sp, string desc)
    {
        if (iconImage != null) iconImage.sprite = sp;
        if (descText != null) descText.text = desc;
    }
}
