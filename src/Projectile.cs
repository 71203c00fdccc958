using UnityEngine;

/// <summary>
/// Marks a flying missile with its shot, so anti-missile systems can find and stop it.
/// </summary>
public class Projectile : MonoBehaviour
{
    public Weapon.ProjectileDef pdef;
}
