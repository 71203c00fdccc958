using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named texture of a texture archive (rimage.zbd, a world's rtexture.zbd, the mech textures).
/// </summary>
public class ZTexture
{
    public string name;
    public Texture2D texture;

    /// <summary>
    /// Makes the texture from an image's bytes; a PNG gives the texture its size.
    /// </summary>
    public static ZTexture FromBytes(string name, byte[] data)
    {
        ZTexture zt = new ZTexture();
        zt.name = name;
        zt.texture = new Texture2D(2, 2);
        zt.texture.name = name;
        zt.texture.LoadImage(data);
        return zt;
    }

    /// <summary>
    /// The named texture of the set, or null when the set is null or lacks the name.
    /// </summary>
    public static Texture2D GetTexture(Dictionary<string, ZTexture> textures, string name)
    {
        ZTexture zt;
        if (textures != null && name != null && textures.TryGetValue(name, out zt))
            return zt.texture;
        return null;
    }
}
