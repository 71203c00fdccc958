/*
 * Resolves a sound key to a file name through the first sound definition's subfolder entries,
 * loads it with ZSound.FromFile and caches it under "subfolder/key".
 */
using System.Collections.Generic;
using UnityEngine;
using static ZSound;

//standard soundset loader partial class for ZMech
partial class Mech
{
    public static ZSound QuickSoundLoad(string key, string subfolder = "SETS/mech")
    {
        ZSound sound = null;
        if (!cachedSounds.TryGetValue($"{subfolder}/{key}", out sound))
        {
            var foundPath = ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], subfolder);

            string SoundPath = null;

            foreach (System.Collections.Generic.KeyValuePair<string, SimpleJSON.JSONNode> entry in foundPath)
            {
                var node = (SimpleJSON.JSONNode)entry;
                if (node[0] == key)
                {
                    SoundPath = System.IO.Path.GetFileNameWithoutExtension(node[1]);
                    break;
                }
            }

            // Only keys that resolve are cached; an unknown key returns null and is searched again
            // on every call.
            if (SoundPath != null)
            {
                sound = FromFile(SoundPath);
                cachedSounds.Add($"{subfolder}/{key}", sound);
            }
        }
        return sound;
    }
}
