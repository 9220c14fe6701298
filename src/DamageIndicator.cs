/*
 * Shows a floating damage or healing number for one of two players and removes itself when its
 * animation ends. A static per-player list, shared by all indicators, records the tween slot each
 * live indicator uses, so overlapping numbers rotate through that player's tween controllers. Each
 * completion callback marks its own entry done and destroys the indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MisaFen;
using TMPro;

public class DamageIndicator : MonoBehaviour {
    
    public LORNETIATextMeshProUGUI damageLabel;
    /// <summary>
    /// One list per player index (0 and 1); each entry is a tween slot still playing, or -1 once
    /// finished.
    /// </summary>
    private static List<int>[] playingList = new List<int>[]{new List<int>(), new List<int>()};
    public UITweenController[] tweenControllers_P1;
    public UITweenController[] tweenControllers_P2;
    
    private class CallbackParam {
        public int idx;
        public int playerIndex;
        public CallbackParam(int i, int pi) {
            idx = i;
            playerIndex = pi;
        }
    }
    
    public void Setup(int playerIndex, int damage) {
        Color RED;
        Color GREEN;
        RED = Color.red;
        GREEN = Color.green;

        // Negative damage means healing and shows as a green positive number, e.g. -12 shows a
        // green 12.
        Color textColor = damage < 0 ? GREEN : RED;
        if (damageLabel != null) {
            damageLabel.text = (Mathf.Abs(damage)).ToString();
            damageLabel.color = textColor;
        }

        // Player indices other than 0 or 1 get the label but no tween.
        UITweenController[] tweenControllers = playerIndex == 0 ? tweenControllers_P1 : playerIndex == 1 ? tweenControllers_P2 : null;
        if (tweenControllers != null) {
            int index = GetTweenIndex(playerIndex);
            
            if (index >= 0 && index < tweenControllers.Length && tweenControllers[index] != null) {

                int tc_idx = index;
                playingList[playerIndex].Add(index);
                // The callback carries the entry's position in the list, not the tween slot, so it
                // marks exactly its own entry.
                index = playingList[playerIndex].Count - 1;

                // Play this tween and wait for it to finish.
                tweenControllers[tc_idx].PlayWithCallbackAndParam(TweenDoneCallback, new CallbackParam(index, playerIndex));
            }
        }
    }
    
    private void TweenDoneCallback(object param) {
        CallbackParam tmp = (CallbackParam)param;
        int idx = tmp.idx;
        
        if (idx >= 0 && idx < playingList[tmp.playerIndex].Count) {
            playingList[tmp.playerIndex][idx] = -1;
        }

        int numPlaying = 0;
        for (int i = 0; i < playingList[tmp.playerIndex].Count; ++i) {
            if (playingList[tmp.playerIndex][i] >= 0) {
                numPlaying++;
            }
        }       
        // Entries are removed only when all are done, so slot assignment restarts at 0 after each
        // burst.
        if (numPlaying == 0) {
            playingList[tmp.playerIndex].Clear();
        }
        
        Destroy(gameObject);
    }
    
    private int GetTweenIndex(int playerIndex) {
        UITweenController[] tweenControllers = playerIndex == 0 ? tweenControllers_P1 : playerIndex == 1 ? tweenControllers_P2 : null;
        // Round robin over the slots: with 3 controllers and 4 entries, the next indicator uses
        // slot 1. Finished entries keep counting until the list is cleared.
        return playingList[playerIndex].Count % tweenControllers.Length;
    }
}
