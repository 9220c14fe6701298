/*
 * Builds the timed reveal shown after a match as a PostMatchRevealCommand made of tween, wait,
 * action, conditional and parallel commands. Create picks the victory or defeat branch from
 * controller.isVictory. Each branch first sets which background object is active, then adds its
 * steps, which only run when the command is played. The victory branch also starts a coroutine
 * that tints shine images by their distance to a moving shine object while a symbol tween plays.
 * The defeat branch recolors the hex and background images and rewrites the transition tween's
 * colors before that tween runs.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

using Commands;

public class PostMatchOutcome : PostMatchReveal
{
    /// <summary>
    /// Length of the WaitCommand that holds the victory header between the star step and
    /// victoryHideTween.
    /// </summary>
    [SerializeField] private float pauseDuration = 1f;
    [SerializeField] private UITweenController transitionTween;
    [SerializeField] private UITweenController showGridTween;
    public UITweenController flashUpTween;
    public UITweenController flashDownTween;

    [SerializeField] private UITweenController victoryShowTween;
    [SerializeField] private UITweenController victoryShowSymbolTween;
    [SerializeField] private UITweenController victoryHideTween;

    [SerializeField] private UITweenController defeatShowTween;
    [SerializeField] private UITweenController defeatHideTween;

    [Space]
    [SerializeField] private UITweenController victoryStarTween1;
    [SerializeField] private UITweenController victoryStarTween2;
    [SerializeField] private UITweenController victoryStarTween3;
    /// <summary>
    /// Both star image arrays are set inactive at the start of each CreateVictory call, before any
    /// command is added.
    /// </summary>
    [SerializeField] private Image[] victoryStars;
    [SerializeField] private Image[] victoryStarsFlares;

    /// <summary>
    /// Hold time for the defeat header; unlike pauseDuration it has no initializer, so it is 0
    /// unless set in the Inspector.
    /// </summary>
    [SerializeField] private float defeatPauseDuration;

    [Space]
    [SerializeField] GameObject recolorHexesRoot;
    [SerializeField] GameObject recolorBGRoot;

    [SerializeField] Image[] shineImages;
    [SerializeField] GameObject mainShine;

    [Space]
    [SerializeField] Color FlatColor;
    [SerializeField] Color ShineColor;

    [Space]
    [SerializeField] Color DefeatBG;
    [SerializeField] Color DefeatHexBG;
    [SerializeField] Color DefeatHex;

    
    [Space]
    [SerializeField] GameObject winBG;
    [SerializeField] GameObject defeatBG;

    [Space]
    [SerializeField] GameObject FXRoot;
    [SerializeField] GameObject DefeatSmashFX;

    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        if (controller.isVictory)
        {
            return CreateVictory(controller);
        }
        else
        {
            return CreateDefeat(controller);
        }
    }

    PostMatchRevealCommand CreateVictory(PostMatchController_r16 controller)
    {
        winBG.SetActive(true);
        defeatBG.SetActive(false);

        // Read once, when the sequence is built rather than when it plays; the three star flags
        // below are fixed from this value.
        int starCount = RewardManager.GetStarCount(true);

        for (int i = 0; i < victoryStars.Length; i++)
            victoryStars[i].gameObject.SetActive(false);

        for (int i = 0; i < victoryStarsFlares.Length; i++)
            victoryStarsFlares[i].gameObject.SetActive(false);

        PostMatchRevealCommand command = new PostMatchRevealCommand();

        // Initial background move
        command.Add(new ParallelCommand(
            new ActionCommand(() =>
            {
                Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(true);
            }),
            new UITweenCommand(transitionTween),
            new UITweenCommand(1.1666f, showGridTween)
        ));

        // Up header explosion
        command.Add(new UITweenCommand(0.2f, victoryShowTween));

        // Glow dust fall
        command.Add(new ActionCommand(() =>
        {
            // StartComplexShine returns as soon as the coroutine is started, so this step does not
            // wait for the shine to finish.
            StartComplexShine();
        }));

        // Star gathering
        bool showStar1 = starCount > 0;
        bool showStar2 = starCount > 1;
        bool showStar3 = starCount > 2;
        // Each star is a choice between its tween and a WaitCommand. Example: starCount 2 makes
        // showStar1 and showStar2 true and showStar3 false, so the third branch runs a WaitCommand
        // instead of victoryStarTween3; a count of 0 gives three WaitCommands.
        command.Add(new ParallelCommand(
                        new ConditionalCommand(() => { return showStar1; }, new UITweenCommand(victoryStarTween1), new WaitCommand()),
                        new ConditionalCommand(() => { return showStar2; }, new UITweenCommand(0.1f, victoryStarTween2), new WaitCommand()),
                        new ConditionalCommand(() => { return showStar3; }, new UITweenCommand(0.2f, victoryStarTween3), new WaitCommand())
        ));

        // Show header
        command.Add(new WaitCommand(pauseDuration));

        // Hide header
        command.Add(new UITweenCommand(victoryHideTween));

        return command;
    }

    void StartComplexShine()
    {
        StartCoroutine(ComplexShineSequence());
    }

    /// <summary>
    /// Loops once per frame for as long as victoryShowSymbolTween reports any tween playing.
    /// </summary>
    System.Collections.IEnumerator ComplexShineSequence()
    {
        // Play sequence
        victoryShowSymbolTween.Play();

        // Wait for first frame for sequence to start playing
        yield return 0;

        // Wait for sequence to end
        while (victoryShowSymbolTween.AnyTweenPlaying())
        {
            // Update flat shine images
            for (int i = 0; i < shineImages.Length; i++)
            {
                // Only the vertical gap between local positions counts. Beyond 200 the image is
                // FlatColor; within it the lerp factor is 1 - distance/200, so a gap of 50 gives
                // 0.75 (mostly ShineColor) and a gap of 0 gives full ShineColor.
                float distance = Mathf.Abs(shineImages[i].transform.localPosition.y - mainShine.transform.localPosition.y);

                // Flat color if too far away
                if (distance > 200.0f)
                {
                    shineImages[i].color = FlatColor;
                    continue;
                }

                // Lerp towards front end
                shineImages[i].color = Color.Lerp(FlatColor, ShineColor, 1.0f - distance / 200.0f);
            }

            // Yields one frame, so colors are updated each frame and AnyTweenPlaying is checked
            // again on the next one.
            yield return 0;
        }

        // Remove active
        EndComplexShine();
    }

    void EndComplexShine()
    {
        StopCoroutine(ComplexShineSequence());
    }

    PostMatchRevealCommand CreateDefeat(PostMatchController_r16 controller)
    {
        winBG.SetActive(false);
        defeatBG.SetActive(true);

        PostMatchRevealCommand command = new PostMatchRevealCommand();

        //background move in
        command.Add(new ActionCommand(()=>
        {
            // Runs as the first step, so the recolor and the rewritten transition colors are in
            // place before transitionTween plays in the next step.
            defeatHue();
        }));
        
        // Initial background move
        command.Add(new ParallelCommand(
            new ActionCommand(() =>
            {
                Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(false);
            }),
            new UITweenCommand(transitionTween),
            new UITweenCommand(1.1666f, showGridTween)
        ));

        // Up header explosion
        command.Add(new UITweenCommand(0.2f, defeatShowTween));

        // Show header
        command.Add(new WaitCommand(defeatPauseDuration));

        // defeatHideTween is added only when the controller sets this flag; otherwise the sequence
        // ends on the pause.
        if (controller.hideAndReshowDefeatBanner)
        {
            // Hide header
            command.Add(new UITweenCommand(defeatHideTween));
        }

        return command;
    }

    public void defeatHue()
    {
        // GetComponentsInChildren includes the root's own Image and, by default, only active
        // children.
        Image[] colorHexRootArr = recolorHexesRoot.GetComponentsInChildren<Image>();
        for (int i=0; i<colorHexRootArr.Length;i++)
        {
            colorHexRootArr[i].color = DefeatHex;
        }
        
        Image[] colorBGRootArr = recolorBGRoot.GetComponentsInChildren<Image>();
        for (int i=0; i<colorBGRootArr.Length; i++)
        {
            colorBGRootArr[i].color = DefeatBG;
        }
        
        // Each TweenColor in the transition gets from set to DefeatHex passed through
        // adjustAlpha(0f) and to set to DefeatHexBG. These values stay on the tweens, and nothing
        // in this class puts them back for a later victory.
        foreach(UITweener tween in transitionTween.Tweens)
        {
            // The as-cast gives null for other tween types, and Unity's object bool check treats
            // that as false.
            if (tween as TweenColor)
            {
                TweenColor tweenCol = tween as TweenColor;
                tweenCol.from = DefeatHex.adjustAlpha(0f);
                tweenCol.to = DefeatHexBG;
            }
        }
    }
    
    public void TriggerDefeatParticle()
    {
        // Does nothing unless both references are set; each call adds a new DefeatSmashFX instance
        // under FXRoot.
        if (FXRoot != null && DefeatSmashFX != null)
        {
            FXRoot.transform.InstantiateAsChild(DefeatSmashFX);
        }
    }
}
