using UnityEngine;

/// <summary>
/// A mission vehicle (a clone of its world model): a unit on the radar with a team, that the AI can
/// target.
/// </summary>
public class Vehicle : MonoBehaviour
{
    public enum VehicleType { MFB, Harasser, Bulldog, TTruck, APC }
    public VehicleType type;

    UnitEntity _unit;
    public UnitEntity unit
    {
        get
        {
            return UnitEntity.Of(this, UnitEntity.UnitType.Vehicle, ref _unit);
        }
    }

    public IFF iff
    {
        get
        {
            return unit.iff;
        }
        set
        {
            unit.iff = value;
        }
    }
}
