using UnityEngine;

/// <summary>
/// Marks the main node of a world animation; weapon hits find the animation through it.
/// </summary>
public class ZAnimDefInstance : MonoBehaviour
{
    public AnimDef def;
}
