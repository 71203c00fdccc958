using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Mech3DotNet.Types.Motion;

/// <summary>
/// Main's members for the mechs at run time: the unit lists, the player's mech, the physics layers,
/// the control axes and settings, and the math and hierarchy helpers the mech code shares.
/// </summary>
public partial class Main
{
    public List<Mech> mechs = new List<Mech>();
    public List<UnitEntity> units = new List<UnitEntity>();
    public Mech playerMech;
    /// <summary>
    /// Set once a cockpit fails to load; later mechs get an empty cockpit.
    /// </summary>
    public bool skipCockpits;

    /// <summary>
    /// The volume of the game's sounds: the sound volume setting under the master volume.
    /// </summary>
    public float soundVolume { get { return quickSettings.masterVolume * quickSettings.soundVolume; } }

    Object[] _prefabs;
    /// <summary>
    /// The shared scene assets by index; 2 is the lens flare of other mechs' headlights.
    /// </summary>
    public Object[] prefabs
    {
        get
        {
            if (_prefabs == null)
                _prefabs = new Object[] { null, null, new Flare { name = "Headlight flare" } };
            return _prefabs;
        }
    }

    /// <summary>
    /// Scales every heat threshold and heat amount.
    /// </summary>
    public static float heatMultiplier = 1f;
    /// <summary>
    /// How fast the torso follows the wanted twist (share per second).
    /// </summary>
    public static float appliedTorsoTwist = 8f;

    public static float torsoTwistMouseSens { get { return reader.quickSettings.torsoTwistMouseSens; } }
    /// <summary>
    /// A negative pitch sensitivity inverts the pitch.
    /// </summary>
    public static bool invertY { get { return reader.quickSettings.axisYsens < 0; } }
    /// <summary>
    /// The outside temperature of the area: the custom area's, else 24 degrees.
    /// </summary>
    public static float temperature
    {
        get { return reader.cCustomArea != null ? reader.cCustomArea.temperature : 24f; }
    }

    #region Layers
    public static int layer_solidGround { get { return LayerMask.GetMask("Default"); } }
    public static int layer_noWeaponCollidees { get { return ~LayerMask.GetMask("Ignore Raycast", "UI"); } }
    public static int layer_damageCollider { get { return LayerMask.GetMask("Mech"); } }
    #endregion

    AnimationCurve[] _curves;
    /// <summary>
    /// The recoil kick (rises fast, settles by 1), the rattle's swing over one cycle and the
    /// rattle's fade.
    /// </summary>
    public AnimationCurve[] curves
    {
        get
        {
            if (_curves == null)
            {
                _curves = new AnimationCurve[] {
                    new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(1, 0)),
                    new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(0.75f, -1), new Keyframe(1, 0)),
                    new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0))
                };
                foreach (AnimationCurve c in _curves)
                    SetCurveLinear(c);
            }
            return _curves;
        }
    }

    #region Control axes
    /// <summary>
    /// The mech's analog controls, read once a frame from the input actions "Throttle", "Turn",
    /// "Torso twist", "Torso pitch" and "Throttle slider". Turn (x), pitch (y) and twist (z) get the
    /// options' dead zones and sensitivities (a negative sensitivity inverts); raw values skip both.
    /// </summary>
    public class InputAxes
    {
        public float upDown;
        public float leftRightP;
        public float twistP;
        public float pitchP;
        public float twistRaw;
        public float pitchRaw;
        public float throttleSliderP;
        int frame = -1;

        static float Read(string action)
        {
            InputAction a = reader.inputs != null && reader.inputs.actions != null ? reader.inputs.actions.FindAction(action) : null;
            return a != null ? a.ReadValue<float>() : 0;
        }
        static float Process(float value, float deadZone, float sensitivity)
        {
            if (Mathf.Abs(value) <= deadZone)
                return 0;
            return Mathf.Sign(value) * Remap(Mathf.Abs(value), deadZone, 1, 0, 1) * sensitivity;
        }

        internal void Update()
        {
            if (frame == Time.frameCount)
                return;
            frame = Time.frameCount;
            QuickSettings s = reader.quickSettings;
            upDown = Read("Throttle");
            leftRightP = Process(Read("Turn"), s.axisXdeadZone, s.axisXsens);
            twistRaw = Read("Torso twist");
            pitchRaw = Read("Torso pitch");
            twistP = Process(twistRaw, s.axisZdeadZone, s.axisZsens);
            pitchP = Process(pitchRaw, s.axisYdeadZone, s.axisYsens);
            throttleSliderP = Read("Throttle slider");
        }
    }
    static InputAxes _inputAxes = new InputAxes();
    public static InputAxes inputAxes
    {
        get
        {
            _inputAxes.Update();
            return _inputAxes;
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// The first transform called name in the hierarchy under root (root included), depth first.
    /// </summary>
    public static Transform FindByName(Transform root, string name)
    {
        if (root == null)
            return null;
        if (root.name == name)
            return root;
        foreach (Transform child in root)
        {
            Transform found = FindByName(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursively(child.gameObject, layer);
    }

    /// <summary>
    /// Makes the curve run in straight lines from key to key.
    /// </summary>
    public static void SetCurveLinear(AnimationCurve curve)
    {
        Keyframe[] keys = curve.keys;
        for (int i = 0; i < keys.Length; i++)
        {
            if (i > 0)
                keys[i].inTangent = Slope(keys[i - 1], keys[i]);
            if (i < keys.Length - 1)
                keys[i].outTangent = Slope(keys[i], keys[i + 1]);
        }
        curve.keys = keys;
    }
    static float Slope(Keyframe a, Keyframe b)
    {
        return b.time != a.time ? (b.value - a.value) / (b.time - a.time) : 0;
    }

    /// <summary>
    /// Maps value from the range from1..to1 onto from2..to2, without clamping.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// The angle from one vector to another about axis, positive anticlockwise seen from the axis
    /// tip (a point to the left of forward, about up, is positive).
    /// </summary>
    public static float SignedVectorAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        float angle = Vector3.Angle(from, to);
        return Vector3.Dot(axis, Vector3.Cross(to, from)) < 0 ? -angle : angle;
    }

    /// <summary>
    /// The rotation seen in a mirror whose plane has the given normal.
    /// </summary>
    public static Quaternion ReflectRotation(Quaternion q, Vector3 normal)
    {
        Vector3 v = new Vector3(q.x, q.y, q.z);
        Vector3 r = 2 * Vector3.Dot(v, normal) * normal - v;
        return new Quaternion(r.x, r.y, r.z, q.w);
    }

    /// <summary>
    /// Reverses the part of a rotation turning about axis, keeping the rest.
    /// </summary>
    public static Quaternion MirrorQuaternionAxis(Quaternion q, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        Vector3 v = new Vector3(q.x, q.y, q.z);
        Vector3 r = v - 2 * Vector3.Dot(v, n) * n;
        return new Quaternion(r.x, r.y, r.z, q.w);
    }

    /// <summary>
    /// Turns a rotation of the game's data into the mirrored world the nodes are built in.
    /// </summary>
    public static Quaternion HackRotation(Quaternion q)
    {
        return mirrorData ? ReflectRotation(q, Vector3.right) : q;
    }

    /// <summary>
    /// A legacy clip of a motion: each part drives the local position and rotation of the bone of
    /// its name under root, with the frames spread evenly over the motion's loop time.
    /// </summary>
    public static AnimationClip GenerateClip(Motion<Quaternion, Vector3> motion, Transform root)
    {
        AnimationClip clip = new AnimationClip();
        clip.legacy = true;
        foreach (MotionPart<Quaternion, Vector3> part in motion.parts)
        {
            Transform bone = FindByName(root, part.name);
            if (bone == null || part.frames.Count == 0)
                continue;
            string path = bone == root ? "" : bone.name;
            for (Transform t = bone.parent; t != null && t != root; t = t.parent)
                path = t.name + "/" + path;
            float step = part.frames.Count > 1 && motion.loopTime > 0 ? motion.loopTime / (part.frames.Count - 1) : 1f / 30f;
            AnimationCurve[] curves = new AnimationCurve[7];
            for (int c = 0; c < curves.Length; c++)
                curves[c] = new AnimationCurve();
            for (int i = 0; i < part.frames.Count; i++)
            {
                Vector3 p = part.frames[i].translation;
                Quaternion r = part.frames[i].rotation;
                float time = i * step;
                curves[0].AddKey(time, p.x);
                curves[1].AddKey(time, p.y);
                curves[2].AddKey(time, p.z);
                curves[3].AddKey(time, r.x);
                curves[4].AddKey(time, r.y);
                curves[5].AddKey(time, r.z);
                curves[6].AddKey(time, r.w);
            }
            string[] properties = { "localPosition.x", "localPosition.y", "localPosition.z", "localRotation.x", "localRotation.y", "localRotation.z", "localRotation.w" };
            for (int c = 0; c < curves.Length; c++)
            {
                SetCurveLinear(curves[c]);
                clip.SetCurve(path, typeof(Transform), properties[c], curves[c]);
            }
        }
        return clip;
    }

    /// <summary>
    /// Puts a new unit on a random node of the world's AI nets; with avoidEnemies, on one with no
    /// enemy mech within 120 when there is such a node.
    /// </summary>
    public void MoveToRandomNode(GameObject g, IFF team, bool avoidEnemies)
    {
        if (world == null)
            return;
        List<Vector3> free = new List<Vector3>();
        List<Vector3> all = new List<Vector3>();
        foreach (AStar.Net net in world.aiNets)
        {
            foreach (AStar.Node node in net.nodes)
            {
                all.Add(node.position);
                bool enemyAround = false;
                if (avoidEnemies)
                    foreach (Mech m in mechs)
                        if (m.mNode != null && m.iff != null && team != null && m.iff.IsEnemy(team) && Vector3.Distance(m.mNode.transform.position, node.position) < 120f)
                            enemyAround = true;
                if (!enemyAround)
                    free.Add(node.position);
            }
        }
        List<Vector3> from = free.Count > 0 ? free : all;
        if (from.Count > 0)
            g.transform.position = from[Random.Range(0, from.Count)];
    }
    #endregion
}
