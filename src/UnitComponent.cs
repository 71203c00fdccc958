using UnityEngine;

/// <summary>
/// Base of the components that make up a unit.
/// </summary>
public class UnitComponent : MonoBehaviour
{
}
