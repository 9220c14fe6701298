/*
 * Holds a debug readout's title and value labels, a mode that picks which state it reports, and
 * static animation clip names shared by two players and the camera; its per-frame logic is empty.
 */
using UnityEngine;
using TMPro;
using MisaFen;

public class DebugDisplayGameState : MonoBehaviour
{
    public LORNETIATextMeshProUGUI DisplayTitle;
    public LORNETIATextMeshProUGUI DisplayValue;
    public DisplayToggle DisplayMode;
    public static string AnimClipNameP1 = string.Empty;
    public static string AnimClipNameP2 = string.Empty;
    public static string AnimClipNameCam = string.Empty;

    public enum DisplayToggle
    {
        GameState,
        PuzzleState,
        GameNoticeState,
        BottomMenu,
        AnimClip
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
