using System.Collections.Generic;
using UnityEngine;
using AStar;

/// <summary>
/// The scene object of one loaded net. A region net becomes a trigger volume around its corner
/// nodes, found by the region collidee of a mech that walks into it.
/// </summary>
public class ZRegInstance : MonoBehaviour
{
    public Net myNet;

    static List<ZRegInstance> _worldRegs;
    public static List<ZRegInstance> worldRegs
    {
        get
        {
            if (_worldRegs == null)
                _worldRegs = new List<ZRegInstance>();
            // Regions of a world that was deleted are dropped.
            _worldRegs.RemoveAll(r => r == null);
            return _worldRegs;
        }
    }

    /// <summary>
    /// Height added to the corners' own spread, so a region reaches from below the ground to well
    /// above a mech.
    /// </summary>
    const float columnHeight = 200f;

    public void Init()
    {
        if (myNet == null || myNet.netType != Net.NetType.Region)
            return;
        gameObject.name = myNet.name;
        if (!worldRegs.Contains(this))
            worldRegs.Add(this);
        if (myNet.nodes.Count == 0)
            return;
        Bounds b = new Bounds(myNet.nodes.First.Value.position, Vector3.zero);
        foreach (Node n in myNet.nodes)
            b.Encapsulate(n.position);
        transform.position = b.center;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        BoxCollider box = gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = b.size + Vector3.up * columnHeight;
        // Regions must not stop shots or line-of-sight rays.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }
}
