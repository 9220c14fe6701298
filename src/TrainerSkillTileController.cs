/*
 * Fills a talent-tier tile with its talent score and its buff descriptions, one per line; a null
 * entry leaves both texts as they were.
 */
using TMPro;
using UnityEngine;

public class TrainerSkillTileController : MonoBehaviour
{
    [Header("Trainer Skill Tile")]
    [SerializeField] LORNETIATextMeshProUGUI textTalentScore;
    [SerializeField] LORNETIATextMeshProUGUI textDesc;

    public void Populate(TrainerBuffs _buff)
    {
        if (_buff != null)
        {
            textTalentScore.text = _buff.Talent.ToString();

            string str = string.Empty;
            int i = 0;
            foreach (var b in _buff.Buffs)
            {
                if (i++ > 0)
                {
                    str += "\n";
                }

                str += b.Desc;
            }
            textDesc.text = str;
        }
    }
}
