/*
 * If no bubble is assigned, Start spawns one from the "frontEnd_stackBubble" prefab as a child. It
 * then scales this object to its width, hides this object's Image, invokes onInit and shows the
 * starting value. Until a bubble exists, SetCount and SetCountString store the value as the
 * starting value. These starting values are applied only in Start, and only when Start spawns the
 * bubble.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StackBubbleSpawner : MonoBehaviour
{
    public StackBubbleController stackBubble;
    public Action onInit;
    [Tooltip("Stack will scale to fit this Rect")]
    public bool autoSize = true;
    [Tooltip("Stack will spawn with this value, empty for off")]
    public string startingString = string.Empty;
    [Tooltip("Stack will spawn with this value, -99 for off, -1 for ''!''")]
    public int startingCount = -99;

    private void Start() {
        if (stackBubble == null) {
            var bubble = UIPrefabs.GetPrefab("frontEnd_stackBubble");
            if (bubble != null) {
                var bubbleInstance = this.gameObject.InstantiateAsChild(bubble);
                this.stackBubble = bubbleInstance.GetComponent<StackBubbleController>();
                var width = this.GetComponent<RectTransform>().GetWidth();
                bubbleInstance.transform.localPosition = new Vector3(0, 0, 0);
                if (autoSize) {
                    // The width is measured against 50 units, e.g. a width of 100 gives scale 2. A
                    // width of zero or less leaves the scale unchanged.
                    var scale = width / 50f;
                    if (scale > 0) {
                        this.transform.localScale = new Vector3(scale, scale, 1);
                    }
                }

                if (this.gameObject.GetComponent<Image>() != null) {
                    this.gameObject.GetComponent<Image>().enabled = false;
                }
                 
                if (onInit != null) onInit();
                // startingCount takes priority over startingString whichever was set last. With
                // neither set, SetStackCount(0, true) hides the bubble with alpha 0 and plays no
                // tween.
                if (startingCount != -99) {
                    this.stackBubble.SetStackCount(startingCount);
                }
                else if (!string.IsNullOrEmpty(startingString)) {
                    this.stackBubble.SetStackString(startingString);
                }
                else {
                    this.stackBubble.SetStackCount(0, true);
                }
            }
        }
    }
    private void Update() {
    }

    public void SetCountString(string str, bool firstTime = false) {
        if (this.stackBubble != null) {
            this.stackBubble.SetStackString(str, firstTime: firstTime);
        }
        else {
            // Kept for Start to apply once the bubble is spawned.
            this.startingString = str;
        }
    }
    public void SetCount(int count, bool firstTime = false) {

        if (this.stackBubble != null) {
            this.stackBubble.SetStackCount(count, firstTime: firstTime);
        }
        else {
            this.startingCount = count;
        }
    }
}
