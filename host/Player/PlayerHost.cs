using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Does the Unity player's part: creates the GameObject that holds Main, runs frames, and acts as the user
/// from typed commands, one a line:
///   frames N          run N frames (60 a second)
///   key NAME          press and release a key (UnityEngine.InputSystem.Key name, e.g. Escape)
///   action NAME       press and release a named input action of Main.reader.inputs
///   mouse X Y         move the mouse to screen point X Y (pixels from the bottom left)
///   click PATH        click the button or toggle at an object path (names separated by '/'), or with that label
///   type PATH TEXT    type TEXT into the input field at PATH and press Enter; or pick the dropdown option
///                     TEXT, or set the slider to TEXT. PATH goes in quotes if it holds spaces; "" is the
///                     selected field
///   screen            print the active UI tree with its texts, toggles and values
///   quit              quit the program
/// </summary>
public static class PlayerHost
{
    public static GameObject Start()
    {
        GameObject main = new GameObject("Main");
        main.AddComponent<Main>();
        EngineLoop.Frame();
        return main;
    }

    public static int Run(TextReader input, TextWriter output)
    {
        Start();
        string line;
        while (!Application.quitRequested && (line = input.ReadLine()) != null) {
            try {
                output.Write(Execute(line));
            }
            catch (Exception e) {
                // as the event system does with an exception in a UI event handler: log it and go on
                output.Write("Exception: " + e + "\n");
            }
            output.Flush();
        }
        return 0;
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) {
            return "";
        }
        string arg = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0]) {
            case "frames":
                int n;
                if (!int.TryParse(arg, out n)) {
                    return "frames takes a number\n";
                }
                Frames(n);
                return "";
            case "key":
                Key key;
                if (!Enum.TryParse(arg, true, out key)) {
                    return "no key " + arg + "\n";
                }
                Keyboard.current[key].SetPressed(true);
                Frames(1);
                Keyboard.current[key].SetPressed(false);
                Frames(1);
                return "";
            case "action":
                PlayerInput inputs = Main.reader != null ? Main.reader.inputs : null;
                InputAction action = inputs != null && inputs.actions != null ? inputs.actions.FindAction(arg) : null;
                if (action == null) {
                    return "no action " + arg + "\n";
                }
                if (!action.SimulatePress()) {
                    return "no button bound to " + arg + "\n";
                }
                Frames(1);
                action.SimulateRelease();
                Frames(1);
                return "";
            case "mouse":
                float x, y;
                if (words.Length < 3 || !float.TryParse(words[1], out x) || !float.TryParse(words[2], out y)) {
                    return "mouse takes two numbers\n";
                }
                Mouse.current.WarpCursorPosition(new Vector2(x, y));
                Frames(1);
                return "";
            case "click":
                return Click(arg);
            case "type":
                if (arg.StartsWith("\"") && arg.IndexOf('"', 1) > 0) {
                    return Type(arg.Substring(1, arg.IndexOf('"', 1) - 1), arg.Substring(arg.IndexOf('"', 1) + 1).Trim());
                }
                return Type(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
            case "screen":
                return Screen();
            case "quit":
                Application.Quit();
                return "";
            default:
                return "unknown command " + words[0] + "\n";
        }
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Application.quitRequested; i++) {
            EngineLoop.Frame();
        }
    }

    /// <summary>The button or toggle at a path, else the active one whose label reads the path's text.</summary>
    static GameObject Find(string path)
    {
        GameObject target = GameObject.Find(path);
        if (target != null && (target.GetComponent<Button>() != null || target.GetComponent<Toggle>() != null)) {
            return target;
        }
        foreach (Selectable s in UnityEngine.Object.FindObjectsOfType<Selectable>()) {
            Text label = s.GetComponentInChildren<Text>();
            if ((s is Button || s is Toggle) && label != null && string.Equals((label.text ?? "").Trim(), path, StringComparison.OrdinalIgnoreCase)) {
                return s.gameObject;
            }
        }
        return target;
    }

    static string Click(string path)
    {
        GameObject target = Find(path);
        if (target == null) {
            return "nothing at " + path + "\n";
        }
        Button button = target.GetComponent<Button>();
        Toggle toggle = target.GetComponent<Toggle>();
        if (button != null) {
            button.Press();
        }
        else if (toggle != null && toggle.IsInteractable()) {
            toggle.isOn = !toggle.isOn;
        }
        else {
            return "no button or toggle at " + path + "\n";
        }
        Frames(1);
        return "";
    }

    static string Type(string path, string text)
    {
        GameObject target = path.Length > 0 ? GameObject.Find(path) : EventSystem.current.currentSelectedGameObject;
        InputField field = target != null ? target.GetComponent<InputField>() : null;
        Dropdown dropdown = target != null ? target.GetComponent<Dropdown>() : null;
        if (dropdown != null) {
            int index = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0) {
                return "no option " + text + " at " + path + "\n";
            }
            dropdown.value = index;
        }
        else if (target != null && target.GetComponent<Slider>() != null && float.TryParse(text, out float number)) {
            target.GetComponent<Slider>().value = number;
        }
        else if (field == null) {
            return "no input field at " + path + "\n";
        }
        else {
            field.Submit(text);
        }
        Frames(1);
        return "";
    }

    /// <summary>The active UI: each object under a RectTransform root, indented, with what it shows.</summary>
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t is RectTransform).Select(t => t.gameObject)) {
            Print(root.transform, 0, sb);
        }
        return sb.ToString();
    }

    static void Print(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy) {
            return;
        }
        sb.Append(' ', depth * 2).Append(t.name);
        Text text = t.GetComponent<Text>();
        if (text != null && text.enabled) {
            sb.Append(" \"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
        }
        if (t.GetComponent<Button>() != null) {
            sb.Append(" [button]");
        }
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null) {
            sb.Append(toggle.isOn ? " [x]" : " [ ]");
        }
        InputField field = t.GetComponent<InputField>();
        if (field != null) {
            sb.Append(" <").Append(field.text).Append('>');
        }
        Slider slider = t.GetComponent<Slider>();
        if (slider != null) {
            sb.Append(" =").Append(slider.value);
        }
        Dropdown dropdown = t.GetComponent<Dropdown>();
        if (dropdown != null && dropdown.options.Count > 0) {
            sb.Append(" {").Append(dropdown.options[dropdown.value].text).Append('}');
        }
        sb.Append('\n');
        foreach (Transform child in t) {
            Print(child, depth + 1, sb);
        }
    }
}
