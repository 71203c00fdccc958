using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the list of sounds playing at one fire point, so new shots can share the volume with the
/// ones still sounding. Finished or removed sources drop out of the list.
/// </summary>
public class AudioTool : MonoBehaviour
{
    public List<AudioSource> aSources = new List<AudioSource>();

    /// <summary>
    /// Adds a source to the AudioTool of the object it sits under, if there is one.
    /// </summary>
    public static void AddNew(AudioSource source)
    {
        AudioTool tool = source.GetComponentInParent<AudioTool>();
        if (tool != null && !tool.aSources.Contains(source))
            tool.aSources.Add(source);
    }

    void Update()
    {
        aSources.RemoveAll(s => s == null || !s.isPlaying);
    }
}
