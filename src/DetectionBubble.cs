using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sphere around its object that tracks the live mechs inside it, telling of each entry and exit.
/// </summary>
public class DetectionBubble : MonoBehaviour
{
    public float defaultRadius = 10f;
    public event Action EntryCommands;
    public event Action ExitCommands;
    /// <summary>
    /// The mechs inside the bubble.
    /// </summary>
    public List<object> inside = new List<object>();

    void Update()
    {
        inside.RemoveAll(o => (o as Mech) == null);
        foreach (Mech mech in Main.reader.mechs)
        {
            bool inRange = mech.mNode != null && Vector3.Distance(mech.mNode.transform.position, transform.position) <= defaultRadius;
            if (inRange && !inside.Contains(mech))
            {
                inside.Add(mech);
                if (EntryCommands != null)
                    EntryCommands();
            }
            else if (!inRange && inside.Contains(mech))
            {
                inside.Remove(mech);
                if (ExitCommands != null)
                    ExitCommands();
            }
        }
    }
}
