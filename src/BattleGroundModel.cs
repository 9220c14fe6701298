/*
 * Arena model hook that exposes corner building transforms and a root object whose children can be
 * hidden while battle camera shots play.
 */
using UnityEngine;

public class BattleGroundModel : MonoBehaviour {

    public Transform[] CornerBuildings;
    public Transform ObjectstoHideForBattle;

    public void HideObjectForBattle(bool _hide)
    {
        if (ObjectstoHideForBattle != null)
            ObjectstoHideForBattle.gameObject.SetActive(!_hide);
    }
}
