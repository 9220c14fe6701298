// Stand-in for Unity audio: sources play on the clock (isPlaying ends after the clip's length), mixers keep their parameters; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length;
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_OneShotEnd;
        private float m_Time;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Playing from Play until the clip's length has passed (forever when looping), or while a one-shot lasts.</summary>
        public bool isPlaying
        {
            get { return (m_Playing && !m_Paused) || Time.time < m_OneShotEnd; }
        }

        public void Play()
        {
            m_Playing = clip != null;
            m_Paused = false;
            m_Time = 0f;
            Internal.PresentationClock.Register(this);
            if (m_Playing && !loop && clip.length <= 0f)
                m_Playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                m_OneShotEnd = Mathf.Max(m_OneShotEnd, Time.time + clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = 0f;
            m_Time = 0f;
        }

        public void Pause()
        {
            m_Paused = m_Playing;
        }

        /// <summary>Moves the play head; a clip that is not looping stops at its end.</summary>
        internal void Step(float deltaTime)
        {
            if (!m_Playing || m_Paused || clip == null)
                return;
            m_Time += deltaTime * Mathf.Abs(pitch);
            if (m_Time < clip.length)
                return;
            if (loop && clip.length > 0f)
            {
                m_Time %= clip.length;
            }
            else
            {
                m_Playing = false;
                m_Time = 0f;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    /// <summary>Keeps exposed parameter values and groups by name.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            m_Params[name] = value;
            return true;
        }

        /// <summary>Groups whose name contains the path (the Master group when there is none yet).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (m_Groups.Count == 0)
                m_Groups.Add(new AudioMixerGroup { name = "Master" });
            if (string.IsNullOrEmpty(subPath))
                return m_Groups.ToArray();
            return m_Groups.FindAll(g => g.name.Contains(subPath)).ToArray();
        }
    }
}
