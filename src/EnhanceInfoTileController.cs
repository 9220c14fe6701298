/*
 * Fills one info tile with an icon, a title and a body text, all handed in by the caller through
 * Populate.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using UnityEngine.UI;

public class EnhanceInfoTileController : MonoBehaviour
{
	[Header("Enhance SuperStar Info Tile")]
    [SerializeField] private LORNETIATextMeshProUGUI Title;
    [SerializeField] private LORNETIATextMeshProUGUI Desc;
    [SerializeField] private Image Icon;

    public void Populate( Sprite _sp , string _title , string _body )
	{
		Icon.sprite = _sp;
		// A null sprite hides the icon object.
		if(Icon.sprite == null)
		{
			Icon.gameObject.SetActive(false);
		}
        Title.text = _title;
        Desc.text = _body;
	}	
}
