// Stand-in for UnityEngine.Animator: keeps parameters and layer weights, enters the states a controller describes, fires their clips' events and StateMachineBehaviour callbacks on time; poses nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name = string.Empty;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;

        public bool IsName(string name)
        {
            // The full path here always begins with "Base Layer." whatever layer the state is on;
            // in Unity it begins with the name of the state's own layer, so names of states on
            // other layers match differently.
            return m_Name != null && (name == m_Name || Animator.StringToHash(name) == fullPathHash || name.EndsWith("." + m_Name, StringComparison.Ordinal));
        }

        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public int shortNameHash { get { return m_Name == null ? 0 : Animator.StringToHash(m_Name); } }
        private int fullPathHash { get { return m_Name == null ? 0 : Animator.StringToHash("Base Layer." + m_Name); } }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    /// <summary>
    /// One state of a controller, as the stand-in describes it (Unity keeps these in the controller
    /// asset): its clip, its behaviours, the trigger that enters it and the state that follows when
    /// its clip ends.
    /// </summary>
    public class AnimatorControllerState
    {
        public string name = string.Empty;
        public int layer;
        public AnimationClip motion;
        public float speed = 1f;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        /// <summary>Trigger parameters that move any state of the layer to this one.</summary>
        public List<string> triggers = new List<string>();
        /// <summary>State entered when the clip ends (null: stay, looping clips repeat).</summary>
        public string nextState;
        public bool isDefault;
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>The controller's states (the stand-in's own description of the asset).</summary>
        public List<AnimatorControllerState> states = new List<AnimatorControllerState>();

        internal virtual List<AnimatorControllerState> GetStates()
        {
            return states;
        }

        internal virtual AnimationClip ResolveClip(AnimationClip clip)
        {
            return clip;
        }
    }

    /// <summary>Replaces clips of a controller by others; states play the overriding clip.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController;

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        internal override List<AnimatorControllerState> GetStates()
        {
            return runtimeAnimatorController != null ? runtimeAnimatorController.GetStates() : states;
        }

        internal override AnimationClip ResolveClip(AnimationClip clip)
        {
            if (runtimeAnimatorController != null)
                clip = runtimeAnimatorController.ResolveClip(clip);
            AnimationClip over;
            return clip != null && m_Overrides.TryGetValue(clip, out over) && over != null ? over : clip;
        }

        private List<AnimationClip> OriginalClips()
        {
            List<AnimationClip> clips = new List<AnimationClip>();
            foreach (AnimatorControllerState s in GetStates())
            {
                if (s.motion != null && !clips.Contains(s.motion))
                    clips.Add(s.motion);
            }
            return clips;
        }

        public int overridesCount { get { return OriginalClips().Count; } }

        /// <summary>The clip that overrides the controller's clip of that name (null when none does).</summary>
        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip original = OriginalClips().Find(c => c.name == name);
                AnimationClip over;
                return original != null && m_Overrides.TryGetValue(original, out over) ? over : null;
            }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip original in OriginalClips())
            {
                AnimationClip over;
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(original, m_Overrides.TryGetValue(original, out over) ? over : null));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides)
            {
                if (pair.Key != null)
                    m_Overrides[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>Callbacks of a state; the game overrides these.</summary>
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        private sealed class LayerState
        {
            public AnimatorControllerState state;
            public float time;
            public int nextEvent;
            public float weight;
            /// <summary>State that Play asked for, entered at the animator's next update (as Unity does).</summary>
            public AnimatorControllerState pending;
            public float pendingTime;
        }

        /// <summary>Playback state of one animator; a copy made by Instantiate starts with its own.</summary>
        private sealed class Playback
        {
            public Animator owner;
            public readonly Dictionary<string, AnimatorControllerParameter> parameters = new Dictionary<string, AnimatorControllerParameter>();
            public readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public readonly List<LayerState> layers = new List<LayerState>();
            public readonly List<AnimatorControllerState> implicitStates = new List<AnimatorControllerState>();
        }

        private static readonly HashSet<StateMachineBehaviour> s_Awoken = new HashSet<StateMachineBehaviour>();
        private Playback m_Playback;
        private RuntimeAnimatorController m_Controller;
        private int m_Depth;

        private Playback State
        {
            get
            {
                if (m_Playback == null || m_Playback.owner != this)
                    m_Playback = new Playback { owner = this };
                return m_Playback;
            }
        }

        private Dictionary<string, AnimatorControllerParameter> m_Params { get { return State.parameters; } }
        private Dictionary<string, object> m_Values { get { return State.values; } }
        private List<LayerState> m_Layers { get { return State.layers; } }
        private List<AnimatorControllerState> m_Implicit { get { return State.implicitStates; } }

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public bool isInitialized { get { return m_Controller != null; } }

        public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(m_Params.Values).ToArray(); } }

        /// <summary>Unity's hash of a state or parameter name (CRC-32 of its UTF-8 bytes).</summary>
        internal static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        private LayerState Layer(int index)
        {
            while (m_Layers.Count <= index)
                m_Layers.Add(new LayerState { weight = m_Layers.Count == 0 ? 1f : 0f });
            return m_Layers[index];
        }

        /// <summary>
        /// Setting a parameter the controller does not define creates it in this stub; Unity sets
        /// nothing and logs a warning that the parameter does not exist.
        /// </summary>
        private AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p;
            if (!m_Params.TryGetValue(name, out p))
            {
                p = new AnimatorControllerParameter { name = name, type = type };
                m_Params[name] = p;
            }
            return p;
        }

        /// <summary>
        /// An unknown name, or a value stored under another type, gives the type's default with no
        /// warning; Unity warns about a parameter that does not exist.
        /// </summary>
        private T Get<T>(string name)
        {
            object value;
            return m_Values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        public void SetFloat(string name, float value) { Param(name, AnimatorControllerParameterType.Float); m_Values[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }

        public void SetInteger(string name, int value) { Param(name, AnimatorControllerParameterType.Int); m_Values[name] = value; }
        public int GetInteger(string name) { return Get<int>(name); }

        public void SetBool(string name, bool value) { Param(name, AnimatorControllerParameterType.Bool); m_Values[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }

        /// <summary>Sets the trigger; a state that this trigger enters is entered at once and consumes it.</summary>
        public void SetTrigger(string name)
        {
            // Unity only records the trigger here and consumes it when a transition that uses it
            // is taken during the animator's update; this stub enters the state before SetTrigger
            // returns, with no transition.
            Param(name, AnimatorControllerParameterType.Trigger);
            m_Values[name] = true;
            if (!isActiveAndEnabled || m_Controller == null)
                return;
            foreach (AnimatorControllerState s in m_Controller.GetStates())
            {
                if (s.triggers.Contains(name))
                {
                    m_Values[name] = false;
                    Enter(s.layer, s, 0f);
                    return;
                }
            }
        }

        public void SetLayerWeight(int layerIndex, float weight) { Layer(layerIndex).weight = weight; }
        public float GetLayerWeight(int layerIndex) { return Layer(layerIndex).weight; }

        private AnimatorControllerState FindState(string stateName, int layer)
        {
            if (m_Controller == null || stateName == null)
                return null;
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            foreach (AnimatorControllerState s in m_Controller.GetStates())
            {
                if (s.name == shortName && (layer < 0 || s.layer == layer))
                    return s;
            }
            return null;
        }

        private AnimatorControllerState FindState(int hash, int layer)
        {
            List<AnimatorControllerState> states = HasDescribedStates ? m_Controller.GetStates() : m_Implicit;
            foreach (AnimatorControllerState s in states)
            {
                if ((StringToHash(s.name) == hash || StringToHash("Base Layer." + s.name) == hash) && (layer < 0 || s.layer == layer))
                    return s;
            }
            return null;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimatorControllerState s = FindState(stateName, layer);
            // Where states are described, a name the controller lacks plays nothing and gives no
            // message; Unity logs a warning that the state could not be found. Where none are
            // described, this stub makes up a state, which Unity does not do.
            if (s == null && !HasDescribedStates)
                s = ImplicitState(stateName, layer < 0 ? 0 : layer);
            if (s != null)
                PlayState(s, normalizedTime);
        }

        /// <summary>False without a controller or with one loaded as a blank placeholder: the states are unknown.</summary>
        private bool HasDescribedStates
        {
            get { return m_Controller != null && m_Controller.GetStates().Count > 0; }
        }

        /// <summary>
        /// Where the states are unknown (no controller, as on a blank placeholder, or a controller
        /// without described states) any named state plays as one whose clip has no length and no
        /// events, so it becomes current and ends at once.
        /// </summary>
        private AnimatorControllerState ImplicitState(string stateName, int layer)
        {
            if (string.IsNullOrEmpty(stateName))
                return null;
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            AnimatorControllerState s = m_Implicit.Find(x => x.name == shortName && x.layer == layer);
            if (s == null)
            {
                AnimationClip clip = new AnimationClip();
                clip.name = shortName;
                s = new AnimatorControllerState { name = shortName, layer = layer, motion = clip };
                m_Implicit.Add(s);
            }
            return s;
        }

        /// <summary>A hash of 0 replays the layer's current state at the given time.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            AnimatorControllerState s = stateNameHash == 0 ? CurrentLayer(Mathf.Max(0, layer)).state : FindState(stateNameHash, layer);
            if (s != null)
                PlayState(s, normalizedTime);
        }

        /// <summary>Play takes effect at the animator's next update; until then the current state stays.</summary>
        private void PlayState(AnimatorControllerState s, float normalizedTime)
        {
            if (!isActiveAndEnabled)
                return;
            LayerState layer = Layer(s.layer);
            layer.pending = s;
            layer.pendingTime = normalizedTime;
            Internal.PresentationClock.Register(this);
        }

        private void EnterPending(int layerIndex)
        {
            LayerState layer = Layer(layerIndex);
            AnimatorControllerState s = layer.pending;
            float normalizedTime = layer.pendingTime;
            layer.pending = null;
            if (s == null)
                return;
            float length = ClipLength(s);
            if (layer.state == s && float.IsNegativeInfinity(normalizedTime))
                return;
            if (layer.state == s)
            {
                layer.time = normalizedTime * length;
                SkipEventsBefore(layer);
                return;
            }
            Enter(s.layer, s, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * length);
        }

        private float ClipLength(AnimatorControllerState s)
        {
            AnimationClip clip = Clip(s);
            return clip != null ? clip.length : 0f;
        }

        private AnimationClip Clip(AnimatorControllerState s)
        {
            if (s == null)
                return null;
            return m_Controller == null ? s.motion : m_Controller.ResolveClip(s.motion);
        }

        /// <summary>A layer whose states are unknown starts in an implicit default state, as a real controller starts in its default one.</summary>
        private LayerState CurrentLayer(int layerIndex)
        {
            LayerState layer = Layer(layerIndex);
            if (layer.state == null && layerIndex == 0 && !HasDescribedStates)
                Enter(0, ImplicitState("Default", 0), 0f);
            return layer;
        }

        private AnimatorStateInfo Info(LayerState layer)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (layer == null || layer.state == null)
                return info;
            AnimationClip clip = Clip(layer.state);
            float length = clip != null ? clip.length : 0f;
            info.m_Name = layer.state.name;
            info.m_Length = length;
            // Advance winds a looping clip's time back by its length, so this stays below 1 while
            // the state loops; in Unity the integer part counts the loops completed.
            info.m_NormalizedTime = length > 0f ? layer.time / length : 1f;
            return info;
        }

        private void SkipEventsBefore(LayerState layer)
        {
            AnimationClip clip = Clip(layer.state);
            AnimationEvent[] events = clip != null ? clip.events : new AnimationEvent[0];
            layer.nextEvent = 0;
            while (layer.nextEvent < events.Length && events[layer.nextEvent].time < layer.time)
                layer.nextEvent++;
        }

        private void Enter(int layerIndex, AnimatorControllerState s, float time)
        {
            LayerState layer = Layer(layerIndex);
            AnimatorControllerState previous = layer.state;
            if (previous != null)
            {
                AnimatorStateInfo oldInfo = Info(layer);
                foreach (StateMachineBehaviour b in previous.behaviours)
                {
                    if (b != null)
                        b.OnStateExit(this, oldInfo, layerIndex);
                }
            }
            layer.state = s;
            layer.time = time;
            SkipEventsBefore(layer);
            Internal.PresentationClock.Register(this);
            AnimatorStateInfo info = Info(layer);
            foreach (StateMachineBehaviour b in s.behaviours)
            {
                if (b == null)
                    continue;
                if (s_Awoken.Add(b))
                    Internal.Messages.Call(b, "Awake");
                b.OnStateEnter(this, info, layerIndex);
            }
            // A clip of no length ends in the same frame: fire its events and move on at once.
            if (ClipLength(s) <= 0f && layer.state == s)
                Advance(layerIndex, 0f);
        }

        /// <summary>Moves the layer's clock, fires the events passed and follows the state's exit at the clip's end.</summary>
        private void Advance(int layerIndex, float deltaTime)
        {
            if (++m_Depth > 64)
            {
                m_Depth--;
                return;
            }
            try
            {
                LayerState layer = Layer(layerIndex);
                AnimatorControllerState s = layer.state;
                if (s == null)
                    return;
                AnimationClip clip = Clip(s);
                float length = clip != null ? clip.length : 0f;
                layer.time += deltaTime * speed * s.speed;
                AnimationEvent[] events = clip != null ? clip.events : new AnimationEvent[0];
                while (layer.state == s && layer.nextEvent < events.Length && events[layer.nextEvent].time <= layer.time)
                {
                    AnimationEvent evt = events[layer.nextEvent++];
                    AnimatorClipInfo clipInfo = new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f };
                    AnimationClip.Fire(gameObject, evt.CopyFor(clipInfo));
                }
                if (layer.state != s)
                    return;
                AnimatorStateInfo info = Info(layer);
                foreach (StateMachineBehaviour b in s.behaviours)
                {
                    if (b != null)
                        b.OnStateUpdate(this, info, layerIndex);
                }
                if (layer.state != s || layer.time < length)
                    return;
                // The next state starts at time 0 as soon as the clip ends, with no cross-fade;
                // Unity's transitions have an exit time and a duration over which the two states
                // blend.
                AnimatorControllerState next = string.IsNullOrEmpty(s.nextState) ? null : FindState(s.nextState, layerIndex);
                if (next != null)
                {
                    Enter(layerIndex, next, 0f);
                }
                else if (clip != null && clip.isLooping && length > 0f)
                {
                    layer.time -= length;
                    layer.nextEvent = 0;
                }
            }
            finally
            {
                m_Depth--;
            }
        }

        /// <summary>Steps every layer by the given time (the presentation clock calls this each frame).</summary>
        internal void Update(float deltaTime)
        {
            if (!isActiveAndEnabled)
            {
                // A disabled animator drops what Play asked for; enabled again it does not resume it.
                foreach (LayerState layer in m_Layers)
                    layer.pending = null;
                return;
            }
            for (int i = 0; i < m_Layers.Count; i++)
            {
                EnterPending(i);
                Advance(i, deltaTime);
            }
        }

        /// <summary>Back to the default states with parameters at their defaults.</summary>
        private void Rebind()
        {
            // Only the values are cleared, so the getters then return 0 or false, not each
            // parameter's defaultFloat; Unity puts parameters back to their controller defaults on
            // rebind.
            m_Values.Clear();
            foreach (LayerState layer in m_Layers)
            {
                layer.state = null;
                layer.pending = null;
            }
            if (m_Controller == null)
                return;
            foreach (AnimatorControllerState s in m_Controller.GetStates())
            {
                if (s.isDefault && Layer(s.layer).state == null)
                    Enter(s.layer, s, 0f);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Info(CurrentLayer(layerIndex));
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = Clip(CurrentLayer(layerIndex).state);
            return clip == null ? new AnimatorClipInfo[0] : new AnimatorClipInfo[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
        }
    }
}
