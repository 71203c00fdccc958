using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An AI gun emplacement on a world node: turns within its yaw limits toward the nearest enemy it
/// can reach and fires its weapons. At zero health it runs its destroy animation and stops.
/// </summary>
public class Turret : MonoBehaviour
{
    static Dictionary<string, TurretProfile> _turrets;
    /// <summary>
    /// The profiles read from the main archive's aiTurrets block, by the node-name part they match.
    /// </summary>
    public static Dictionary<string, TurretProfile> Turrets
    {
        get
        {
            if (_turrets == null)
                _turrets = new Dictionary<string, TurretProfile>();
            return _turrets;
        }
    }

    public TurretProfile profile;
    public float health;
    public List<Weapon> weapons = new List<Weapon>();

    UnitEntity _unit;
    public UnitEntity unit
    {
        get
        {
            return UnitEntity.Of(this, UnitEntity.UnitType.Turret, ref _unit);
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

    /// <summary>
    /// Degrees per second the turret turns.
    /// </summary>
    const float turnRate = 45f;
    /// <summary>
    /// Weapons fire once the target is this many degrees or less off the turret's aim.
    /// </summary>
    const float fireAngle = 5f;

    float baseYaw;
    float yaw;
    bool destroyed;

    void Start()
    {
        baseYaw = transform.localEulerAngles.y;
        if (profile != null)
        {
            health = profile.health;
            // Every collider of the turret's model takes hits for the turret.
            UnitColliderManager hitManager = gameObject.AddComponent<UnitColliderManager>();
            hitManager.owner = unit;
            foreach (Collider c in GetComponentsInChildren<Collider>())
                c.gameObject.AddComponent<UnitColliderPart>().owner = hitManager;
            foreach (int id in profile.weaponIds)
            {
                Weapon w = MountWeapon(id);
                if (w != null)
                    weapons.Add(w);
            }
        }
    }

    Weapon MountWeapon(int id)
    {
        CriticalBlueprint blueprint;
        if (!Main.vault.stockpile.TryGetValue(id, out blueprint))
            return null;
        Firepoint fp = gameObject.AddComponent<Firepoint>();
        fp.owner = unit;
        // The turret's unit owns the item, so the weapon finds the turret through it.
        Critical crit = new Critical { blueprint = blueprint, owner = unit };
        return Weapon.Mount(crit, fp);
    }

    void Update()
    {
        if (destroyed || profile == null)
            return;
        if (health <= 0f)
        {
            destroyed = true;
            unit.target = null;
            if (profile.destroyAnimation != null)
                profile.destroyAnimation.StartSequences(AnimDef.SeqActivation.Initial);
            return;
        }

        UnitEntity enemy = NearestEnemy();
        unit.target = enemy;
        if (enemy == null)
            return;

        // The wanted yaw is measured in the parent's space, from the yaw the turret was placed at.
        Vector3 toEnemy = enemy.transform.position - transform.position;
        if (transform.parent != null)
            toEnemy = transform.parent.InverseTransformDirection(toEnemy);
        float wanted = Mathf.DeltaAngle(baseYaw, Mathf.Atan2(toEnemy.x, toEnemy.z) * Mathf.Rad2Deg);
        float clamped = Mathf.Clamp(wanted, -profile.yawLimit.l, profile.yawLimit.r);
        yaw = Mathf.MoveTowards(yaw, clamped, turnRate * Time.deltaTime);
        Vector3 e = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(e.x, baseYaw + yaw, e.z);

        // Shots leave along a gun's back axis, so each gun's back is turned to the target's body.
        Vector3 aim = enemy.mainBody.position;
        unit.aimPoint.position = aim;
        foreach (Weapon w in weapons)
            w.firePoint.gun.rotation = Quaternion.LookRotation(w.firePoint.gun.position - aim);
        if (Mathf.Abs(wanted - yaw) <= fireAngle)
            foreach (Weapon w in weapons)
                w.Fire();
    }

    /// <summary>
    /// The nearest live enemy unit within the longest weapon range. A turret without weapons has
    /// no reach and picks no target.
    /// </summary>
    UnitEntity NearestEnemy()
    {
        float reach = 0f;
        foreach (Weapon w in weapons)
            reach = Mathf.Max(reach, w.actualRange);
        UnitEntity best = null;
        float bestDist = reach;
        foreach (UnitEntity u in Main.reader.units)
        {
            if (u == unit || !u.alive || !iff.IsEnemy(u.iff))
                continue;
            float d = Vector3.Distance(u.transform.position, transform.position);
            if (d <= bestDist)
            {
                bestDist = d;
                best = u;
            }
        }
        return best;
    }
}

/// <summary>
/// One row of the aiTurrets block: yaw limits in degrees either side, weapons, health and the
/// animation that plays when the turret is destroyed.
/// </summary>
public class TurretProfile
{
    public class YawLimit
    {
        public float l;
        public float r;
    }
    public string name;
    public YawLimit yawLimit = new YawLimit { l = 180f, r = 180f };
    public List<int> weaponIds = new List<int>();
    public float health;
    public AnimDef destroyAnimation;
}
