using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The worlds' satellite maps, by world number: each is a hidden parent under the sat map screen
/// holding the image "satmap_" + codename from the interface images (rimage), centred on the
/// world's origin with one pixel to a world unit, so world x/z line up with the parent's x/y.
/// </summary>
public static class SatMap
{
    public static Dictionary<int, RectTransform> satmapParents = new Dictionary<int, RectTransform>();

    /// <summary>Builds the parents once; again only after ClearAll (or once they were destroyed).</summary>
    public static void LoadSatmaps()
    {
        MainUI ui = MainUI.mainUI;
        if (ui == null || ui.rimageTextures == null)
            return;
        foreach (RectTransform rt in satmapParents.Values)
        {
            if (rt == null)
            {
                satmapParents.Clear();
                break;
            }
        }
        for (int id = 1; id <= 6; id++)
        {
            if (satmapParents.ContainsKey(id))
                continue;
            string codename = MainUI.AreaIDtoCodename(id);
            if (!ui.rimageTextures.TryGetValue("satmap_" + codename, out ZTexture zt) || zt.texture == null)
                continue;
            RectTransform parent = MainUI.CreateEmptyRect(ui.satMapScreen);
            parent.gameObject.name = "Satmap " + codename;
            RawImage image = MainUI.CreateRawImageRect(parent);
            image.gameObject.name = "Map";
            image.texture = zt.texture;
            image.raycastTarget = false;
            MainUI.SetRectSize(image.rectTransform, zt.texture.width, zt.texture.height);
            image.rectTransform.localPosition = Vector3.zero;
            parent.gameObject.SetActive(false);
            satmapParents.Add(id, parent);
        }
    }

    public static void ClearAll()
    {
        foreach (RectTransform rt in satmapParents.Values)
        {
            if (rt != null)
                Object.Destroy(rt.gameObject);
        }
        satmapParents.Clear();
    }
}
