using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's speed bar at the left of the screen centre: the fill shows the speed as a share of
/// the top speed (downwards when reversing), the marker the throttle's wanted speed, and the label
/// the speed in km/h. Like the jump-jet bar it is parked off-screen while the mech is powered down.
/// </summary>
public class SpeedBar : MonoBehaviour
{
    const float barHeight = 128;

    public Mech owner;
    public RectTransform fillBar;
    public RectTransform targetMarker;
    public Text speedLabel;

    public static SpeedBar CreateNew(Mech owner)
    {
        if (owner == null || MainUI.mainUI == null)
            return null;
        Image frame = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
        frame.gameObject.name = "Speed bar";
        frame.color = new Color(0, 0, 0, 0.5f);
        frame.raycastTarget = false;
        MainUI.SetRectSize(frame.rectTransform, 12, barHeight * 2);
        SpeedBar bar = frame.gameObject.AddComponent<SpeedBar>();
        bar.owner = owner;

        // The fill grows from the bar's middle: up for forward speed, down for reverse.
        Image fill = MainUI.CreateImageRect(frame.rectTransform);
        fill.color = Color.green;
        fill.raycastTarget = false;
        bar.fillBar = fill.rectTransform;
        bar.fillBar.pivot = new Vector2(0.5f, 0);
        MainUI.SetRectSize(bar.fillBar, 12, barHeight);
        bar.fillBar.localPosition = Vector3.zero;

        Image marker = MainUI.CreateImageRect(frame.rectTransform);
        marker.color = Color.yellow;
        marker.raycastTarget = false;
        bar.targetMarker = marker.rectTransform;
        MainUI.SetRectSize(bar.targetMarker, 20, 2);

        bar.speedLabel = MainUI.CreateTextRect(MainUI.mainUI.stdGreenFont, frame.rectTransform);
        bar.speedLabel.rectTransform.pivot = new Vector2(1, 0.5f);
        bar.speedLabel.rectTransform.localPosition = new Vector3(-12, 0, 0);
        bar.speedLabel.alignment = TextAnchor.MiddleRight;
        bar.speedLabel.raycastTarget = false;
        return bar;
    }

    void Update()
    {
        if (owner == null || owner != Main.reader.playerMech)
        {
            if (MainUI.mainUI.speedBarUI == this)
                MainUI.mainUI.speedBarUI = null;
            Destroy(gameObject);
            return;
        }
        if (!owner.power)
        {
            transform.localPosition = new Vector3(-MainUI.uiWidth, 0, 0);
            return;
        }
        transform.localPosition = new Vector3(-(MainUI.uiWidth / 2) + 113, 0, 0);
        MovementNode node = owner.mNode;
        float share = node.speedNormalized;
        fillBar.localScale = new Vector3(1, Mathf.Clamp(share, -1, 1), 1);
        float top = node.speedTarget >= 0 ? node.topForwardSpeed : Mathf.Abs(node.topBackwardSpeed);
        float targetShare = top > 0 ? Mathf.Clamp(node.speedTarget / top, -1, 1) : 0;
        targetMarker.localPosition = new Vector3(0, targetShare * barHeight, 0);
        // node.speed is in metres per second.
        speedLabel.text = Mathf.RoundToInt(node.speed * 3.6f) + " km/h";
    }
}
