// Stand-in engine internals: steps animators, legacy animations, audio sources and particle systems each frame, so clips, events and sounds end on time.
using System.Collections.Generic;

namespace UnityEngine.Internal
{
    /// <summary>
    /// Unity advances these components natively; here a hidden script on a hidden object does it in its
    /// Update. It is made when the first component starts playing and made again if a reset removed it.
    /// </summary>
    internal sealed class PresentationClock : MonoBehaviour
    {
        private static readonly List<Component> s_Playing = new List<Component>();
        private static PresentationClock s_Clock;

        internal static void Register(Component c)
        {
            if (!s_Playing.Contains(c))
                s_Playing.Add(c);
            if (s_Clock == null)
            {
                GameObject go = new GameObject("~PresentationClock");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_Clock = go.AddComponent<PresentationClock>();
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (Component c in s_Playing.ToArray())
            {
                if (c == null)
                {
                    s_Playing.Remove(c);
                    continue;
                }
                Animator animator = c as Animator;
                if (animator != null)
                {
                    animator.Update(dt);
                    continue;
                }
                Animation animation = c as Animation;
                if (animation != null)
                {
                    animation.Step(dt);
                    continue;
                }
                AudioSource source = c as AudioSource;
                if (source != null)
                {
                    source.Step(dt);
                    continue;
                }
                ParticleSystem ps = c as ParticleSystem;
                if (ps != null)
                    ps.Step(dt);
            }
        }
    }
}
