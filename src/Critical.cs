using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An installed item: a copy of a CriticalBlueprint placed on one or more parts of a Variant (or held by a
/// vehicle or turret unit), with its own damage, weapon group, ammo and engine state.
/// </summary>
public class Critical
{
    [Flags]
    public enum MechPart
    {
        None = 0, Head = 1, TorsoC = 2, TorsoL = 4, TorsoR = 8, ArmL = 16, ArmR = 32, LegL = 64, LegR = 128,
        Unassigned = 256, AutoFixed = 512
    }
    public enum ArmorPointLocation
    {
        None, Head, TorsoC, TorsoC_B, TorsoL, TorsoL_B, TorsoR, TorsoR_B, ArmL, ArmR, LegL, LegR
    }
    [Flags]
    public enum Group { None = 0, Group1 = 1, Group2 = 2, Group3 = 4, Group4 = 8, Group5 = 16, Group6 = 32 }

    /// <summary>
    /// The hits one critical hit adds; an item is destroyed after 1 hit (engine 3, gyro and sensors 2).
    /// </summary>
    public static float criticalHitMultiplier = 1f;

    internal static readonly MechPart[] allParts = {
        MechPart.Head, MechPart.TorsoC, MechPart.TorsoL, MechPart.TorsoR,
        MechPart.ArmL, MechPart.ArmR, MechPart.LegL, MechPart.LegR
    };

    public CriticalBlueprint blueprint;
    MechPart _mechPart = MechPart.Unassigned;
    /// <summary>
    /// The part or parts the item is on. Moving an item drops its split slots, so that it takes its
    /// whole slots on the part it moved to.
    /// </summary>
    public MechPart mechPart
    {
        get
        {
            return _mechPart;
        }
        set
        {
            _mechPart = value;
            splitSlots = null;
        }
    }
    public Group group;
    public float hits;
    public int customInt1;
    public bool customFlag1;
    public bool customFlag2;
    public bool customFlag3;
    public float customFloat1;
    public float customFloat2;
    public bool mascEngaged;
    public int ammoRounds;

    object _owner;
    /// <summary>
    /// Slots per part of a split item (spread over several parts).
    /// </summary>
    internal Dictionary<MechPart, int> splitSlots;
    List<Critical> _ammoBins;
    Critical _currentAmmo;

    /// <summary>
    /// The Variant (or vehicle/turret UnitEntity) holding this item. Setting another owner moves it there; null
    /// removes it from its variant (with its weapon).
    /// </summary>
    public object owner
    {
        get
        {
            return _owner;
        }
        set
        {
            if (value == _owner)
                return;
            Variant old = _owner as Variant;
            _owner = null;
            if (old != null)
                old.RemoveCritical(this);
            Variant v = value as Variant;
            if (v != null)
                SpecificItemSetup_OnAddToVariant(v);
            else
                _owner = value;
            MechLabRowsAdd(v);
        }
    }

    /// <summary>
    /// Lays out the item's rows on its parts in the mech lab's
    /// installed-items view when it joins the variant the lab shows.
    /// </summary>
    internal void MechLabRowsAdd(Variant joined)
    {
        MainUI.MechlabLayoutDiagram diagram = MainUI.mainUI != null && MainUI.mainUI.mechLab != null
            ? MainUI.mainUI.mechLab.diagram : null;
        if (diagram == null || joined == null || joined != diagram.variant)
            return;
        foreach (MechPart p in allParts)
        {
            if ((mechPart & p) != 0)
                diagram.ArrangeCriticals(p, this);
        }
    }

    /// <summary>
    /// Has the item's rows in the mech lab's installed-items view
    /// shrink away when it leaves the variant the lab shows.
    /// </summary>
    internal void MechLabRowsRemove(Variant left)
    {
        MainUI.MechlabLayoutDiagram diagram = MainUI.mainUI != null && MainUI.mainUI.mechLab != null
            ? MainUI.mainUI.mechLab.diagram : null;
        if (diagram == null || left == null || left != diagram.variant)
            return;
        foreach (MainUI.CriticalLabItem item in new List<MainUI.CriticalLabItem>(diagram.items))
        {
            if (item.component != this)
                continue;
            diagram.items.Remove(item);
            item.main.gameObject.AddComponent<MechlabItemRemoval>();
        }
    }
    /// <summary>
    /// Sets the owner without the add rules (items received from the network).
    /// </summary>
    public object ownerForced
    {
        set
        {
            _owner = value;
        }
    }
    public Variant ownerVariant
    {
        get
        {
            return _owner as Variant;
        }
    }

    public bool functional
    {
        get
        {
            return hits < criticalHitMultiplier * HitsToDestroy();
        }
    }
    public bool dateValid
    {
        get
        {
            return blueprint != null && Main.year >= blueprint.date;
        }
    }

    int HitsToDestroy()
    {
        switch (blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Engine:
                return 3;
            case CriticalBlueprint.SpecificType.Gyro:
            case CriticalBlueprint.SpecificType.Sensors:
                return 2;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Slots taken over all its parts (0 for heat sinks inside the engine).
    /// </summary>
    public int criticals
    {
        get
        {
            int n = 0;
            foreach (MechPart p in allParts)
            {
                if ((mechPart & p) != 0)
                    n += CriticalsUsedOnPart(p);
            }
            return n;
        }
    }

    public int CriticalsUsedOnPart(MechPart part)
    {
        if ((mechPart & part) == 0 || engineHeatsink)
            return 0;
        if (splitSlots != null)
        {
            int n;
            return splitSlots.TryGetValue(part, out n) ? n : 0;
        }
        return blueprint.CriticalsNeeded(part, ownerVariant);
    }

    /// <summary>
    /// Tons: engines from the engine table for their rate and family, structure as a share (blueprint weight) of
    /// the tonnage rounded up to half tons, armor as the variant's armor tons, targeting computers by size, heat
    /// sinks stored in the engine weigh nothing.
    /// </summary>
    public float weight
    {
        get
        {
            Variant v = ownerVariant;
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Engine:
                    return EnginesReader.Weight(engineRate, blueprint.engineFamily, blueprint.weight);
                case CriticalBlueprint.SpecificType.ModularInternal:
                    return v != null ? Mathf.Ceil(v.tonnage * blueprint.weight * 2f) / 2f : 0f;
                case CriticalBlueprint.SpecificType.ModularArmor:
                    return v != null ? v.armorTons : 0f;
                case CriticalBlueprint.SpecificType.TargetingComputer:
                    return blueprint.TargetingComputerSize(v);
                default:
                    return engineStoredHeatsink ? 0f : blueprint.weight;
            }
        }
    }

    /// <summary>
    /// An engine's rating, kept in customInt1 (which starts as the
    /// blueprint's). Changing it refits the heat sinks stored inside.
    /// </summary>
    public int engineRate
    {
        get
        {
            return customInt1;
        }
        set
        {
            customInt1 = value;
            if (ownerVariant != null)
            {
                ownerVariant.EngineHeatsinksRefit();
                ownerVariant.CheckModifiedML();
            }
        }
    }

    /// <summary>
    /// How many heat sinks fit inside an engine: one per 25 rating, at most the engine's own count.
    /// </summary>
    public static int EngineHeatsinksMax(int engineRate, int engineHeatsinkCount)
    {
        return Mathf.Min(engineRate / 25, engineHeatsinkCount);
    }

    /// <summary>
    /// A heat sink that came with the engine and sits inside it
    /// (no slot, no weight, not removable); kept in customFlag1.
    /// </summary>
    public bool engineStoredHeatsink
    {
        get
        {
            return customFlag1 && blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink;
        }
    }
    /// <summary>
    /// A heat sink added inside the engine's spare room (no slot);
    /// kept in customFlag2, and only while it sits on a torso.
    /// </summary>
    public bool extraEngineHeatsink
    {
        get
        {
            return customFlag2 && blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink
                && (mechPart & (MechPart.TorsoC | MechPart.TorsoL | MechPart.TorsoR)) != 0;
        }
        set
        {
            customFlag2 = value;
        }
    }
    /// <summary>
    /// Any heat sink held by the engine.
    /// </summary>
    public bool engineHeatsink
    {
        get
        {
            return engineStoredHeatsink || extraEngineHeatsink;
        }
    }
    /// <summary>
    /// An extra engine heat sink for which the engine has no room any more (its rate went down).
    /// </summary>
    public bool foulEngineHeatSink
    {
        get
        {
            Variant v = ownerVariant;
            if (!extraEngineHeatsink || v == null || v.engine == null)
                return extraEngineHeatsink;
            int room = Mathf.Max(0, v.engine.engineRate / 25
                - EngineHeatsinksMax(v.engine.engineRate, v.engine.blueprint.engineHeatsinkCount));
            foreach (Critical c in v.criticals)
            {
                if (c == this)
                    return room <= 0;
                if (c.extraEngineHeatsink)
                    room--;
            }
            return true;
        }
    }

    #region Ammo
    /// <summary>
    /// Items that take no ammo, and those of vehicles and turrets (which have no ammo bins), never run out.
    /// </summary>
    public bool unlimitedAmmo
    {
        get
        {
            return !blueprint.canSometimesUseAmmo || !(_owner is Variant);
        }
    }

    /// <summary>
    /// The ammo items on the same owner that this weapon can fire.
    /// </summary>
    public List<Critical> ammoBins
    {
        get
        {
            if (_ammoBins == null)
                RefetchAmmo();
            return _ammoBins;
        }
    }

    /// <summary>
    /// Looks up the ammo bins again and keeps the current ammo if it is still there, else the first loaded bin.
    /// </summary>
    public void RefetchAmmo()
    {
        _ammoBins = new List<Critical>();
        Variant v = ownerVariant;
        if (v != null && blueprint.ammoTypesUsed != null)
        {
            foreach (Critical c in v.criticals)
            {
                if (blueprint.ammoTypesUsed.Contains(c.blueprint))
                    _ammoBins.Add(c);
            }
        }
        if (_currentAmmo != null && !_ammoBins.Contains(_currentAmmo))
            _currentAmmo = null;
        if (_currentAmmo == null)
        {
            foreach (Critical c in _ammoBins)
            {
                if (_currentAmmo == null || (_currentAmmo.ammoRounds <= 0 && c.ammoRounds > 0))
                    _currentAmmo = c;
            }
        }
    }

    /// <summary>
    /// The ammo bin fired from; an emptied or destroyed bin gives way to a
    /// loaded one of the same ammo (none when only destroyed bins are left).
    /// </summary>
    public Critical currentAmmo
    {
        get
        {
            if (_ammoBins == null)
                RefetchAmmo();
            if (_currentAmmo != null && (_currentAmmo.ammoRounds <= 0 || !_currentAmmo.functional))
            {
                foreach (Critical c in _ammoBins)
                {
                    if (c.blueprint == _currentAmmo.blueprint && c.ammoRounds > 0 && c.functional)
                    {
                        _currentAmmo = c;
                        break;
                    }
                }
            }
            // A destroyed bin cannot feed the weapon.
            return _currentAmmo != null && _currentAmmo.functional ? _currentAmmo : null;
        }
    }

    /// <summary>
    /// Rounds left of the current ammo over all working bins.
    /// </summary>
    public int totalAmmo
    {
        get
        {
            Critical cur = currentAmmo;
            if (cur == null)
                return 0;
            int n = 0;
            foreach (Critical c in _ammoBins)
            {
                if (c.blueprint == cur.blueprint && c.functional)
                    n += c.ammoRounds;
            }
            return n;
        }
    }

    /// <summary>
    /// Switches to the next loaded bin of another ammo type, in bin order.
    /// </summary>
    public void NextAmmo()
    {
        List<Critical> bins = ammoBins;
        int start = bins.IndexOf(_currentAmmo);
        for (int i = 1; i <= bins.Count; i++)
        {
            Critical c = bins[(start + i + bins.Count) % bins.Count];
            if (c.ammoRounds > 0 && c.functional && (_currentAmmo == null || c.blueprint != _currentAmmo.blueprint))
            {
                _currentAmmo = c;
                return;
            }
        }
    }

    /// <summary>
    /// Delay between the shots of a burst, from the ammo.
    /// </summary>
    public float ammoFireDelta
    {
        get
        {
            return blueprint.ammoFireDelta;
        }
    }
    /// <summary>
    /// Turn rate of the missiles of this ammo.
    /// </summary>
    public float turn_rate
    {
        get
        {
            return blueprint.turn_rate;
        }
    }
    #endregion

    /// <summary>
    /// The voice line for this weapon, from the game's sounds (one shared ZSound per name).
    /// </summary>
    public ZSound bettySound
    {
        get
        {
            string n = blueprint.bettySoundName;
            if (string.IsNullOrEmpty(n))
                return null;
            ZSound snd;
            if (!bettySounds.TryGetValue(n, out snd))
            {
                snd = ZSound.FromFile(n);
                bettySounds[n] = snd;
            }
            return snd;
        }
    }
    static readonly Dictionary<string, ZSound> bettySounds = new Dictionary<string, ZSound>();

    /// <summary>
    /// For a weapon on a piloted mech: mounts it on the next fire
    /// point of its part and lists it in the variant's weapons.
    /// </summary>
    public void MountIfWeapon()
    {
        Variant v = ownerVariant;
        if (v == null || blueprint.criticalType != CriticalBlueprint.CriticalType.Weapon)
            return;
        foreach (Weapon w in v.weapons.Values)
        {
            if (w.crit == this)
                return;
        }
        Firepoint fp = null;
        if (v.mechUser != null)
        {
            foreach (MechPart p in allParts)
            {
                if ((mechPart & p) != 0)
                {
                    fp = v.mechUser.NextAvailFirepoint(p);
                    break;
                }
            }
        }
        Weapon weapon = Weapon.Mount(this, fp);
        int key = 0;
        while (v.weapons.ContainsKey(key))
            key++;
        v.weapons.Add(key, weapon);
        if (v.currentWeapon == null)
            v.currentWeapon = weapon;
        RefetchAmmo();
    }

    /// <summary>
    /// Joins this item to a variant: ammo is loaded full (customInt4 rounds per bin), weapons start in group 1,
    /// an engine gets its stored heat sinks, and the weapons look up their ammo again.
    /// </summary>
    public void SpecificItemSetup_OnAddToVariant(Variant v)
    {
        _owner = v;
        if (!v.criticals.Contains(this))
            v.criticals.Add(this);
        switch (blueprint.criticalType)
        {
            case CriticalBlueprint.CriticalType.Ammo:
                if (ammoRounds <= 0)
                    ammoRounds = blueprint.customInt4;
                break;
            case CriticalBlueprint.CriticalType.Weapon:
                if (group == Group.None)
                    group = Group.Group1;
                break;
        }
        if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine || engineStoredHeatsink)
            v.EngineHeatsinksRefit();
        if (blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
            v.ArmorPoolSync();
        foreach (Critical c in v.criticals)
        {
            if (c._ammoBins != null)
                c.RefetchAmmo();
        }
        v.CheckModifiedML();
    }

    #region Install rules
    internal static bool IsSinglePart(MechPart part)
    {
        return Array.IndexOf(allParts, part) >= 0;
    }

    /// <summary>
    /// Slots of each part: head and legs 6, torsos and arms 12.
    /// </summary>
    public static int DefaultCriticalSpace(MechPart part, Variant variant = null)
    {
        switch (part)
        {
            case MechPart.Head:
            case MechPart.LegL:
            case MechPart.LegR:
                return 6;
            case MechPart.TorsoC:
            case MechPart.TorsoL:
            case MechPart.TorsoR:
            case MechPart.ArmL:
            case MechPart.ArmR:
                return 12;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Slots of a part not taken by the variant's items (negative when overfilled).
    /// </summary>
    public static int AvailableCriticalSpaceOnPart(Variant variant, MechPart part)
    {
        int free = DefaultCriticalSpace(part, variant);
        if (variant != null)
        {
            foreach (Critical c in variant.criticals)
                free -= c.CriticalsUsedOnPart(part);
        }
        return free;
    }

    /// <summary>
    /// The next part walking outward from the centre: head, centre torso, left torso,
    /// left arm, left leg, right torso, right arm, right leg, then the head again.
    /// </summary>
    public static MechPart AdjacentPart_Outward(MechPart part)
    {
        switch (part)
        {
            case MechPart.Head:
                return MechPart.TorsoC;
            case MechPart.TorsoC:
                return MechPart.TorsoL;
            case MechPart.TorsoL:
                return MechPart.ArmL;
            case MechPart.ArmL:
                return MechPart.LegL;
            case MechPart.LegL:
                return MechPart.TorsoR;
            case MechPart.TorsoR:
                return MechPart.ArmR;
            case MechPart.ArmR:
                return MechPart.LegR;
            case MechPart.LegR:
                return MechPart.Head;
            default:
                return MechPart.TorsoC;
        }
    }

    /// <summary>
    /// Installs a copy of the blueprint on the part and returns it, or null when the item is not allowed there,
    /// the part lacks the slots, or the key part it replaces (engine, gyro, cockpit, life support, sensors,
    /// armor, structure) is already there. An engine also takes its side-torso slots; a heat sink put on a torso
    /// while the engine has room goes inside the engine.
    /// </summary>
    public static Critical Add(Variant variant, CriticalBlueprint blueprint, MechPart part)
    {
        if (variant == null || blueprint == null)
            return null;
        switch (blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Engine:
                if (variant.engine != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.Gyro:
                if (variant.gyro != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.Cockpit:
                if (variant.cockpit != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.LifeSupport:
                if (variant.lifeSupport != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.Sensors:
                if (variant.sensors != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.ModularArmor:
                if (variant.armorType != null)
                    return null;
                break;
            case CriticalBlueprint.SpecificType.ModularInternal:
                if (variant.internalStructure != null)
                    return null;
                break;
        }
        if (!blueprint.AllowedInPart(part, variant))
            return null;
        Critical c = new Critical { blueprint = blueprint, mechPart = part, customInt1 = blueprint.customInt1 };
        c.extraEngineHeatsink = blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink
            && variant.extraEngineHeatSinkSpaceAvailable > 0
            && (part == MechPart.TorsoC || part == MechPart.TorsoL || part == MechPart.TorsoR);
        if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
        {
            if (blueprint.EngineSideCriticals() > 0)
                c.mechPart = MechPart.TorsoC | MechPart.TorsoL | MechPart.TorsoR;
            // An engine must also leave the tonnage room for its own weight.
            if (variant.availWeight < c.weight)
                return null;
        }
        c.owner = variant;
        return c;
    }

    /// <summary>
    /// Installs an item that is placed by the lab rather than on a chosen part (anti-missile systems, targeting
    /// computers). A split item spreads its slots over the free slots of the parts from the left torso outward; any
    /// other goes whole on the first part, from the left torso outward, with room for it. Null when it does not fit.
    /// </summary>
    public static Critical ArmorInternalCriticalInstall(CriticalBlueprint blueprint, Variant variant)
    {
        if (variant == null || blueprint == null || Main.year < blueprint.date)
            return null;
        if (blueprint.isSplitModularCustomizable)
        {
            int need = blueprint.CriticalsNeeded(MechPart.TorsoL, variant);
            if (variant.freeCriticalSpace < need)
                return null;
            Critical c = new Critical
            {
                blueprint = blueprint,
                mechPart = MechPart.None,
                customInt1 = blueprint.customInt1
            };
            Dictionary<MechPart, int> slots = new Dictionary<MechPart, int>();
            MechPart p = MechPart.TorsoL;
            for (int i = 0; i < allParts.Length && need > 0; i++, p = AdjacentPart_Outward(p))
            {
                int take = Mathf.Min(need, AvailableCriticalSpaceOnPart(variant, p));
                if (take <= 0)
                    continue;
                slots[p] = take;
                c.mechPart |= p;
                need -= take;
            }
            c.splitSlots = slots;
            c.owner = variant;
            return c;
        }
        MechPart part = MechPart.TorsoL;
        for (int i = 0; i < allParts.Length; i++, part = AdjacentPart_Outward(part))
        {
            if (blueprint.AllowedInPart(part, variant))
                return Add(variant, blueprint, part);
        }
        return null;
    }
    #endregion

    public static Group NumerizedGroup(int number)
    {
        return number >= 1 && number <= 6 ? (Group)(1 << (number - 1)) : Group.None;
    }

    public static int NumerizedGroup(Group group)
    {
        for (int i = 1; i <= 6; i++)
        {
            if ((group & NumerizedGroup(i)) != 0)
                return i;
        }
        return 0;
    }

    /// <summary>
    /// The stockpile id of the item the original game's data names (weapon names), or -1.
    /// </summary>
    public static int OldNameToID(string oldName)
    {
        foreach (CriticalBlueprint b in Main.vault.stockpile.Values)
        {
            if (b.oldName != null && string.Equals(b.oldName, oldName, StringComparison.OrdinalIgnoreCase))
                return b.id;
        }
        return -1;
    }
}
