using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

// we're gonna wrap any Unity incompatible stuff in here (or try to, anyway)

public struct MouseWrapper
{
    public static Mouse current
    {
        get { return Mouse.current; }
    }

    public static void SetMouse(int x, int y)
    {
        SetMouse(new Vector2(x, y));
    }

    /// <summary>
    /// Warping moves the OS cursor, and the state change makes the mouse report the new position
    /// right away.
    /// </summary>
    public static void SetMouse(Vector2 warpPosition)
    {
        current.WarpCursorPosition(warpPosition);

        InputState.Change(current.position, warpPosition);
    }
}
