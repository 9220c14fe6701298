/*
 * A tab button component. PopulateTabButton builds the label from an optional prefix, the name and
 * an optional suffix, plays the select or reset tween, and forwards a stack count to the
 * StackBubbleSpawner. AddClickListener stores the UITabManager and wires the Button so that each
 * click reports this button's tabIndex to the manager and plays a click sound. Colorize blends the
 * given colors into the background and glow images. Once the stroke marks have a real size, Update
 * runs SetStrokeTweenScales a single time to fit the stroke-mark scale tweens.
 */
using UnityEngine;
using TMPro;
using MisaFen;

public class GenericTabButtonScript : MonoBehaviour {
    public LORNETIATextMeshProUGUI Val_ButtonName;
    public StackBubbleSpawner stackSpawner;
    /// <summary>
    /// Captured in Start before any offset is applied. UpdateStackPositionOffset adds to this base,
    /// so offsets never stack on top of each other.
    /// </summary>
    private Vector2 initialStackPosition;
    /// <summary>
    /// After the first UpdateStackPositionOffset call, every later call is ignored.
    /// </summary>
    private bool isOffsetApplied = false;

    // Tweens
    public UITweenController SelectTween;
    public UITweenController DeselectTween;
    public UITweenController ResetTween;

    /// <summary>
    /// The prefix and suffix persist across PopulateTabButton and ChangeButtonText calls until a
    /// non-"null" value replaces them.
    /// </summary>
    private string prependText = string.Empty;
    private string appendText = string.Empty;
    /// <summary>
    /// Empty means no override. Once ChangeButtonText sets this, later PopulateTabButton calls show
    /// it instead of their buttonName.
    /// </summary>
    private string overriddenButtonString = string.Empty;

    public UITabManager tabManager;
    private int tabIndex;

    // Colorizer
    public UnityEngine.UI.Image[] colorizeBGImages;
    public UnityEngine.UI.Image[] colorizeGlowImages;

    // Sizzler
    public UnityEngine.UI.Image strokeMarks;
    public float strokeMarkScaledPadding;
    /// <summary>
    /// Ensures SetStrokeTweenScales runs from Update only once.
    /// </summary>
    bool isStrokeScaleApplied = false;

    public AudioClip clickSound;

    // Called when object is created
    void Start() {
        if (this.stackSpawner != null) {
            // Only x and y are kept; UpdateStackPositionOffset rebuilds both from this base.
            this.initialStackPosition = new Vector2(this.stackSpawner.transform.localPosition.x, this.stackSpawner.transform.localPosition.y);
        }
    }

    // Called every frame
    void Update() {
        // Layout may not have sized the rect on the first frames, so the scales wait until width
        // and height are both positive. The flag is set first so the next frame does not repeat
        // the work.
        if (this.strokeMarks != null && !isStrokeScaleApplied && this.strokeMarks.gameObject.GetComponent<RectTransform>().GetWidth() > 0 && this.strokeMarks.gameObject.GetComponent<RectTransform>().GetHeight() > 0) {
            isStrokeScaleApplied = true;
            this.SetStrokeTweenScales();
        }
    }


    // Initialize the tab button with populated information
    public void PopulateTabButton(string buttonName, bool selected = false, int tabIndex = 0, int fontSize = -1, int stackCount = 0, string prependText = "null", string appendText = "null") {
        // UpdateStackCount uses stackSpawner without a null check, so this button needs one
        // assigned.
        this.UpdateStackCount(stackCount);
        // If tab is selected, set it to selected tween set
        if (selected) {
            this.SelectTween.Play();
        } else {
            this.ResetTween.Play();
        }

        // Set tab index
        this.tabIndex = tabIndex;

        // Check for optional prepend and append text, includes spacing
        if (prependText != "null") {
            // The literal "null" is the default that means keep the stored prefix. Any other
            // value, including an empty string, replaces it for this call and later ones.
            this.prependText = prependText;
        }

        if (appendText != "null") {
            this.appendText = appendText;
        }

        // Check if button string has been overridden
        if (this.overriddenButtonString != string.Empty) {
            // An override set earlier by ChangeButtonText wins over the name passed in.
            buttonName = this.overriddenButtonString;
        }
        // Set button text to finalized string
        this.Val_ButtonName.text = this.prependText + buttonName + this.appendText;
    }

    // Calls all actions required to colorize the button when set
    public void Colorize(Color bgColor, Color glowColor) {
        foreach(UnityEngine.UI.Image i in this.colorizeBGImages) {
            if (i != null) {
                // Null entries are skipped. Each image's current color is blended with the given
                // color, so calling Colorize again starts from the already blended color.
                i.color = HSVColorUtility.MixColorHueSat(i.color, bgColor);
            }
        }

        foreach(UnityEngine.UI.Image i in this.colorizeGlowImages) {
            if (i != null) {
                i.color = HSVColorUtility.MixColorHueSat(i.color, glowColor);
            }
        }
    }

    // Method to update stack count on button
    public void UpdateStackCount(int newCount, bool showBang = false) {

        // Zero and negative counts both send 0, e.g. -3 becomes SetCount(0). A positive count with
        // showBang shows "!" instead of the number.
        if (newCount > 0 ) {
            if (showBang) {
                this.stackSpawner.SetCountString("!");
            } else {
                this.stackSpawner.SetCount(newCount);
            }
        } else {
            this.stackSpawner.SetCount(0);
        }
    }

    // Adds click listener to button
    public void AddClickListener(UITabManager tabManager) {
        this.tabManager = tabManager;
        // Without a Button component the manager is still stored, but clicks are not wired. Each
        // call adds another listener.
        var button = this.gameObject.GetComponent<UnityEngine.UI.Button>();
        if (button) {
            button.onClick.AddListener(OnClickTabButton);
        }
    }

    // Activated whenever the button is clicked
    public void OnClickTabButton() {
        // Without a manager a click does nothing, and no sound plays.
        if (this.tabManager != null) {
            this.tabManager.OnClickTab(tabIndex);
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound, false);
        }
    }

    // Method to change button text
    public void ChangeButtonText(string newButtonText, string newPrependText = "null", string newAppendText = "null") {
        // Check for optional prepend and append text, includes spacing
        if (newPrependText != "null") {
            this.prependText = newPrependText;
        }

        if (newAppendText != "null") {
            this.appendText = newAppendText;
        }

        // Stored so that later PopulateTabButton calls keep this text.
        this.overriddenButtonString = newButtonText;

        this.Val_ButtonName.text = this.prependText + newButtonText + this.appendText;
    }

    // Updates the stack count position to accounting for button label position
    public void UpdateStackPositionOffset(Vector2 offset) {
        if (!this.isOffsetApplied) {
            this.isOffsetApplied = true;
            // The result is the initial position plus the offset, e.g. initial (10, 5) and offset
            // (3, -2) give (13, 3).
            this.stackSpawner.gameObject.GetComponent<RectTransform>().SetLocalPositionX(this.initialStackPosition.x + offset.x);
            this.stackSpawner.gameObject.GetComponent<RectTransform>().SetLocalPositionY(this.initialStackPosition.y + offset.y);
        }
    }

    // Calculate and set appropriate tween scales for strokemarks
    public void SetStrokeTweenScales() {
        if (this.strokeMarks != null) {
            // Only TweenScale tweens that target the stroke marks' RectTransform change: the
            // select tween's from and the deselect tween's to are set to the padded scale, with z
            // kept at 1.
            foreach(UITweener uiTween in this.SelectTween.Tweens) {
                if (uiTween.target == this.strokeMarks.gameObject.GetComponent<RectTransform>()) {
                    if (uiTween as TweenScale) {
                        var selectTween = uiTween as TweenScale;
                        var scaledVec = StrokeScale.StrokeScaleViaPadding(this.strokeMarks.GetComponent<RectTransform>(), this.strokeMarkScaledPadding);
                        selectTween.from = new Vector3(scaledVec.x, scaledVec.y, 1);
                    }
                }
            }

            foreach(UITweener uiTween in this.DeselectTween.Tweens) {
                if (uiTween.target == this.strokeMarks.gameObject.GetComponent<RectTransform>()) {
                    if (uiTween as TweenScale) {
                        var deselectTween = uiTween as TweenScale;
                        var scaledVec = StrokeScale.StrokeScaleViaPadding(this.strokeMarks.GetComponent<RectTransform>(), this.strokeMarkScaledPadding);
                        deselectTween.to = new Vector3(scaledVec.x, scaledVec.y, 1);
                    }
                }
            }
        }
    }


}
