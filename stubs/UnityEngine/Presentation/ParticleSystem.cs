// Stand-in for UnityEngine.ParticleSystem: keeps its settings and plays on the clock (it ends after duration plus lifetime unless looping); emits nothing.
namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14,
        Rectangle = 18
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Only a single colour is held here, while Unity's MinMaxGradient can also hold gradients
        /// and random ranges.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        /// <summary>
        /// Only the constant mode exists here, while Unity's MinMaxCurve can also hold curves and
        /// random ranges between two values.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>A view of the system's main settings; setting a property changes the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public ParticleSystemShapeType shapeType { get { return m_System.m_ShapeType; } set { m_System.m_ShapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return m_System.m_SkinnedMeshRenderer; } set { m_System.m_SkinnedMeshRenderer = value; } }
        }

        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        /// <summary>
        /// This stays at 5 seconds because no module exposes it, unlike Unity's main.startLifetime.
        /// For example, a system with a duration of 5 stops counting as alive 10 seconds after Play
        /// unless it loops.
        /// </summary>
        private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        private float m_Duration = 5f;
        private bool m_Loop;
        private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        private SkinnedMeshRenderer m_SkinnedMeshRenderer;

        private bool m_Playing;
        private bool m_Paused;
        private bool m_Emitting;
        private float m_Time;
        private float m_AliveUntil;

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public float time { get { return m_Time; } set { m_Time = value; } }

        private ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }

        private void PlaySelf()
        {
            if (!m_Paused)
                m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Emitting = true;
            m_AliveUntil = m_Duration + m_StartLifetime.constant;
            Internal.PresentationClock.Register(this);
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                ps.PlaySelf();
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        /// <summary>Stopping emission lets live particles run out their lifetime; clearing ends them at once.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || !ps.m_Playing)
                {
                    ps.m_Playing = false;
                    ps.m_Time = 0f;
                }
                else
                {
                    ps.m_AliveUntil = Mathf.Min(ps.m_AliveUntil, ps.m_Time + ps.m_StartLifetime.constant);
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                ps.m_Paused = ps.m_Playing;
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        /// <summary>Alive while playing and its particles (or a child's) have not run out.</summary>
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.m_Playing && (ps.m_Loop && ps.m_Emitting || ps.m_Time < ps.m_AliveUntil))
                    return true;
            }
            return false;
        }

        /// <summary>Advances the systems by t seconds and leaves them paused, as Unity does.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (restart || !ps.m_Playing)
                    ps.PlaySelf();
                ps.m_Paused = false;
                ps.Step(t);
                ps.m_Paused = ps.m_Playing;
            }
        }

        /// <summary>Moves the system's clock; a non-looping system stops once its last particle is gone.</summary>
        internal void Step(float deltaTime)
        {
            if (!m_Playing || m_Paused)
                return;
            m_Time += deltaTime;
            if (m_Loop && m_Emitting)
            {
                if (m_Duration > 0f && m_Time >= m_Duration)
                    m_Time %= m_Duration;
                m_AliveUntil = m_Time + m_StartLifetime.constant + m_Duration;
                return;
            }
            if (m_Emitting && m_Time >= m_Duration)
                m_Emitting = false;
            if (m_Time >= m_AliveUntil)
            {
                m_Playing = false;
                m_Emitting = false;
            }
        }
    }
}
