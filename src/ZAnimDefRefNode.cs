using UnityEngine;

/// <summary>
/// Back reference from a node that an animation uses to that animation, so hits on the node reach
/// the animation's health.
/// </summary>
public class ZAnimDefRefNode : MonoBehaviour
{
    public AnimDef parentAnimDef;

    /// <summary>
    /// Adds one reference per animation: an object already pointing at def gets no second one.
    /// </summary>
    public static ZAnimDefRefNode AddRef(GameObject ob, AnimDef def)
    {
        foreach (ZAnimDefRefNode r in ob.GetComponents<ZAnimDefRefNode>())
            if (r.parentAnimDef == def)
                return r;
        ZAnimDefRefNode newRef = ob.AddComponent<ZAnimDefRefNode>();
        newRef.parentAnimDef = def;
        return newRef;
    }

    void OnDestroy()
    {
        // The animation forgets the node, so its later events do not touch a destroyed object.
        ZNodeInstance instance = GetComponent<ZNodeInstance>();
        if (parentAnimDef != null && instance != null)
            parentAnimDef.RemoveNodePointer(instance.zNode);
    }
}
