// Stand-in for Unity's animation data: clips with their events, curves and legacy animation states; nothing is sampled onto transforms.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class Motion : Object
    {
    }

    /// <summary>A clip: its length and the events that fire at given times while it plays.</summary>
    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length;
        public WrapMode wrapMode = WrapMode.Default;

        internal bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }

        /// <summary>A copy of the events, sorted by time, as Unity returns them.</summary>
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events.Clear();
                if (value != null)
                    m_Events.AddRange(value);
                m_Events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Calls the event's function on every component of the target that has it, with the argument
        /// that its single parameter asks for (none, the AnimationEvent, float, int, string or Object).
        /// </summary>
        internal static void Fire(GameObject target, AnimationEvent evt)
        {
            if (target == null || string.IsNullOrEmpty(evt.functionName))
                return;
            // A function that no component of the target has is skipped here without any message;
            // Unity logs an error that the event has no receiver.
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb == null)
                    continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo method = FindReceiver(t, evt.functionName);
                    if (method == null)
                        continue;
                    ParameterInfo[] ps = method.GetParameters();
                    object[] args;
                    // A parameter of any other type, Object included, receives null in this stub;
                    // Unity passes the event's objectReferenceParameter, a field this stub's
                    // AnimationEvent does not have.
                    if (ps.Length == 0)
                        args = new object[0];
                    else if (ps[0].ParameterType == typeof(AnimationEvent))
                        args = new object[] { evt };
                    else if (ps[0].ParameterType == typeof(float))
                        args = new object[] { evt.floatParameter };
                    else if (ps[0].ParameterType == typeof(int))
                        args = new object[] { evt.intParameter };
                    else if (ps[0].ParameterType == typeof(string))
                        args = new object[] { evt.stringParameter };
                    else if (ps[0].ParameterType.IsEnum)
                        args = new object[] { Enum.ToObject(ps[0].ParameterType, evt.intParameter) };
                    else
                        args = new object[] { null };
                    try
                    {
                        method.Invoke(mb, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                    break;
                }
            }
        }

        private static MethodInfo FindReceiver(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo best = null;
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || m.GetParameters().Length > 1)
                    continue;
                // Unity prefers the overload taking an AnimationEvent.
                if (best == null || (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(AnimationEvent)))
                    best = m;
            }
            return best;
        }
    }

    /// <summary>An event of a clip; the receiver finds the clip and state it came from.</summary>
    public sealed class AnimationEvent
    {
        public string functionName = string.Empty;
        public string stringParameter = string.Empty;
        public float floatParameter;
        public int intParameter;
        public float time;
        public AnimatorClipInfo animatorClipInfo;
        public AnimationState animationState;

        internal AnimationEvent CopyFor(AnimatorClipInfo clipInfo)
        {
            AnimationEvent copy = (AnimationEvent)MemberwiseClone();
            copy.animatorClipInfo = clipInfo;
            return copy;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

    }

    /// <summary>A Hermite curve through keyframes, clamped outside its first and last key.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();


        public int length { get { return m_Keys.Count; } }

        /// <summary>Adds a key with smooth tangents (as Unity does); returns its index, or -1 if a key already sits at that time.</summary>
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index >= 0)
            {
                SmoothTangents(index);
                if (index > 0) SmoothTangents(index - 1);
                if (index < m_Keys.Count - 1) SmoothTangents(index + 1);
            }
            return index;
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == key.time)
                    return -1;
            }
            m_Keys.Add(key);
            m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            return m_Keys.IndexOf(key);
        }

        private void SmoothTangents(int i)
        {
            Keyframe k = m_Keys[i];
            float slope = 0f;
            if (i > 0 && i < m_Keys.Count - 1)
            {
                Keyframe a = m_Keys[i - 1];
                Keyframe b = m_Keys[i + 1];
                slope = (b.value - a.value) / (b.time - a.time);
            }
            else if (m_Keys.Count > 1)
            {
                Keyframe a = i == 0 ? m_Keys[0] : m_Keys[i - 1];
                Keyframe b = i == 0 ? m_Keys[1] : m_Keys[i];
                slope = (b.value - a.value) / (b.time - a.time);
            }
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[i] = k;
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
                return 0f;
            if (count == 1 || time <= m_Keys[0].time)
                return m_Keys[0].value;
            if (time >= m_Keys[count - 1].time)
                return m_Keys[count - 1].value;
            int i = 0;
            while (i < count - 2 && time > m_Keys[i + 1].time)
                i++;
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
