using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// One firepoint of a mech definition: the bone a weapon of the part fires from.
/// </summary>
public class ZMechDFNFirepoint
{
    public string actualName;
    public Critical.MechPart part;
}

/// <summary>
/// A mech definition, read from the dfn_&lt;chassis&gt; block of the reader archive. The block is a
/// tag list, [["tag", value, "tag", value, ...]], and each member reads its tag from data when it
/// is first asked for: "accel_rate", "decel_rate", "max_mass", "max_turn_rate" ([number]),
/// "chicken" ([0 or 1]), "torso_limits" ([x, y, z]), "anim_stand" ... "anim_collapser" ([name]),
/// "attach_camera" (["desired_pos", [x, y, z]]) and "firepoints" (["ArmL", [bone names], ...]).
/// </summary>
public class ZMechDFN
{
    public Mech.Chassis chassis;
    public JSONNode data;

    public class AttachCamera
    {
        public Vector3 desired_pos;
    }

    /// <summary>
    /// Follows a path of tags through a tag list: for "A/B" it finds the string "A" in the node,
    /// takes the entry after it, finds "B" there and returns the entry after that. Null when a tag
    /// is missing.
    /// </summary>
    public static JSONNode ZRDnode(JSONNode node, string path)
    {
        foreach (string tag in path.Split('/'))
        {
            if (node == null)
                return null;
            JSONNode found = null;
            for (int i = 0; i < node.Count - 1; i++)
            {
                JSONNode entry = node[i];
                if (entry.Tag == JSONNodeType.String && entry.Value == tag)
                {
                    found = node[i + 1];
                    break;
                }
            }
            node = found;
        }
        return node;
    }

    JSONNode Tag(string path)
    {
        return data != null ? ZRDnode(data[0], path) : null;
    }

    float Number(string tag)
    {
        JSONNode n = Tag(tag);
        return n != null ? (float)n[0] : 0f;
    }

    string Name(string tag)
    {
        JSONNode n = Tag(tag);
        return n != null ? (string)n[0] : null;
    }

    public float accel_rate { get { return Number("accel_rate"); } }
    public float decel_rate { get { return Number("decel_rate"); } }
    public float max_mass { get { return Number("max_mass"); } }
    public float max_turn_rate { get { return Number("max_turn_rate"); } }
    public bool chicken { get { return Number("chicken") != 0f; } }

    public Vector3 torso_limits
    {
        get
        {
            JSONNode n = Tag("torso_limits");
            return n != null ? (Vector3)n : Vector3.zero;
        }
    }

    public string anim_stand { get { return Name("anim_stand"); } }
    public string anim_step { get { return Name("anim_step"); } }
    public string anim_walk { get { return Name("anim_walk"); } }
    public string anim_trot { get { return Name("anim_trot"); } }
    public string anim_run { get { return Name("anim_run"); } }
    public string anim_limp { get { return Name("anim_limp"); } }
    public string anim_fallf { get { return Name("anim_fallf"); } }
    public string anim_fallb { get { return Name("anim_fallb"); } }
    public string anim_getupf { get { return Name("anim_getupf"); } }
    public string anim_getupb { get { return Name("anim_getupb"); } }
    public string anim_collapser { get { return Name("anim_collapser"); } }

    AttachCamera _attachCamera;
    public AttachCamera attachCamera
    {
        get
        {
            if (_attachCamera == null)
            {
                _attachCamera = new AttachCamera();
                JSONNode pos = Tag("attach_camera/desired_pos");
                if (pos != null)
                    _attachCamera.desired_pos = pos;
            }
            return _attachCamera;
        }
    }

    Dictionary<Critical.MechPart, List<ZMechDFNFirepoint>> _firePoints;
    /// <summary>
    /// The firepoint bones of each part named in the definition. A part name that is not a
    /// MechPart is skipped.
    /// </summary>
    public Dictionary<Critical.MechPart, List<ZMechDFNFirepoint>> firePoints
    {
        get
        {
            if (_firePoints == null)
            {
                _firePoints = new Dictionary<Critical.MechPart, List<ZMechDFNFirepoint>>();
                JSONNode list = Tag("firepoints");
                if (list != null)
                    for (int i = 0; i + 1 < list.Count; i += 2)
                    {
                        Critical.MechPart part;
                        if (!Enum.TryParse((string)list[i], true, out part))
                            continue;
                        List<ZMechDFNFirepoint> points;
                        if (!_firePoints.TryGetValue(part, out points))
                        {
                            points = new List<ZMechDFNFirepoint>();
                            _firePoints.Add(part, points);
                        }
                        foreach (KeyValuePair<string, JSONNode> bone in list[i + 1])
                            points.Add(new ZMechDFNFirepoint { actualName = bone.Value, part = part });
                    }
            }
            return _firePoints;
        }
    }
}
