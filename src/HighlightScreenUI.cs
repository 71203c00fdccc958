/*
 * Builds a full-screen overlay under the main UI with the winner title and battle comment, and
 * times the end of the match. ShowHighlight replaces any earlier screen, registers the new one on
 * MainUI and sets the InGameHighLight stage. Update advances progress each frame, sets BackToMain
 * once progress reaches end, and destroys the screen whenever the stage is anything else.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end-of-match screen: the winner's name and team and the battle comment over the view of
/// the highlighted unit. progress runs from 0 to 1.3 (the player's mech flies its camera by it);
/// at the end the game goes back to the main menu.
/// </summary>
public class HighlightScreenUI : MonoBehaviour
{
    const float duration = 10f;
    const float end = 1.3f;

    public UnitEntity unit;
    public float progress;
    public Text title;
    public Text comment;

    public static HighlightScreenUI ShowHighlight(string winnerName, int team, UnitEntity unit, string battleComment)
    {
        MainUI ui = MainUI.mainUI;
        // Callers get null in minimal mode or without a main UI.
        if (Main.minimal || ui == null)
            return null;
        // Destroy is deferred, so the old screen's OnDestroy runs after the new screen is
        // registered; its equality check then leaves the new reference in place.
        if (ui.highLightScreen != null)
            Destroy(ui.highLightScreen.gameObject);

        RectTransform root = MainUI.CreateEmptyRect(ui.transform);
        root.gameObject.name = "Highlight";
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.sizeDelta = Vector2.zero;
        root.anchoredPosition = Vector2.zero;
        HighlightScreenUI screen = root.gameObject.AddComponent<HighlightScreenUI>();
        screen.unit = unit;

        screen.title = MainUI.CreateTextRect(ui.stdYellowFont, root);
        screen.title.alignment = TextAnchor.MiddleCenter;
        screen.title.raycastTarget = false;
        IFF iff;
        // A team id missing from IFF.teams shows only the winner's name.
        screen.title.text = IFF.teams.TryGetValue(team, out iff) ? winnerName + " of " + iff.title : winnerName;
        screen.title.rectTransform.localPosition = new Vector3(0, MainUI.uiHeight / 2 - 96, 0);

        screen.comment = MainUI.CreateTextRect(ui.stdGreenFont, root);
        screen.comment.alignment = TextAnchor.MiddleCenter;
        screen.comment.verticalOverflow = VerticalWrapMode.Overflow;
        screen.comment.raycastTarget = false;
        screen.comment.text = battleComment;
        MainUI.SetRectSize(screen.comment.rectTransform, screen.comment.preferredWidth, screen.comment.preferredHeight);
        screen.comment.rectTransform.localPosition = new Vector3(0, -MainUI.uiHeight / 2 + 128, 0);

        ui.highLightScreen = screen;
        ui.stage = MainUI.Stage.InGameHighLight;
        return screen;
    }

    void Update()
    {
        MainUI ui = MainUI.mainUI;
        if (ui.stage != MainUI.Stage.InGameHighLight)
        {
            Destroy(gameObject);
            return;
        }
        // The step is end/duration per second, so progress goes from 0 to 1.3 in 10 seconds; at 60
        // fps each frame adds about 0.00217.
        progress = Mathf.MoveTowards(progress, end, Time.deltaTime * end / duration);
        if (progress >= end)
        {
            // On the next frame the stage check above sees BackToMain and destroys this screen.
            ui.stage = MainUI.Stage.BackToMain;
        }
    }

    void OnDestroy()
    {
        if (MainUI.mainUI != null && MainUI.mainUI.highLightScreen == this)
            MainUI.mainUI.highLightScreen = null;
    }
}
