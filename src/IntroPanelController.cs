/*
 * Runs the pre-match wrestler intro on a UI canvas and, when it ends or is skipped, hands control
 * to the fight camera and battle HUD, then tears the panel down. PlayWrestlerEntranceSequence is
 * the entry point: on low-end devices it only fades the background, otherwise it starts the
 * IntroSequence coroutine. The coroutine fills the name plates, then steps through the chosen
 * IntroTweenUnit's tween sets, waiting on shared counters that the tween and animation callbacks
 * decrement. A tap in Update can cut the coroutine short, and both endings reach
 * CallbackAfterEntrance, which fires the stored callbacks once and destroys the panel.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntroPanelController : MonoBehaviour
{
    public IntroTweenUnit SingleMatchUnit;
    public IntroTweenUnit TagMatchUnit;
    public IntroTweenUnit TripleThreatUnit;
    public IntroTweenUnit FatalFourwayUnit;
    public IntroTweenUnit SixMenTagMatchUnit;
    public UITweenController VSTween;
    /// <summary>
    /// Delay in seconds after each slot of a tween set is started, so wrestlers in one set enter
    /// one after another.
    /// </summary>
    public float ForceIntervalFigherTweens = 0.2f;
    /// <summary>
    /// Each entry's parent object is destroyed in OnCompleteIntro, so every entry must have a
    /// parent.
    /// </summary>
    public RawImage[] RenderTargets;
    public UITweenController lowrezHideBackgroundTween;
    private EventDelegate.Callback mLoadDoneCallback;
    private EventDelegate.Callback mSequenceDoneCallback;
    public IntroWrestlerColor[] wrestler_color_list;
    /// <summary>
    /// Number of show tweens and wrestler animations still running in the current set;
    /// IntroSequence waits until both are back to 0.
    /// </summary>
    private int mActiveTweenCount;
    private int mActiveAnimCount;
    /// <summary>
    /// Cleared before a VS tween starts and set by its completion callback; the coroutine waits on
    /// it between sets.
    /// </summary>
    private bool mVSTweenDone;
    public float ForceInterval;
    /// <summary>
    /// Guards the tap-to-skip in Update so the intro cannot be finished twice.
    /// </summary>
    private bool mIntroCompleted;
    /// <summary>
    /// Stays null until SetupNamePlates runs, so a tap before then, or on the low-end path, is
    /// ignored.
    /// </summary>
    private IntroTweenUnit mCurrentSeq;
    public AudioClip CrowdStartSound;
    /// <summary>
    /// The first callback runs once the intro has fully ended and been torn down; the second runs
    /// once the name plates are set, or at once on low-end devices.
    /// </summary>
    public void PlayWrestlerEntranceSequence(EventDelegate.Callback callback, EventDelegate.Callback callback2)
    {
        mSequenceDoneCallback = callback;
        mLoadDoneCallback = callback2;

        // Low-end devices skip the wrestler animations entirely and go straight to the background
        // fade and the battle HUD.
        if (KFFLODManager.IsLowEndDevice())
        {
            // Dont play intro
            if (mLoadDoneCallback != null)
            {
                mLoadDoneCallback();
                mLoadDoneCallback = null;
            }


            //Just the fade

            lowrezHideBackgroundTween.PlayWithCallback(CallbackAfterEntrance, true);

            mIntroCompleted = true;
            CallImmediatelyAfterIntro();
        }
        else
        {
            // Started by name so that Update can stop it with StopCoroutine using the same string.
            StartCoroutine("IntroSequence");


        }

    }

    private IEnumerator IntroSequence()
    {

            mIntroCompleted = false;


        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().Init();


        // The second argument is passed as false; its meaning is not visible here.
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CrowdStartSound, false);
        
        // Waits five frames before touching the name plates and wrestler animations.
        for (var a=0;a<5;a++)
        {
            yield return 0;
            
        }

        // Also sets mCurrentSeq, which the loop below and the skip check in Update depend on.
        SetupNamePlates();
        if (mLoadDoneCallback != null) { mLoadDoneCallback(); mLoadDoneCallback = null; }

        // Each pass shows one group of wrestlers, waits until all of its tweens and animations
        // have finished, then plays the VS tween that leads to the next group.
        for (int i = 0; i < mCurrentSeq.TweenSets.Length; i++)
        {
            //Find if the player exists
            UITweenController[] currentTweens = mCurrentSeq.TweenSets[i].ShowTweens;
            mActiveTweenCount = 0;
            mActiveAnimCount = 0;

            for (int j = 0; j < currentTweens.Length; j++)
            {
                UITweenController tweenUnit = currentTweens[j];

                if (tweenUnit != null)
                {
                    // A null slot starts no tween and is not counted, but the slot still takes its
                    // place in the player index below.
                    mActiveTweenCount++;
                    tweenUnit.PlayWithCallback(SetCurrentTweenDone, true);
                }

                // Slots map to AllPlayers set by set: with 2 tweens per set, set 1 slot 0 gives
                // index 0 + 2 * 1 = 2.
                int index = j + (currentTweens.Length * i);
                PlayerState foundPlayer = Singleton<WPGame>.Instance.AllPlayers[index];
                if (foundPlayer != null)
                {
                    // Counted before the animation starts; SetCurrentAnimationDone must be called
                    // once per started animation, or the wait below never ends.
                    mActiveAnimCount++;
                    Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PlayWrestlerAnims(foundPlayer.Wrestler.Form.IntroP1Trigger, foundPlayer, index);
                }

                yield return new WaitForSeconds(ForceIntervalFigherTweens);
            }

            // Both counters must return to exactly 0; an extra or missing completion call keeps
            // the sequence stuck here.
            while (mActiveTweenCount != 0 || mActiveAnimCount != 0)
            {
                yield return null;
            }

            // Every set except the last is followed by a VS tween indexed by the set it follows,
            // so VSTweens needs at least TweenSets.Length - 1 entries.
            if (i < mCurrentSeq.TweenSets.Length - 1)
            {
                mVSTweenDone = false;
                mCurrentSeq.VSTweens[i].PlayWithCallback(SetVSTweenDone, true);

            }

            while (mVSTweenDone == false)
            {
                yield return null;
            }
           
        }

        yield return new WaitForSeconds(ForceInterval);

        // The hide tween's completion runs CallbackAfterEntrance, which destroys this panel, so
        // nothing after the tween may rely on the panel still existing.
        mCurrentSeq.HideTween.PlayWithCallback(CallbackAfterEntrance, true);

        if (mCurrentSeq.HideTween2 != null)
        {
            mCurrentSeq.HideTween2.Play();
        }


        mIntroCompleted = true;
        CallImmediatelyAfterIntro();
    }

    /// <summary>
    /// Returns the first entry whose color_type matches exactly, or cyan when nothing matches or
    /// the list is empty.
    /// </summary>
    public Color SetupNamePlateColor(string color_type)
    {
        for (int i = 0; i < wrestler_color_list.Length; i++)
        {
            if (color_type == wrestler_color_list[i].color_type)
            {
                return wrestler_color_list[i].color_value;
            }
        }
        return Color.cyan;
    }

    public void SetupSpecialNamePlates(string special_name, int team_index)
    {

        var type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GetXvYMatchType(false);
        // Special names apply only to one-on-one matches; any team with more than one wrestler
        // makes this a no-op.
        if(type.playerTeamSize>1 || type.opponentTeamSize>1)
        {
            return;
        }

        IntroTweenUnit target = GetTweenUnit(type);

        // An empty special_name, or a team_index other than 0 or 1, leaves the plates unchanged.
        if (team_index == 0 && special_name != string.Empty)
        {
            
            target.Team_1.Special_Name.text = special_name;
            target.Team_1.isLinked = true;
        }
        else if (team_index == 1 && special_name != string.Empty)
        {
        
            target.Team_2.Special_Name.text = special_name;
            target.Team_2.isLinked = true;
        }
    }

    public void SetupNamePlates()
    {
       
        XvYMatchType matchType = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GetXvYMatchType(false);
        // The unit picked here becomes the sequence the coroutine plays, so plates and animation
        // always refer to the same unit.
        mCurrentSeq = GetTweenUnit(matchType);

        if (mCurrentSeq == null)
        {
            return;
        }

        if (mCurrentSeq.Team_1.P1_Name != null)
        {
            // team 1 p1
            mCurrentSeq.Team_1.P1_Name.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Name;
        }

        if (mCurrentSeq.Team_1.P1_Title != null)
        {
            // team 1 p1 title
            mCurrentSeq.Team_1.P1_Title.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Title;
            // Title text and the glow colors below take their color from the wrestler's first
            // innate card, so that card must exist.
            mCurrentSeq.Team_1.P1_Title.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        if (matchType.playerTeamSize > 1)
        {
            if (mCurrentSeq.Team_1.P2_Name != null)
            {
                // team 1 p2
                mCurrentSeq.Team_1.P2_Name.text = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.Name;
            }

            if (mCurrentSeq.Team_1.P2_Title != null)
            {
                // team 1 p2 title
                mCurrentSeq.Team_1.P2_Title.text = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.Title;
                mCurrentSeq.Team_1.P2_Title.color = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();

            }
        }

        if (mCurrentSeq.Team_1.P1_GlowA != null)
        {
            mCurrentSeq.Team_1.P1_GlowA.color =Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        if (mCurrentSeq.Team_1.P1_GlowB != null)
        {
            // team 1 p1 
            mCurrentSeq.Team_1.P1_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }


        // A one-member team has no second wrestler, so the P2 glows reuse player 0's color: team
        // size 1 gives offset 0, team size 2 gives offset 1.
        int offset = matchType.playerTeamSize <= 1 ? 0 : 1;
        if (mCurrentSeq.Team_1.P2_GlowA != null)
        {
            // team 1 p2 > 1 min
            mCurrentSeq.Team_1.P2_GlowA.color = Singleton<WPGame>.Instance.UserPlayers[offset].Wrestler.Form.InnateCards[0].GetGemColorForText(); ;

        }

        if (mCurrentSeq.Team_1.P2_GlowB != null)
        {
            // team 1 p2 > 1 min
            mCurrentSeq.Team_1.P2_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[offset].Wrestler.Form.InnateCards[0].GetGemColorForText(); ;
        }

        if (mCurrentSeq.Team_2.P1_Name != null)
        {
            //team 2 p1 
            mCurrentSeq.Team_2.P1_Name.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Name;
        }

        if (mCurrentSeq.Team_2.P1_Title != null)
        {
            //team 2 p1 title
            mCurrentSeq.Team_2.P1_Title.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Title;
            mCurrentSeq.Team_2.P1_Title.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

        }

        if (matchType.opponentTeamSize > 1)
        {
            if (mCurrentSeq.Team_2.P2_Name != null)
            {
                //team 2 p2                
                mCurrentSeq.Team_2.P2_Name.text = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.Name;
            }

            if (mCurrentSeq.Team_2.P2_Title != null)
            {
                //team 2 p2 title
                mCurrentSeq.Team_2.P2_Title.text = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.Title;
                mCurrentSeq.Team_2.P2_Title.color = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();

            }
        }

        if (mCurrentSeq.Team_2.P1_GlowA != null)
        {
            //team 2 p1
            mCurrentSeq.Team_2.P1_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        if (mCurrentSeq.Team_2.P1_GlowB != null)
        {
            //team 2 p1
            mCurrentSeq.Team_2.P1_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        // Same rule for the opponent side: a one-member team colors the P2 glows from opponent 0.
        offset = matchType.opponentTeamSize <= 1 ? 0 : 1;
        if (mCurrentSeq.Team_2.P2_GlowA != null)
        {
            //team 2 p2 only for > 1 min
            mCurrentSeq.Team_2.P2_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[offset].Wrestler.Form.InnateCards[0].GetGemColorForText();

        }
        if (mCurrentSeq.Team_2.P2_GlowB != null)
        {
            //team 2 p2 only for > 1 min
            mCurrentSeq.Team_2.P2_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[offset].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        // special cases (linked and unlinked state)
        if (matchType.playerTeamSize > 1)
        {
            // The linked objects are switched only for multi-member teams whose isLinked flag is
            // already set; otherwise the prefab's own active states stay as they are.
            if (mCurrentSeq.Team_1.isLinked)
            {
                if (mCurrentSeq.Team_1.Linked != null)
                {
                    mCurrentSeq.Team_1.Linked.SetActive(true);
                }

                if (mCurrentSeq.Team_1.Unlinked != null)
                {
                    mCurrentSeq.Team_1.Unlinked.SetActive(false);
                }
            }
        }

        if (matchType.opponentTeamSize > 1)
        {
            if (mCurrentSeq.Team_2.isLinked)
            {
                if (mCurrentSeq.Team_2.Linked != null)
                {
                    mCurrentSeq.Team_2.Linked.SetActive(true);
                }

                if (mCurrentSeq.Team_2.Unlinked != null)
                {
                    mCurrentSeq.Team_2.Unlinked.SetActive(false);
                }
            }
        }

    }

    private void SetVSTweenDone()
    {
        mVSTweenDone = true;
    }

    public void SetCurrentTweenDone()
    {
        mActiveTweenCount--;
    }

    public void SetCurrentAnimationDone()
    {
        mActiveAnimCount--;
    }

    /// <summary>
    /// 1v1 maps to SingleMatchUnit and 2v2 to TagMatchUnit; any other shape returns a freshly
    /// created IntroTweenUnit.
    /// </summary>
    public IntroTweenUnit GetTweenUnit(XvYMatchType matchType)
    {
        IntroTweenUnit resultUnit = new IntroTweenUnit();

        if (matchType.Is(1,1))
        {
            resultUnit = SingleMatchUnit;
        }
        else if (matchType.Is(2,2))
        {
            resultUnit = TagMatchUnit;
        }


        return resultUnit;

    }

    /// <summary>
    /// Runs when the final fade or hide tween completes: resets the intro wrestlers and cameras,
    /// fires the sequence-done callback once, then removes the panel.
    /// </summary>
    void CallbackAfterEntrance()
    {

        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().ResetWrestlerUnits();
        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().EnableIntroCameras(false, false);
        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().RemoveRenderTargetFromIntroCameras();
        if (mSequenceDoneCallback != null)
        {
            mSequenceDoneCallback();
            mSequenceDoneCallback = null;
        }
        OnCompleteIntro();
    }

    
    public void OnCompleteIntro()
    {

        for (var i=0;i<RenderTargets.Length;i++)
        {
            // The whole parent of each render target is removed, not only the RawImage.
            GameObject root = RenderTargets[i].transform.parent.gameObject;
            Destroy(root);
        }

        RenderTargets.Initialize();

        base.GetComponent<Canvas>().enabled = false;
        // Destroys the intro wrestler controller and then this panel's own object through
        // IntroPanelLoader, which also clears that loader's cached reference.
        Singleton<BattleWrestlerIntroLoader>.Instance.DestroyController();
        
        Singleton<IntroPanelLoader>.Instance.DestroyController();
    }

    /// <summary>
    /// Runs as soon as the intro ends, skipped or not, without waiting for the hide tween to
    /// finish.
    /// </summary>
    public void CallImmediatelyAfterIntro()
    {
        Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = true;
        Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(true);
        
        Singleton<BattleHudController>.Instance.EnableTextToFitScale(true);

    }


    void Update()
    {
        // A left click or tap during the intro skips straight to the hide tween.
        if (mIntroCompleted == false && mCurrentSeq != null && Input.GetMouseButtonDown(0))
        {
            // Stopping the coroutine here means the counters and the VS flag are left as they are;
            // they are not reused once the intro has completed.
            StopCoroutine("IntroSequence");
            mCurrentSeq.HideTween.PlayWithCallback(CallbackAfterEntrance, true);

            if (mCurrentSeq.HideTween2 != null)
            {
                mCurrentSeq.HideTween2.Play();
            }

            mIntroCompleted = true;

            CallImmediatelyAfterIntro();
           
        }
    }
}
