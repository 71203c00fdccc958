using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet.Sound;

/// <summary>
/// A sound of the game's sound archive (zbd/sounds.zbd), played through its clip.
/// </summary>
public class ZSound
{
    public string name;
    public AudioClip clip;
    /// <summary>
    /// Set by the caller when the sound definition marks the sound LOOPED.
    /// </summary>
    public bool looped;

    static Dictionary<string, AudioClip> cachedClips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// A new ZSound for the named sound (a WAV block of the sound archive, named with or without
    /// ".wav"), or null when the archive has no such sound. Clips are read once and shared.
    /// </summary>
    public static ZSound FromFile(string name)
    {
        AudioClip clip;
        if (!cachedClips.TryGetValue(name, out clip))
        {
            byte[] data = SoundReader.Read(Main.reader.soundArchive, name);
            if (data == null)
            {
                Debug.Log("Sound not found: " + name);
                return null;
            }
            clip = WavUtility.ToAudioClip(data, 0, name);
            cachedClips.Add(name, clip);
        }
        ZSound zs = new ZSound();
        zs.name = name;
        zs.clip = clip;
        return zs;
    }
}
