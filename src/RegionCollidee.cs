using System;
using UnityEngine;

/// <summary>
/// Follows a transform (a mech) and finds the world region it stands in; entering a region runs
/// EntryCommands.
/// </summary>
public class RegionCollidee : MonoBehaviour
{
    public Transform trackedTransform;
    /// <summary>
    /// The region the tracked transform is in, or null.
    /// </summary>
    public ZRegInstance entity;
    public event Action EntryCommands;

    void Update()
    {
        if (trackedTransform == null)
        {
            Destroy(gameObject);
            return;
        }
        transform.position = trackedTransform.position;
        ZRegInstance found = null;
        foreach (ZRegInstance r in ZRegInstance.worldRegs)
        {
            BoxCollider box = r.GetComponent<BoxCollider>();
            if (box != null && box.bounds.Contains(transform.position))
            {
                found = r;
                break;
            }
        }
        if (found != entity)
        {
            entity = found;
            if (entity != null && EntryCommands != null)
                EntryCommands();
        }
    }
}
