using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Main's UI members: the MainUI canvas, the player's input actions (with the saved key bindings), the
/// minimal (no UI) switch and the mouse position.
/// </summary>
public partial class Main
{
    public MainUI ui;
    public PlayerInput inputs;

    /// <summary>Runs the game without its UI.</summary>
    public static bool minimal;

    /// <summary>The mouse position in screen pixels.</summary>
    public static Vector2 mousePosition { get { return Mouse.current.position.ReadValue(); } }

    static string keymapsPath { get { return Application.persistentDataPath + "/keymaps.json"; } }

    /// <summary>
    /// Does what the scene did: the player's input actions with the key bindings saved by the options
    /// screen, the main camera, the event system, and the canvas object holding MainUI with its editor-set fields.
    /// </summary>
    void CreateUI()
    {
        inputs = gameObject.AddComponent<PlayerInput>();
        inputs.actions = InputActionAsset.FromJson((Resources.Load("InputActions") as TextAsset).text);
        if (File.Exists(keymapsPath)) {
            inputs.actions.LoadBindingOverridesFromJson(File.ReadAllText(keymapsPath));
        }
        // The scene's camera, which the player's mech moves to its cockpit and the HUD projects through.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        if (minimal) {
            return;
        }
        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();

        RectTransform satMapScreen = MainUI.CreateImageRect(canvas.transform).rectTransform;
        satMapScreen.gameObject.name = "SatMap screen";
        satMapScreen.GetComponent<Image>().color = Color.black;
        satMapScreen.gameObject.SetActive(false);

        RectTransform loadingLogos = MainUI.CreateEmptyRect(canvas.transform);
        loadingLogos.gameObject.name = "Loading logos";
        // One logo per team, in team order, then the one that always shows.
        foreach (IFF team in IFF.teams.Values) {
            MainUI.CreateRawImageRect(loadingLogos).gameObject.name = team.shortName;
        }
        MainUI.CreateRawImageRect(loadingLogos).gameObject.name = "Loading";
        loadingLogos.gameObject.SetActive(false);

        ui = canvas.AddComponent<MainUI>();
        ui.scalerComponent = scaler;
        ui.satMapScreen = satMapScreen;
        ui.loadingLogos = loadingLogos;
        ui.prefabs = MainUI.BuildPrefabs();
    }
}
