// Stand-in for Unity's legacy Animation component: plays named clips on the clock, fires their events and ends non-looping clips; poses nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal int m_NextEvent;

        public AnimationClip clip;
        public string name = string.Empty;
        public bool enabled;
        public float weight;
        public float speed = 1f;
        public float time;
        public WrapMode wrapMode = WrapMode.Default;

        public float length { get { return clip != null ? clip.length : 0f; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public sealed class Animation : Behaviour
    {
        /// <summary>The states of one component; a copy made by Instantiate starts with its own.</summary>
        private sealed class StateList
        {
            public Animation owner;
            public readonly List<AnimationState> states = new List<AnimationState>();
        }

        private StateList m_StateList;

        private List<AnimationState> m_States
        {
            get
            {
                if (m_StateList == null || m_StateList.owner != this)
                    m_StateList = new StateList { owner = this };
                return m_StateList.states;
            }
        }

        public AnimationClip clip;
        public WrapMode wrapMode = WrapMode.Default;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s = m_States.Find(x => x.name == name);
                if (s == null && clip != null && clip.name == name)
                    s = AddState(clip, name);
                return s;
            }
        }

        public bool isPlaying
        {
            get { return m_States.Exists(s => s.enabled); }
        }

        private AnimationState AddState(AnimationClip c, string name)
        {
            AnimationState s = new AnimationState { clip = c, name = name, wrapMode = c.wrapMode };
            m_States.Add(s);
            return s;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = m_States.Find(x => x.name == name);
            return s != null && s.enabled;
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
                return false;
            foreach (AnimationState other in m_States)
            {
                if (other != s)
                    other.enabled = false;
            }
            s.enabled = true;
            s.weight = 1f;
            s.time = 0f;
            s.m_NextEvent = 0;
            Internal.PresentationClock.Register(this);
            if (s.length <= 0f)
                Step(s, 0f);
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        /// <summary>Advances every playing state, fires the events passed, and stops non-looping clips at their end.</summary>
        internal void Step(float deltaTime)
        {
            if (!isActiveAndEnabled)
                return;
            foreach (AnimationState s in m_States.ToArray())
            {
                if (s.enabled)
                    Step(s, deltaTime);
            }
        }

        private void Step(AnimationState s, float deltaTime)
        {
            s.time += deltaTime * s.speed;
            AnimationEvent[] events = s.clip != null ? s.clip.events : new AnimationEvent[0];
            while (s.enabled && s.m_NextEvent < events.Length && events[s.m_NextEvent].time <= s.time)
            {
                AnimationEvent evt = events[s.m_NextEvent++].CopyFor(new AnimatorClipInfo());
                evt.animationState = s;
                AnimationClip.Fire(gameObject, evt);
            }
            if (s.time < s.length || !s.enabled)
                return;
            WrapMode mode = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
            // PingPong wraps the same way as Loop, jumping back to zero and refiring events from
            // the first, whereas Unity plays a PingPong clip backwards on every second pass.
            if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && s.length > 0f)
            {
                s.time -= s.length;
                s.m_NextEvent = 0;
            }
            else if (mode != WrapMode.ClampForever)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }
    }
}
