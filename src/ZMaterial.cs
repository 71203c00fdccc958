using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A material of the game data: textured (with the texture found in its texture set) or coloured,
/// and the engine materials made from it, one per skin.
/// </summary>
public class ZMaterial
{
    public class Textured
    {
        /// <summary>
        /// Null when the texture set lacks the named texture.
        /// </summary>
        public ZTexture zTex;
        public string textureName;
        public Dictionary<string, ZTexture> textureSet;
    }

    /// <summary>
    /// Null for a coloured material.
    /// </summary>
    public Textured textured;
    public Color color = Color.white;

    Dictionary<int, Material> unityMaterials = new Dictionary<int, Material>();

    public static ZMaterial FromDotNet(Mech3DotNet.Types.Gamez.Materials.Material data, Dictionary<string, ZTexture> textures)
    {
        ZMaterial zm = new ZMaterial();
        if (!string.IsNullOrEmpty(data.texture))
        {
            zm.textured = new Textured();
            zm.textured.textureName = data.texture;
            zm.textured.textureSet = textures;
            if (textures != null)
                textures.TryGetValue(data.texture, out zm.textured.zTex);
        }
        else
            zm.color = Conversions.ToUnity(data.color);
        return zm;
    }

    /// <summary>
    /// The engine material for a skin. Skin n other than 0 uses the texture "name_skin{n}" and the
    /// pirate skin (-1) "name_pirate" when the set has it, else the plain texture.
    /// </summary>
    public Material UnityMaterial(int skin = 0)
    {
        Material m;
        if (unityMaterials.TryGetValue(skin, out m))
            return m;
        m = new Material(Shader.Find("Standard"));
        m.color = color;
        if (textured != null)
        {
            ZTexture tex = textured.zTex;
            ZTexture skinned;
            string skinName = skin == -1 ? textured.textureName + "_pirate" : textured.textureName + "_skin" + skin;
            if (skin != 0 && textured.textureSet != null && textured.textureSet.TryGetValue(skinName, out skinned))
                tex = skinned;
            if (tex != null)
            {
                m.mainTexture = tex.texture;
                m.name = tex.name;
            }
        }
        unityMaterials.Add(skin, m);
        return m;
    }
}
