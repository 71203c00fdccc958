// Stand-in for the Unity engine's audio: AudioClip keeps its samples, AudioSource keeps its settings and plays
// silently (Play starts it, its time advances each frame, a clip that does not loop stops at its end).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies interleaved samples in from the given sample frame on.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > m_Data.Length) return false;
            Array.Copy(data, 0, m_Data, start, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > m_Data.Length) return false;
            Array.Copy(m_Data, start, data, 0, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour, IEngineTick
    {
        bool m_Playing;
        float m_Delay;
        float m_OneShotLeft;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        /// <summary>The play position in seconds.</summary>
        public float time { get; set; }
        public bool isPlaying { get { return m_Playing || m_OneShotLeft > 0f; } }

        public void Play() { PlayDelayed(0f); }
        /// <summary>The delay is in samples at 44.1 kHz.</summary>
        public void Play(ulong delay) { PlayDelayed(delay / 44100f); }
        /// <summary>Starts the clip from its beginning after delay seconds; a disabled source or one without a clip does not play.</summary>
        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled || clip == null) return;
            m_Playing = true;
            m_Delay = delay;
            time = 0f;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (!isActiveAndEnabled || clip == null) return;
            m_OneShotLeft = Mathf.Max(m_OneShotLeft, clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
        }
        public void Stop()
        {
            m_Playing = false;
            m_OneShotLeft = 0f;
            m_Delay = 0f;
            time = 0f;
        }

        /// <summary>Plays the clip on a new object at the position, destroyed when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * Mathf.Max(Time.timeScale, 0.01f));
        }

        bool IEngineTick.EngineTick()
        {
            if (!isActiveAndEnabled)
            {
                Stop();
                return false;
            }
            float dt = Time.unscaledDeltaTime;
            m_OneShotLeft = Mathf.Max(0f, m_OneShotLeft - dt);
            if (!m_Playing) return true;
            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                if (m_Delay >= 0f) return true;
                dt = -m_Delay;
                m_Delay = 0f;
            }
            if (clip == null) { m_Playing = false; return true; }
            time += dt * pitch;
            float length = clip.length;
            if (time >= length)
            {
                if (loop && length > 0f) time %= length;
                else { m_Playing = false; time = 0f; }
            }
            return true;
        }
    }
}
