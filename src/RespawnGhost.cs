using System;
using UnityEngine;

/// <summary>
/// Stands in for a mech between its removal and its respawn: runs StartCommands on its first
/// frame, after the old mech is gone, and then removes itself.
/// </summary>
public class RespawnGhost : MonoBehaviour
{
    public Action StartCommands;

    void Start()
    {
        if (StartCommands != null)
            StartCommands();
        Destroy(gameObject);
    }
}
