// Stand-in for the Unity engine's legacy animation: AnimationCurve (linear/Hermite keys), AnimationClip (curves on
// transform properties by path), Animation and AnimationState. Enabled states advance with time and fade; Sample
// writes the weighted pose of the enabled states to the transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>A copy; setting sorts the keys by time.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        /// <summary>The new key's index, or -1 when a key already sits at that time.</summary>
        public int AddKey(Keyframe key)
        {
            int i = m_Keys.Length;
            while (i > 0 && m_Keys[i - 1].time > key.time) i--;
            if (i > 0 && m_Keys[i - 1].time == key.time) return -1;
            Keyframe[] k = new Keyframe[m_Keys.Length + 1];
            Array.Copy(m_Keys, k, i);
            k[i] = key;
            Array.Copy(m_Keys, i, k, i + 1, m_Keys.Length - i);
            m_Keys = k;
            return i;
        }
        /// <summary>Outside its keys the curve holds the first or last value.</summary>
        public float Evaluate(float time)
        {
            // Outside its keys this curve always holds the end values; Unity's curves instead
            // follow their preWrapMode and postWrapMode, which this stub does not have.
            if (m_Keys.Length == 0) return 0f;
            Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            return Hermite(m_Keys[i - 1], m_Keys[i], time);
        }

        /// <summary>Cubic Hermite between two keys from the first's out- and the second's in-tangent; an infinite tangent steps.</summary>
        static float Hermite(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            // Tangent weights are not modelled here; Unity keyframes can also carry weighted
            // tangents, which change the shape of the curve between keys.
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }

    /// <summary>Curves on properties of the objects under the animated one, each found by its path.</summary>
    public class AnimationClip : Object
    {
        internal class Curve
        {
            public string path;
            public Type type;
            public string property;
            public AnimationCurve curve;
        }

        internal List<Curve> m_Curves = new List<Curve>();

        internal override void AfterClone() { m_Curves = new List<Curve>(m_Curves); }

        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>The time of the last key of its curves.</summary>
        public float length
        {
            get
            {
                float l = 0f;
                foreach (Curve c in m_Curves)
                    if (c.curve.length > 0) l = Mathf.Max(l, c.curve[c.curve.length - 1].time);
                return l;
            }
        }

        /// <summary>Sets (or with a null curve removes) the curve of one property, e.g. "localRotation.x" of typeof(Transform).</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // Curves are stored whatever the legacy flag says, while Unity accepts curves set at
            // runtime only on legacy clips.
            m_Curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) m_Curves.Add(new Curve { path = relativePath ?? "", type = type, property = propertyName, curve = curve });
        }
    }

    public sealed class AnimationState : IInstantiateCopy
    {
        internal float m_FadeTarget;
        internal float m_FadeSpeed;
        internal bool m_Fading;
        internal bool m_StopWhenFaded;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        object IInstantiateCopy.CopyForInstantiate(Func<Object, Object> remap) { return MemberwiseClone(); }

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }
        public float normalizedTime
        {
            get { float l = length; return l > 0f ? time / l : 0f; }
            set { time = value * length; }
        }

        /// <summary>The clip time that time stands for under the wrap mode.</summary>
        internal float SampleTime
        {
            get
            {
                float l = length;
                if (l <= 0f) return 0f;
                switch (wrapMode)
                {
                    case WrapMode.Loop: return Mathf.Repeat(time, l);
                    case WrapMode.PingPong: return Mathf.PingPong(time, l);
                    default: return Mathf.Clamp(time, 0f, l);
                }
            }
        }
        internal bool Ended { get { return (wrapMode == WrapMode.Once || wrapMode == WrapMode.Default) && (speed >= 0f ? time >= length : time <= 0f); } }
    }

    public class Animation : Behaviour, IEnumerable, IEngineTick
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        Dictionary<string, Transform> m_Paths = new Dictionary<string, Transform>();

        internal override void AfterClone() { m_Paths = new Dictionary<string, Transform>(); }

        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }

        public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

        /// <summary>Adds a disabled state for the clip; a state of the same name gets the new clip.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState s = this[newName];
            if (s != null) { s.clip = clip; return; }
            m_States.Add(new AnimationState(clip, newName));
        }

        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (AnimationState o in m_States)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) StopState(o);
            s.enabled = true;
            s.weight = 1f;
            s.m_Fading = false;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            if (s == null) return;
            foreach (AnimationState o in m_States)
                if (o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)) Fade(o, 0f, fadeLength, true);
            Blend(animation, 1f, fadeLength);
        }

        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState s = this[animation];
            if (s == null) return;
            if (!s.enabled)
            {
                s.enabled = true;
                s.weight = 0f;
            }
            Fade(s, targetWeight, fadeLength, false);
        }

        void Fade(AnimationState s, float target, float fadeLength, bool stopWhenFaded)
        {
            s.m_FadeTarget = target;
            s.m_StopWhenFaded = stopWhenFaded;
            s.m_FadeSpeed = fadeLength > 0f ? Mathf.Abs(target - s.weight) / fadeLength : float.PositiveInfinity;
            s.m_Fading = true;
        }

        public void Stop() { foreach (AnimationState s in m_States) StopState(s); }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) StopState(s); }
        static void StopState(AnimationState s)
        {
            s.enabled = false;
            s.time = 0f;
            s.m_Fading = false;
        }

        bool IEngineTick.EngineTick()
        {
            if (!isActiveAndEnabled) return false;
            float dt = Time.deltaTime;
            bool any = false;
            foreach (AnimationState s in m_States)
            {
                if (!s.enabled) continue;
                if (s.m_Fading)
                {
                    s.weight = Mathf.MoveTowards(s.weight, s.m_FadeTarget, s.m_FadeSpeed * dt);
                    if (s.weight == s.m_FadeTarget)
                    {
                        s.m_Fading = false;
                        if (s.m_StopWhenFaded && s.weight == 0f) { StopState(s); continue; }
                    }
                }
                s.time += dt * s.speed;
                any = true;
            }
            if (!any) return true;
            Sample();
            // A state that plays once stops at its end, leaving its last pose.
            foreach (AnimationState s in m_States)
                if (s.enabled && s.Ended) StopState(s);
            return true;
        }

        Transform Resolve(string path)
        {
            if (path.Length == 0) return transform;
            if (!m_Paths.TryGetValue(path, out Transform t) || t == null) m_Paths[path] = t = transform.Find(path);
            return t;
        }

        // Transform properties a curve may drive: localPosition, localRotation, localScale, localEulerAngles.
        static int Kind(string property, out int component)
        {
            component = -1;
            int dot = property.LastIndexOf('.');
            if (dot < 0) return -1;
            component = "xyzw".IndexOf(property[dot + 1]);
            string p = property.Substring(0, dot);
            if (p.StartsWith("m_")) p = p.Substring(2);
            switch (p.ToLowerInvariant())
            {
                case "localposition": return 0;
                case "localrotation": return 1;
                case "localscale": return 2;
                case "localeulerangles":
                case "localeuleranglesraw": return 3;
                default: return -1;
            }
        }

        static Vector4 Current(Transform t, int kind)
        {
            switch (kind)
            {
                case 0: return t.localPosition;
                case 1: Quaternion q = t.localRotation; return new Vector4(q.x, q.y, q.z, q.w);
                case 2: return t.localScale;
                default: return t.localEulerAngles;
            }
        }

        class Sum
        {
            public Vector4 value;
            public float weight;
        }

        /// <summary>Writes the pose of the enabled states at their current times, weighted by their weights.</summary>
        public void Sample()
        {
            Dictionary<(Transform, int), Sum> sums = new Dictionary<(Transform, int), Sum>();
            foreach (AnimationState s in m_States)
            {
                if (!s.enabled || s.weight <= 0f || s.clip == null) continue;
                float t = s.SampleTime;
                Dictionary<(Transform, int), Vector4> pose = new Dictionary<(Transform, int), Vector4>();
                foreach (AnimationClip.Curve c in s.clip.m_Curves)
                {
                    // Only Transform curves are applied here; Unity's legacy animation also drives
                    // properties of other components, such as a light's intensity or a material's
                    // colour.
                    if (c.type != typeof(Transform)) continue;
                    int kind = Kind(c.property, out int component);
                    if (kind < 0 || component < 0) continue;
                    Transform target = Resolve(c.path);
                    if (target == null) continue;
                    if (!pose.TryGetValue((target, kind), out Vector4 v)) v = Current(target, kind);
                    v[component] = c.curve.Evaluate(t);
                    pose[(target, kind)] = v;
                }
                foreach (KeyValuePair<(Transform, int), Vector4> p in pose)
                {
                    if (!sums.TryGetValue(p.Key, out Sum sum)) sums[p.Key] = sum = new Sum();
                    Vector4 v = p.Value;
                    // Rotations are summed on one hemisphere, so that q and -q add up.
                    if (p.Key.Item2 == 1 && sum.weight > 0f && Vector4.Dot(sum.value, v) < 0f) v = v * -1f;
                    sum.value += v * s.weight;
                    sum.weight += s.weight;
                }
            }
            foreach (KeyValuePair<(Transform, int), Sum> p in sums)
            {
                // Every enabled state that touches a property goes into one weight-normalised
                // mean, whatever its layer; in Unity, higher layers receive their blend weight
                // first and lower layers get only what remains.
                Vector4 v = p.Value.value / p.Value.weight;
                Transform t = p.Key.Item1;
                switch (p.Key.Item2)
                {
                    case 0: t.localPosition = v; break;
                    case 1: t.localRotation = new Quaternion(v.x, v.y, v.z, v.w); break;
                    case 2: t.localScale = v; break;
                    default: t.localEulerAngles = v; break;
                }
            }
        }
    }
}
