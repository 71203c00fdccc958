using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mech's loadout: its chassis, installed items (criticals), armor and internal structure with their damage,
/// and the mounted weapons while a mech uses it. Saved and sent as a VariantMini.
/// </summary>
public class Variant
{
    /// <summary>
    /// Armor points of one location and the damage they took.
    /// </summary>
    public class ArmorPoint
    {
        public float total;
        public float damage;
    }

    /// <summary>
    /// A mech's C3 links: the allied masters and slaves it
    /// shares targets with, and the enemies its own sensors see.
    /// </summary>
    public class C3Coms
    {
        readonly Variant variant;
        public C3Coms(Variant v)
        {
            variant = v;
        }

        List<Mech> Allies(bool masters)
        {
            List<Mech> l = new List<Mech>();
            Mech me = variant.mechUser;
            if (me == null || Main.reader == null || Main.reader.mechs == null)
                return l;
            foreach (Mech m in Main.reader.mechs)
            {
                if (m != null && m != me && m.iff != null && me.iff != null
                    && (m.iff == me.iff || m.iff.IsAllied(me.iff)) && (masters ? m.c3Master : m.c3Slave))
                {
                    l.Add(m);
                }
            }
            return l;
        }
        public List<Mech> alliedMasters
        {
            get
            {
                return Allies(true);
            }
        }
        public List<Mech> alliedSlaves
        {
            get
            {
                return Allies(false);
            }
        }
        /// <summary>
        /// Enemy mechs alive and powered within 1000 of this mech.
        /// </summary>
        public List<Mech> enemies
        {
            get
            {
                List<Mech> l = new List<Mech>();
                Mech me = variant.mechUser;
                if (me == null || Main.reader == null || Main.reader.mechs == null)
                    return l;
                foreach (Mech m in Main.reader.mechs)
                {
                    if (m != null && m != me && me.iff != null && m.iff != null && me.iff.IsEnemy(m.iff)
                        && m.state != Mech.State.Destroyed && m.power
                        && Vector3.Distance(m.mNode.transform.position, me.mNode.transform.position) < 1000f)
                    {
                        l.Add(m);
                    }
                }
                return l;
            }
        }
    }

    /// <summary>
    /// Armor points bought per ton of armor (times the armor type's multiplier).
    /// </summary>
    public const float armorPointsPerTon = 2f;

    public string name;
    public Mech.Chassis chassis;
    public int skin;
    public bool readOnly;
    public bool modified;
    public string description;
    public string filename;
    public Mech mechUser;
    public List<Critical> criticals = new List<Critical>();
    public Dictionary<int, Weapon> weapons = new Dictionary<int, Weapon>();
    public Weapon currentWeapon;
    public Dictionary<Critical.ArmorPointLocation, ArmorPoint> armor =
        new Dictionary<Critical.ArmorPointLocation, ArmorPoint>();
    public bool legLblownOff;
    public bool legRblownOff;

    float _armorTons;
    readonly Dictionary<Critical.MechPart, float> internalDamage = new Dictionary<Critical.MechPart, float>();
    /// <summary>
    /// Each leg's four actuators, the hip first; critical hits on a leg may land on them (they are
    /// not loadout items).
    /// </summary>
    public readonly Dictionary<Critical.MechPart, Critical[]> legActuators = new Dictionary<Critical.MechPart, Critical[]>
    {
        { Critical.MechPart.LegL, LegActuators(Critical.MechPart.LegL) },
        { Critical.MechPart.LegR, LegActuators(Critical.MechPart.LegR) }
    };
    Critical.MechPart partsBlownOff;
    C3Coms _c3MasterComs, _c3SlaveComs;
    bool building;

    /// <summary>
    /// A variant of the chassis; with defaults, fitted with the basic items of the stockpile and armor.
    /// </summary>
    public Variant(Mech.Chassis chassis, bool defaults)
    {
        this.chassis = chassis;
        foreach (Critical.ArmorPointLocation loc in System.Enum.GetValues(typeof(Critical.ArmorPointLocation)))
            armor.Add(loc, new ArmorPoint());
        if (defaults)
            FitDefaults();
        modified = false;
    }

    /// <summary>
    /// Installs the first stockpile item (lowest id, time-valid) of each basic type: structure, armor, cockpit,
    /// life support, sensors, gyro, and an engine rated 4 per ton (at most 400) when the tonnage allows; then half
    /// the weight left goes to armor, spread over the locations.
    /// </summary>
    void FitDefaults()
    {
        building = true;
        CriticalBlueprint.SpecificType[] basics = {
            CriticalBlueprint.SpecificType.ModularInternal, CriticalBlueprint.SpecificType.ModularArmor,
            CriticalBlueprint.SpecificType.Cockpit, CriticalBlueprint.SpecificType.LifeSupport,
            CriticalBlueprint.SpecificType.Sensors, CriticalBlueprint.SpecificType.Gyro
        };
        foreach (CriticalBlueprint.SpecificType t in basics)
        {
            CriticalBlueprint b = Main.vault.FirstOf(t);
            if (b == null)
                continue;
            Critical.MechPart part = (t == CriticalBlueprint.SpecificType.Cockpit
                || t == CriticalBlueprint.SpecificType.LifeSupport
                || t == CriticalBlueprint.SpecificType.Sensors) ? Critical.MechPart.Head : Critical.MechPart.TorsoC;
            Critical.Add(this, b, part);
        }
        CriticalBlueprint e = Main.vault.FirstOf(CriticalBlueprint.SpecificType.Engine);
        if (e != null)
        {
            Critical c = new Critical { blueprint = e, mechPart = Critical.MechPart.TorsoC, customInt1 = e.customInt1 };
            if (e.EngineSideCriticals() > 0)
                c.mechPart |= Critical.MechPart.TorsoL | Critical.MechPart.TorsoR;
            c.engineRate = Mathf.Clamp(Mathf.RoundToInt(tonnage * 4f / 5f) * 5, 10, 400);
            if (availWeight >= c.weight)
                c.owner = this;
        }
        armorTons = Mathf.Max(0f, Mathf.Floor(availWeight) / 2f);
        AutoDistributeArmorPoints();
        building = false;
    }

    #region Key parts
    Critical FirstOf(CriticalBlueprint.SpecificType type)
    {
        foreach (Critical c in criticals)
        {
            if (c.blueprint.specificType == type)
                return c;
        }
        return null;
    }
    public Critical engine
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.Engine);
        }
    }
    public Critical gyro
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.Gyro);
        }
    }
    public Critical cockpit
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.Cockpit);
        }
    }
    public Critical lifeSupport
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.LifeSupport);
        }
    }
    public Critical sensors
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.Sensors);
        }
    }
    public Critical activeProbe
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.BAP);
        }
    }
    public Critical c3Master
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.C3Master);
        }
    }
    public Critical c3Slave
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.C3Slave);
        }
    }
    public Critical tc
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.TargetingComputer);
        }
    }
    public Critical masc
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.MASC);
        }
    }
    public Critical armorType
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.ModularArmor);
        }
    }
    internal Critical internalStructure
    {
        get
        {
            return FirstOf(CriticalBlueprint.SpecificType.ModularInternal);
        }
    }

    /// <summary>
    /// The installed armor's blueprint, else the stockpile's first armor.
    /// </summary>
    public CriticalBlueprint CurrentArmorType()
    {
        Critical a = armorType;
        return a != null ? a.blueprint : Main.vault.FirstOf(CriticalBlueprint.SpecificType.ModularArmor);
    }

    public C3Coms c3MasterComs
    {
        get
        {
            if (_c3MasterComs == null)
                _c3MasterComs = new C3Coms(this);
            return _c3MasterComs;
        }
    }
    public C3Coms c3SlaveComs
    {
        get
        {
            if (_c3SlaveComs == null)
                _c3SlaveComs = new C3Coms(this);
            return _c3SlaveComs;
        }
    }

    /// <summary>
    /// The criticals by their index in the list (network critical-hit messages use it).
    /// </summary>
    public Dictionary<int, Critical> orderedCriticals
    {
        get
        {
            Dictionary<int, Critical> d = new Dictionary<int, Critical>();
            for (int i = 0; i < criticals.Count; i++)
                d.Add(i, criticals[i]);
            return d;
        }
    }
    #endregion

    #region Weight and slots
    public ZMechDFN mechDefinition
    {
        get
        {
            return Mech.GetMechDFN(chassis);
        }
    }
    public float tonnage
    {
        get
        {
            return Mech.TonnageFromDFN(chassis, mechDefinition);
        }
    }
    /// <summary>
    /// The weight class jump jets are chosen by: the chassis tonnage.
    /// </summary>
    public float mechWeight
    {
        get
        {
            return tonnage;
        }
    }

    /// <summary>
    /// Tons of the installed items plus the armor tons.
    /// </summary>
    public float usedWeight
    {
        get
        {
            float w = armorTons;
            foreach (Critical c in criticals)
            {
                if (c.blueprint.specificType != CriticalBlueprint.SpecificType.ModularArmor)
                    w += c.weight;
            }
            return w;
        }
    }
    public float availWeight
    {
        get
        {
            return tonnage - usedWeight;
        }
    }

    public int freeCriticalSpace
    {
        get
        {
            int n = 0;
            foreach (Critical.MechPart p in Critical.allParts)
                n += Critical.AvailableCriticalSpaceOnPart(this, p);
            return n;
        }
    }

    /// <summary>
    /// True when a part holds more than its slots or an item has no part (or no room in the engine).
    /// </summary>
    public bool irregularCriticals
    {
        get
        {
            foreach (Critical.MechPart p in Critical.allParts)
            {
                if (Critical.AvailableCriticalSpaceOnPart(this, p) < 0)
                    return true;
            }
            foreach (Critical c in criticals)
            {
                if (c.mechPart == Critical.MechPart.None || c.mechPart == Critical.MechPart.Unassigned
                    || c.foulEngineHeatSink)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Jump jets allowed: the walking speed, engine rate over tonnage.
    /// </summary>
    public int maxAllowedJumpJets
    {
        get
        {
            return engine != null && tonnage > 0 ? Mathf.FloorToInt(engine.engineRate / tonnage) : 0;
        }
    }

    /// <summary>
    /// Heat sinks that may still go inside the engine: one per 25 rating, less those it holds.
    /// </summary>
    public int extraEngineHeatSinkSpaceAvailable
    {
        get
        {
            Critical e = engine;
            if (e == null)
                return 0;
            int n = e.engineRate / 25;
            foreach (Critical c in criticals)
            {
                if (c.engineHeatsink)
                    n--;
            }
            return Mathf.Max(0, n);
        }
    }

    /// <summary>
    /// Keeps the heat sinks stored in the engine at EngineHeatsinksMax for its rate (they come with the engine).
    /// </summary>
    internal void EngineHeatsinksRefit()
    {
        Critical e = engine;
        int want = e != null ? Critical.EngineHeatsinksMax(e.engineRate, e.blueprint.engineHeatsinkCount) : 0;
        int have = 0;
        for (int i = criticals.Count - 1; i >= 0; i--)
        {
            Critical c = criticals[i];
            if (!c.engineStoredHeatsink)
                continue;
            if (have < want)
                have++;
            else
                RemoveCritical(c);
        }
        CriticalBlueprint hs = Main.vault.FirstOf(CriticalBlueprint.SpecificType.HeatSink);
        for (; have < want && hs != null; have++)
        {
            Critical c = new Critical
            {
                blueprint = hs,
                mechPart = Critical.MechPart.TorsoC,
                customFlag1 = true,
                ownerForced = this
            };
            criticals.Add(c);
            c.MechLabRowsAdd(this);
        }
    }

    internal void RemoveCritical(Critical c)
    {
        c.MechLabRowsRemove(this);
        criticals.Remove(c);
        List<int> gone = new List<int>();
        foreach (KeyValuePair<int, Weapon> w in weapons)
        {
            if (w.Value.crit == c)
                gone.Add(w.Key);
        }
        foreach (int k in gone)
        {
            if (currentWeapon == weapons[k])
                currentWeapon = null;
            weapons.Remove(k);
        }
        if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
        {
            foreach (Critical x in criticals)
                if (x.engineStoredHeatsink)
                    x.MechLabRowsRemove(this);
            criticals.RemoveAll(x => x.engineStoredHeatsink);
        }
        if (c.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
            ArmorPoolSync();
        foreach (Critical x in criticals)
            x.RefetchAmmo();
        CheckModifiedML();
    }

    /// <summary>
    /// Marks the variant changed in the mech lab (not while it is being built or a mech uses it).
    /// </summary>
    public void CheckModifiedML()
    {
        if (!building && mechUser == null)
            modified = true;
    }
    #endregion

    #region Armor
    public float armorTons
    {
        get
        {
            return _armorTons;
        }
        set
        {
            _armorTons = Mathf.Max(0f, value);
            ArmorPoolSync();
        }
    }

    /// <summary>
    /// Sets the unassigned pool to the points the armor tons buy less
    /// those given to the locations (negative when too many are given).
    /// </summary>
    internal void ArmorPoolSync()
    {
        armor[Critical.ArmorPointLocation.None].total = boughtArmorPoints - totalArmorPoints;
    }

    int boughtArmorPoints
    {
        get
        {
            CriticalBlueprint t = CurrentArmorType();
            return Mathf.FloorToInt(armorPointsPerTon * _armorTons * (t != null ? t.armorTonMultiplier : 1f));
        }
    }

    /// <summary>
    /// Armor points given to the locations (the unassigned pool not counted).
    /// </summary>
    public int totalArmorPoints
    {
        get
        {
            float n = 0;
            foreach (KeyValuePair<Critical.ArmorPointLocation, ArmorPoint> a in armor)
            {
                if (a.Key != Critical.ArmorPointLocation.None)
                    n += a.Value.total;
            }
            return Mathf.CeilToInt(n);
        }
    }

    public static Critical.MechPart ArmorPointToMechpart(Critical.ArmorPointLocation loc)
    {
        switch (loc)
        {
            case Critical.ArmorPointLocation.Head:
                return Critical.MechPart.Head;
            case Critical.ArmorPointLocation.TorsoC:
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.MechPart.TorsoC;
            case Critical.ArmorPointLocation.TorsoL:
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.MechPart.TorsoL;
            case Critical.ArmorPointLocation.TorsoR:
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.MechPart.TorsoR;
            case Critical.ArmorPointLocation.ArmL:
                return Critical.MechPart.ArmL;
            case Critical.ArmorPointLocation.ArmR:
                return Critical.MechPart.ArmR;
            case Critical.ArmorPointLocation.LegL:
                return Critical.MechPart.LegL;
            case Critical.ArmorPointLocation.LegR:
                return Critical.MechPart.LegR;
            default:
                return Critical.MechPart.None;
        }
    }

    /// <summary>
    /// The other side (front or rear) of a torso location; other locations return themselves.
    /// </summary>
    public static Critical.ArmorPointLocation WhichRearFrontTorso(Critical.ArmorPointLocation loc)
    {
        switch (loc)
        {
            case Critical.ArmorPointLocation.TorsoC:
                return Critical.ArmorPointLocation.TorsoC_B;
            case Critical.ArmorPointLocation.TorsoC_B:
                return Critical.ArmorPointLocation.TorsoC;
            case Critical.ArmorPointLocation.TorsoL:
                return Critical.ArmorPointLocation.TorsoL_B;
            case Critical.ArmorPointLocation.TorsoL_B:
                return Critical.ArmorPointLocation.TorsoL;
            case Critical.ArmorPointLocation.TorsoR:
                return Critical.ArmorPointLocation.TorsoR_B;
            case Critical.ArmorPointLocation.TorsoR_B:
                return Critical.ArmorPointLocation.TorsoR;
            default:
                return loc;
        }
    }

    /// <summary>
    /// Most armor a location may get: twice its internals (head: three times); front and rear of a torso share it.
    /// </summary>
    public int MaxAllowedArmorPoints(Critical.ArmorPointLocation loc)
    {
        Critical.MechPart part = ArmorPointToMechpart(loc);
        if (part == Critical.MechPart.None)
            return 0;
        return GetInternals_Total(part) * (part == Critical.MechPart.Head ? 3 : 2);
    }

    public float GetArmor_Total(Critical.ArmorPointLocation loc)
    {
        return armor[loc].total;
    }
    public void SetArmor_Total(Critical.ArmorPointLocation loc, float value)
    {
        armor[Critical.ArmorPointLocation.None].total -= value - armor[loc].total;
        armor[loc].total = value;
    }
    public float GetDamage_Total(Critical.ArmorPointLocation loc)
    {
        return armor[loc].damage;
    }
    public void SetArmor_Damage(Critical.ArmorPointLocation loc, float value)
    {
        armor[loc].damage = value;
    }

    /// <summary>
    /// Spreads all armor points (given and unassigned) over the locations in proportion to their maxima, rear
    /// torso locations getting a quarter of their torso's share, then the points rounding left one by one to
    /// the front locations below their maximum; what cannot be placed stays in the pool.
    /// </summary>
    public void AutoDistributeArmorPoints()
    {
        float pool = 0;
        foreach (ArmorPoint a in armor.Values)
        {
            pool += a.total;
            a.total = 0;
        }
        float maxSum = 0;
        foreach (Critical.MechPart p in Critical.allParts)
            maxSum += MaxAllowedArmorPoints(PartToFront(p));
        if (maxSum <= 0)
        {
            armor[Critical.ArmorPointLocation.None].total = pool;
            return;
        }
        float share = Mathf.Clamp01(pool / maxSum);
        float left = pool;
        foreach (Critical.MechPart p in Critical.allParts)
        {
            Critical.ArmorPointLocation front = PartToFront(p);
            int max = Mathf.FloorToInt(MaxAllowedArmorPoints(front) * share);
            int rear = 0;
            if (WhichRearFrontTorso(front) != front)
            {
                rear = max / 4;
                armor[WhichRearFrontTorso(front)].total = rear;
            }
            armor[front].total = max - rear;
            left -= max;
        }
        // Whole points left by rounding go one by one to the front locations still below their maximum.
        bool gave = true;
        while (left >= 1f && gave)
        {
            gave = false;
            foreach (Critical.MechPart p in Critical.allParts)
            {
                Critical.ArmorPointLocation front = PartToFront(p);
                if (left < 1f || armor[front].total + armor[WhichRearFrontTorso(front)].total
                    * (WhichRearFrontTorso(front) != front ? 1 : 0) >= MaxAllowedArmorPoints(front))
                {
                    continue;
                }
                armor[front].total += 1;
                left -= 1;
                gave = true;
            }
        }
        armor[Critical.ArmorPointLocation.None].total = left;
    }

    static Critical.ArmorPointLocation PartToFront(Critical.MechPart p)
    {
        switch (p)
        {
            case Critical.MechPart.Head:
                return Critical.ArmorPointLocation.Head;
            case Critical.MechPart.TorsoC:
                return Critical.ArmorPointLocation.TorsoC;
            case Critical.MechPart.TorsoL:
                return Critical.ArmorPointLocation.TorsoL;
            case Critical.MechPart.TorsoR:
                return Critical.ArmorPointLocation.TorsoR;
            case Critical.MechPart.ArmL:
                return Critical.ArmorPointLocation.ArmL;
            case Critical.MechPart.ArmR:
                return Critical.ArmorPointLocation.ArmR;
            case Critical.MechPart.LegL:
                return Critical.ArmorPointLocation.LegL;
            case Critical.MechPart.LegR:
                return Critical.ArmorPointLocation.LegR;
            default:
                return Critical.ArmorPointLocation.None;
        }
    }
    #endregion

    #region Damage
    /// <summary>
    /// Internal structure of a part: the standard table for the tonnage (Mech.Internals_Defaults).
    /// </summary>
    public int GetInternals_Total(Critical.MechPart part)
    {
        return Mech.Internals_Defaults(Mathf.RoundToInt(tonnage), part);
    }
    /// <summary>
    /// Whole points of structure lost: a part reads as gone only once it is (the value that is sent
    /// to the other clients, where it may blow the part off).
    /// </summary>
    public int GetInternals_Damage(Critical.MechPart part)
    {
        float d;
        return internalDamage.TryGetValue(part, out d) ? Mathf.FloorToInt(d) : 0;
    }
    public void SetInternals_Damage(Critical.MechPart part, int value)
    {
        internalDamage[part] = value;
        if (value >= GetInternals_Total(part) && (partsBlownOff & part) == 0)
            PartBlowOff(part);
    }

    /// <summary>
    /// Damage to a location: the armor takes it first; the rest (when internals is set) goes into the part's
    /// internal structure, where each whole point lost may cause a critical hit (5 in 12); a part whose
    /// structure is gone blows off and the damage left passes inward (arms and legs to their side torso,
    /// side torsos to the centre torso). The attacker (fromUnit) is credited with the threat. With
    /// broadcast, a networked player's mech tells the others of critical hits and lost parts.
    /// </summary>
    public void AddArmor_Damage(Critical.ArmorPointLocation location, float damage, bool internals = true,
        UnitEntity fromUnit = null, bool broadcast = true)
    {
        if (location == Critical.ArmorPointLocation.None || damage <= 0)
            return;
        if (fromUnit != null && mechUser != null)
            mechUser.Threat(fromUnit, damage);
        ArmorPoint a = armor[location];
        float onArmor = Mathf.Min(Mathf.Max(0f, a.total - a.damage), damage);
        a.damage += onArmor;
        float rest = damage - onArmor;
        if (rest > 0 && internals)
            DamageInternals(ArmorPointToMechpart(location), rest, broadcast);
    }

    void DamageInternals(Critical.MechPart part, float damage, bool broadcast)
    {
        if ((partsBlownOff & part) != 0)
        {
            PassInward(part, damage, broadcast);
            return;
        }
        float before;
        internalDamage.TryGetValue(part, out before);
        float total = GetInternals_Total(part);
        float after = Mathf.Min(total, before + damage);
        internalDamage[part] = after;
        // One roll for each whole point of structure lost, so a beam's slices roll as its whole
        // damage would.
        for (int point = Mathf.FloorToInt(before); point < Mathf.FloorToInt(after); point++)
        {
            if (Random.value < 5f / 12f)
                CriticalHit(part, broadcast);
        }
        if (after >= total)
        {
            PartBlowOff(part);
            if (broadcast && mechUser != null && mechUser.networkedLocalPlayer)
            {
                mechUser.netBench.SendReliableFile(
                    mechUser.unit.Network_IntPacket(NetWrapper.DataType.LimbLoss, (int)part));
            }
            PassInward(part, before + damage - total, broadcast);
        }
    }

    void PassInward(Critical.MechPart part, float damage, bool broadcast)
    {
        if (damage <= 0)
            return;
        switch (part)
        {
            case Critical.MechPart.ArmL:
            case Critical.MechPart.LegL:
                AddArmor_Damage(Critical.ArmorPointLocation.TorsoL, damage, true, null, broadcast);
                break;
            case Critical.MechPart.ArmR:
            case Critical.MechPart.LegR:
                AddArmor_Damage(Critical.ArmorPointLocation.TorsoR, damage, true, null, broadcast);
                break;
            case Critical.MechPart.TorsoL:
            case Critical.MechPart.TorsoR:
                AddArmor_Damage(Critical.ArmorPointLocation.TorsoC, damage, true, null, broadcast);
                break;
        }
    }

    /// <summary>
    /// One critical hit on a part: a random slot of it; a leg's slots include its four actuators.
    /// </summary>
    void CriticalHit(Critical.MechPart part, bool broadcast)
    {
        List<Critical> slots = new List<Critical>();
        foreach (Critical c in criticals)
        {
            if (!c.functional)
                continue;
            int n = c.CriticalsUsedOnPart(part);
            for (int i = 0; i < n; i++)
                slots.Add(c);
        }
        Critical[] actuators;
        if (legActuators.TryGetValue(part, out actuators))
            slots.AddRange(System.Array.FindAll(actuators, a => a.functional));
        if (slots.Count == 0)
            return;
        Critical hit = slots[Random.Range(0, slots.Count)];
        hit.hits += Critical.criticalHitMultiplier;
        if (broadcast && mechUser != null && mechUser.networkedLocalPlayer && hit.blueprint != actuatorBlueprint)
            mechUser.Network_CriticalHitInfo(criticals.IndexOf(hit), hit.hits);
    }

    /// <summary>
    /// A part is lost: every item on it is destroyed and a lost leg is marked; a side torso takes its arm with it.
    /// </summary>
    public void PartBlowOff(Critical.MechPart part)
    {
        partsBlownOff |= part;
        internalDamage[part] = GetInternals_Total(part);
        foreach (Critical c in criticals)
        {
            if ((c.mechPart & part) != 0 && c.CriticalsUsedOnPart(part) > 0)
                c.hits = Mathf.Max(c.hits, 3f * Critical.criticalHitMultiplier);
        }
        if (part == Critical.MechPart.LegL)
            legLblownOff = true;
        if (part == Critical.MechPart.LegR)
            legRblownOff = true;
        if (part == Critical.MechPart.TorsoL && (partsBlownOff & Critical.MechPart.ArmL) == 0)
            PartBlowOff(Critical.MechPart.ArmL);
        if (part == Critical.MechPart.TorsoR && (partsBlownOff & Critical.MechPart.ArmR) == 0)
            PartBlowOff(Critical.MechPart.ArmR);
    }

    /// <summary>
    /// Working actuators of a leg (of 4).
    /// </summary>
    public int WorkingLegActuators(Critical.MechPart leg)
    {
        return System.Array.FindAll(legActuators[leg], a => a.functional).Length;
    }

    public void ActuatorsReset()
    {
        foreach (Critical[] leg in legActuators.Values)
        {
            foreach (Critical a in leg)
                a.hits = 0;
        }
    }

    static readonly CriticalBlueprint actuatorBlueprint = new CriticalBlueprint { name = "Actuator" };

    static Critical[] LegActuators(Critical.MechPart leg)
    {
        Critical[] actuators = new Critical[4];
        for (int i = 0; i < 4; i++)
            actuators[i] = new Critical { blueprint = actuatorBlueprint, mechPart = leg };
        return actuators;
    }
    #endregion
}
