/*
 * A screen that presents one or more unlocked skins in turn. On push it builds a serial command
 * list: for each skin ID it loads the icon and waits for it, plays the start tween, then records
 * the presentation as played; a final command closes the screen. The list starts after a short
 * delay, longer when pushed automatically, and the continue button jumps the sequence to its end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class SkinUnlockPresentationController : UIScreen
{
    [SerializeField] private Image skinIcon;
    [SerializeField] private GameObject FireworkBurst;

    [SerializeField] private UITweenController startUnlockTween;
    [SerializeField] private UITweenController endUnlockTween;

    public const string KEY_SKIN_IDS  = "skinIDs";
    Commands.SerialCommand sequence;

    public override void Setup() { }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        string[] skinIDs = info.Get<string[]>(KEY_SKIN_IDS);
        bool isAuto = info.Get<bool>("isAuto");

        List<Commands.Command> sequenceCommands = new List<Commands.Command>();
        foreach (string skinID in skinIDs)
        {
            // Each lambda captures its own iteration's skinID, since C# gives a foreach variable a
            // fresh copy per iteration.
            sequenceCommands.Add(new Commands.CoroutineCommand(()=>
            LoadSkinIcon(skinID)));
            sequenceCommands.Add(new Commands.UITweenCommand(startUnlockTween));

            sequenceCommands.Add(new Commands.ActionCommand(()=> 
            UnlockSkin(skinID)));
        }
        // Going back is the final command, so the screen closes only after every skin has been
        // shown; an empty ID array gives a sequence that just closes.
        sequenceCommands.Add(new Commands.ActionCommand(() => 
        Back()));

        sequence = new Commands.SerialCommand(sequenceCommands.ToArray()); 
        float startDelay = 0.1f;
        if(isAuto)
        {
            startDelay = 0.3f;
        }
        // The delayed start runs as a separate coroutine, so the base push is not held back by the
        // delay.
        StartCoroutine(StartSequence(startDelay, sequence));
        return base.PushRoutine(info);
    }

    IEnumerator StartSequence(float startDelay, Commands.SerialCommand sequence)
    {
        yield return new WaitForSeconds(startDelay);
        sequence.Start();
        // Fireworks are timed from the start of the whole sequence, so they fire once, about 0.95
        // s in, however many skins are queued.
        StartCoroutine(FireworkBurstAfterDelay(0.95f));
        if(MisaFen.Singleton<UIManager>.Instance.GetScreen<SkinModalController>() != null)
        {
            MisaFen.Singleton<UIManager>.Instance.GetScreen<SkinModalController>().PlayShrinkFrameTween();
        }
    }

    IEnumerator LoadSkinIcon(string skinID)
    {
        SkinData skin = DataManager<SkinDataManager, SkinData>.Instance.GetData(skinID);
        SkinVisualData skinVisual = skin.SkinVisual;

        // The load callback clears this flag; the loop then yields one frame at a time, keeping
        // the next command, the start tween, from running before the icon arrives.
        bool isLoading = true;
        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
                skinVisual.SkinIcon,
                skinIcon,
                null,
                (textureName, loadedTexture, callbackParam) =>
                {
                    isLoading = false;
                }, 
                false, true);

        while(isLoading)
        {
            yield return null;
        }
    }

    void UnlockSkin(string skinID)
    {
        // Marked as played first; the skin leaves the new-skins stack only if the first wrestler
        // whose group matches the skin's group has that skin's visual equipped.
        MisaFen.Singleton<NewSkinsStackManager>.Instance.SetUnlockPresentationPlayed(skinID);
        SkinData skin = DataManager<SkinDataManager, SkinData>.Instance.GetData(skinID);
        WrestlerItem item = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.SSGroup.ID == skin.SSGroupID);
        if(item != null && item.EquipedSkinVisual == skin.SkinVisual)
        {
            MisaFen.Singleton<NewSkinsStackManager>.Instance.Remove(skinID);
        }
    }

    public void OnClickContinue()
    {
        sequence.SkipToEnd();
    }

    public IEnumerator FireworkBurstAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Lets the screen run without a firework object assigned.
        if (FireworkBurst != null)
        {
            FireworkBurst.SetActive(true);
        }
    }
}
