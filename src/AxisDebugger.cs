using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The control-axes readout that the Controls options page opens (prefab slot 2): each analog axis
/// of Main.inputAxes as a value and a bar. With keepVisible on it stays open after leaving that
/// page. At most one exists (main).
/// </summary>
public class AxisDebugger : MonoBehaviour
{
    public static AxisDebugger main;

    public Toggle keepVisible;
    public Text readout;

    void Awake()
    {
        if (main != null && main != this)
        {
            Destroy(gameObject);
            return;
        }
        main = this;
    }

    void Update()
    {
        Main.InputAxes axes = Main.inputAxes;
        readout.text =
            Line("Throttle", axes.upDown) + "\n" +
            Line("Turn", axes.leftRightP) + "\n" +
            Line("Torso twist", axes.twistP) + "\n" +
            Line("Torso twist (raw)", axes.twistRaw) + "\n" +
            Line("Torso pitch", axes.pitchP) + "\n" +
            Line("Torso pitch (raw)", axes.pitchRaw) + "\n" +
            Line("Throttle slider", axes.throttleSliderP);
    }

    /// <summary>A name, the value and a bar of ten steps each way, e.g. "Turn  0.50 [     |#####     ]".</summary>
    static string Line(string name, float value)
    {
        int steps = Mathf.RoundToInt(Mathf.Clamp(value, -1, 1) * 10);
        string left = new string(' ', 10 + Mathf.Min(steps, 0)) + new string('#', -Mathf.Min(steps, 0));
        string right = new string('#', Mathf.Max(steps, 0)) + new string(' ', 10 - Mathf.Max(steps, 0));
        return name + "  " + value.ToString("0.00") + " [" + left + "|" + right + "]";
    }

    void OnDestroy()
    {
        if (main == this)
            main = null;
    }
}
