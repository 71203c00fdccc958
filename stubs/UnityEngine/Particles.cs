// Stand-in for the Unity engine's ParticleSystem: it keeps its main and emission module values and plays over
// time (a system that does not loop stops after its duration and particle lifetime, then does its stop action).
// No particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    public class ParticleSystem : Component, IEngineTick
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>A view of the system's main settings; setting a value sets it on the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public ParticleSystemStopAction stopAction { get { return m_System.m_StopAction; } set { m_System.m_StopAction = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return m_System.m_RateOverDistance; } set { m_System.m_RateOverDistance = value; } }
        }

        float m_Duration = 5f;
        bool m_Loop = true;
        ParticleSystemStopAction m_StopAction;
        MinMaxCurve m_StartLifetime = 5f;
        MinMaxGradient m_StartColor = Color.white;
        MinMaxCurve m_RateOverTime = 10f;
        MinMaxCurve m_RateOverDistance;
        bool m_Playing;
        float m_Time;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return m_Playing; } }
        public bool isStopped { get { return !m_Playing; } }

        public void Play()
        {
            if (!m_Playing) m_Time = 0f;
            m_Playing = true;
            EngineLoop.StartTicking(this);
        }
        /// <summary>
        /// Playback ends at once here and isStopped turns true immediately. Unity's Stop by default
        /// only stops emitting, and the system counts as stopped only once its live particles have
        /// died.
        /// </summary>
        public void Stop() { m_Playing = false; }

        bool IEngineTick.EngineTick()
        {
            if (!m_Playing) return false;
            if (!m_GameObject.activeInHierarchy) return true;
            m_Time += Time.deltaTime;
            if (m_Loop || m_Time < m_Duration + m_StartLifetime.constant) return true;
            m_Playing = false;
            // The Callback stop action does nothing here; in Unity it sends
            // OnParticleSystemStopped to the object's scripts.
            if (m_StopAction == ParticleSystemStopAction.Destroy) Destroy(m_GameObject);
            else if (m_StopAction == ParticleSystemStopAction.Disable) m_GameObject.SetActive(false);
            return false;
        }
    }
}
