// Stand-in for Unity's Input System package: keyboard and mouse state that a host sets (InputState.Change,
// ButtonControl.SetPressed, Mouse.Move) with per-frame pressed/released edges and mouse delta, and input actions
// read from those controls through their bindings' paths (".inputactions" JSON, binding overrides, interactive
// rebinding, PlayerInput).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Keyboard and mouse controls hold values that a host writes, and actions read those controls
    /// through their bindings' paths. Nothing here updates itself each frame as Unity's input
    /// system does: the host must call InputState.BeginFrame once a frame, after Time.frameCount
    /// has moved to the new frame. That call applies the queued button changes and turns the motion
    /// collected by Mouse.Move into the delta. Then every enabled action finds its edges and fires
    /// its events, and any waiting rebinding sees the frame's first press.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public abstract class InputControl
    {
        InputDevice m_Device;
        public string name { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get { return m_Device ?? parent?.device; } internal set { m_Device = value; } }
        /// <summary>The path in layout form, e.g. "&lt;Keyboard&gt;/space" or "&lt;Mouse&gt;/scroll/y".</summary>
        public string path { get { return parent != null ? parent.path + "/" + name : "<" + device?.GetType().Name + ">/" + name; } }
        public string displayName { get; internal set; }
        internal virtual IEnumerable<InputControl> children { get { return Enumerable.Empty<InputControl>(); } }
        internal abstract object ReadObject();
        internal abstract float magnitude { get; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;
        public TValue ReadValue() { return m_Value; }
        public TValue value { get { return m_Value; } }
        internal override object ReadObject() { return m_Value; }
    }

    public class AxisControl : InputControl<float>
    {
        internal override float magnitude { get { return Mathf.Abs(m_Value); } }
    }

    public class ButtonControl : AxisControl
    {
        internal int m_PressFrame = -1;
        internal int m_ReleaseFrame = -1;

        public bool isPressed { get { return m_Value >= 0.5f; } }
        public bool wasPressedThisFrame { get { return m_PressFrame == Time.frameCount; } }
        public bool wasReleasedThisFrame { get { return m_ReleaseFrame == Time.frameCount; } }

        /// <summary>Sets the button's state as the device would; the edge counts for the coming frame.</summary>
        public void SetPressed(bool pressed) { InputState.Change(this, pressed ? 1f : 0f); }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            x = new AxisControl { name = "x", displayName = "X", parent = this };
            y = new AxisControl { name = "y", displayName = "Y", parent = this };
        }

        internal override IEnumerable<InputControl> children { get { return new InputControl[] { x, y }; } }
        internal override float magnitude { get { return m_Value.magnitude; } }
    }

    public abstract class InputDevice
    {
        /// <summary>
        /// Always true here, while in Unity a device that was never added to the input system, or
        /// was removed from it, reports false.
        /// </summary>
        public bool added { get { return true; } }
        public string displayName { get { return GetType().Name; } }
        internal abstract IEnumerable<InputControl> controls { get; }
    }

    public class Pointer : InputDevice
    {
        /// <summary>
        /// Always the stub's mouse here, while Unity's Pointer.current is the pointer added or used
        /// last, which may be a pen or touchscreen, and can be null.
        /// </summary>
        public static Pointer current { get { return Mouse.current; } }
        public Vector2Control position { get; } = new Vector2Control { name = "position", displayName = "Position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta", displayName = "Delta" };
        internal override IEnumerable<InputControl> controls { get { return new InputControl[] { position, delta }; } }
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// A fixed instance that is never null here, while Unity's Mouse.current is null when no
        /// mouse is present.
        /// </summary>
        public static new Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton", displayName = "Left Button" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton", displayName = "Right Button" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton", displayName = "Middle Button" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll", displayName = "Scroll" };

        Mouse()
        {
            foreach (InputControl c in controls) c.device = this;
        }

        internal override IEnumerable<InputControl> controls
        {
            get { return new InputControl[] { position, delta, leftButton, rightButton, middleButton, scroll }; }
        }
        internal IEnumerable<ButtonControl> buttons { get { return new[] { leftButton, rightButton, middleButton }; } }

        Vector2 m_Moved;

        /// <summary>Moves the cursor from code: the position changes, the delta does not (it is the device's motion).</summary>
        public void WarpCursorPosition(Vector2 position) { InputState.Change(this.position, position); }

        /// <summary>Stand-in only: the user moves the mouse to position; the movement adds to the coming frame's delta.</summary>
        public void Move(Vector2 position)
        {
            m_Moved += position - this.position.value;
            InputState.Change(this.position, position);
        }

        /// <summary>The delta is the motion since the last frame, as the device reports it; (0,0) when the mouse stayed.</summary>
        internal void BeginFrame()
        {
            InputState.Change(delta, m_Moved);
            m_Moved = Vector2.zero;
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// A fixed instance that is never null here, while Unity's Keyboard.current is null when no
        /// keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Only its press frame is ever set, by InputState.BeginFrame when some key goes down. Its
        /// value is never written, so isPressed and wasReleasedThisFrame stay false here, while
        /// Unity's anyKey counts as pressed while any key is held.
        /// </summary>
        public ButtonControl anyKey { get; } = new ButtonControl { name = "anyKey", displayName = "Any Key" };

        /// <summary>Key controls are named as in Unity's layout: "space", "leftShift", "1" for Digit1.</summary>
        Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                string n = k.ToString();
                string controlName = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                string display = n.StartsWith("Digit") ? n.Substring(5) : string.Concat(n.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
                m_Keys[k] = new KeyControl { name = controlName, displayName = display, keyCode = k, device = this };
            }
            anyKey.device = this;
        }

        public KeyControl this[Key key] { get { return m_Keys[key]; } }
        internal IEnumerable<KeyControl> allKeys { get { return m_Keys.Values; } }
        internal override IEnumerable<InputControl> controls { get { return m_Keys.Values.Cast<InputControl>().Append(anyKey); } }
    }

    /// <summary>Finds controls by path on the stand-in devices; paths of other devices (gamepad...) find none.</summary>
    public static class InputControlPath
    {
        /// <summary>
        /// Walks the parts by control name, ignoring case. Unity's path syntax also allows
        /// wildcards and usages such as "{Submit}", which find nothing here.
        /// </summary>
        internal static InputControl TryFindControl(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] parts = path.Trim('/').Split('/');
            InputDevice device = DeviceFor(parts[0]);
            if (device == null || parts.Length < 2) return null;
            IEnumerable<InputControl> level = device.controls;
            InputControl found = null;
            for (int i = 1; i < parts.Length; i++)
            {
                found = level.FirstOrDefault(c => string.Equals(c.name, parts[i], StringComparison.OrdinalIgnoreCase));
                if (found == null) return null;
                level = found.children;
            }
            return found;
        }

        static InputDevice DeviceFor(string part)
        {
            switch (part.Trim('<', '>').ToLowerInvariant())
            {
                case "keyboard": return Keyboard.current;
                case "mouse": case "pointer": return Mouse.current;
                default: return null;
            }
        }

        /// <summary>Whether a control lies under a path: "&lt;Mouse&gt;" takes all of the mouse, longer paths one control.</summary>
        internal static bool Matches(string expected, InputControl control)
        {
            string[] parts = expected.Trim('/').Split('/');
            if (DeviceFor(parts[0]) != control.device) return false;
            if (parts.Length == 1) return true;
            return string.Equals(control.path, "<" + control.device.GetType().Name + ">/" + string.Join("/", parts.Skip(1)), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A readable name for a path: the control's display name, or the path's last part spelt out.</summary>
        public static string ToHumanReadableString(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            InputControl c = TryFindControl(path);
            if (c != null) return c.displayName;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            return string.Concat(last.Select((ch, i) => i == 0 ? char.ToUpperInvariant(ch).ToString() : char.IsUpper(ch) ? " " + ch : ch.ToString()));
        }
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public struct InputBinding
    {
        public string name;
        public Guid id;
        public string path;
        public string overridePath;
        public string action;
        public bool isComposite;
        public bool isPartOfComposite;

        public InputBinding(string path, string action = null) : this() { this.path = path; this.action = action; id = Guid.NewGuid(); }

        public string effectivePath { get { return overridePath ?? path; } }
        public bool hasOverrides { get { return overridePath != null; } }
        public string ToDisplayString() { return InputControlPath.ToHumanReadableString(effectivePath); }
    }

    /// <summary>
    /// An action reads the controls its bindings' effective paths name. Its pressed/released edges are found once a
    /// frame (InputState.BeginFrame), when its started/performed/canceled events fire too.
    /// </summary>
    public sealed class InputAction
    {
        static readonly List<InputAction> s_Enabled = new List<InputAction>();

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; }
        public InputActionMap actionMap { get; internal set; }
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        bool m_Actuated;
        object m_LastValue;
        int m_PressFrame = -1, m_ReleaseFrame = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            id = Guid.NewGuid();
            if (binding != null) m_Bindings.Add(new InputBinding(binding, name));
        }

        public ReadOnlyArray<InputBinding> bindings { get { return new ReadOnlyArray<InputBinding>(m_Bindings.ToArray()); } }
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            m_Actuated = false;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            s_Enabled.Remove(this);
            if (m_Actuated) { m_Actuated = false; canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled)); }
        }

        public bool IsPressed() { return enabled && Actuation() >= 0.5f; }
        public bool WasPressedThisFrame() { return enabled && m_PressFrame == Time.frameCount; }
        public bool WasReleasedThisFrame() { return enabled && m_ReleaseFrame == Time.frameCount; }
        /// <summary>
        /// Only the frame when the action first actuates counts here. In Unity, a Value or
        /// PassThrough action that is performed again as its value changes also counts for that
        /// frame.
        /// </summary>
        public bool WasPerformedThisFrame() { return WasPressedThisFrame(); }
        public bool triggered { get { return WasPerformedThisFrame(); } }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object v = enabled ? CurrentValue() : null;
            return v is TValue t ? t : default(TValue);
        }

        /// <summary>Stand-in only: presses (for the coming frame) the first button control bound to the action.</summary>
        public bool SimulatePress() { return SimulateButton(true); }
        /// <summary>Stand-in only: releases the first button control bound to the action.</summary>
        public bool SimulateRelease() { return SimulateButton(false); }
        bool SimulateButton(bool pressed)
        {
            ButtonControl b = BoundControls().OfType<ButtonControl>().FirstOrDefault();
            if (b == null) return false;
            b.SetPressed(pressed);
            return true;
        }

        internal IEnumerable<InputControl> BoundControls()
        {
            foreach (InputBinding b in m_Bindings)
            {
                if (b.isComposite) continue;
                InputControl c = InputControlPath.TryFindControl(b.effectivePath);
                if (c != null) yield return c;
            }
        }

        // Each binding (or composite) gives a value; the one actuated most wins, as in Unity's conflict resolution.
        object CurrentValue()
        {
            object best = null;
            float bestMagnitude = -1f;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                object v;
                float m;
                if (b.isComposite)
                {
                    v = CompositeValue(i);
                    m = v is Vector2 v2 ? v2.magnitude : Mathf.Abs((float)v);
                }
                else
                {
                    InputControl c = InputControlPath.TryFindControl(b.effectivePath);
                    if (c == null) continue;
                    v = c.ReadObject();
                    m = c.magnitude;
                }
                if (m > bestMagnitude) { best = v; bestMagnitude = m; }
            }
            return best;
        }

        object CompositeValue(int head)
        {
            Dictionary<string, float> parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = head + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                InputControl c = InputControlPath.TryFindControl(m_Bindings[i].effectivePath);
                float v = c != null ? c.magnitude : 0f;
                string part = m_Bindings[i].name ?? "";
                parts[part] = Mathf.Max(parts.TryGetValue(part, out float had) ? had : 0f, v);
            }
            Func<string, float> p = n => parts.TryGetValue(n, out float v) ? v : 0f;
            string kind = (m_Bindings[head].path ?? "").ToLowerInvariant();
            if (kind.StartsWith("2d") || kind.StartsWith("dpad"))
            {
                Vector2 v = new Vector2(p("right") - p("left"), p("up") - p("down"));
                return v.sqrMagnitude > 0f ? v.normalized : v;
            }
            return p("positive") - p("negative");
        }

        float Actuation()
        {
            object v = CurrentValue();
            return v is Vector2 v2 ? v2.magnitude : v is float f ? Mathf.Abs(f) : 0f;
        }

        /// <summary>Finds this frame's edges of every enabled action and raises their events.</summary>
        internal static void UpdateAll()
        {
            // Unity updates actions as input arrives, but here this runs only from
            // InputState.BeginFrame. ReadValue reads the controls directly, while edges,
            // WasPressedThisFrame and the events wait for that call.
            foreach (InputAction a in s_Enabled.ToArray()) a.UpdateState();
        }

        void UpdateState()
        {
            float actuation = Actuation();
            bool now = type == InputActionType.Button ? actuation >= 0.5f : actuation > 0f;
            object value = CurrentValue();
            if (now && !m_Actuated)
            {
                m_Actuated = true;
                m_PressFrame = Time.frameCount;
                started?.Invoke(new CallbackContext(this, InputActionPhase.Started));
                performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed));
            }
            else if (!now && m_Actuated)
            {
                m_Actuated = false;
                m_ReleaseFrame = Time.frameCount;
                canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled));
            }
            else if (now && type != InputActionType.Button && !Equals(value, m_LastValue))
            {
                performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed));
            }
            m_LastValue = value;
        }

        public override string ToString() { return (actionMap != null ? actionMap.name + "/" : "") + name; }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started { get { return phase == InputActionPhase.Started; } }
            public bool performed { get { return phase == InputActionPhase.Performed; } }
            public bool canceled { get { return phase == InputActionPhase.Canceled; } }
            public TValue ReadValue<TValue>() where TValue : struct { return action.ReadValue<TValue>(); }
            public bool ReadValueAsButton() { return action.IsPressed(); }
        }
    }

    /// <summary>What holds actions: an action map or an asset of maps.</summary>
    public interface IInputActionCollection2 : IEnumerable<InputAction> { }

    public sealed class InputActionMap : IInputActionCollection2
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; id = Guid.NewGuid(); }
        public string name { get; }
        public Guid id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions { get { return new ReadOnlyArray<InputAction>(m_Actions.ToArray()); } }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            InputAction a = m_Actions.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId.Trim('{', '}'));
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + nameOrId + "' in map '" + name + "'", nameof(nameOrId));
            return a;
        }

        public InputAction this[string actionNameOrId]
        {
            get { return FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in map '" + name + "'"); }
        }

        public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() { return m_Actions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Action maps read from the standard ".inputactions" JSON layout: maps with actions and bindings.</summary>
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps { get { return new ReadOnlyArray<InputActionMap>(m_Maps.ToArray()); } }

        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = new InputActionAsset();
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                JsonElement root = doc.RootElement;
                asset.name = Str(root, "name") ?? "";
                if (!root.TryGetProperty("maps", out JsonElement maps)) return asset;
                foreach (JsonElement m in maps.EnumerateArray())
                {
                    InputActionMap map = new InputActionMap(Str(m, "name")) { asset = asset };
                    map.id = IdOf(m, map.name);
                    if (m.TryGetProperty("actions", out JsonElement actions))
                        foreach (JsonElement a in actions.EnumerateArray())
                        {
                            InputActionType type;
                            Enum.TryParse(Str(a, "type") ?? "Value", true, out type);
                            InputAction action = new InputAction(Str(a, "name"), type) { actionMap = map };
                            action.id = IdOf(a, map.name + "/" + action.name);
                            map.m_Actions.Add(action);
                        }
                    if (m.TryGetProperty("bindings", out JsonElement bindings))
                    {
                        int index = 0;
                        foreach (JsonElement b in bindings.EnumerateArray())
                        {
                            string actionName = Str(b, "action") ?? "";
                            InputAction action = map.FindAction(actionName.Substring(actionName.LastIndexOf('/') + 1));
                            index++;
                            if (action == null) continue;
                            // Each binding's interactions, processors and groups, and the file's
                            // control schemes, are not read here, though Unity applies them.
                            action.m_Bindings.Add(new InputBinding
                            {
                                name = Str(b, "name"), path = Str(b, "path"), action = action.name, isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite"),
                                id = IdOf(b, map.name + "/" + index + "/" + actionName + "/" + Str(b, "path")),
                            });
                        }
                    }
                    asset.m_Maps.Add(map);
                }
            }
            return asset;
        }

        static string Str(JsonElement e, string key)
        {
            return e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }
        static bool Bool(JsonElement e, string key)
        {
            return e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.True;
        }
        // A file without ids gets ids made from each entry's place, so saved overrides find their bindings again.
        static Guid IdOf(JsonElement e, string place)
        {
            if (Guid.TryParse(Str(e, "id"), out Guid id)) return id;
            using (MD5 md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(place)));
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap m = m_Maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId.Trim('{', '}'));
            if (m == null && throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'", nameof(nameOrId));
            return m;
        }

        /// <summary>Finds an action by name, id or "Map/Action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction a = slash > 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'", nameof(actionNameOrId));
            return a;
        }

        public InputAction this[string actionNameOrId]
        {
            get { return FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'"); }
        }

        public void Enable() { foreach (InputActionMap m in m_Maps) m.Enable(); }
        public void Disable() { foreach (InputActionMap m in m_Maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() { return m_Maps.SelectMany(m => m.m_Actions).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public void Set(InputAction action) { this.action = action; name = action?.ToString() ?? ""; }
        public static InputActionReference Create(InputAction action)
        {
            InputActionReference r = new InputActionReference();
            r.Set(action);
            return r;
        }
    }

    /// <summary>Holds the game's actions; when enabled, its first action map is the current one.</summary>
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset m_Actions;
        InputActionMap m_CurrentActionMap;

        public InputActionAsset actions
        {
            get { return m_Actions; }
            set
            {
                m_CurrentActionMap?.Disable();
                m_CurrentActionMap = null;
                m_Actions = value;
                if (isActiveAndEnabled) Activate();
            }
        }

        public InputActionMap currentActionMap
        {
            get { return m_CurrentActionMap; }
            set
            {
                m_CurrentActionMap?.Disable();
                m_CurrentActionMap = value;
                m_CurrentActionMap?.Enable();
            }
        }

        void Activate()
        {
            if (m_Actions == null || m_CurrentActionMap != null) return;
            currentActionMap = m_Actions.actionMaps.FirstOrDefault();
        }

        void OnEnable() { Activate(); }
        void OnDisable() { currentActionMap = null; }
    }

    public enum InputActionChange { BoundControlsChanged }

    public static class InputSystem
    {
        /// <summary>Raised with the action whose bindings changed (override applied or removed).</summary>
        public static event Action<object, InputActionChange> onActionChange;
        /// <summary>
        /// Only BoundControlsChanged is ever raised here, from ApplyBindingOverride, while Unity
        /// also reports actions and maps being enabled, disabled, started, performed and canceled.
        /// </summary>
        internal static void NotifyChange(object actionOrMap, InputActionChange change) { onActionChange?.Invoke(actionOrMap, change); }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding b = action.m_Bindings[bindingIndex];
            b.overridePath = path;
            action.m_Bindings[bindingIndex] = b;
            InputSystem.NotifyChange(action, InputActionChange.BoundControlsChanged);
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) { action.ApplyBindingOverride(bindingIndex, null); }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++) action.RemoveBindingOverride(i);
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (InputAction a in actions) a.RemoveAllBindingOverrides();
        }

        /// <summary>A composite's display string joins its parts' with '/', e.g. "W/A/S/D".</summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            InputBinding b = action.m_Bindings[bindingIndex];
            if (!b.isComposite) return b.ToDisplayString();
            List<string> parts = new List<string>();
            for (int i = bindingIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
                parts.Add(action.m_Bindings[i].ToDisplayString());
            return string.Join("/", parts);
        }

        class OverrideEntry
        {
            public string action { get; set; }
            public string id { get; set; }
            public string path { get; set; }
        }

        class OverrideList
        {
            public List<OverrideEntry> bindings { get; set; } = new List<OverrideEntry>();
        }

        /// <summary>The overridden bindings as JSON: {"bindings":[{"action":"Map/Action","id":"...","path":"..."}]}.</summary>
        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            OverrideList list = new OverrideList();
            foreach (InputAction a in actions)
                foreach (InputBinding b in a.m_Bindings)
                    if (b.hasOverrides) list.bindings.Add(new OverrideEntry { action = a.ToString(), id = b.id.ToString(), path = b.overridePath });
            // Unity also writes each entry's interactions and processors, while only action, id
            // and path are written here.
            return JsonSerializer.Serialize(list, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting) actions.RemoveAllBindingOverrides();
            OverrideList list = JsonSerializer.Deserialize<OverrideList>(json);
            foreach (OverrideEntry e in list?.bindings ?? new List<OverrideEntry>())
                foreach (InputAction a in actions)
                    for (int i = 0; i < a.m_Bindings.Count; i++)
                        if (a.m_Bindings[i].id.ToString() == e.id) a.ApplyBindingOverride(i, e.path);
        }

        /// <summary>The action must be disabled, as in Unity; the operation waits once started.</summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action.enabled) throw new InvalidOperationException("Cannot rebind action '" + action + "' while it is enabled");
            if (bindingIndex < 0) bindingIndex = action.m_Bindings.FindIndex(b => !b.isComposite);
            return new RebindingOperation { action = action, bindingIndex = bindingIndex };
        }

        /// <summary>
        /// Waits for the next keyboard key or mouse button pressed on the devices; that control's path becomes the
        /// binding's override (complete), unless it matches a canceling path (cancel). Excluded controls are ignored.
        /// </summary>
        public sealed class RebindingOperation : IDisposable
        {
            static readonly List<RebindingOperation> s_Waiting = new List<RebindingOperation>();
            readonly List<string> m_Excluded = new List<string>();
            readonly List<string> m_Canceling = new List<string>();
            Action<RebindingOperation> m_OnComplete;
            Action<RebindingOperation> m_OnCancel;

            public InputAction action { get; internal set; }
            public int bindingIndex { get; internal set; }
            bool m_Started;

            public RebindingOperation WithControlsExcluding(string path) { m_Excluded.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string path) { m_Canceling.Add(path); return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (m_Started) return this;
                m_Started = true;
                s_Waiting.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!s_Waiting.Remove(this)) return;
                m_OnCancel?.Invoke(this);
            }

            public void Dispose() { s_Waiting.Remove(this); }

            internal static void UpdateAll()
            {
                if (s_Waiting.Count == 0) return;
                // Only keyboard keys and mouse buttons are candidates here, keys first, and only
                // the first one pressed in a frame is taken. Unity's rebinding also considers
                // other devices and controls such as axes and sticks.
                ButtonControl pressed = Keyboard.current.allKeys.Cast<ButtonControl>().Concat(Mouse.current.buttons).FirstOrDefault(b => b.wasPressedThisFrame);
                if (pressed == null) return;
                foreach (RebindingOperation op in s_Waiting.ToArray()) op.OnPressed(pressed);
            }

            void OnPressed(ButtonControl control)
            {
                if (m_Canceling.Any(p => InputControlPath.Matches(p, control))) { Cancel(); return; }
                if (m_Excluded.Any(p => InputControlPath.Matches(p, control))) return;
                s_Waiting.Remove(this);
                action.ApplyBindingOverride(bindingIndex, control.path);
                m_OnComplete?.Invoke(this);
            }
        }
    }

    namespace Utilities
    {
        /// <summary>A read-only view of an array.</summary>
        public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
        {
            readonly TValue[] m_Array;
            public ReadOnlyArray(TValue[] array) { m_Array = array; }
            public int Count { get { return m_Array?.Length ?? 0; } }
            public TValue this[int index] { get { return m_Array[index]; } }
            public IEnumerator<TValue> GetEnumerator() { return ((IEnumerable<TValue>)(m_Array ?? new TValue[0])).GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }

    namespace LowLevel
    {
        public static class InputState
        {
            static readonly List<KeyValuePair<InputControl, object>> s_Pending = new List<KeyValuePair<InputControl, object>>();

            /// <summary>Changes a control's value; a button's press or release is seen in the next frame.</summary>
            public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
            {
                // Buttons wait for BeginFrame here, while Unity's InputState.Change writes the
                // state right away. Other controls change at once, and a Vector2Control's x and y
                // children are kept equal to its components.
                if (control is ButtonControl) { s_Pending.Add(new KeyValuePair<InputControl, object>(control, value)); return; }
                control.m_Value = value;
                if (control is Vector2Control v2) { v2.x.m_Value = v2.m_Value.x; v2.y.m_Value = v2.m_Value.y; }
            }

            /// <summary>
            /// Applies the queued button changes and the mouse's motion at the start of a frame (frameCount is the new
            /// frame), then finds the actions' edges and lets a waiting rebinding see the presses.
            /// </summary>
            public static void BeginFrame()
            {
                foreach (KeyValuePair<InputControl, object> p in s_Pending)
                {
                    ButtonControl b = (ButtonControl)p.Key;
                    bool was = b.isPressed;
                    b.m_Value = (float)p.Value;
                    if (!was && b.isPressed) b.m_PressFrame = Time.frameCount;
                    if (was && !b.isPressed) b.m_ReleaseFrame = Time.frameCount;
                    if (b.device is Keyboard kb && b != kb.anyKey && !was && b.isPressed) kb.anyKey.m_PressFrame = Time.frameCount;
                }
                s_Pending.Clear();
                Mouse.current.BeginFrame();
                InputAction.UpdateAll();
                InputActionRebindingExtensions.RebindingOperation.UpdateAll();
            }
        }
    }
}
