/*
 * Each ToUnity overload copies the library's fields across one to one. MinMax becomes a Vector2,
 * vectors and quaternions keep their component order, colours gain an alpha of 1, and name lists
 * become string arrays. The two activation overloads map enum values case by case between the
 * library's Anim enums and AnimDef's, so their numeric values need not match. Any value without a
 * case becomes Invalid.
 */
using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet.Types;
using Mech3DotNet.Types.Anim;

/// <summary>
/// Turns the game-data library's values into the Unity and AnimDef forms the game uses.
/// </summary>
public static class Conversions
{
    public static Vector2 ToUnity(MinMax v)
    {
        // The minimum goes in x and the maximum in y.
        return new Vector2(v.min, v.max);
    }

    public static Vector3 ToUnity(Vec3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static Quaternion ToUnity(Quat q)
    {
        // Unity's Quaternion constructor takes x, y, z, then w, so the library's w goes last.
        return new Quaternion(q.x, q.y, q.z, q.w);
    }

    /// <summary>
    /// Channels stay in the 0 to 1 range the data uses; alpha is 1.
    /// </summary>
    public static Color ToUnity(Rgb c)
    {
        return new Color(c.r, c.g, c.b, 1f);
    }

    /// <summary>
    /// The names of the list, in order; null for a null list.
    /// </summary>
    public static string[] ToUnity(List<NamePtr> names)
    {
        if (names == null)
            return null;
        string[] res = new string[names.Count];
        // The array keeps the list's order and length, so index i still names the same entry.
        for (int i = 0; i < names.Count; i++)
            res[i] = names[i].name;
        return res;
    }

    public static global::AnimDef.AnimActivation ToUnity(Mech3DotNet.Types.Anim.AnimActivation activation)
    {
        switch (activation)
        {
            case Mech3DotNet.Types.Anim.AnimActivation.WeaponHit:
                return global::AnimDef.AnimActivation.WeaponHit;
            case Mech3DotNet.Types.Anim.AnimActivation.CollideHit:
                return global::AnimDef.AnimActivation.CollideHit;
            case Mech3DotNet.Types.Anim.AnimActivation.WeaponOrCollideHit:
                return global::AnimDef.AnimActivation.WeaponOrCollideHit;
            case Mech3DotNet.Types.Anim.AnimActivation.OnCall:
                return global::AnimDef.AnimActivation.OnCall;
            case Mech3DotNet.Types.Anim.AnimActivation.OnStartup:
                return global::AnimDef.AnimActivation.OnStartup;
            // Library values with no case here become Invalid instead of throwing, so callers must
            // check for Invalid.
            default:
                return global::AnimDef.AnimActivation.Invalid;
        }
    }

    public static global::AnimDef.SeqActivation ToUnity(Mech3DotNet.Types.Anim.SeqActivation activation)
    {
        switch (activation)
        {
            case Mech3DotNet.Types.Anim.SeqActivation.Initial:
                return global::AnimDef.SeqActivation.Initial;
            case Mech3DotNet.Types.Anim.SeqActivation.OnCall:
                return global::AnimDef.SeqActivation.OnCall;
            // Only Initial and OnCall carry over; any other sequence activation becomes Invalid.
            default:
                return global::AnimDef.SeqActivation.Invalid;
        }
    }
}
