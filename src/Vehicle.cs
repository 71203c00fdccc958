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
            if (_unit == null)
            {
                _unit = gameObject.AddComponent<UnitEntity>();
                _unit.unitType = UnitEntity.UnitType.Vehicle;
                _unit.owner = this;
                _unit.SetUp();
            }
            return _unit;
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
