using System;
using UnityEngine;

/// <summary>
/// One node of a world or model hierarchy: its kind, its data and the scene object built for it.
/// </summary>
[Serializable]
public class ZNode
{
    /// <summary>
    /// ChildrenNode is a node that can hold children and a mesh (an object or a level of detail).
    /// </summary>
    public enum NodeType { ChildrenNode, Empty, Light }

    public string name;
    public GameObject unityOb;
    public NodeType abstractNodeType;
    /// <summary>
    /// The node's own data: a ZEmpty for empty nodes, otherwise the library's node record.
    /// </summary>
    public object obj;
    /// <summary>
    /// The node's index in the archive's node list.
    /// </summary>
    public int realIndex;
    /// <summary>
    /// Object data of ChildrenNode nodes; null for the other kinds.
    /// </summary>
    public ZObject3D object3D;
}

/// <summary>
/// The parts of an object node that the game reads at run time.
/// </summary>
[Serializable]
public class ZObject3D
{
    public class Flags
    {
        /// <summary>
        /// Set on ground and structure surfaces that falling objects bounce off.
        /// </summary>
        public bool altitude_surface;
    }
    public class BBoxes
    {
        /// <summary>
        /// The object's local bounding box.
        /// </summary>
        public Bounds unk140;
    }
    public Flags flags = new Flags();
    public BBoxes bboxes = new BBoxes();
}
