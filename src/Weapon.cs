/*
 * Weapon turns fire requests for one mounted Critical at a Firepoint into projectiles, laser
 * beams, sounds, heat and missile lock state. Fire checks recharge and ammo. For lasers, gauss
 * cannons, bullet cannons and missile launchers it queues a BurstFireTask, which later calls
 * ProjectileDef.Shoot once per shell or keeps one soloBeam alive; other types call Shoot at once.
 * Update steps by Time.deltaTime: it refills recharge, tracks missile lock, steps every live
 * ProjectileDef and BurstFireTask, and only after those loops removes the items that queued
 * themselves for deletion. Most stats come from the blueprint's definition unless loaded ammo
 * overrides them, and ProjectileDef also holds the static Collide helpers that send damage to
 * units or to animated scenery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Weapon
{
    /// <summary>
    /// Holds the unit's targetMainBody as of the last Update; when the unit switches target, Update
    /// sees the mismatch, resets lockOn to 0 and stores the new one.
    /// </summary>
    Transform target;

    Light _muzzleLight;

    /// <summary>
    /// Trail materials shared by every weapon; Shoot builds the gauss and PPC ones on first use and
    /// reuses them for every later shot.
    /// </summary>
    public static Material material_gaussTrail;
    public static Material material_ppcTrail;
    public static Material material_plasmaTrail;
    /// <summary>
    /// The mounted Critical. Its blueprint decides the weapon type and most stats, and its
    /// currentAmmo and unlimitedAmmo decide whether ammo applies. Most members read it without a
    /// null check, and Mount only builds a Weapon for a non-null Critical.
    /// </summary>
    public Critical crit;
    Critical _ammoUsed;
    public Firepoint firePoint;
    float burstDelta;
    /// <summary>
    /// Readiness from 0 to 1. Fire needs it at 1, and Update moves it back toward 1 at recycleSpeed
    /// per second.
    /// </summary>
    public float recharge;
    /// <summary>
    /// Missile lock progress, compared with the blueprint's customFloat9. Update raises and lowers
    /// it by 1 per second, and Shoot only gives a missile a tracked target when it is at or above
    /// that limit.
    /// </summary>
    public float lockOn;
    /// <summary>
    /// Set when a laser beam ends. Fire skips the beam and burst types while it is set, and Update
    /// clears it once recharge is back at 1.
    /// </summary>
    public bool waitForFullRecharge;

    /// <summary>
    /// Source added to the firepoint by StreamSound; it is created once and replayed while a laser
    /// beam is held.
    /// </summary>
    AudioSource audStream;
    /// <summary>
    /// The last clip played by PlayAudioFinal or FlamerSoundSetup; Shoot replays it at each bullet
    /// cannon round.
    /// </summary>
    public ZSound audStreamSingle;
    /// <summary>
    /// Per-type firing sounds shared by all weapons, filled lazily by the snd_ properties below.
    /// </summary>
    static ZSound _snd_ppc;
    static ZSound _snd_gauss;
    static ZSound _snd_laser1;
    static ZSound _snd_laser2;
    static ZSound _snd_laser4;
    static ZSound _snd_laserP;
    static ZSound _snd_miss1;
    static ZSound _snd_miss2;
    static ZSound _snd_miss4;
    static ZSound _snd_miss5;
    static ZSound _snd_miss6;
    static ZSound _snd_miss10;
    static ZSound _snd_miss15;
    static ZSound _snd_miss20;
    static ZSound _snd_mgun;
    static ZSound _snd_ac2;
    static ZSound _snd_ac5;
    static ZSound _snd_ac10;
    static ZSound _snd_ac20;
    static ZSound _snd_mortar;
    static ZSound _snd_flamer;
    AudioSource _recycleSound;

    /// <summary>
    /// The single live laser beam. It is created by BurstFireTask.Update on the beam's first frame
    /// and cleared when the beam timer reaches 0. While it exists, Fire does not start a new burst
    /// but keeps the running tasks firing.
    /// </summary>
    public ProjectileDef soloBeam;
    /// <summary>
    /// Live projectiles stepped by Update, and the ones that finished this frame. Finished ones are
    /// queued rather than removed, so the foreach in Update is not changed while it runs.
    /// </summary>
    List<ProjectileDef> _projectiles;
    List<ProjectileDef> _projectileDeletionPool;

    /// <summary>
    /// Same split for burst tasks: a task adds itself to the deletion list and Update removes it
    /// after the task loop.
    /// </summary>
    List<BurstFireTask> _burstFireTasks;
    List<BurstFireTask> _burstFireTaskDel;

    /// <summary>
    /// Owner caches filled on the first successful lookup through variant; a null result is looked
    /// up again on the next access.
    /// </summary>
    Mech _mechOwner;
    Vehicle _vehicleOwner;
    Turret _turretOwner;

    /// <summary>
    /// Set by Fire when the loaded ammo Critical's own type is MissileLauncher; once true, Fire
    /// treats the beam and burst types as having no ammo.
    /// </summary>
    public bool OSdepleted;

    /// <summary>
    /// Created lazily as a point light parented at the firepoint, dark until a shot sets its
    /// intensity; returns null while there is no firepoint. Update then fades it toward 0 for
    /// lasers, bullet cannons and missile launchers.
    /// </summary>
    public Light muzzleLight
    {
        get
        {
            if (_muzzleLight == null && firePoint != null)
            {
                GameObject ml_artificialGO = new GameObject("Muzzle Light");
                _muzzleLight = ml_artificialGO.AddComponent<Light>();
                _muzzleLight.type = LightType.Point;
                _muzzleLight.range = 240;
                _muzzleLight.color = new Color(1, 0.82f, 0.25f, 1);
                _muzzleLight.intensity = 0;
                ml_artificialGO.transform.SetParent(firePoint.transform);
                ml_artificialGO.transform.localPosition = Vector3.zero;
            }
            return _muzzleLight;
        }
    }
    /// <summary>
    /// Salvo timer value between shells, taken from the ammo. Without ammo, or with unlimited ammo,
    /// it is 0, which makes BurstFireTask release the whole salvo in one frame.
    /// </summary>
    public float fireDelta
    {
        get
        {
            if (ammoUsed != null)
                return ammoUsed.ammoFireDelta;
            else
                return 0;
        }
    }
    /// <summary>
    /// Speed factor for a mech owner: absoluteSpeed passed through Main.Remap with 0 to 27 mapped
    /// to 0 to 1; non-mech owners get 1. The laser beam uses it each frame to scale how much of its
    /// random spread is applied.
    /// </summary>
    public float coneOfFire_SpeedMult
    {
        get
        {
            Mech mowner = mechOwner;
            if (mowner != null)
            {
                return Main.Remap(mowner.mNode.absoluteSpeed, 0, 27, 0, 1);
            }
            return 1;
        }
    }
    /// <summary>
    /// Maximum spread in degrees, used by Shoot and FireOne as the pitch range after a random roll.
    /// It multiplies the blueprint's customFloat12 and customFloat11 by the owner's speed factor
    /// and cuts it to a tenth when the mech has tc set; lasers also scale it by their fire time
    /// through Main.Remap. For example 2 * 1.5 * speed 0.5 * 0.1 gives 0.15 degrees. Types not
    /// listed get no spread.
    /// </summary>
    public float coneOfFire
    {
        get
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Laser:
                    float tcMult = 1;
                    float speedMult = 1;
                    Mech mowner = mechOwner;
                    if (mowner != null)
                    {
                        if (mowner.tc)
                            tcMult = .1f;
                        speedMult = Main.Remap(mowner.mNode.absoluteSpeed, 0, 27, 0, 1);
                    }
                    return crit.blueprint.customFloat12 * crit.blueprint.customFloat11 * speedMult * Main.Remap(laserFireTime, 0.125f, 2, 1, 0.2f) * tcMult;
                case CriticalBlueprint.SpecificType.BulletCannon:
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                case CriticalBlueprint.SpecificType.ParticleCannon:
                    tcMult = 1;
                    speedMult = 1;
                    mowner = mechOwner;
                    if (mowner != null)
                    {
                        if (mowner.tc)
                            tcMult = .1f;
                        speedMult = Main.Remap(mowner.mNode.absoluteSpeed, 0, 27, 0, 1);
                    }
                    return crit.blueprint.customFloat12 * crit.blueprint.customFloat11 * speedMult * tcMult;
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// Size class for ballistic shells. Damage per shell, ammo damage over shellCount, goes through
    /// Main.Remap from 0.4..20 onto 0.25..1.5 and is kept at least 0.01. MainSound and the hit code
    /// pick clips by the bands 0.25, 0.5, 0.75, 1 and 1.5, and Shoot scales the bullet by it.
    /// Without ballistic ammo it is 1.
    /// </summary>
    float bulletSize
    {
        get
        {
            float returnMod = 1;
            if (crit.currentAmmo != null && crit.currentAmmo.blueprint.specificType == CriticalBlueprint.SpecificType.BallisticAmmo)
            {
                float modMin = 0.4f;
                float modMax = 20f;
                returnMod = Main.Remap(ammoUsed.blueprint.ammoDamage / shellCount, modMin, modMax, .25f, 1.5f);
                returnMod = Mathf.Clamp(returnMod, 0.01f, float.PositiveInfinity);
            }
            return returnMod;
        }
    }
    /// <summary>
    /// Owner heat after one more shot: shellCount shells' worth of definition heat when ammo is
    /// used, one shell's worth otherwise, added to mechOwner's current heat.
    /// </summary>
    public float heatIfFired
    {
        get
        {
            if (ammoUsed != null)
            {
                return mechOwner.heat + def.vHeat(shellCount);
            }
            else
            {
                return mechOwner.heat + def.vHeat(1);
            }
        }
    }
    /// <summary>
    /// True when the owner's aim point lies within threshold degrees of the barrel. The barrel
    /// points along the gun's local -Z, so the aim point is taken into gun space and compared with
    /// -Vector3.forward. Without a mech owner or firepoint it is false.
    /// </summary>
    public bool GunCentered(float threshold = 5)
    {
        if (mechOwner != null && firePoint != null)
        {
            Vector3 localsPos = firePoint.gun.InverseTransformPoint(mechOwner.aimPoint.position);
            if (Vector3.Angle(-Vector3.forward, localsPos) <= threshold)
                return true;
            return false;
        }
        return false;
    }
    /// <summary>
    /// Returns a point at the same distance from the gun as inputCoordinate, but turned so it is at
    /// most threshold degrees off the barrel. The gun transform serves as scratch space: it is
    /// flipped, turned toward the target by a limited angle, used to rebuild the point, and then
    /// restored. Without a firepoint the input comes back unchanged.
    /// </summary>
    public Vector3 ClampFinalPoint(Vector3 inputCoordinate, float threshold = 5)
    {
        if (firePoint != null)
        {
            Quaternion currKey1 = firePoint.gun.rotation;
            // Flipping forward makes +Z follow the barrel, which points along local -Z, so LookAt
            // and RotateTowards work in the barrel's frame.
            firePoint.gun.forward *= -1;
            Quaternion key1 = firePoint.gun.rotation;
            firePoint.gun.LookAt(inputCoordinate, firePoint.gun.up);
            Quaternion key2 = firePoint.gun.rotation;
            // RotateTowards limits the turn; with threshold 90, a point straight behind the barrel
            // ends up only 90 degrees off it.
            firePoint.gun.rotation = Quaternion.RotateTowards(key1, key2, threshold);
            Vector3 localsPos = firePoint.gun.InverseTransformPoint(inputCoordinate);
            float mag = localsPos.magnitude;
            // Dropping x and y and rescaling to the original length puts the point on the clamped
            // axis at the input's distance; a point 100 units away ends 100 units along that axis.
            localsPos.x = 0;
            localsPos.y = 0;
            localsPos = localsPos.normalized * mag;
            localsPos = firePoint.gun.TransformPoint(localsPos);
            // The saved rotation is restored, so callers see the gun exactly as it was.
            firePoint.gun.rotation = currKey1;
            return localsPos;
        }
        return inputCoordinate;
    }
    static Gradient _gradient_ppcTrail;

    /// <summary>
    /// Shared colour gradient for the gauss and PPC trails, built once. It is white throughout;
    /// alpha rises from 0 to 1 by 1% of the trail, holds to 75% and fades to 0 at the end.
    /// </summary>
    public static Gradient gradient_ppcTrail
    {
        get
        {
            if (_gradient_ppcTrail == null)
            {
                _gradient_ppcTrail = new Gradient();

                GradientColorKey[] colorKeys = new GradientColorKey[2];
                GradientAlphaKey[] alphaKeys = new GradientAlphaKey[4];

                colorKeys[0].color = Color.white;
                colorKeys[0].time = 0;
                colorKeys[1].color = Color.white;
                colorKeys[1].time = 1;

                alphaKeys[0].alpha = 0;
                alphaKeys[0].time = 0;
                alphaKeys[1].alpha = 1;
                alphaKeys[1].time = 0.01f;
                alphaKeys[2].alpha = 1;
                alphaKeys[2].time = 0.75f;
                alphaKeys[3].alpha = 0;
                alphaKeys[3].time = 1;

                _gradient_ppcTrail.SetKeys(colorKeys, alphaKeys);
            }
            return _gradient_ppcTrail;
        }
    }

    /// <summary>
    /// Ballistic definition of the mounted blueprint, null only when crit is null. Range, velocity,
    /// recycle time, beam time, heat and damage come from it.
    /// </summary>
    public ZBallistic def
    {
        get
        {
            if (crit != null)
            {
                return crit.blueprint.weaponDfn;
            }
            return null;
        }
    }
    /// <summary>
    /// The loaded ammo Critical, or null when ammo is unlimited. Many members take null as the
    /// no-ammo case and fall back to blueprint or definition values. It is also null when ammo is
    /// limited but nothing is loaded.
    /// </summary>
    public Critical ammoUsed
    {
        get
        {
            if (!crit.unlimitedAmmo)
                return crit.currentAmmo;
            return null;
        }
    }
    /// <summary>
    /// Recoil per projectile. Ammo recoil is split across shellCount, floored at 1, and scaled by
    /// ammo type: ballistic recoil 3 in a two-shell bullet cannon gives 3 / 2 * 100 = 150, while
    /// gauss cannons scale by 20. Without ammo, particle and plasma cannons use five times the
    /// blueprint recoil and others the definition's. Shoot turns it into torso twist.
    /// </summary>
    public float recoil
    {
        get
        {
            if (ammoUsed != null)
            {
                switch (ammoUsed.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.PlasmaAmmo:
                        return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount);
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 250;
                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                        if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.GaussCannon)
                        {
                            return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 20;
                        }
                        else
                        {
                            return ammoUsed.blueprint.recoil / Mathf.Max(1, shellCount) * 100;
                        }
                    default:
                        return 0;
                }
            }
            else
            {
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        return crit.blueprint.recoil * 5;
                    default:
                        return def.recoil;
                }
            }
        }
    }
    /// <summary>
    /// Knockback strength of a shot, which the hit code splits by shellCount again. Ballistic ammo
    /// is split over shellCount and scaled by 400, or 200 for gauss. Missile ammo uses its
    /// projectilesPerShot and a factor of 500, so impactForce 2 with 10 projectiles gives 2 * 500 /
    /// 10 = 100. Particle cannons without ammo use ten times the blueprint value.
    /// </summary>
    public float impactForce
    {
        get
        {
            if (ammoUsed != null)
            {
                switch (ammoUsed.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                        if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.GaussCannon)
                        {
                            return ammoUsed.blueprint.impactForce / Mathf.Max(1, shellCount) * 200;
                        }
                        else
                        {
                            return ammoUsed.blueprint.impactForce * 400 / Mathf.Max(1, shellCount);
                        }
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        return ammoUsed.blueprint.impactForce * 500 / Mathf.Max(1, ammoUsed.blueprint.projectilesPerShot);
                    default:
                        return ammoUsed.blueprint.impactForce / Mathf.Max(1, ammoUsed.blueprint.projectilesPerShot);
                }
            }
            else
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.ParticleCannon)
                    return crit.blueprint.impactForce * 10;
                return def.impact_force;
            }
        }
    }
    /// <summary>
    /// Missile ammo supplies its own speed in customFloat6, and acceleration below reads
    /// customFloat7. Every other case uses the definition, and no definition gives 0.
    /// </summary>
    public float velocity
    {
        get
        {
            if (def != null)
            {
                if (ammoUsed != null && ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
                    return ammoUsed.blueprint.customFloat6;
                return def.velocity;
            }
            else
            {
                return 0;
            }
        }
    }
    public float acceleration
    {
        get
        {
            if (def != null)
            {
                if (ammoUsed != null && ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
                    return ammoUsed.blueprint.customFloat7;
                return def.acceleration;
            }
            else
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// Projectiles per shot. Bullet and gauss cannons take it from the ammo and get 0 when no ammo
    /// applies; missile launchers use their own projectilesPerShot; every other type fires 1.
    /// BurstFireTask uses it as the salvo size, and several stats divide by it.
    /// </summary>
    public int shellCount
    {
        get
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.BulletCannon:
                case CriticalBlueprint.SpecificType.GaussCannon:
                    if (ammoUsed != null)
                        return ammoUsed.blueprint.projectilesPerShot;
                    else
                        return 0;
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    return crit.blueprint.projectilesPerShot;
                default:
                    return 1;
            }
        }
    }
    /// <summary>
    /// Whatever owns the Critical, typed as object; the owner lookups below test it as a Variant or
    /// a UnitEntity.
    /// </summary>
    public object variant
    {
        get
        {
            if (crit != null)
                return crit.owner;
            return null;
        }
    }
    /// <summary>
    /// Update applies this as a rate per second, so a larger recycleTime means a faster recharge;
    /// 0.5 takes 2 seconds from empty.
    /// </summary>
    public float recycleSpeed
    {
        get
        {
            return def.recycleTime;
        }
    }
    /// <summary>
    /// Beam duration in seconds; the beam timer, per-frame damage, heat and taper all divide by it.
    /// </summary>
    public float laserFireTime
    {
        get
        {
            return def.u_fire_time;
        }
    }
    /// <summary>
    /// Builds a Weapon for a Critical at a firepoint, fully charged so it can fire at once; a null
    /// Critical gives null. The firepoint may be null, and then Fire does nothing.
    /// </summary>
    public static Weapon Mount(Critical wcrit, Firepoint nfirePoint)
    {
        Weapon weapon0 = null;
        if (wcrit != null)
        {
            weapon0 = new Weapon();
            weapon0.crit = wcrit;
            weapon0.firePoint = nfirePoint;
            weapon0.recharge = 1f;
        }
        return weapon0;
    }

    /// <summary>
    /// Does nothing unless the Critical is functional and recharge is full. Laser, gauss, bullet
    /// cannon and missile launcher shots go to a BurstFireTask, which resets recharge itself. Every
    /// other type fires one projectile straight away and resets recharge here.
    /// </summary>
    public void Fire()
    {
        if (crit.functional && recharge >= 1)
        {
            if (firePoint != null)
            {
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        // A live soloBeam means a laser is mid-beam; the running tasks are kept
                        // firing and the held sound continues instead of a new task starting.
                        if (soloBeam == null)
                        {
                            if (!waitForFullRecharge)
                            {
                                bool fire = false;
                                // Unlimited ammo fires without counting. Otherwise ammo must be
                                // loaded, have rounds left and not be marked OSdepleted.
                                if (crit.unlimitedAmmo)
                                    fire = true;
                                else if (!crit.unlimitedAmmo && crit.currentAmmo != null && !OSdepleted && crit.currentAmmo.ammoRounds > 0)
                                {
                                    fire = crit.currentAmmo.ammoRounds > 0;
                                    // Rounds only need to be above zero, so missile ammo loses a
                                    // whole salvo at once and the count can go below zero; 3
                                    // rounds with a 10-shell launcher leave -7. Any count at or
                                    // below zero stops later shots.
                                    switch (crit.currentAmmo.blueprint.specificType)
                                    {
                                        case CriticalBlueprint.SpecificType.MissileLauncher:
                                            OSdepleted = true;
                                            break;
                                        case CriticalBlueprint.SpecificType.MissileAmmo:
                                            crit.currentAmmo.ammoRounds -= shellCount;
                                            break;
                                        default:
                                            crit.currentAmmo.ammoRounds -= 1;
                                            break;
                                    }
                                }
                                // BurstFire queues the shells or the beam, and MainSound plays the
                                // firing sound now, before any projectile exists.
                                if (fire)
                                {
                                    BurstFireTask.BurstFire(this);
                                    MainSound();
                                }
                            }
                        }
                        else
                        {
                            foreach (BurstFireTask task in burstFireTasks)
                            {
                                task.laserFiring = true;
                                StreamSound();
                            }
                        }
                        break;
                    default:
                        // For the other types, a missing ammo Critical or an empty count blocks
                        // the shot, while unlimited ammo (ammoUsed null) always fires.
                        bool works = true;
                        if (ammoUsed != null)
                        {
                            if (crit.currentAmmo != null)
                            {
                                if (crit.currentAmmo.ammoRounds > 0)
                                {
                                    works = crit.currentAmmo.ammoRounds > 0;
                                    crit.currentAmmo.ammoRounds -= 1;
                                }
                                else
                                {
                                    works = false;
                                }
                            }
                            else
                            {
                                works = false;
                            }
                        }
                        if (works)
                        {
                            ProjectileDef.Shoot(this);
                            MainSound();
                        }
                        // Recharge resets even when nothing fired, so an empty weapon still waits
                        // a full recycle before it tries again.
                        recharge = 0;
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Picks a firing clip from the weapon type, and for missiles and bullet cannons from salvo
    /// size or bulletSize. The ammo and no-ammo branches list different types, so a type only plays
    /// a sound in the branch that matches how it is loaded.
    /// </summary>
    void MainSound()
    {
        if (ammoUsed != null)
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.GaussCannon:
                    PlayAudioFinal(snd_gauss);
                    break;
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    // Salvo bands: 1, 2, up to 4, 5, 6, up to 10, up to 15, then the largest clip.
                    // A salvo of 3 uses snd_miss4 and a salvo of 12 uses snd_miss15.
                    int SALVO = crit.blueprint.projectilesPerShot;
                    ZSound soundz = null;
                    if (SALVO == 1)
                        soundz = snd_miss1;
                    else if (SALVO == 2)
                        soundz = snd_miss2;
                    else if (SALVO <= 4)
                        soundz = snd_miss4;
                    else if (SALVO <= 5)
                        soundz = snd_miss5;
                    else if (SALVO <= 6)
                        soundz = snd_miss6;
                    else if (SALVO <= 10)
                        soundz = snd_miss10;
                    else if (SALVO <= 15)
                        soundz = snd_miss15;
                    else
                        soundz = snd_miss20;
                    if (soundz != null)
                        PlayAudioFinal(soundz);
                    break;
                case CriticalBlueprint.SpecificType.BulletCannon:
                    // bulletSize bands pick the clip: 0.6 falls in the up-to-0.75 band and plays
                    // snd_ac5, and anything above 1 plays snd_ac20.
                    float size = bulletSize;
                    soundz = null;
                    if (size <= .25f)
                    {
                        soundz = snd_mgun;
                    }
                    else if (size <= .5f)
                    {
                        soundz = snd_ac2;
                    }
                    else if (size <= .75f)
                    {
                        soundz = snd_ac5;
                    }
                    else if (size <= 1)
                    {
                        soundz = snd_ac10;
                    }
                    else
                    {
                        soundz = snd_ac20;
                    }
                    if (soundz != null)
                        PlayAudioFinal(soundz);
                    break;
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                    FlamerSoundSetup();
                    break;
            }
        }
        else
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.PlasmaCannon:
                    FlamerSoundSetup();
                    break;
                case CriticalBlueprint.SpecificType.ParticleCannon:
                    PlayAudioFinal(snd_ppc);
                    break;
                case CriticalBlueprint.SpecificType.Laser:
                    float range = def.range;
                    ZSound soundz = null;
                    // Beams of at most a quarter second pick a clip by range, and longer beams all
                    // use snd_laserP. Laser clips play at three quarters volume.
                    if (laserFireTime <= 0.25f)
                    {
                        if (range <= 120)
                            soundz = snd_laser1;
                        else if (range <= 240)
                            soundz = snd_laser2;
                        else if (range <= 480)
                            soundz = snd_laser2;
                        else
                            soundz = snd_laser4;
                    }
                    else
                    {
                        soundz = snd_laserP;
                    }
                    if (soundz != null)
                        PlayAudioFinal(soundz, 0.75f);
                    break;
            }
        }
    }
    /// <summary>
    /// Plays s once at the firepoint through a new spatial AudioSource parented to the gun,
    /// destroyed after 3 seconds, with pitch varied between 0.8 and 1.2. It first sets every source
    /// in the firepoint's audio manager to soundVolume * mult / (count + 1); with 3 sources at mult
    /// 1, each gets a quarter. The new source gets the same level. Nothing plays while the
    /// firepoint is inactive.
    /// </summary>
    void PlayAudioFinal(ZSound s, float mult = 1)
    {
        if (firePoint.isActiveAndEnabled && firePoint.gameObject.activeInHierarchy)
        {
            float count = firePoint.audioManager.aSources.Count;
            foreach (AudioSource BA in firePoint.audioManager.aSources)
            {
                BA.volume = Main.reader.soundVolume * mult / (count + 1);
            }
            GameObject oneshot = new GameObject("oneshotAudio");
            AudioSource aoneshot = oneshot.AddComponent<AudioSource>();
            aoneshot.rolloffMode = AudioRolloffMode.Logarithmic;
            aoneshot.dopplerLevel = 0;
            aoneshot.spatialBlend = 1;
            aoneshot.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            aoneshot.volume = Main.reader.soundVolume;
            aoneshot.clip = s.clip;
            oneshot.transform.position = firePoint.transform.position;
            oneshot.transform.SetParent(firePoint.gun);
            aoneshot.volume = Main.reader.soundVolume * mult / (count + 1);
            GameObject.Destroy(oneshot, 3);
            aoneshot.Play();
            // Remembering the clip lets Shoot replay it at bullet cannon rounds.
            audStreamSingle = s;
        }
    }
    /// <summary>
    /// Plays the flamer start clip at full sound volume from a gun-parented source. The source is
    /// registered with AudioTool and lives for the clip length plus half a second; nothing plays
    /// while the firepoint is inactive.
    /// </summary>
    void FlamerSoundSetup()
    {
        if (firePoint.isActiveAndEnabled && firePoint.gameObject.activeInHierarchy)
        {
            GameObject oneshot = new GameObject("oneshotAudio");
            AudioSource aoneshot = oneshot.AddComponent<AudioSource>();
            aoneshot.rolloffMode = AudioRolloffMode.Logarithmic;
            aoneshot.dopplerLevel = 0;
            aoneshot.spatialBlend = 1;
            aoneshot.clip = snd_flamer.clip;
            oneshot.transform.position = firePoint.transform.position;
            oneshot.transform.SetParent(firePoint.gun);
            aoneshot.volume = Main.reader.soundVolume;
            AudioTool.AddNew(aoneshot);
            GameObject.Destroy(oneshot, aoneshot.clip.length + 0.5f);
            aoneshot.Play();
            audStreamSingle = snd_flamer;
        }
    }
    /// <summary>
    /// Each snd_ property loads its clip from SETS/common through Mech.QuickSoundLoad on first read
    /// and caches it in its static field for all weapons.
    /// </summary>
    public static ZSound snd_ppc
    {
        get
        {
            if (_snd_ppc == null)
                _snd_ppc = Mech.QuickSoundLoad("wep_erppc_fire", "SETS/common");
            return _snd_ppc;
        }
    }
    public static ZSound snd_gauss
    {
        get
        {
            if (_snd_gauss == null)
                _snd_gauss = Mech.QuickSoundLoad("wep_gauss_fire", "SETS/common");
            return _snd_gauss;
        }
    }
    public static ZSound snd_laser1
    {
        get
        {
            if (_snd_laser1 == null)
                _snd_laser1 = Mech.QuickSoundLoad("wep_slaser_small_fire", "SETS/common");
            return _snd_laser1;
        }
    }
    public static ZSound snd_laser2
    {
        get
        {
            if (_snd_laser2 == null)
                _snd_laser2 = Mech.QuickSoundLoad("wep_slaser_medium_fire", "SETS/common");
            return _snd_laser2;
        }
    }
    public static ZSound snd_laserP
    {
        get
        {
            if (_snd_laserP == null)
                _snd_laserP = Mech.QuickSoundLoad("wep_pulse_fire", "SETS/common");
            return _snd_laserP;
        }
    }
    public static ZSound snd_laser4
    {
        get
        {
            if (_snd_laser4 == null)
                _snd_laser4 = Mech.QuickSoundLoad("wep_slaser_fire", "SETS/common");
            return _snd_laser4;
        }
    }
    public static ZSound snd_miss1
    {
        get
        {
            if (_snd_miss1 == null)
                _snd_miss1 = Mech.QuickSoundLoad("wep_lrm_fire", "SETS/common");
            return _snd_miss1;
        }
    }
    public static ZSound snd_miss2
    {
        get
        {
            if (_snd_miss2 == null)
                _snd_miss2 = Mech.QuickSoundLoad("wep_srm2_fire", "SETS/common");
            return _snd_miss2;
        }
    }
    public static ZSound snd_miss4
    {
        get
        {
            if (_snd_miss4 == null)
                _snd_miss4 = Mech.QuickSoundLoad("wep_srm4_fire", "SETS/common");
            return _snd_miss4;
        }
    }
    public static ZSound snd_miss5
    {
        get
        {
            if (_snd_miss5 == null)
                _snd_miss5 = Mech.QuickSoundLoad("wep_lrm05_fire", "SETS/common");
            return _snd_miss5;
        }
    }
    public static ZSound snd_miss6
    {
        get
        {
            if (_snd_miss6 == null)
                _snd_miss6 = Mech.QuickSoundLoad("wep_srm6_fire", "SETS/common");
            return _snd_miss6;
        }
    }
    public static ZSound snd_miss10
    {
        get
        {
            if (_snd_miss10 == null)
                _snd_miss10 = Mech.QuickSoundLoad("wep_lrm10_fire", "SETS/common");
            return _snd_miss10;
        }
    }
    public static ZSound snd_miss15
    {
        get
        {
            if (_snd_miss15 == null)
                _snd_miss15 = Mech.QuickSoundLoad("wep_lrm15_fire", "SETS/common");
            return _snd_miss15;
        }
    }
    public static ZSound snd_miss20
    {
        get
        {
            if (_snd_miss20 == null)
                _snd_miss20 = Mech.QuickSoundLoad("wep_lrm20_fire", "SETS/common");
            return _snd_miss20;
        }
    }
    public static ZSound snd_flamer
    {
        get
        {
            if (_snd_flamer == null)
                _snd_flamer = Mech.QuickSoundLoad("wep_flame_fire_beg", "SETS/common");
            return _snd_flamer;
        }
    }
    public static ZSound snd_mgun
    {
        get
        {
            if (_snd_mgun == null)
                _snd_mgun = Mech.QuickSoundLoad("wep_mgun_fire", "SETS/common");
            return _snd_mgun;
        }
    }
    public static ZSound snd_ac2
    {
        get
        {
            if (_snd_ac2 == null)
                _snd_ac2 = Mech.QuickSoundLoad("wep_ac2_fire", "SETS/common");
            return _snd_ac2;
        }
    }
    public static ZSound snd_ac5
    {
        get
        {
            if (_snd_ac5 == null)
                _snd_ac5 = Mech.QuickSoundLoad("wep_ac5_fire", "SETS/common");
            return _snd_ac5;
        }
    }
    public static ZSound snd_ac10
    {
        get
        {
            if (_snd_ac10 == null)
                _snd_ac10 = Mech.QuickSoundLoad("wep_ac10_fire", "SETS/common");
            return _snd_ac10;
        }
    }
    public static ZSound snd_ac20
    {
        get
        {
            if (_snd_ac20 == null)
                _snd_ac20 = Mech.QuickSoundLoad("wep_ac20_fire", "SETS/common");
            return _snd_ac20;
        }
    }
    public static ZSound snd_mortar
    {
        get
        {
            if (_snd_mortar == null)
                _snd_mortar = Mech.QuickSoundLoad("wep_mort_fire", "SETS/common");
            return _snd_mortar;
        }
    }
    /// <summary>
    /// Adds one AudioSource to the firepoint on first use and restarts it whenever it has stopped,
    /// so repeated calls from Fire never stack sounds. Only lasers get a clip assigned.
    /// </summary>
    void StreamSound()
    {
        if (audStream == null)
        {
            audStream = firePoint.gameObject.AddComponent<AudioSource>();
            if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                audStream.clip = Mech.QuickSoundLoad("wep_slaser_on").clip;
            audStream.dopplerLevel = 0;
            audStream.spatialBlend = 1;
            audStream.volume = Main.reader.soundVolume;
        }
        if (!audStream.isPlaying)
        {
            audStream.Play();
        }
    }
    /// <summary>
    /// Looping reload sound added to the firepoint on first read, with a clip chosen by weapon
    /// type; types not listed get a source with no clip. Update starts it at half sound volume
    /// while recharging.
    /// </summary>
    AudioSource recycleSound
    {
        get
        {
            if (_recycleSound == null)
            {
                _recycleSound = firePoint.gameObject.AddComponent<AudioSource>();
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                        _recycleSound.clip = Mech.QuickSoundLoad("energy_recharge").clip;
                        break;
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        _recycleSound.clip = Mech.QuickSoundLoad("ammo_reload").clip;
                        break;
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        _recycleSound.clip = Mech.QuickSoundLoad("wep_flame_fire_loop").clip;
                        break;
                }
                _recycleSound.loop = true;
                _recycleSound.volume = Main.reader.soundVolume * 0.25f;
            }
            return _recycleSound;
        }
    }
    /// <summary>
    /// Per-frame step, and its order matters. Recharge and lock-on come first, then every
    /// projectile and burst task runs. Finished items are removed only after both loops, because
    /// they add themselves to the deletion lists while the loops iterate.
    /// </summary>
    public void Update()
    {
        // With recycleTime 0.5 at 60 frames per second, recharge gains about 0.0083 a frame and
        // reaches 1 two seconds after a shot.
        recharge = Mathf.MoveTowards(recharge, 1, Time.deltaTime * recycleSpeed);
        if (unit != null)
        {
            // The reload loop is handled only for units in AI control mode, playing exactly while
            // recharge is below 1.
            if (unit.controlMode == UnitEntity.ControlMode.AI && recycleSound != null)
            {
                if (recharge < 1)
                {
                    if (!recycleSound.isPlaying)
                    {
                        recycleSound.volume = Main.reader.soundVolume * 0.5f;
                        recycleSound.Play();
                    }
                }
                else
                {
                    if (recycleSound.isPlaying)
                    {
                        recycleSound.Stop();
                    }
                }
            }
            if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
            {
                // customFloat9 is the lock threshold; lockOn is compared against it before and
                // after this frame's change.
                float lockLimit = crit.blueprint.customFloat9;
                // This is the lock value from before this frame. wasLocked and isLocked are compared
                // below to find the moment the lock is gained or lost, so the network message and
                // the alarm fire only once per transition.
                float lockOnBackup = lockOn;

                bool wasLocked = lockOnBackup >= lockLimit;
                bool isLocked = false;
                // A new target, including losing the target, restarts the lock from zero.
                if (target != unit.targetMainBody)
                {
                    lockOn = 0;
                    target = unit.targetMainBody;
                }

                // Lock builds only for local or player units that have a target and a firepoint;
                // for other units this block leaves lockOn unchanged.
                if (unit.targetMainBody != null && firePoint != null && unit.isLocalOrPlayer)
                {
                    if (firePoint.gun != null)
                    {
                        // The aim point is slid along its ray from the gun to the target's depth:
                        // scaling by targLocal.z / scaledTarg.z gives both the same local z. The
                        // remaining distance is how far off the crosshair is at the target, and it
                        // must be under 8 units.
                        Vector3 scaledTarg = firePoint.gun.InverseTransformPoint(unit.aimPoint.position);
                        Vector3 targLocal = firePoint.gun.InverseTransformPoint(unit.targetMainBody.position);
                        float mult = targLocal.z / scaledTarg.z;
                        scaledTarg *= mult;
                        if (Vector3.Distance(scaledTarg, targLocal) < 8 && Vector3.Distance(unit.transform.position, unit.targetMainBody.position) <= actualRange)
                        {
                            lockOn = Mathf.MoveTowards(lockOn, lockLimit, Time.deltaTime * 1f);
                            if (lockOn >= lockLimit)
                            {
                                // Jumping to four times the limit holds the lock after the aim
                                // drifts. With a limit of 2 the value becomes 8, and at the decay
                                // of 1 per second it takes 6 seconds off target to fall below 2.
                                lockOn = lockLimit * 4;
                            }
                        }
                        else
                        {
                            lockOn = Mathf.MoveTowards(lockOn, 0, Time.deltaTime * 1f);
                        }
                    }
                }
                isLocked = lockOn >= lockLimit;
                // On gaining the lock, AI-mode mechs sound the locked alarm and networked games
                // send WeapLock with this weapon's key. The value is then copied to weapons with
                // the same blueprint.
                if (!wasLocked && isLocked)
                {
                    if (unit.isLocalOrPlayer)
                    {
                        if (unit.unitType == UnitEntity.UnitType.Mech && target != null && mechOwner.controlMode == UnitEntity.ControlMode.AI)
                            mechOwner.LockMissileAlarm();
                        if (Main.reader.networked)
                        {
                            int key = -1;
                            // The key is this weapon's entry in unit.weapons; -1 means it is not
                            // registered, and then no message is sent.
                            foreach (KeyValuePair<int, Weapon> k in unit.weapons)
                            {
                                if (k.Value == this)
                                    key = k.Key;
                            }
                            if (key != -1)
                                Main.reader.network.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapLock, key));
                        }
                    }
                    ShareLockOn();
                }
                else if (wasLocked && !isLocked)
                {
                    // On losing the lock, the cockpit sound is stopped only if it is the locked or
                    // locking clip; WeapUnlock is sent and the value shared.
                    if (unit.unitType == UnitEntity.UnitType.Mech && mechOwner.controlMode == UnitEntity.ControlMode.AI)
                    {
                        if (mechOwner.cockpitSounds.source.clip == mechOwner.cockpitSounds.snd_weaponLocked.clip || mechOwner.cockpitSounds.source.clip == mechOwner.cockpitSounds.snd_weaponLocking.clip)
                        {
                            mechOwner.cockpitSounds.Stop();
                        }
                    }
                    if (Main.reader.networked)
                    {
                        int key = -1;
                        foreach (KeyValuePair<int, Weapon> k in unit.weapons)
                        {
                            if (k.Value == this)
                                key = k.Key;
                        }
                        if (key != -1)
                            Main.reader.network.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapUnlock, key), 1);
                    }
                    ShareLockOn();
                }
                else if (!isLocked && !wasLocked && unit.unitType == UnitEntity.UnitType.Mech)
                {
                    // The lock is still below the limit but rose this frame, so an AI-mode mech
                    // with a target plays the locking alarm.
                    if (lockOn > lockOnBackup)
                    {
                        if (mechOwner.controlMode == UnitEntity.ControlMode.AI && target != null)
                            mechOwner.LockingMissileAlarm();
                    }
                }
            }
        }
        // The wait after a laser beam ends as soon as recharge is back at 1.
        if (waitForFullRecharge)
            waitForFullRecharge = !(recharge >= 1);
        foreach (ProjectileDef projDef in projectiles)
        {
            projDef.Update();
        }
        foreach (BurstFireTask bft in burstFireTasks)
        {
            bft.Update();
        }
        // Removal happens here, after the projectile loop, because ProjectileDef.Update adds
        // itself to the pool during that loop; removing from projectiles inside the foreach would
        // throw.
        if (projectileDeletionPool.Count > 0)
        {
            foreach (ProjectileDef projDef in projectileDeletionPool)
            {
                projectiles.Remove(projDef);
                // Trails and effects are detached first so they can fade out on their own before
                // being destroyed.
                projDef.ClearAttachments();
                switch (projDef.weapon.crit.blueprint.specificType)
                {
                    // Particle and plasma projectiles are destroyed after 5 seconds. Bullet cannon
                    // rounds go back to ParticleMachine.bulletPool, hidden for reuse. Everything
                    // else is destroyed now together with its hit sparks.
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        GameObject.Destroy(projDef.bullet.gameObject, 5);
                        break;
                    case CriticalBlueprint.SpecificType.BulletCannon:
                        ParticleMachine.bulletPool.Add(projDef.bullet.gameObject);
                        projDef.bullet.gameObject.SetActive(false);
                        break;
                    default:
                        GameObject.Destroy(projDef.bullet.gameObject);
                        projDef.CollVisualRemove();
                        break;
                }
            }
            projectileDeletionPool.Clear();
        }
        if (burstFireTasksDel.Count > 0)
        {
            foreach (BurstFireTask bft in burstFireTasksDel)
            {
                burstFireTasks.Remove(bft);
            }
            burstFireTasksDel.Clear();
        }
        // Muzzle light fade rate per second: 8 for lasers and bullet cannons, so a flash of 2 is
        // gone in a quarter second, and 1 for missile launchers. Other types keep -1 and are not
        // faded.
        float deplete = -1;
        switch (crit.blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Laser:
            case CriticalBlueprint.SpecificType.BulletCannon:
                deplete = 8;
                break;
            case CriticalBlueprint.SpecificType.MissileLauncher:
                deplete = 1;
                break;
        }
        if (deplete > 0 && muzzleLight != null)
            muzzleLight.intensity = Mathf.MoveTowards(muzzleLight.intensity, 0, Time.deltaTime * deplete);
    }
    /// <summary>
    /// Copies this weapon's lockOn to every other weapon on the unit with the same blueprint, so
    /// they gain and lose lock together.
    /// </summary>
    public void ShareLockOn()
    {
        foreach (Weapon w in unit.weapons.Values)
        {
            if (!(w == this) && w.crit.blueprint == crit.blueprint)
                w.lockOn = lockOn;
        }
    }
    /// <summary>
    /// The four lists are created on first read, so callers never see null.
    /// </summary>
    public List<ProjectileDef> projectiles
    {
        get
        {
            if (_projectiles == null)
            {
                _projectiles = new List<ProjectileDef>();
            }
            return _projectiles;
        }
    }
    public List<ProjectileDef> projectileDeletionPool
    {
        get
        {
            if (_projectileDeletionPool == null)
            {
                _projectileDeletionPool = new List<ProjectileDef>();
            }
            return _projectileDeletionPool;
        }
    }
    public List<BurstFireTask> burstFireTasks
    {
        get
        {
            if (_burstFireTasks == null)
            {
                _burstFireTasks = new List<BurstFireTask>();
            }
            return _burstFireTasks;
        }
    }
    public List<BurstFireTask> burstFireTasksDel
    {
        get
        {
            if (_burstFireTaskDel == null)
            {
                _burstFireTaskDel = new List<BurstFireTask>();
            }
            return _burstFireTaskDel;
        }
    }
    /// <summary>
    /// Reach used for lock distance, beam length and projectile travel: the definition's range, or
    /// ammoRange for missile ammo; 0 without a definition.
    /// </summary>
    internal float actualRange
    {
        get
        {
            if (def != null)
            {
                float returnValue = def.range;
                if (ammoUsed != null && ammoUsed.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
                    returnValue = ammoUsed.blueprint.ammoRange;
                return returnValue;
            }
            return 0;
        }
    }
    /// <summary>
    /// Found through variant when it is a Variant, via mechUser; the vehicle and turret owners
    /// below come from a UnitEntity variant in the same way.
    /// </summary>
    public Mech mechOwner
    {
        get
        {
            if (_mechOwner == null && variant as Variant != null)
                _mechOwner = (variant as Variant).mechUser;
            return _mechOwner;
        }
    }
    public Vehicle vehicleOwner
    {
        get
        {
            if (_vehicleOwner == null && variant as UnitEntity != null)
                _vehicleOwner = (variant as UnitEntity).vehicleOwner;
            return _vehicleOwner;
        }
    }
    public Turret turretOwner
    {
        get
        {
            if (_turretOwner == null && variant as UnitEntity != null)
                _turretOwner = (variant as UnitEntity).turretOwner;
            return _turretOwner;
        }
    }
    /// <summary>
    /// Unit of whichever owner exists, checked mech first, then vehicle, then turret; null when
    /// none applies.
    /// </summary>
    public UnitEntity unit
    {
        get
        {
            if (mechOwner != null)
                return mechOwner.unit;
            if (vehicleOwner != null)
                return vehicleOwner.unit;
            if (turretOwner != null)
                return turretOwner.unit;
            return null;
        }
    }

    /// <summary>
    /// ProjectileDef is one fired projectile or laser beam plus its scene objects. Shoot creates
    /// and places it. The weapon, or for a beam its BurstFireTask, calls Update each frame to move
    /// it, cast for hits and apply damage, and a finished projectile adds itself to the weapon's
    /// deletion pool.
    /// </summary>
    public class ProjectileDef
    {
        /// <summary>
        /// Shader property IDs are looked up once, so the per-frame SetFloat and SetColor calls on
        /// beam materials skip string lookups.
        /// </summary>
        public static int shaderParameter_LaserThickness = Shader.PropertyToID("_Thickness");
        public static int shaderParameter_LaserExtinction = Shader.PropertyToID("_Extinct");
        public static int shaderParameter_LaserColor = Shader.PropertyToID("_TintColor");

        public static Material[] _defaultlaserMaterials;
        static LinkedList<Material[]> _cachedLaserMaterials;
        /// <summary>
        /// Template pair for beams, built once: index 0 is the beam and index 1 the spark, both
        /// with thickness and extinction 1 and their own texture. Beams never use these directly;
        /// they get instantiated copies.
        /// </summary>
        public static Material[] defaultLaserMaterials
        {
            get
            {
                if (_defaultlaserMaterials == null)
                {
                    _defaultlaserMaterials = new Material[2];
                    _defaultlaserMaterials[0] = new Material(Shader.Find("UnMech3/Effects/Lasers"));
                    _defaultlaserMaterials[1] = UnityEngine.Object.Instantiate<Material>(_defaultlaserMaterials[0]);
                    _defaultlaserMaterials[0].name = "Beam";
                    _defaultlaserMaterials[1].name = "Spark";

                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserThickness, 1f);
                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, 1);

                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserThickness, 1f);
                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, 1);

                    _defaultlaserMaterials[0].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.zTextures, "BEAMRED"));
                    _defaultlaserMaterials[1].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.zTextures, "laser_impact_red"));
                }
                return _defaultlaserMaterials;
            }
        }
        /// <summary>
        /// Pool of spent beam material pairs; BurstFireTask adds a pair to the end when a beam
        /// finishes, and DefaultLaserMaterials_InstantCopy takes from the front.
        /// </summary>
        public static LinkedList<Material[]> cachedLaserMaterials
        {
            get
            {
                if (_cachedLaserMaterials == null)
                {
                    _cachedLaserMaterials = new LinkedList<Material[]>();
                }
                return _cachedLaserMaterials;
            }
        }
        /// <summary>
        /// Reuses a pooled pair when there is one, and otherwise instantiates fresh copies of both
        /// templates, so each beam can change its own colour and thickness without touching others.
        /// </summary>
        public static Material[] DefaultLaserMaterials_InstantCopy()
        {
            if (cachedLaserMaterials.Count > 0)
            {
                Material[] returned = cachedLaserMaterials.First.Value;
                cachedLaserMaterials.RemoveFirst();
                return returned;
            }
            else
            {
                Material[] returnValue = new Material[defaultLaserMaterials.Length];
                returnValue[0] = UnityEngine.Object.Instantiate(defaultLaserMaterials[0]);
                returnValue[1] = UnityEngine.Object.Instantiate(defaultLaserMaterials[1]);
                return returnValue;
            }
        }
        public Material[] myLaserMaterials;
        MeshRenderer _laserBeamMesh;
        public MeshRenderer laserBeamMesh
        {
            get
            {
                return _laserBeamMesh;
            }
            set
            {
                _laserBeamMesh = value;
            }
        }

        /// <summary>
        /// Owning weapon, the scene object that moves, and the homing target, which is set at
        /// launch only when the missile lock was complete.
        /// </summary>
        public Weapon weapon;
        public Transform bullet;
        public Transform trackedTarget;
        /// <summary>
        /// Effects parented to the bullet; ClearAttachments detaches them and destroys them after 5
        /// seconds.
        /// </summary>
        internal List<GameObject> attachedEffects = new List<GameObject>();

        public float turnSuspendTime = 0;

        /// <summary>
        /// Local velocity; only z is ever set, and movement is applied along -Z, the bullet's
        /// direction of travel.
        /// </summary>
        Vector3 speed;
        public float life = 1;
        /// <summary>
        /// Distance flown so far; it drives damage gradients, homing ramp-up and range expiry.
        /// </summary>
        float traveled;
        public bool deleted = false;
        public float maxSway = 1;
        public float swaySpeed = 1;
        /// <summary>
        /// Missile wobble phase angles in degrees, and the offset applied last frame, which Update
        /// takes back before adding the new one.
        /// </summary>
        public Vector2 sway;
        public Vector2 swayVec;
        internal GameObject collVisual;
        internal ParticleSystem collVisualParticles;

        public static GameObject laserMesh;
        public static GameObject missileMesh;
        public UnitEntity unit
        {
            get
            {
                return weapon.unit;
            }
        }
        public Mech mechOwner
        {
            get
            {
                return weapon.mechOwner;
            }
        }
        public Vehicle vehicleOwner
        {
            get
            {
                return weapon.vehicleOwner;
            }
        }
        public Turret turretOwner
        {
            get
            {
                return weapon.turretOwner;
            }
        }
        /// <summary>
        /// Fixed random spread rotation chosen when a beam is created; Update applies it each
        /// frame, scaled by the owner's speed factor.
        /// </summary>
        Quaternion cofInitial;
        /// <summary>
        /// Lasers re-aim and re-cast the whole beam every frame, while other projectiles advance
        /// one step; both branches deal damage through Collide.
        /// </summary>
        public void Update()
        {
            if (weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
            {
                if (mechOwner != null && bullet != null)
                {
                    Vector3 gunPos = weapon.firePoint.gun.position;
                    // The aim is first limited to customFloat4 units from the gun, then to within
                    // 90 degrees of the barrel.
                    float adjLaser = weapon.crit.blueprint.customFloat4;
                    Vector3 clampy = gunPos + Vector3.ClampMagnitude(mechOwner.aimPoint.position - gunPos, adjLaser);
                    clampy = weapon.ClampFinalPoint(clampy, 90);

                    Vector3 increment = clampy - gunPos;
                    // The spread rotation is blended from none to the full cofInitial by the speed
                    // factor. A standing mech's beam follows the aim exactly, while a fast one is
                    // thrown off by up to the whole random offset.
                    increment = Quaternion.LookRotation(increment) * (Quaternion.Slerp(Quaternion.identity, cofInitial, weapon.coneOfFire_SpeedMult) * (Vector3.forward * increment.magnitude));
                    clampy = gunPos + increment;
                    bool collision = Physics.Raycast(gunPos, (clampy - gunPos).normalized, out RaycastHit hit, weapon.actualRange, Main.layer_noWeaponCollidees);
                    if (collision)
                    {
                        bool skip = false;
                        GameObject hitObj = hit.collider.gameObject;
                        // Layer 10 colliders that belong to this unit are ignored for damage and
                        // do not shorten the beam, which then ends at the aim point.
                        if (hitObj.layer == 10)
                        {
                            UnitColliderPart part = hitObj.GetComponent<UnitColliderPart>();
                            if (part != null)
                                if (part.owner.owner == unit)
                                    skip = true;
                        }
                        if (!skip)
                        {
                            clampy = hit.point;
                            // Each frame deals a share of def.damage over the beam's duration, so
                            // a full beam delivers all of it. 8 damage over a 2 second beam is 4
                            // per second, about 0.067 a frame at 60 frames per second.
                            Collide(hit.collider.gameObject, weapon.def.damage / weapon.laserFireTime * Time.deltaTime, weapon.crit.blueprint.heatInflict, Vector3.zero, hit.point, weapon.unit, AnimDef.AnimActivation.WeaponHit, weapon);
                        }
                    }
                    bullet.position = weapon.firePoint.gun.position;
                    bullet.rotation = weapon.firePoint.gun.rotation;
                    bullet.LookAt(clampy);

                    // The beam mesh extends along its local -Z, so it is turned round after LookAt
                    // to reach the target.
                    bullet.Rotate(0, 180, 0, Space.Self);
                    if (collision)
                    {
                        this.collVisual.transform.position = clampy;
                        if (collVisualParticles.isStopped)
                        {
                            collVisualParticles.Play();
                        }
                        var collVisualParticles_Main = collVisualParticles.main;
                        collVisualParticles_Main.startColor = weapon.crit.blueprint.weaponColor;
                    }
                    else
                    {
                        this.DisableParticles();
                    }
                    // The beam tapers as the first burst task's timer runs down: width 4 at the
                    // start, 0.5 at the end, and 2.25 halfway through.
                    float laserSize = 4;
                    if (weapon.burstFireTasks.Count > 0)
                    {
                        laserSize = Mathf.Lerp(.5f, laserSize, weapon.burstFireTasks[0].timer / weapon.laserFireTime);
                    }
                    if (collision)
                    {
                        bullet.localScale = new Vector3(laserSize, laserSize, Vector3.Distance(bullet.position, clampy));
                    }
                    else
                    {
                        bullet.localScale = new Vector3(laserSize, laserSize, weapon.actualRange);
                    }

                    if (myLaserMaterials != null)
                    {
                        // Thickness follows damage through Main.Remap from 2..16 onto 0.25..1.75,
                        // and extinction is randomised each frame so the beam flickers.
                        float thickness = Main.Remap(weapon.def.damage, 2, 16, 0.25f, 1.75f);

                        myLaserMaterials[0].SetFloat(shaderParameter_LaserThickness, thickness);
                        myLaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, UnityEngine.Random.Range(0.5f, 1f));
                        myLaserMaterials[0].SetColor(shaderParameter_LaserColor, weapon.crit.blueprint.weaponColor);

                        myLaserMaterials[1].SetFloat(shaderParameter_LaserThickness, thickness);
                        myLaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, UnityEngine.Random.Range(0.75f, 1.5f));
                        myLaserMaterials[1].SetColor(shaderParameter_LaserColor, weapon.crit.blueprint.weaponColor);
                    }
                }
            }
            else
            {
                // Only missile types wobble.
                bool sway = false;
                switch (weapon.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        sway = true;
                        break;
                }
                // With acceleration, forward speed ramps toward velocity at that rate per second;
                // without it, the projectile moves at full speed from the start.
                if (weapon.acceleration != 0)
                {
                    speed.z = Mathf.MoveTowards(speed.z, weapon.velocity, Time.deltaTime * weapon.acceleration);
                }
                else
                {
                    speed.z = weapon.velocity;
                }
                // Last frame's wobble offset is removed before steering, so the offset never
                // builds up into the flight path.
                if (sway)
                    bullet.Translate(-swayVec, Space.Self);
                if (trackedTarget != null)
                {
                    // The homing strength goes through Main.Remap over travelled distance 15 to 45
                    // and is clamped to 0..1, so steering starts weak after launch and reaches
                    // full strength further out.
                    float turnMult = Mathf.Clamp01(Main.Remap(traveled, 15, (45), 0, 1));
                    if (weapon.ammoUsed != null)
                    {
                        if (weapon.ammoUsed.turn_rate > 0)
                        {
                            // Two limited turns: first toward the target with its local height
                            // removed, a turn about the bullet's up axis, then with its sideways
                            // offset removed, a turn about its side axis. Each is capped at
                            // turn_rate * 60 * deltaTime * turnMult degrees; turn_rate 2 at 60
                            // frames per second and full strength gives 2 degrees a frame.
                            Quaternion oldRot = bullet.rotation;
                            Vector3 tLocal = bullet.InverseTransformPoint(trackedTarget.position);
                            tLocal.y = 0;
                            tLocal = bullet.TransformPoint(tLocal.normalized);
                            bullet.LookAt(tLocal, bullet.up);
                            bullet.Rotate(0, 180, 0, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(oldRot, bullet.rotation, weapon.ammoUsed.turn_rate * 60 * Time.deltaTime * turnMult);
                        }
                        if (weapon.ammoUsed.turn_rate > 0)
                        {
                            Quaternion oldRot = bullet.rotation;
                            Vector3 tLocal = bullet.InverseTransformPoint(trackedTarget.position);
                            tLocal.x = 0;
                            tLocal = bullet.TransformPoint(tLocal.normalized);
                            bullet.LookAt(tLocal, bullet.up);
                            bullet.Rotate(0, -180, 0, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(oldRot, bullet.rotation, weapon.ammoUsed.turn_rate * 60 * Time.deltaTime * turnMult);
                        }
                    }
                }
                if (sway)
                {
                    // Both phases advance 180 * swaySpeed degrees per second and wrap at 360. The
                    // offset is the sine of one and the cosine of the other times maxSway, tracing
                    // a loop around the flight line.
                    Vector2 nextLoc = this.sway;
                    float elapsed = Time.deltaTime * 180;
                    nextLoc.x += elapsed * swaySpeed;
                    nextLoc.x = Mathf.Repeat(nextLoc.x, 360);

                    nextLoc.y += elapsed * swaySpeed;
                    nextLoc.y = Mathf.Repeat(nextLoc.y, 360);

                    this.sway = nextLoc;

                    swayVec = new Vector2(Mathf.Sin(nextLoc.x * Mathf.Deg2Rad) * maxSway, Mathf.Cos(nextLoc.y * Mathf.Deg2Rad) * maxSway);
                    bullet.Translate(swayVec, Space.Self);
                }
                traveled += speed.magnitude * Time.deltaTime;
                // checkSpeed is this frame's step in local space, negative because travel is along
                // -Z.
                Vector3 checkSpeed = -speed * Time.deltaTime;

                bool Hit = false;
                bool Hit2 = false;
                GameObject otherObject = null;
                Vector3 collisionPoint = bullet.position;
                float damage = weapon.def.damage;
                if (weapon.crit.blueprint.damageGradient != null)
                    damage = weapon.crit.blueprint.damageGradient.Evaluate(traveled);
                float heat = weapon.crit.blueprint.heatInflict;
                // The ray is cast from the bullet along its travel direction for this step plus
                // one unit, so a fast projectile cannot pass a collider between frames. Own-unit
                // parts on layer 10 are ignored, as for beams.
                if (unit != null && Physics.Raycast(bullet.position, -bullet.forward, out RaycastHit raycastHit, checkSpeed.magnitude + 1, Main.layer_noWeaponCollidees))
                {
                    bool skip = false;
                    GameObject hitObject = raycastHit.collider.gameObject;
                    if (hitObject.layer == 10)
                    {
                        UnitColliderPart part = hitObject.GetComponent<UnitColliderPart>();
                        if (part != null)
                            if (part.owner.owner == unit)
                                skip = true;
                    }
                    if (!skip)
                    {
                        Hit = true;
                        otherObject = raycastHit.collider.gameObject;
                        collisionPoint = raycastHit.point;

                        bullet.position = raycastHit.point;
                        float dMult = 1;
                        if (weapon.ammoUsed != null)
                        {
                            // Ammo replaces the blueprint damage and heat. Bullet and gauss shells
                            // each carry a share, so 20 ammo damage over 4 shells is 5 per shell.
                            float dmg = weapon.ammoUsed.blueprint.ammoDamage;
                            if (weapon.ammoUsed.blueprint.damageGradient != null)
                                dmg = weapon.ammoUsed.blueprint.damageGradient.Evaluate(traveled);
                            switch (weapon.crit.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.BulletCannon:
                                case CriticalBlueprint.SpecificType.GaussCannon:
                                    damage = dmg / weapon.shellCount;
                                    heat = weapon.ammoUsed.blueprint.heatInflict / weapon.shellCount;
                                    break;
                                default:
                                    damage = dmg;
                                    heat = weapon.ammoUsed.blueprint.heatInflict;
                                    break;
                            }
                        }
                        // Knockback points along the travel direction with the shot's impact force
                        // split by shellCount. Collide's result decides below whether splash
                        // damage is applied.
                        Hit2 = Collide(raycastHit.collider.gameObject, damage, heat, checkSpeed.normalized * (weapon.impactForce / weapon.shellCount) * dMult, raycastHit.point, weapon.unit, AnimDef.AnimActivation.WeaponHit, weapon);
                    }
                }

                if (!Hit)
                {
                    // Only unhit projectiles move; a hit one has already been placed on the hit
                    // point.
                    bullet.Translate(checkSpeed, Space.Self);
                }

                // The projectile ends on a hit or once it has flown actualRange.
                if ((traveled >= weapon.actualRange) | Hit)
                {
                    // Splash applies whenever no direct damage was dealt, including at range
                    // expiry; collisionPoint is then the bullet's position before this frame's
                    // step. Damage, heat and knockback are split evenly, so 12 damage across 3
                    // colliders gives 4 each.
                    if (!Hit2)
                    {
                        float splashRad = weapon.crit.blueprint.splashRad;
                        if (this.weapon.ammoUsed != null)
                        {
                            splashRad = this.weapon.ammoUsed.blueprint.splashRad;
                        }
                        Collider[] hitColliders = Physics.OverlapSphere(collisionPoint, splashRad, Main.layer_damageCollider);
                        if (hitColliders.Length != 0)
                        {
                            float damageMult = damage / hitColliders.Length;
                            float heatMult = heat / hitColliders.Length;
                            for (int i = 0; i < hitColliders.Length; i++)
                            {
                                DamageOnPossibleUnit(hitColliders[i].gameObject, damageMult,
                                    heatMult,
                                    checkSpeed.normalized * (weapon.impactForce / weapon.shellCount / hitColliders.Length),
                                    collisionPoint, weapon.unit, weapon);
                            }
                        }
                    }
                    if (Hit)
                    {
                        GameObject explosion = null;
                        switch (weapon.crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.MissileLauncher:
                                explosion = ParticleMachine.QuickExplosion(true);
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_lrmHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                break;
                            case CriticalBlueprint.SpecificType.BulletCannon:
                                float bulletSize = weapon.bulletSize;
                                AudioClip impact = null;
                                // Small rounds pick one of eight ricochet clips from a random
                                // integer in 0..8, and bigger size bands use the matching hit
                                // clip.
                                if (bulletSize <= .25f)
                                {
                                    switch (UnityEngine.Random.Range(0, 9))
                                    {
                                        case 0:
                                            impact = ParticleMachine.snd_wep_ricochet1.clip;
                                            break;
                                        case 2:
                                            impact = ParticleMachine.snd_wep_ricochet2.clip;
                                            break;
                                        case 3:
                                            impact = ParticleMachine.snd_wep_ricochet3.clip;
                                            break;
                                        case 4:
                                            impact = ParticleMachine.snd_wep_ricochet4.clip;
                                            break;
                                        case 5:
                                            impact = ParticleMachine.snd_wep_ricochet5.clip;
                                            break;
                                        case 6:
                                            impact = ParticleMachine.snd_wep_ricochet6.clip;
                                            break;
                                        case 7:
                                            impact = ParticleMachine.snd_wep_ricochet7.clip;
                                            break;
                                        default:
                                            impact = ParticleMachine.snd_wep_ricochet8.clip;
                                            break;
                                    }
                                }
                                else if (bulletSize <= .5f)
                                {
                                    impact = ParticleMachine.snd_ac2_hit.clip;
                                }
                                else if (bulletSize <= .75f)
                                {
                                    impact = ParticleMachine.snd_ac5_hit.clip;
                                }
                                else if (bulletSize <= 1)
                                {
                                    impact = ParticleMachine.snd_ac10_hit.clip;
                                }
                                else if (bulletSize <= 1.5f)
                                {
                                    impact = ParticleMachine.snd_ac20_hit.clip;
                                }
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                AudioSource.PlayClipAtPoint(impact, bullet.transform.position, Main.reader.soundVolume);
                                break;
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_gaussHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                ParticleMachine.QuickGaussHit().transform.position = bullet.transform.position;
                                ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                break;
                            case CriticalBlueprint.SpecificType.ParticleCannon:
                                explosion = ParticleMachine.QuickPPCHit();
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_ppcHit.clip, bullet.transform.position, Main.reader.soundVolume);
                                if (otherObject != null && ParticleMachine.fullGraphics)
                                {
                                    // With fullGraphics, PPC scorch decals are skipped within 5
                                    // units of the main camera; otherwise the decal sticks to the
                                    // hit object and is removed after 20 seconds.
                                    bool nearCamera = false;
                                    if (Vector3.Distance(Camera.main.transform.position, collisionPoint) < 5)
                                    {
                                        nearCamera = true;
                                    }
                                    if (!nearCamera)
                                    {
                                        GameObject decal = ParticleMachine.QuickSizzle();
                                        decal.transform.position = collisionPoint;
                                        decal.transform.SetParent(otherObject.transform);
                                        GameObject.Destroy(decal, 20);
                                    }
                                }
                                break;
                        }
                        if (explosion != null)
                            explosion.transform.position = bullet.transform.position;
                    }
                    // The projectile is queued rather than removed, because the weapon is
                    // iterating its projectile list at this point.
                    weapon.projectileDeletionPool.Add(this);
                    deleted = true;
                }
            }
        }
        /// <summary>
        /// Returns true when otherObject has a UnitColliderPart with a unit, and false otherwise.
        /// Damage is applied here only when the firing unit is the networked local player or the
        /// game is not networked. The hit still counts, still raises threat on a hit mech and still
        /// adds to an AI shooter's per-weapon accumulatedDamage.
        /// </summary>
        static bool DamageOnPossibleUnit(GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, UnitEntity owner, Weapon fromWeapon = null)
        {
            UnitColliderPart otherUColl = otherObject.GetComponent<UnitColliderPart>();
            if (otherUColl != null)
            {
                if (otherUColl.unit != null)
                {
                    // The hit point is passed to the part in its own local space.
                    Vector3 collLocalPoint = otherUColl.transform.InverseTransformPoint(collisionPoint);
                    if (owner.networkedLocalPlayer || !Main.reader.networked)
                    {
                        otherUColl.Damage(fromWeapon, damage, heat, knockback, otherUColl.part, collLocalPoint, true);
                        if (Main.reader.debugDamage && owner.controlMode == UnitEntity.ControlMode.Player)
                            HDock.AddEntry(damage + " damage to " + otherUColl.part, 0);
                    }
                    if (otherUColl.mechOwner != null)
                        otherUColl.mechOwner.Threat(fromWeapon.unit, damage);
                    if (owner.controlMode == UnitEntity.ControlMode.AI)
                    {
                        if (owner.accumulatedDamage.ContainsKey(fromWeapon))
                            owner.accumulatedDamage[fromWeapon] += damage;
                        else
                            owner.accumulatedDamage.Add(fromWeapon, damage);
                        // Each hit restarts the one-second accumulatedDamageDumpTimer.
                        owner.accumulatedDamageDumpTimer = 1f;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends a hit to a unit first, and otherwise damages animated scenery; nothing happens
        /// when the shooter is a remote AI or online player. It returns true for unit hits and when
        /// a ZAnimDefRefNode's parent took damage; damage to ZAnimDefInstance components alone does
        /// not count. If nothing counted, the nearest ancestor holding a ZAnimDefRefNode gets the
        /// same hit, repeating upward until one counts or RecAnimUp gives null, which returns
        /// false.
        /// </summary>
        public static bool Collide(GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, UnitEntity owner, AnimDef.AnimActivation onType, Weapon fromWeapon = null)
        {
            bool returnValue = false;
            if (otherObject != null)
            {
                bool act = true;
                if (owner != null)
                {
                    if (owner.remoteAIorOnlinePlayer)
                        act = false;
                }
                if (act)
                {
                    if (DamageOnPossibleUnit(otherObject, damage, heat, knockback, collisionPoint, owner, fromWeapon))
                        return true;
                    ZAnimDefInstance[] instances = otherObject.GetComponents<ZAnimDefInstance>();
                    if (instances != null)
                    {
                        foreach (ZAnimDefInstance animeDef in instances)
                        {
                            if (animeDef.def != null && (animeDef.def.activation & onType) != 0 && animeDef.def.health > 0f)
                            {
                                // Health moves toward 0 by the damage without going below it, so 5
                                // health hit for 8 ends at 0.
                                animeDef.def.SetHealthProcess(Mathf.MoveTowards(animeDef.def.health, 0f, damage), true);
                            }
                        }
                    }
                    ZAnimDefRefNode[] refNodes = otherObject.GetComponents<ZAnimDefRefNode>();
                    bool hasRefNodes = false;
                    if (refNodes != null && refNodes.Length != 0)
                    {
                        hasRefNodes = true;
                    }
                    if (hasRefNodes)
                    {
                        foreach (ZAnimDefRefNode zanimDefRefNode in refNodes)
                        {
                            if (zanimDefRefNode.parentAnimDef != null && (zanimDefRefNode.parentAnimDef.activation & onType) != 0 && zanimDefRefNode.parentAnimDef.health > 0f)
                            {
                                zanimDefRefNode.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(zanimDefRefNode.parentAnimDef.health, 0f, damage), true);
                                returnValue = true;
                            }
                        }
                    }
                    if (!returnValue)
                    {
                        returnValue = ProjectileDef.Collide(ProjectileDef.RecAnimUp(otherObject.transform.parent), damage, heat, knockback, collisionPoint, owner, onType, fromWeapon);
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Scenery-only version, with no unit damage and no owner check. zDef reports a
        /// ZAnimDefInstance whose health reached 0 or below; when several do, the last one in
        /// component order.
        /// </summary>
        public static void Collide(GameObject otherObject, float damage, out ZAnimDefInstance zDef, AnimDef.AnimActivation onType)
        {
            zDef = null;
            if (otherObject != null)
            {
                ZAnimDefInstance[] instances = otherObject.GetComponents<ZAnimDefInstance>();
                if (instances != null)
                {
                    foreach (ZAnimDefInstance zanimDefInstance in instances)
                    {
                        if (zanimDefInstance.def != null && (zanimDefInstance.def.activation & onType) != 0 && zanimDefInstance.def.health > 0f)
                        {
                            zanimDefInstance.def.SetHealthProcess(Mathf.MoveTowards(zanimDefInstance.def.health, 0f, damage), true);
                            if (zanimDefInstance.def.health <= 0)
                            {
                                zDef = zanimDefInstance;
                            }
                        }
                    }
                }
                ZAnimDefRefNode[] refNodes = otherObject.GetComponents<ZAnimDefRefNode>();
                bool hasRefNodes = false;
                if (refNodes != null && refNodes.Length != 0)
                {
                    hasRefNodes = true;
                }
                bool ss = false;
                if (hasRefNodes)
                {
                    foreach (ZAnimDefRefNode zanimDefRefNode in refNodes)
                    {
                        if (zanimDefRefNode.parentAnimDef != null && (zanimDefRefNode.parentAnimDef.activation & onType) != 0 && zanimDefRefNode.parentAnimDef.health > 0f)
                        {
                            zanimDefRefNode.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(zanimDefRefNode.parentAnimDef.health, 0f, damage), true);
                            ss = true;
                        }
                    }
                }
                if (!ss)
                {
                    // This walks up the hierarchy in the same way as the damage overload, until
                    // some ZAnimDefRefNode consumes the hit or no ancestor is left. An instance
                    // destroyed here is still reported when the walk destroys none.
                    ProjectileDef.Collide(ProjectileDef.RecAnimUp(otherObject.transform.parent), damage, out ZAnimDefInstance upDef, onType);
                    if (zDef == null)
                        zDef = upDef;
                }
            }

        }
        /// <summary>
        /// Returns tr's GameObject if it carries a ZAnimDefRefNode, otherwise the nearest such
        /// ancestor, or null when none exists or tr is null.
        /// </summary>
        public static GameObject RecAnimUp(Transform tr)
        {
            GameObject returnVal = null;
            if (tr != null)
            {
                ZAnimDefRefNode[] refNodes = tr.gameObject.GetComponents<ZAnimDefRefNode>();
                if (refNodes != null)
                {
                    if (refNodes.Length != 0)
                        returnVal = tr.gameObject;
                }
                if (returnVal == null)
                {
                    returnVal = ProjectileDef.RecAnimUp(tr.parent);
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Creates a projectile or beam for own, places it at the gun, and gives it spread, effects
        /// and heat; returns null without a weapon or firepoint. Laser beams only go back to the
        /// caller, while every other projectile is also added to own.projectiles so Weapon.Update
        /// steps it. firingSound only affects the bullet cannon replay sound.
        /// </summary>
        public static ProjectileDef Shoot(Weapon own, bool firingSound = true)
        {
            ProjectileDef returnValue = null;
            if (own != null)
            {
                UnitEntity entity = own.unit;
                if (own.firePoint == null)
                {
                    return null;
                }
                returnValue = new ProjectileDef();
                returnValue.weapon = own;
                GameObject customPrefab = null;
                // Missiles use missileMesh, types not listed here use laserMesh, and the cannons
                // build their bullet further down.
                switch (returnValue.weapon.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.GaussCannon:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        break;
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        customPrefab = missileMesh;
                        break;
                    default:
                        customPrefab = laserMesh;
                        break;
                }
                // Homing is decided at launch: a missile tracks the unit's main target only if the
                // lock is complete at that moment.
                if (returnValue.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher && returnValue.unit != null)
                {
                    if (returnValue.weapon.lockOn >= returnValue.weapon.crit.blueprint.customFloat9)
                        returnValue.trackedTarget = returnValue.unit.targetMainBody;
                    else
                        returnValue.trackedTarget = null;
                }
                if (returnValue.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                {
                    if (customPrefab == null)
                    {
                        // Without a laser prefab a cube primitive is used, with its BoxCollider
                        // removed so it adds no physics collider.
                        returnValue.bullet = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                        GameObject.Destroy(returnValue.bullet.gameObject.GetComponent<BoxCollider>());
                    }
                    else
                    {
                        returnValue.bullet = GameObject.Instantiate(customPrefab).transform;
                        // The beam's first child holds the renderer that takes the per-beam
                        // material copies, and those copies return to the pool when the beam ends.
                        returnValue.laserBeamMesh = returnValue.bullet.GetChild(0).GetComponent<MeshRenderer>();
                        returnValue.myLaserMaterials = ProjectileDef.DefaultLaserMaterials_InstantCopy();
                        returnValue.laserBeamMesh.materials = returnValue.myLaserMaterials;
                    }
                    own.MainSound();
                    returnValue.CollVisualSetup();
                    returnValue.bullet.position = own.firePoint.gun.position;
                    returnValue.bullet.rotation = own.firePoint.gun.rotation;
                    float cConeFire = own.coneOfFire;
                    // Spread is a random roll followed by a random pitch within plus or minus
                    // coneOfFire degrees; a cone of 2 tilts the aim up to 2 degrees in a random
                    // direction.
                    returnValue.cofInitial = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f));
                    returnValue.cofInitial *= Quaternion.Euler(UnityEngine.Random.Range(-cConeFire, cConeFire), 0, 0);

                    // Layer 2 is Unity's built-in Ignore Raycast layer.
                    Main.SetLayerRecursively(returnValue.bullet.gameObject, 2);

                    if (entity != null)
                    {
                        returnValue.bullet.LookAt(own.ClampFinalPoint(entity.aimPoint.position, 90));
                    }
                    if (own.muzzleLight != null)
                    {
                        own.muzzleLight.color = own.crit.blueprint.weaponColor;
                        // A beam lights the muzzle at intensity 2 in the weapon colour, and
                        // Weapon.Update fades it.
                        own.muzzleLight.intensity = 2;
                    }
                }
                else
                {
                    if (customPrefab == null)
                    {
                        switch (returnValue.weapon.crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.ParticleCannon:
                            case CriticalBlueprint.SpecificType.PlasmaCannon:
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                returnValue.bullet = new GameObject("ShinyProjectile").transform;
                                break;
                            default:
                                // Bullet cannon rounds come from ParticleMachine.NewBullet and are
                                // scaled by bulletSize * 1.5, so size 1 gives 1.5.
                                returnValue.bullet = ParticleMachine.NewBullet().transform;
                                returnValue.bullet.localScale = Vector3.one * (own.bulletSize * 1.5f);
                                break;
                        }
                    }
                    else
                    {
                        returnValue.bullet = GameObject.Instantiate(customPrefab).transform;
                    }
                    returnValue.bullet.position = own.firePoint.gun.position;
                    returnValue.bullet.rotation = own.firePoint.gun.rotation;
                    float cConeFire = own.coneOfFire;
                    returnValue.bullet.Rotate(0, 0, UnityEngine.Random.Range(0f, 360f), Space.Self);
                    returnValue.bullet.Rotate(UnityEngine.Random.Range(-cConeFire, cConeFire), 0, 0, Space.Self);

                    switch (own.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.PlasmaCannon:
                            Color plasmaCol = own.crit.blueprint.weaponColor;
                            if (own.ammoUsed != null)
                                plasmaCol = own.ammoUsed.blueprint.weaponColor;
                            // Plasma shots carry a flamer effect with infinite duration, coloured
                            // by the ammo, or by the blueprint without ammo; it lasts until
                            // ClearAttachments removes it.
                            GameObject transParticles = ParticleMachine.QuickFLamer(plasmaCol, float.PositiveInfinity);
                            transParticles.transform.SetParent(returnValue.bullet);
                            transParticles.transform.localRotation = Quaternion.identity;
                            transParticles.transform.localPosition = Vector3.zero;
                            returnValue.attachedEffects.Add(transParticles);
                            break;
                        case CriticalBlueprint.SpecificType.GaussCannon:
                            GameObject trailGO = new GameObject();
                            trailGO.transform.SetParent(returnValue.bullet);
                            trailGO.transform.localRotation = Quaternion.identity;
                            trailGO.transform.localPosition = Vector3.zero;
                            TrailRenderer trail = trailGO.AddComponent<TrailRenderer>();
                            trail.startWidth = 2;
                            trail.endWidth = 0.5f;
                            trail.time = 0.5f;
                            trail.textureMode = LineTextureMode.Static;
                            trail.alignment = LineAlignment.View;
                            // The gauss trail material is made once and shared by every gauss
                            // shot; its texture is set only if the world has it.
                            if (Weapon.material_gaussTrail == null)
                            {
                                Weapon.material_gaussTrail = UnityEngine.Object.Instantiate(ParticleMachine.mat_gaussTrail);
                                ZTexture zTex = null;
                                Main.reader.world.zTextures.TryGetValue("gaustrail", out zTex);
                                if (zTex != null)
                                    Weapon.material_gaussTrail.SetTexture("_MainTex", zTex.texture);
                                Weapon.material_gaussTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1));
                                Weapon.material_gaussTrail.SetColor("_TintColor", Color.white);
                            }
                            trail.material = Weapon.material_gaussTrail;
                            trail.colorGradient = Weapon.gradient_ppcTrail;
                            returnValue.attachedEffects.Add(trailGO);
                            break;
                        case CriticalBlueprint.SpecificType.ParticleCannon:
                            // PPC bolts get sparks, two crossed ribbon trails and a blue light.
                            ParticleMachine.QuickPPCTrailSparks(returnValue.bullet);
                            GameObject bgo1 = new GameObject();
                            bgo1.transform.SetParent(returnValue.bullet);
                            bgo1.transform.localRotation = Quaternion.identity;
                            bgo1.transform.localPosition = Vector3.zero;
                            bgo1.transform.localScale = Vector3.one;
                            bgo1.transform.Rotate(0, 90, 0, Space.Self);
                            TrailRenderer tr1 = bgo1.AddComponent<TrailRenderer>();
                            tr1.startWidth = 2;
                            tr1.endWidth = 0.5f;
                            tr1.time = 0.25f;
                            tr1.textureMode = LineTextureMode.Tile;
                            tr1.alignment = LineAlignment.TransformZ;
                            if (Weapon.material_ppcTrail == null)
                            {
                                Weapon.material_ppcTrail = new Material(Shader.Find(ParticleMachine.m3shader_Add));
                                ZTexture zTex = null;
                                Main.reader.world.zTextures.TryGetValue("ppc_trail", out zTex);
                                if (zTex != null)
                                    Weapon.material_ppcTrail.SetTexture("_MainTex", zTex.texture);
                                Weapon.material_ppcTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1));
                                Weapon.material_ppcTrail.SetColor("_TintColor", Color.white);
                            }
                            tr1.material = Weapon.material_ppcTrail;
                            tr1.colorGradient = Weapon.gradient_ppcTrail;
                            // The second ribbon is a copy of the first turned 90 degrees about X,
                            // so the two flat TransformZ-aligned trails cross; Clear drops trail
                            // points copied with it. The light is added after copying, so only
                            // bgo1 has it, and only bgo1 is listed in attachedEffects.
                            GameObject bgo2 = UnityEngine.Object.Instantiate(bgo1);
                            bgo2.transform.SetParent(returnValue.bullet);
                            bgo2.transform.localRotation = Quaternion.identity;
                            bgo2.transform.localPosition = Vector3.zero;
                            bgo2.transform.localScale = Vector3.one;
                            bgo2.transform.Rotate(0, 90, 0, Space.Self);
                            bgo2.transform.Rotate(90, 0, 0, Space.Self);
                            bgo2.GetComponent<TrailRenderer>().Clear();

                            Light lightC = bgo1.AddComponent<Light>();
                            lightC.color = Color.blue;
                            lightC.range = 120;
                            lightC.intensity = 5f;
                            returnValue.attachedEffects.Add(bgo1);
                            break;
                    }
                    Main.SetLayerRecursively(returnValue.bullet.gameObject, 2);

                    if (entity != null)
                    {
                        // Aim replaces the rotation set above: the bullet looks at the clamped aim
                        // point and turns round to travel along -Z.
                        returnValue.bullet.LookAt(own.ClampFinalPoint(entity.aimPoint.position, 90));

                        returnValue.bullet.Rotate(0, 180, 0, Space.Self);
                        if (returnValue.trackedTarget != null)
                        {
                            // For a homing missile, the up vector is set perpendicular to the
                            // barrel and the line to the target. That puts the target in the
                            // missile's local horizontal plane, where the first steering step in
                            // Update works.
                            Vector3 crossTarget = Vector3.Cross(-returnValue.weapon.firePoint.gun.forward, returnValue.trackedTarget.position - returnValue.bullet.position);
                            returnValue.bullet.rotation = Quaternion.LookRotation(returnValue.bullet.forward, crossTarget);
                        }
                        // When a whole salvo launches in one frame, each missile is shifted up to
                        // one unit sideways and vertically so they do not overlap.
                        if (returnValue.weapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher && returnValue.weapon.fireDelta <= 0)
                        {
                            returnValue.bullet.Translate(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0, Space.Self);
                        }
                        if (entity.mechOwner != null)
                        {
                            // Torso twist pushes away from the gun's side: only the sign of its
                            // sideways offset from the torso survives normalising. A right-side
                            // gun with recoil 8 gives 1 * -30 * 0.8 * 0.125 = -3.
                            Vector3 torsoPoint = returnValue.mechOwner.torso.InverseTransformPoint(returnValue.weapon.firePoint.gun.position);
                            torsoPoint.z = 0;
                            torsoPoint.y = 0;
                            torsoPoint = torsoPoint.normalized;
                            entity.mechOwner.TorsoTwistRecoil(torsoPoint.x * -30 * (returnValue.weapon.recoil / 10) * 0.125f);
                        }
                        // Each projectile charges the heat of one shell, so a whole shot
                        // charges the full shell count.
                        entity.heat += returnValue.weapon.def.vHeat(1);
                    }
                    switch (own.crit.blueprint.specificType)
                    {
                        // Missiles get a Projectile component that points back to this
                        // ProjectileDef, a life from the loaded ammo's customFloat11, a trail from
                        // QuickMissileTrail, a muzzle flash and a random starting wobble phase.
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                            ((returnValue.bullet.gameObject.AddComponent<Projectile>()) as Projectile).pdef = returnValue;
                            if (own.crit.currentAmmo != null)
                                returnValue.life = own.crit.currentAmmo.blueprint.customFloat11;
                            GameObject trailMissile = ParticleMachine.QuickMissileTrail();
                            trailMissile.transform.SetParent(returnValue.bullet.transform);
                            trailMissile.transform.localPosition = Vector3.zero;
                            if (own.muzzleLight != null)
                                own.muzzleLight.intensity = 1;
                            returnValue.sway = new Vector2(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
                            returnValue.attachedEffects.Add(trailMissile);
                            break;
                        case CriticalBlueprint.SpecificType.BulletCannon:
                            // Bullet cannons replay the last firing clip at the round. FireOne
                            // passes firingSound only for the last shell, so a salvo plays it
                            // once.
                            if (own.audStreamSingle != null && firingSound)
                            {
                                AudioSource.PlayClipAtPoint(own.audStreamSingle.clip, returnValue.bullet.transform.position, Main.reader.soundVolume);
                            }
                            if (own.muzzleLight != null)
                                own.muzzleLight.intensity = 1;
                            break;
                    }
                    // Only non-beam projectiles join the list that Weapon.Update steps and cleans
                    // up.
                    own.projectiles.Add(returnValue);
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Creates the beam's hit-spark effect once, stopped until the beam first hits something.
        /// </summary>
        void CollVisualSetup()
        {
            if (collVisual == null)
            {
                collVisual = ParticleMachine.NewLaserSparkTemplate();
                collVisualParticles = collVisual.gameObject.GetComponent<ParticleSystem>();
                collVisualParticles.Stop();
            }
        }
        /// <summary>
        /// Lets the sparks linger 2 seconds before they are destroyed, and clears both references
        /// so a second call does nothing.
        /// </summary>
        internal void CollVisualRemove()
        {
            if (this.collVisual != null)
            {
                GameObject.Destroy(this.collVisual.gameObject, 2);
            }
            if (this.collVisualParticles != null)
            {
                if (collVisualParticles.isPlaying)
                    collVisualParticles.Stop();
            }
            this.collVisual = null;
            this.collVisualParticles = null;
        }
        /// <summary>
        /// Stops the hit sparks; it expects CollVisualSetup to have run, which Shoot does for every
        /// beam.
        /// </summary>
        internal void DisableParticles()
        {
            if (collVisualParticles.isPlaying)
                collVisualParticles.Stop();
        }
        /// <summary>
        /// Detaches each effect from the bullet so it outlives it, then destroys it after 5
        /// seconds.
        /// </summary>
        internal void ClearAttachments()
        {
            foreach (GameObject g in attachedEffects)
            {
                g.transform.SetParent(null);
                GameObject.Destroy(g, 5f);
            }
            attachedEffects.Clear();
        }
    }
    /// <summary>
    /// BurstFireTask runs one Fire over time: either a laser beam for laserFireTime seconds, or a
    /// salvo of shells spaced by fireDelta. Weapon.Update calls its Update each frame and removes
    /// the task once it has added itself to burstFireTasksDel.
    /// </summary>
    public class BurstFireTask
    {
        /// <summary>
        /// The definition's salvo; for non-laser weapons a null salvo means the task never fires.
        /// </summary>
        public ZBallistic.Salvo salvo
        {
            get
            {
                return weap.def.salvo;
            }
        }
        public bool laserFiring;
        public float timer;
        public float subtimer;
        public int shellsLeft;
        public Weapon weap;
        /// <summary>
        /// Lasers start with timer at the full beam time, while salvo weapons load shellCount
        /// shells and spend the recharge at once. Every task joins the weapon's list, including a
        /// non-laser with no salvo, which then holds no shells.
        /// </summary>
        public static void BurstFire(Weapon w)
        {
            if (w != null)
            {
                BurstFireTask bft = new BurstFireTask();
                bft.weap = w;
                if (w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                {
                    bft.timer = w.laserFireTime;
                    bft.laserFiring = true;
                }
                else if (bft.salvo != null)
                {
                    bft.shellsLeft = w.shellCount;
                    w.recharge = 0;
                }
                w.burstFireTasks.Add(bft);
            }
        }
        /// <summary>
        /// Lasers count the beam down in seconds while laserFiring holds; other weapons release
        /// shells from the salvo.
        /// </summary>
        public void Update()
        {
            if (weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
            {
                if (laserFiring)
                {
                    // MoveTowards stops exactly at 0, so the equality test below reliably catches
                    // the beam's last frame.
                    this.timer = Mathf.MoveTowards(this.timer, 0, Time.deltaTime);
                    if (this.timer > 0f)
                    {
                        // The beam is created on the first frame of the burst, not in Fire.
                        if (weap.soloBeam == null)
                            weap.soloBeam = Weapon.ProjectileDef.Shoot(weap);
                        if (weap.unit.unitType == UnitEntity.UnitType.Mech)
                        {
                            // Heat is spread over the beam like damage, so a full beam adds
                            // vHeat(1), and the mech skips cooling for this cycle.
                            weap.mechOwner.heat += weap.def.vHeat(1) / weap.laserFireTime * Time.deltaTime;
                            weap.mechOwner.skipCoolingThisCycle = true;
                        }

                        weap.soloBeam.bullet.gameObject.SetActive(true);
                        weap.soloBeam.Update();
                    }
                    // At the end, the material pair returns to the pool (only prefab beams have
                    // one), the visuals are removed, and the weapon must recharge fully before the
                    // next beam.
                    if (this.timer == 0f)
                    {
                        if (weap.soloBeam != null)
                        {
                            if (weap.soloBeam.laserBeamMesh != null && weap.soloBeam.myLaserMaterials != null)
                                ProjectileDef.cachedLaserMaterials.AddLast(weap.soloBeam.myLaserMaterials);
                            weap.soloBeam.DisableParticles();
                            weap.soloBeam.CollVisualRemove();
                            GameObject.Destroy(weap.soloBeam.bullet.gameObject);
                            weap.soloBeam.bullet = null;
                            weap.soloBeam = null;
                            weap.waitForFullRecharge = true;
                            weap.recharge = 0;
                        }
                        weap.burstFireTasksDel.Add(this);
                    }
                    // The muzzle light is held at intensity 1 while the beam runs; Weapon.Update
                    // fades it after the task loop in the same frame.
                    if (weap.muzzleLight != null)
                    {
                        weap.muzzleLight.color = weap.crit.blueprint.weaponColor;
                        weap.muzzleLight.intensity = 1;
                    }
                }
                else
                {
                    // With laserFiring off, the beam is hidden and its sparks stopped, but the
                    // beam is not destroyed.
                    if (weap.soloBeam != null)
                    {
                        weap.soloBeam.bullet.gameObject.SetActive(false);
                        weap.soloBeam.DisableParticles();
                    }
                }
            }
            else
            {
                if (salvo != null)
                {
                    // The shell timer runs at double speed, so a fireDelta of 0.5 gives 0.25
                    // seconds between shells. It starts at 0, so the first shell leaves on the
                    // task's first Update.
                    this.timer = Mathf.MoveTowards(this.timer, 0, Time.deltaTime * 2);

                    // A fireDelta of 0 or less fires every remaining shell in this frame.
                    if (weap.fireDelta <= 0 && this.shellsLeft > 0)
                    {
                        do
                        {
                            FireOne();
                        }
                        while (this.shellsLeft > 0);
                    }
                    else if (this.timer <= 0f && this.shellsLeft > 0)
                    {
                        FireOne();
                    }
                    if (this.shellsLeft <= 0)
                    {
                        weap.burstFireTasksDel.Add(this);
                    }
                }
            }
        }
        /// <summary>
        /// Fires one shell and restarts the spacing timer; the sound flag is true only for the last
        /// shell. Bullet cannons then get a random roll and a pitch within the cone, applied to the
        /// rotation Shoot left them.
        /// </summary>
        void FireOne()
        {
            this.shellsLeft--;
            ProjectileDef pdef = ProjectileDef.Shoot(weap, this.shellsLeft == 0);
            this.timer = weap.fireDelta;
            if (weap.unit.unitType == UnitEntity.UnitType.Mech)
                weap.mechOwner.skipCoolingThisCycle = true;
            if (weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.BulletCannon)
            {
                float cConeFire = weap.coneOfFire;
                pdef.bullet.Rotate(0, 0, UnityEngine.Random.Range(0f, 360f), Space.Self);
                pdef.bullet.Rotate(UnityEngine.Random.Range(-cConeFire, cConeFire), 0, 0, Space.Self);
            }

        }
    }
}
