/*
 * Each frame the component stays on its mech's torso and counts down its reload. Once ready, it
 * scans the weapons of every enemy unit for live projectiles that carry a Projectile component,
 * takes the closest one, shows an explosion there and hands that projectile to its weapon's
 * deletion pool. The component destroys itself as soon as its critical, variant or mech is missing
 * or the mech is being deleted.
 */
using UnityEngine;

/// <summary>
/// Anti-missile system of a mech: while its critical works and the mech has power, it shoots down
/// the nearest enemy missile within range, one every quarter second.
/// </summary>
public class AMS : MonoBehaviour
{
    public Critical critical;

    const float range = 60f;
    const float reloadTime = 0.25f;
    float reload;

    void Update()
    {
        Mech mech = critical != null && critical.ownerVariant != null ? critical.ownerVariant.mechUser : null;
        if (mech == null || mech.inDeletionProcess)
        {
            Destroy(gameObject);
            return;
        }
        if (mech.torso == null)
            return;
        transform.position = mech.torso.position;
        // Counts down toward zero without going below it, so a ready system stays at 0 instead of
        // going negative.
        reload = Mathf.MoveTowards(reload, 0, Time.deltaTime);
        if (reload > 0 || !critical.functional || !mech.power)
            return;
        Weapon.ProjectileDef nearest = null;
        // Starting the best distance at range means a projectile counts only when it is strictly
        // closer than 60 units.
        float nearestDistance = range;
        foreach (UnitEntity u in Main.reader.units)
        {
            if (u.iff == null || mech.iff == null || !u.iff.IsEnemy(mech.iff))
                continue;
            foreach (Weapon w in u.weapons.Values)
            {
                foreach (Weapon.ProjectileDef p in w.projectiles)
                {
                    if (p.deleted || p.bullet == null || p.bullet.GetComponent<Projectile>() == null)
                        continue;
                    float d = Vector3.Distance(p.bullet.position, transform.position);
                    if (d < nearestDistance)
                    {
                        nearest = p;
                        nearestDistance = d;
                    }
                }
            }
        }
        if (nearest != null)
        {
            ParticleMachine.QuickExplosion(false).transform.position = nearest.bullet.position;
            // The deleted flag is set as well as queuing the deletion, so any later scan in the
            // same frame skips this projectile at the deleted check.
            nearest.weapon.projectileDeletionPool.Add(nearest);
            nearest.deleted = true;
            reload = reloadTime;
        }
    }
}
