using System;
using System.Collections.Generic;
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
///   hold NAME N       hold a key or an input action down for N frames, then release it
///   mouse X Y         move the mouse to screen point X Y (pixels from the bottom left); the move is the
///                     frame's mouse delta
///   click PATH        click the button or toggle at an object path (names separated by '/'), or with that label,
///                     or the button with that label that OnGUI drew
///   hover PATH        move the pointer onto the object at PATH, or with that label (hidden labels too)
///   drag PATH DX DY   drag across the object at PATH (or with that label) by DX DY pixels
///   type PATH TEXT    type TEXT into the input field at PATH and press Enter; or pick the dropdown option
///                     TEXT (PATH may be the option the dropdown shows), or set the slider to TEXT. PATH goes
///                     in quotes if it holds spaces; "" is the selected field
///   screen            print MainUI's stage, the active UI tree with its texts, toggles and values, and what
///                     OnGUI drew
///   quit              quit the program
/// Where several objects match a PATH, PATH#N takes the N-th.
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
                return Hold(arg, 1, true, false);
            case "action":
                return Hold(arg, 1, false, true);
            case "hold":
                int frames;
                if (arg.LastIndexOf(' ') < 0 || !int.TryParse(arg.Substring(arg.LastIndexOf(' ') + 1), out frames)) {
                    return "hold takes a name and a number\n";
                }
                return Hold(arg.Substring(0, arg.LastIndexOf(' ')).Trim(), frames, true, true);
            case "mouse":
                float x, y;
                if (words.Length < 3 || !float.TryParse(words[1], out x) || !float.TryParse(words[2], out y)) {
                    return "mouse takes two numbers\n";
                }
                Mouse.current.Move(new Vector2(x, y));
                Frames(1);
                return "";
            case "click":
                return Click(arg);
            case "hover":
                return Hover(arg.Trim('"'));
            case "drag":
                string[] parts = arg.Split(' ');
                float dx, dy;
                if (parts.Length < 3 || !float.TryParse(parts[parts.Length - 2], out dx) || !float.TryParse(parts[parts.Length - 1], out dy)) {
                    return "drag takes a path and two numbers\n";
                }
                return Drag(string.Join(" ", parts.Take(parts.Length - 2)).Trim('"'), new Vector2(dx, dy));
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

    /// <summary>
    /// Presses a key (a Key name) or a named input action's first bound button for n frames, then releases it for a frame.
    /// </summary>
    static string Hold(string name, int n, bool keys, bool actions)
    {
        Key key;
        if (keys && Enum.TryParse(name, true, out key)) {
            Keyboard.current[key].SetPressed(true);
            Frames(n);
            Keyboard.current[key].SetPressed(false);
            Frames(1);
            return "";
        }
        PlayerInput inputs = Main.reader != null ? Main.reader.inputs : null;
        InputAction action = actions && inputs != null && inputs.actions != null ? inputs.actions.FindAction(name) : null;
        if (action == null) {
            return (actions ? keys ? "no key or action " : "no action " : "no key ") + name + "\n";
        }
        if (!action.SimulatePress()) {
            return "no button bound to " + name + "\n";
        }
        Frames(n);
        action.SimulateRelease();
        Frames(1);
        return "";
    }

    /// <summary>Takes a trailing "#N" off a path and returns N (the N-th match is meant, from 1); 1 without one.</summary>
    static int Number(ref string path)
    {
        int hash = path.LastIndexOf('#');
        int n;
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n) && n > 0) {
            path = path.Substring(0, hash);
            return n;
        }
        return 1;
    }

    /// <summary>
    /// The active objects at a path, in the hierarchy's order: names separated by '/' from a root, or one name anywhere.
    /// </summary>
    static IEnumerable<GameObject> AtPath(string path)
    {
        string[] names = path.Trim('/').Split('/');
        IEnumerable<Transform> roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
        if (names.Length == 1) {
            return roots.SelectMany(Tree).Where(t => t.name == path).Select(t => t.gameObject);
        }
        IEnumerable<Transform> level = roots.Where(t => t.name == names[0] && t.gameObject.activeInHierarchy);
        foreach (string name in names.Skip(1)) {
            level = level.SelectMany(t => t.Cast<Transform>()).Where(t => t.name == name && t.gameObject.activeInHierarchy).ToList();
        }
        return level.Select(t => t.gameObject);
    }

    static IEnumerable<Transform> Tree(Transform t)
    {
        return t.gameObject.activeInHierarchy ? new[] { t }.Concat(t.Cast<Transform>().SelectMany(Tree)) : Enumerable.Empty<Transform>();
    }

    static bool Reads(Text label, string text)
    {
        return label != null && string.Equals((label.text ?? "").Trim(), text, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The buttons and toggles at a path, else the active ones whose label reads the path's text.</summary>
    static List<GameObject> Find(string path)
    {
        List<GameObject> found = AtPath(path).Where(g => g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null).ToList();
        if (found.Count > 0) {
            return found;
        }
        return UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => (s is Button || s is Toggle) && Reads(s.GetComponentInChildren<Text>(), path))
            .Select(s => s.gameObject).ToList();
    }

    /// <summary>The object at a path, else the one with that label (a hidden label of a shown object too).</summary>
    static GameObject Target(string path)
    {
        int number = Number(ref path);
        IEnumerable<GameObject> labels = UnityEngine.Object.FindObjectsOfType<Text>(true)
            .Where(t => t.transform.parent != null && t.transform.parent.gameObject.activeInHierarchy && Reads(t, path)).Select(t => t.gameObject);
        return AtPath(path).Concat(labels).ElementAtOrDefault(number - 1);
    }

    static string Hover(string path)
    {
        GameObject target = Target(path);
        if (target == null) {
            return "nothing at " + path + "\n";
        }
        EventSystem.current.SetPointerEnter(target);
        Frames(1);
        return "";
    }

    static string Drag(string path, Vector2 delta)
    {
        GameObject target = Target(path);
        if (target == null) {
            return "nothing at " + path + "\n";
        }
        if (!EventSystem.current.Drag(target, delta)) {
            return "nothing to drag at " + path + "\n";
        }
        Frames(1);
        return "";
    }

    /// <summary>
    /// Clicks the N-th of the buttons and toggles that a path names, counting on into the buttons with that label that
    /// OnGUI drew.
    /// </summary>
    static string Click(string path)
    {
        int number = Number(ref path);
        List<GameObject> found = Find(path);
        if (found.Count < number) {
            if (GUILayout.Click(path, number - found.Count)) {
                Frames(1);
                return "";
            }
            return AtPath(path).Any() ? "no button or toggle at " + path + "\n" : "nothing at " + path + "\n";
        }
        GameObject target = found[number - 1];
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
        int nth = Number(ref path);
        GameObject target = path.Length > 0 ? AtPath(path).ElementAtOrDefault(nth - 1) : EventSystem.current.currentSelectedGameObject;
        if (target == null && path.Length > 0) {
            target = UnityEngine.Object.FindObjectsOfType<Dropdown>()
                .Where(d => d.options.Count > 0 && string.Equals(d.options[d.value].text, path, StringComparison.OrdinalIgnoreCase))
                .Select(d => d.gameObject).ElementAtOrDefault(nth - 1);
        }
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

    /// <summary>
    /// MainUI's stage, the active UI (each object under a RectTransform root, indented, with what it shows), and what
    /// OnGUI drew.
    /// </summary>
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        if (Main.reader != null && Main.reader.ui != null) {
            sb.Append("stage ").Append(Main.reader.ui.stage).Append('\n');
        }
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t is RectTransform).Select(t => t.gameObject)) {
            Print(root.transform, 0, sb);
        }
        if (GUILayout.drawn.Count > 0) {
            sb.Append("OnGUI\n");
            foreach (string drawn in GUILayout.drawn) {
                sb.Append("  ").Append(drawn.Replace("\n", "\\n")).Append('\n');
            }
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
