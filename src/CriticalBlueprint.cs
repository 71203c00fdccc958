using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item definition of the mech lab's stockpile (Main.vault): its stats and the rules for where it fits.
/// Installed copies of it are Criticals.
/// </summary>
[Serializable]
public class CriticalBlueprint
{
    public enum Tech { Both, Sphere, Clan }
    public enum CriticalType { Generic, Weapon, Ammo, Equipment }
    public enum WeaponType { None, Energy, ACGauss, GaussRifle }
    public enum EquipmentType { None }
    public enum EngineFamily { Std, XL, Cell, Light, Comp, ICE, Fis, XXL }
    [Flags]
    public enum Filter
    {
        None = 0, Energy = 1, Ballistic = 2, Missile = 4, Plasma = 8, Engine = 16, BallisticAmmo = 32, MissileAmmo = 64,
        PlasmaAmmo = 128, Gyro = 256, Equipment = 512, Structural = 1024, Armor = 2048
    }
    public enum SpecificType
    {
        None, Engine, Gyro, Cockpit, LifeSupport, Sensors, HeatSink, HeatSinkDouble, HeatSinkDoubleClan,
        HeatSinkDoubleInner, JumpJet, Laser, SmallLaser, MediumLaser, LargeLaser, ParticleCannon, PlasmaCannon,
        BulletCannon, GaussCannon, MachineGun, MissileLauncher, BallisticAmmo, MissileAmmo, PlasmaAmmo, ammoStandard,
        ammoSpecial, AMS, ArtemisFCS, TargetingComputer, BAP, ECM, C3Master, C3Slave, MASC, TAG, CASE, Special,
        ModularInternal, ModularArmor, EndoSteel, Ferro_Fibrous
    }

    public int id;
    public string name;
    public string displayName;
    /// <summary>
    /// The name the original game's data uses for this weapon (turret definitions, weapon definitions).
    /// </summary>
    public string oldName;
    public int date;
    public Tech tech;
    public float weight;
    public int critsTotal = 1;
    public CriticalType criticalType;
    public SpecificType specificType;
    public WeaponType weaponType;
    public Filter filter;
    public EquipmentType equipmentType;
    public EngineFamily engineFamily;

    public float damage;
    public float heat;
    public float heatInflict;
    public float ammoDamage;
    public float ammoRange;
    public float ammoFireDelta;
    public bool ammoExplodes;
    public float recoil;
    public float impactForce;
    public int projectilesPerShot = 1;
    public float splashRad;
    /// <summary>
    /// Guided missile ammo: how fast its missiles turn toward the target.
    /// </summary>
    public float turn_rate;
    public float coolingValue;
    public int engineHeatsinkCount;
    public float armorTonMultiplier = 1f;
    public bool canSometimesUseAmmo;
    public bool isSplitModularCustomizable;
    public Color weaponColor = Color.white;
    /// <summary>
    /// Damage over distance travelled, as time/value pairs; empty for a flat damage.
    /// </summary>
    public Vector2[] damageFalloff;
    /// <summary>
    /// Ids of the ammo blueprints this weapon takes.
    /// </summary>
    public int[] ammoIds;
    public string bettySoundName;

    public int customInt1;
    public int customInt2;
    public int customInt4;
    public float customFloat2;
    public float customFloat4;
    public float customFloat6;
    public float customFloat7;
    public float customFloat9;
    public float customFloat11;
    public float customFloat12;
    public string complexInt5;
    public string ingameNotes;

    [NonSerialized] public List<CriticalBlueprint> ammoTypesUsed;
    [NonSerialized] public List<CriticalBlueprint> ammoUsers = new List<CriticalBlueprint>();
    [NonSerialized] AnimationCurve _damageGradient;
    [NonSerialized] bool _damageGradientMade;
    [NonSerialized] ZBallistic _weaponDfn;

    /// <summary>
    /// The weapon definition of the game data that this blueprint fires (found by oldName).
    /// </summary>
    public ZBallistic weaponDfn
    {
        get
        {
            if (_weaponDfn == null && criticalType == CriticalType.Weapon && !string.IsNullOrEmpty(oldName))
            {
                _weaponDfn = ZBallistic.Find(oldName);
            }
            return _weaponDfn;
        }
        set
        {
            _weaponDfn = value;
        }
    }

    public AnimationCurve damageGradient
    {
        get
        {
            if (!_damageGradientMade)
            {
                _damageGradientMade = true;
                if (damageFalloff != null && damageFalloff.Length > 0)
                {
                    Keyframe[] keys = new Keyframe[damageFalloff.Length];
                    for (int i = 0; i < keys.Length; i++)
                        keys[i] = new Keyframe(damageFalloff[i].x, damageFalloff[i].y);
                    _damageGradient = new AnimationCurve(keys);
                }
            }
            return _damageGradient;
        }
    }

    /// <summary>
    /// The damage curve written as "distance: damage" steps.
    /// </summary>
    public string damageGradientString
    {
        get
        {
            if (damageGradient == null)
                return damage.ToString();
            string s = "";
            foreach (Keyframe k in damageGradient.keys)
            {
                if (s != "")
                    s += ", ";
                s += k.value + "@" + k.time + "m";
            }
            return s;
        }
    }

    /// <summary>
    /// Seconds between shots: the weapon definition's recycle time.
    /// </summary>
    public float projectileBasedRecycleType
    {
        get
        {
            return weaponDfn != null ? weaponDfn.recycleTime : 0f;
        }
    }

    public MainUI.MechLab.ItemDisplayType mechlabItemType
    {
        get
        {
            switch (criticalType)
            {
                case CriticalType.Weapon:
                    return MainUI.MechLab.ItemDisplayType.Weapon;
                case CriticalType.Ammo:
                    return MainUI.MechLab.ItemDisplayType.Ammo;
                case CriticalType.Equipment:
                    return MainUI.MechLab.ItemDisplayType.Equipment;
                default:
                    return (filter & Filter.Armor) != 0
                        ? MainUI.MechLab.ItemDisplayType.Armor : MainUI.MechLab.ItemDisplayType.Generic;
            }
        }
    }

    /// <summary>
    /// Where an item may go: engine and gyro in the centre torso (an engine's side-torso slots follow it there);
    /// cockpit, life support and sensors in the head; jump jets in the torsos and legs; CASE in the side torsos;
    /// armor and structure types are not slotted (they stand for the whole mech) and everything else goes anywhere.
    /// The part must be one real section, the item must exist in the current year and fit the part's free slots.
    /// </summary>
    public bool AllowedInPart(Critical.MechPart part, Variant variant)
    {
        if (!Critical.IsSinglePart(part))
            return false;
        if (Main.year < date)
            return false;
        // A heat sink on a torso goes inside the engine while the engine has room, taking no slot.
        if (specificType == SpecificType.HeatSink && variant != null && variant.extraEngineHeatSinkSpaceAvailable > 0
            && (part == Critical.MechPart.TorsoC || part == Critical.MechPart.TorsoL
                || part == Critical.MechPart.TorsoR))
        {
            return true;
        }
        switch (specificType)
        {
            case SpecificType.Engine:
            case SpecificType.Gyro:
                if (part != Critical.MechPart.TorsoC)
                    return false;
                break;
            case SpecificType.Cockpit:
            case SpecificType.LifeSupport:
            case SpecificType.Sensors:
                if (part != Critical.MechPart.Head)
                    return false;
                break;
            case SpecificType.JumpJet:
                if ((part & (Critical.MechPart.TorsoC | Critical.MechPart.TorsoL | Critical.MechPart.TorsoR
                    | Critical.MechPart.LegL | Critical.MechPart.LegR)) == 0)
                {
                    return false;
                }
                break;
            case SpecificType.CASE:
                if (part != Critical.MechPart.TorsoL && part != Critical.MechPart.TorsoR)
                    return false;
                break;
        }
        if (variant == null)
            return true;
        if (specificType == SpecificType.Engine)
        {
            foreach (Critical.MechPart p in Critical.allParts)
            {
                if (CriticalsNeeded(p, variant) > Critical.AvailableCriticalSpaceOnPart(variant, p))
                    return false;
            }
            return true;
        }
        if (isSplitModularCustomizable || specificType == SpecificType.ModularArmor
            || specificType == SpecificType.ModularInternal)
        {
            return true;
        }
        return CriticalsNeeded(part, variant) <= Critical.AvailableCriticalSpaceOnPart(variant, part);
    }

    /// <summary>
    /// Slots the item takes on one part. Engines take 6 in the centre torso (3 for compact) and side-torso slots by
    /// family (XL 3, Clan XL 2, light 2, XXL 6, Clan XXL 4); a targeting computer takes one slot per 4 tons (Clan 5)
    /// of the variant's direct-fire weapons; modular armor and structure take none; everything else its critsTotal.
    /// </summary>
    public int CriticalsNeeded(Critical.MechPart part, Variant variant)
    {
        switch (specificType)
        {
            case SpecificType.Engine:
                if (part == Critical.MechPart.TorsoC)
                    return engineFamily == EngineFamily.Comp ? 3 : 6;
                if (part == Critical.MechPart.TorsoL || part == Critical.MechPart.TorsoR)
                    return EngineSideCriticals();
                return 0;
            case SpecificType.TargetingComputer:
                return TargetingComputerSize(variant);
            case SpecificType.ModularArmor:
            case SpecificType.ModularInternal:
                return 0;
            default:
                return critsTotal;
        }
    }

    internal int EngineSideCriticals()
    {
        switch (engineFamily)
        {
            case EngineFamily.XL:
                return tech == Tech.Clan ? 2 : 3;
            case EngineFamily.Light:
                return 2;
            case EngineFamily.XXL:
                return tech == Tech.Clan ? 4 : 6;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Tons (and slots) of a targeting computer: the direct-fire
    /// weapon tons over 4 (Clan 5), rounded up, at least 1.
    /// </summary>
    internal int TargetingComputerSize(Variant variant)
    {
        float tons = 0;
        if (variant != null)
        {
            foreach (Critical c in variant.criticals)
            {
                if (c.blueprint.criticalType == CriticalType.Weapon
                    && c.blueprint.specificType != SpecificType.MissileLauncher)
                {
                    tons += c.blueprint.weight;
                }
            }
        }
        return Mathf.Max(1, Mathf.CeilToInt(tons / (tech == Tech.Clan ? 5f : 4f)));
    }
}
