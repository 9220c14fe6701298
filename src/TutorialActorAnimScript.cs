/*
 * Plays a tutorial actor's clips as a chain: TriggerAnim jumps to a clip chosen by an enum value,
 * and when a clip ends the next entry in anim_name_list plays. With ignore_time_scale the script
 * drives the AnimationState itself from real time; otherwise it uses Animation.Play and polls
 * IsPlaying.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class TutorialActorAnimScript : MonoBehaviour {

    public Animation source_anim;
    public List<string> anim_name_list;
    public string current_anim;
    public string default_anim;

    public bool pause_update = false;

    private int current_index = 0;
    private float _timeAtLastFrame = 0;
    private float _timeAtCurrentFrame = 0;
    private float deltaTime = 0;
    AnimationState _currState;
    public bool isPlaying;

    float _accumTime = 0f;

    public bool ignore_time_scale;
    private bool last_frame = false;


    // Use this for initialization
    void Start () {
       
    }

    public void TriggerAnim(string triggerName)
    {
        // Only names matching an actor_anim_trigger member are accepted, and the member's integer
        // value indexes anim_name_list, so a member with value 2 plays anim_name_list[2]; other
        // names are ignored.
        if (System.Enum.IsDefined(typeof(actor_anim_trigger), triggerName))
        {
            actor_anim_trigger res = (actor_anim_trigger)System.Enum.Parse(typeof(actor_anim_trigger), triggerName);
            current_anim = anim_name_list[((int)res)];
            current_index = (int)res;

            if (ignore_time_scale)
            {
                PlayAnimation(current_anim);
            }
            else
            {

                source_anim.Play(current_anim);
            }
        }
    }



    private void AnimationUpdate()
    {
        _accumTime += deltaTime;
        // Within 0.1 s of the end the clip snaps to its last frame once and returns; with length
        // 1.0 and 0.95 accumulated the pose is set to the end, and the next frame pushes the time
        // past the length so completion or looping runs.
        if ((_currState.length - _accumTime) < 0.1f && last_frame == false)
        {
            _accumTime = _currState.length;
            _currState.normalizedTime = 1f;
            last_frame = true;

            return;
        }

        _currState.normalizedTime = _accumTime / _currState.length;
        if (_accumTime >= _currState.length)
        {
            if (_currState.wrapMode != WrapMode.Loop)
            {
                _currState.enabled = false;
                isPlaying = false;
                OnAnimationCompleted();
            }
            else
            {
                // last_frame is not reset here, so the snap to the last frame happens only in a
                // looping clip's first cycle.
                _accumTime = 0;
            }
        }
    }


    public void PlayAnimation(string anim_name)
    {
        _accumTime = 0f;
        // Only enables and rewinds the state; AnimationUpdate then sets its normalizedTime each
        // frame.
        _currState = source_anim[anim_name];
        _currState.normalizedTime = 0f;
        _currState.enabled = true;
        _currState.weight = 1f;
        isPlaying = true;
        last_frame = false;
    }

    internal void OnAnimationCompleted()
    {

        string nextAnimName = anim_name_list[current_index + 1];
        current_anim = nextAnimName;
        PlayAnimation(nextAnimName);
    }

    // Update is called once per frame
    void Update () {
        // The real-time delta is refreshed before the early returns, so resuming after a pause
        // does not add the paused time.
        _timeAtCurrentFrame = Time.realtimeSinceStartup;
        deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
        _timeAtLastFrame = _timeAtCurrentFrame;

        if (source_anim == null) return;
        if (pause_update) return;
        if (ignore_time_scale)
        {
            if (isPlaying)
            {
                AnimationUpdate();
            }
        }
        else
        {
            if (!source_anim.IsPlaying(current_anim))
            {
                string nextAnimName = anim_name_list[current_index + 1];
                current_anim = nextAnimName;
                source_anim.Play(nextAnimName);
            }
        }
    }
}
