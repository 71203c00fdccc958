// Stand-in for Unity's Input System package: keyboard and mouse state that a host sets (InputState.Change,
// ButtonControl.SetPressed), with per-frame pressed/released edges.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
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
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path { get { return "<" + device?.GetType().Name + ">/" + name; } }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;
        public TValue ReadValue() { return m_Value; }
        public TValue value { get { return m_Value; } }
    }

    public class ButtonControl : InputControl<float>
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
        public ButtonControl x { get; } = new ButtonControl();
        public ButtonControl y { get; } = new ButtonControl();
    }

    public abstract class InputDevice
    {
        public bool added { get { return true; } }
        public string displayName { get { return GetType().Name; } }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };

        Mouse()
        {
            foreach (InputControl c in new InputControl[] { position, delta, leftButton, rightButton, middleButton, scroll }) c.device = this;
        }

        public void WarpCursorPosition(Vector2 position) { this.position.m_Value = position; }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        public ButtonControl anyKey { get; } = new ButtonControl { name = "anyKey" };

        Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) m_Keys[k] = new KeyControl { name = k.ToString(), keyCode = k, device = this };
            anyKey.device = this;
        }

        public KeyControl this[Key key] { get { return m_Keys[key]; } }
        internal IEnumerable<KeyControl> allKeys { get { return m_Keys.Values; } }
    }

    namespace LowLevel
    {
        public static class InputState
        {
            static readonly List<KeyValuePair<InputControl, object>> s_Pending = new List<KeyValuePair<InputControl, object>>();

            /// <summary>Changes a control's value; a button's press or release is seen in the next frame.</summary>
            public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
            {
                if (control is ButtonControl) s_Pending.Add(new KeyValuePair<InputControl, object>(control, value));
                else control.m_Value = value;
            }

            /// <summary>Applies the queued button changes at the start of a frame (frameCount is the new frame).</summary>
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
            }
        }
    }
}
