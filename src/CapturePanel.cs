using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's capture panel at the top centre: one CapturePanelPoint per op point of the world,
/// in the order of Main.opPointNodes. Op points register themselves (ReRegisterNodes) when they
/// start and when they go.
/// </summary>
public class CapturePanel : MonoBehaviour
{
    public Dictionary<OpPointNode, CapturePanelPoint> points = new Dictionary<OpPointNode, CapturePanelPoint>();

    public static CapturePanel Create()
    {
        RectTransform root = MainUI.CreateEmptyRect(MainUI.mainUI.HUD.transform);
        root.gameObject.name = "Capture panel";
        root.anchorMin = new Vector2(0.5f, 1);
        root.anchorMax = new Vector2(0.5f, 1);
        root.pivot = new Vector2(0.5f, 1);
        root.anchoredPosition = new Vector2(0, -8);
        HorizontalLayoutGroup row = root.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;
        row.spacing = 8;
        return root.gameObject.AddComponent<CapturePanel>();
    }

    /// <summary>Drops the points of op points that are gone and adds the missing ones.</summary>
    public void ReRegisterNodes()
    {
        List<OpPointNode> nodes = Main.reader.opPointNodes;
        foreach (OpPointNode node in new List<OpPointNode>(points.Keys))
        {
            if (node == null || !nodes.Contains(node))
            {
                if (points[node] != null)
                    Destroy(points[node].gameObject);
                points.Remove(node);
            }
        }
        foreach (OpPointNode node in nodes)
        {
            if (node != null && !points.ContainsKey(node))
                points.Add(node, CapturePanelPoint.Create(node, transform));
        }
        int i = 0;
        foreach (OpPointNode node in nodes)
        {
            if (node != null && points.TryGetValue(node, out CapturePanelPoint p))
                p.transform.SetSiblingIndex(i++);
        }
    }
}
