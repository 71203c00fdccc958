/// <summary>
/// Holds networking state for one mech: an owner Mech, a tick counter, two timers and a set of
/// last-known values (speed, aim, position, torso, heat, fire flag), with no behavior of its own.
/// </summary>
public class NBNetworkingVariables {
  public Mech owner;
  public int net_mVecTick;
  public float net_coordTimer;
  public float net_globalTimer;
  public float oldSpeedTarget;
  public float oldNodeDirection;
  public bool oldTurningSpeed_L;
  public bool oldTurningSpeed_R;
  public UnityEngine.Vector3 oldDTarget;
  public UnityEngine.Vector3 oldAimPoint;
  public float oldSpeed;
  public float oldYSpeed;
  public bool oldNeedFire1;
  public float oldPosX;
  public float oldPosY;
  public float oldPosZ;
  public float oldTorsoX;
  public float oldTorsoY;
  public float oldHeat;
  public float oldTSspeed;
  bool doSet;
}
