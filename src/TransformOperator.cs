using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled helper transform for working out positions and rotations by parenting (foot IK, map
/// scrolling). Get takes one from the pool (or makes one); Release unparents it, resets it and
/// returns it to the pool.
/// </summary>
public class TransformOperator
{
    static readonly Stack<TransformOperator> pool = new Stack<TransformOperator>();

    public GameObject tOperator;
    public Transform tr;

    public static TransformOperator Get()
    {
        while (pool.Count > 0)
        {
            TransformOperator op = pool.Pop();
            // An operator whose object was destroyed (with a world it was left parented to) is dropped.
            if (op.tOperator != null)
                return op;
        }
        TransformOperator created = new TransformOperator();
        created.tOperator = new GameObject("TransformOperator");
        created.tOperator.SetActive(false);
        created.tr = created.tOperator.transform;
        return created;
    }

    public void Release()
    {
        if (tOperator == null)
            return;
        // Operators still parented to this one keep their world pose.
        while (tr.childCount > 0)
            tr.GetChild(0).SetParent(null, true);
        tr.SetParent(null, false);
        tr.localPosition = Vector3.zero;
        tr.localRotation = Quaternion.identity;
        tr.localScale = Vector3.one;
        pool.Push(this);
    }
}
