using UnityEngine;

/// <summary>
/// One hit location of a unit. Damage lands on the armour of its location, then the internals;
/// heat and knockback go to the mech, and the hit is told to the other clients.
/// </summary>
public class UnitColliderPart : MonoBehaviour
{
    public UnitColliderManager owner;
    public Critical.ArmorPointLocation part;

    public UnitEntity unit { get { return owner != null ? owner.owner : null; } }
    public Mech mechOwner { get { return unit != null ? unit.mechOwner : null; } }

    /// <summary>
    /// Applies a hit at localPoint (in this part's space). The torso part sorts the hit into
    /// centre, left, right, head and rear by where it lands on the torso box.
    /// </summary>
    public void Damage(Weapon fromWeapon, float damage, float heat, Vector3 knockback, Critical.ArmorPointLocation location, Vector3 localPoint, bool broadcast)
    {
        Mech mech = mechOwner;
        if (mech == null)
        {
            if (unit != null && unit.turretOwner != null)
                unit.turretOwner.health = Mathf.MoveTowards(unit.turretOwner.health, 0, damage);
            return;
        }
        if (location == Critical.ArmorPointLocation.TorsoC)
            location = TorsoLocation(mech, localPoint);
        // A remote mech's internals (criticals, limb loss, destruction) are left to the client that runs it.
        mech.variant.AddArmor_Damage(location, damage, !mech.remoteAIorOnlinePlayer, null, broadcast);
        if (heat > 0)
            mech.heat += Main.heatMultiplier * heat;
        mech.ImpactForceApply(localPoint, knockback);
        // The client that runs the mech applies the hit to its own copy.
        if (broadcast && Main.reader.networked && mech.remoteAIorOnlinePlayer)
        {
            mech.Network_DamageSend(damage, knockback, location, localPoint);
            if (heat > 0)
                mech.Network_InflictedHeatSend(heat);
        }
    }

    /// <summary>
    /// The mech faces the torso's -z, so hits on +z are rear hits; the third of the box on the left
    /// arm's side is the left torso, the opposite third the right, and the top of the middle the head.
    /// </summary>
    Critical.ArmorPointLocation TorsoLocation(Mech mech, Vector3 localPoint)
    {
        BoxCollider box = mech.torsoCollider;
        Vector3 center = box != null ? box.center : Vector3.zero;
        Vector3 size = box != null ? box.size : Vector3.one;
        float leftSign = 1;
        if (mech.larm != null && transform.InverseTransformPoint(mech.larm.position).x < 0)
            leftSign = -1;
        float side = (localPoint.x - center.x) / Mathf.Max(size.x / 2, 0.001f) * leftSign;
        bool rear = localPoint.z > center.z;
        if (side > 1f / 3f)
            return rear ? Critical.ArmorPointLocation.TorsoL_B : Critical.ArmorPointLocation.TorsoL;
        if (side < -1f / 3f)
            return rear ? Critical.ArmorPointLocation.TorsoR_B : Critical.ArmorPointLocation.TorsoR;
        if (localPoint.y - center.y > size.y * 0.3f)
            return Critical.ArmorPointLocation.Head;
        return rear ? Critical.ArmorPointLocation.TorsoC_B : Critical.ArmorPointLocation.TorsoC;
    }
}
