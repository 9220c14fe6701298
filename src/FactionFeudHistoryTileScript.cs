/*
 * Holds Inspector references for a feud history tile: current, past, victory and defeat roots,
 * time-remaining text and two faction tiles.
 */
using UnityEngine;
using TMPro;

public class FactionFeudHistoryTileScript : MonoBehaviour
{
    public GameObject CurrentRoot;
    public GameObject PastRoot;
    public GameObject VictoryRoot;
    public GameObject DefeatRoot;

    public LORNETIATextMeshProUGUI val_CurrentFeudTimeRemaining;

    public FactionFeudFactionTileScript playerFactionTile;
    public FactionFeudFactionTileScript opponentFactionTile;

    private bool mIsMyself;

}
