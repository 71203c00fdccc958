/*
 * Each frame the point reads its op point's area asset. The radial fill follows deployProgress,
 * and the colour compares the asset's team with the player's team from quick settings, both looked
 * up in IFF.teams. Create builds the marker and label inside the panel's row. Update leaves both
 * unchanged until the node has a local asset.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One op point on the capture panel: a marker filled by the capture progress and coloured by the
/// owner (green own or allied, red enemy, yellow other, white unowned), and the point's name.
/// </summary>
public class CapturePanelPoint : MonoBehaviour
{
    public OpPointNode node;
    public Image marker;
    public Text label;

    public static CapturePanelPoint Create(OpPointNode node, Transform panel)
    {
        MainUI ui = MainUI.mainUI;
        RectTransform root = MainUI.CreateEmptyRect(panel);
        root.gameObject.name = "Capture point";
        MainUI.VerticalList_ControlSizeExpand(root.gameObject, false, false, false, false);
        CapturePanelPoint point = root.gameObject.AddComponent<CapturePanelPoint>();
        point.node = node;
        point.marker = MainUI.CreateImageRect(root);
        point.marker.sprite = ui.sprite_HUD_waypointCenter;
        MainUI.SetRectSizeToSprite(point.marker);
        // A filled, radial-360 image draws fillAmount as a sweep around the marker, so a
        // deployProgress of 0.25 shows a quarter circle and 1 shows the full marker.
        point.marker.type = Image.Type.Filled;
        point.marker.fillMethod = Image.FillMethod.Radial360;
        point.marker.raycastTarget = false;
        point.label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "wepstring_yellow"), root);
        point.label.raycastTarget = false;
        return point;
    }

    void Update()
    {
        if (node == null || node.localAsset == null)
            return;
        AreaAsset asset = node.localAsset;
        marker.fillAmount = asset.deployProgress;
        IFF owner;
        IFF mine;
        IFF.teams.TryGetValue(Main.reader.quickSettings.team, out mine);
        // A negative iff, or one that IFF.teams does not hold, counts as unowned, so the marker
        // shows white.
        if (asset.iff < 0 || !IFF.teams.TryGetValue(asset.iff, out owner))
            marker.color = Color.white;
        else if (owner == mine || owner.IsAllied(mine))
            marker.color = Color.green;
        else if (owner.IsEnemy(mine))
            marker.color = Color.red;
        else
            marker.color = Color.yellow;
        // The prefix shows only while the point is contested and still filling. A contested point
        // at 0.4 reads "Contested " plus its name, and at 1.0 it shows just the name.
        label.text = (asset.contested && asset.deployProgress < 1f ? "Contested " : "") + MPScreen.OpPointGenericName(asset);
    }
}
