/*
 * Builds the post-match screen that shows the match title and subtitle. Create fills the texts,
 * applies the defeat look when the match was lost, and returns a reveal command that plays the
 * show tween. defeatHue shifts the hue and saturation of every text and image under recolorRoot,
 * then hides the win objects and shows the defeat objects.
 */
using UnityEngine;
using TMPro;
using Commands;
using UnityEngine.UI;

public class PostMatchModeInfo : PostMatchReveal {

    [SerializeField]
    protected UITweenController showTween;
    [SerializeField]
    protected UITweenController hideTween;
    [SerializeField]
    private LORNETIATextMeshProUGUI matchTitle;
    [SerializeField]
    private LORNETIATextMeshProUGUI matchSubtitle;

    //defeat hue change
    [SerializeField]
    private GameObject recolorRoot;
    [SerializeField]
    private GameObject[] winRoot;
    [SerializeField]
    private GameObject[] defeatRoot;
    [SerializeField]
    private Image EventLogoODL;
    [SerializeField]
    private Image SkylineODL;
    [SerializeField]
    private Image SkylineGenericODL;

    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        // The texts are set before the command is built, so they are already in place when the
        // show tween plays.
        this.matchTitle.text = controller.title;
        this.matchSubtitle.text = controller.subtitle;

        // The defeat recolor is applied once, here, before anything is shown; victories keep the
        // prefab's own colors.
        if (!controller.isVictory)
        {
            defeatHue();
        }

        PostMatchRevealCommand command = new PostMatchRevealCommand();

        // The second argument is passed as false; its meaning is not visible here.
        command.Add(new UITweenCommand(1f, showTween), false);
        return command;
    }
    public void defeatHue()
    {
        //use the root and change all image and text
        LORNETIATextMeshProUGUI[] amtL = recolorRoot.GetComponentsInChildren<LORNETIATextMeshProUGUI>();
        // GetComponentsInChildren without includeInactive skips inactive objects, so anything
        // under recolorRoot that is hidden at this point keeps its colors.
        Image[] imgL = recolorRoot.GetComponentsInChildren<Image>();
        //shift the hue and adjust color
        foreach (LORNETIATextMeshProUGUI amt in amtL)
        {
            Color newCol = amt.color;

            // Each color gets the same hue offset of 0.4 and then a saturation factor of 2.
            newCol = HSVColorUtility.OffsetHue(amt.color, 0.4f);
            newCol = HSVColorUtility.adjustSatHSV(newCol, 2);
            amt.color = newCol;
        }
        foreach (Image amt in imgL)
        {
            Color newCol = amt.color;

            newCol = HSVColorUtility.OffsetHue(amt.color, 0.4f);
            newCol = HSVColorUtility.adjustSatHSV(newCol, 2);
            amt.color = newCol;
        }
       
        //turn off win and show defeat
        foreach(GameObject objgo in winRoot)
        {
            objgo.SetActive(false);
        }
        // The defeat objects are activated only after recoloring, so any of them that started
        // inactive under recolorRoot are not recolored.
        foreach (GameObject objgo in defeatRoot)
        {
            objgo.SetActive(true);
        }
    }
}
