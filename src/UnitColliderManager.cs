using UnityEngine;

/// <summary>
/// Gives a mech its hit locations: the torso box (centre, sides, rear and head by where it is hit)
/// and a box along each arm and leg, all on the Mech layer.
/// </summary>
public class UnitColliderManager : UnitComponent
{
    public UnitEntity owner;

    void Start()
    {
        Mech mech = owner != null ? owner.mechOwner : null;
        if (mech == null)
            return;
        UnitColliderPart torsoPart = mech.torso.gameObject.AddComponent<UnitColliderPart>();
        torsoPart.owner = this;
        torsoPart.part = Critical.ArmorPointLocation.TorsoC;
        AddLimb(mech.larm, mech.lhand, Critical.ArmorPointLocation.ArmL);
        AddLimb(mech.rarm, mech.rhand, Critical.ArmorPointLocation.ArmR);
        AddLimb(mech.lThigh, mech.lFoot, Critical.ArmorPointLocation.LegL);
        AddLimb(mech.rThigh, mech.rFoot, Critical.ArmorPointLocation.LegR);
    }

    /// <summary>
    /// A box from one bone to another, as thick as 40% of its length (at least 1).
    /// </summary>
    void AddLimb(Transform from, Transform to, Critical.ArmorPointLocation location)
    {
        if (from == null || to == null)
            return;
        GameObject g = new GameObject(location + " collider");
        g.layer = LayerMask.NameToLayer("Mech");
        g.transform.SetParent(from, false);
        Vector3 span = to.position - from.position;
        float length = Mathf.Max(span.magnitude, 1f);
        g.transform.position = from.position + span / 2;
        if (span.sqrMagnitude > 0)
            g.transform.rotation = Quaternion.LookRotation(span);
        float thickness = Mathf.Max(length * 0.4f, 1f);
        g.AddComponent<BoxCollider>().size = new Vector3(thickness, thickness, length);
        UnitColliderPart part = g.AddComponent<UnitColliderPart>();
        part.owner = this;
        part.part = location;
    }
}
