/*
 * Converts a Variant to a flat form of plain fields and arrays, and back, through two implicit
 * operators. Going out, armor and armor damage are stored by the integer value of each armor
 * location, internal damage follows the order of Critical.allParts, and each item keeps only its
 * blueprint id plus its own settings. Split slots are flattened into two parallel arrays. Coming
 * back, a new Variant is built for the chassis, and each item is resolved through
 * Main.vault.stockpile and handed to SpecificItemSetup_OnAddToVariant with that variant. Armor and
 * damage are applied after that, and missing or short arrays are tolerated.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The plain, serialisable form of a Variant (JsonUtility files under persistentDataPath/variants and the stock
/// variants in Resources/Variants): items by stockpile id, armor and damage. Converts to and from Variant.
/// </summary>
[Serializable]
public class VariantMini
{
    [Serializable]
    public class CriticalMini
    {
        public int id;
        public Critical.MechPart mechPart;
        public int customInt1;
        public Critical.Group group;
        public bool customFlag1;
        public bool customFlag2;
        public bool customFlag3;
        public float customFloat1;
        public float customFloat2;
        public float hits;
        public int ammoRounds;
        /// <summary>
        /// For a split item: the parts and the slots it takes on each.
        /// </summary>
        public Critical.MechPart[] splitParts;
        public int[] splitSlots;
    }

    public string name;
    public Mech.Chassis chassis;
    public int skin;
    public string description;
    public float armorTons;
    /// <summary>
    /// Armor points and damage per Critical.ArmorPointLocation (by value), the unassigned pool first.
    /// </summary>
    public float[] armor;
    public float[] armorDamage;
    /// <summary>
    /// Internal damage per part: head, centre, left, right torso, left, right arm, left, right leg.
    /// </summary>
    public int[] internalDamage;
    public List<CriticalMini> criticals = new List<CriticalMini>();

    /// <summary>
    /// Clears all damage and refills the ammo.
    /// </summary>
    public void FullRepair()
    {
        if (armorDamage != null)
            Array.Clear(armorDamage, 0, armorDamage.Length);
        if (internalDamage != null)
            Array.Clear(internalDamage, 0, internalDamage.Length);
        foreach (CriticalMini c in criticals)
        {
            c.hits = 0;
            c.ammoRounds = 0;
        }
    }

    public static implicit operator VariantMini(Variant v)
    {
        if (v == null)
            return null;
        VariantMini m = new VariantMini
        {
            name = v.name,
            chassis = v.chassis,
            skin = v.skin,
            description = v.description,
            armorTons = v.armorTons
        };
        // Both arrays get one entry per enum member and are indexed by each location's integer
        // value. The reverse operator reads them back the same way.
        Array locs = Enum.GetValues(typeof(Critical.ArmorPointLocation));
        m.armor = new float[locs.Length];
        m.armorDamage = new float[locs.Length];
        foreach (Critical.ArmorPointLocation loc in locs)
        {
            m.armor[(int)loc] = v.armor[loc].total;
            m.armorDamage[(int)loc] = v.armor[loc].damage;
        }
        // Indexed in the same order as Critical.allParts. The reverse operator depends on that
        // order to give each value back to the right part.
        m.internalDamage = new int[Critical.allParts.Length];
        for (int i = 0; i < Critical.allParts.Length; i++)
            m.internalDamage[i] = v.GetInternals_Damage(Critical.allParts[i]);
        foreach (Critical c in v.criticals)
        {
            CriticalMini cm = new CriticalMini
            {
                id = c.blueprint.id,
                mechPart = c.mechPart,
                customInt1 = c.customInt1,
                group = c.group,
                customFlag1 = c.customFlag1,
                customFlag2 = c.customFlag2,
                customFlag3 = c.customFlag3,
                customFloat1 = c.customFloat1,
                customFloat2 = c.customFloat2,
                hits = c.hits,
                ammoRounds = c.ammoRounds
            };
            if (c.splitSlots != null)
            {
                // Keys and Values of one Dictionary enumerate in matching order, so entry i of
                // splitSlots is the slot count on splitParts[i].
                cm.splitParts = new List<Critical.MechPart>(c.splitSlots.Keys).ToArray();
                cm.splitSlots = new List<int>(c.splitSlots.Values).ToArray();
            }
            m.criticals.Add(cm);
        }
        return m;
    }

    /// <summary>
    /// A new Variant from this form; items whose id the stockpile lacks are left out.
    /// </summary>
    public static implicit operator Variant(VariantMini m)
    {
        if (m == null)
            return null;
        Variant v = new Variant(m.chassis, false);
        v.name = m.name;
        v.skin = m.skin;
        v.description = m.description;
        foreach (CriticalMini cm in m.criticals)
        {
            CriticalBlueprint bp;
            // Only the id is stored in the file, so the blueprint comes from the vault loaded at
            // startup.
            if (!Main.vault.stockpile.TryGetValue(cm.id, out bp))
                continue;
            Critical c = new Critical
            {
                blueprint = bp,
                mechPart = cm.mechPart,
                customInt1 = cm.customInt1,
                group = cm.group,
                customFlag1 = cm.customFlag1,
                customFlag2 = cm.customFlag2,
                customFlag3 = cm.customFlag3,
                customFloat1 = cm.customFloat1,
                customFloat2 = cm.customFloat2,
                hits = cm.hits,
                ammoRounds = cm.ammoRounds
            };
            if (cm.splitParts != null && cm.splitSlots != null)
            {
                c.splitSlots = new Dictionary<Critical.MechPart, int>();
                // The loop stops at the shorter array, so 3 parts with 2 slot counts give 2
                // entries. A part listed twice keeps its later count.
                for (int i = 0; i < cm.splitParts.Length && i < cm.splitSlots.Length; i++)
                    c.splitSlots[cm.splitParts[i]] = cm.splitSlots[i];
            }
            c.SpecificItemSetup_OnAddToVariant(v);
        }
        v.armorTons = m.armorTons;
        if (m.armor != null)
        {
            foreach (Critical.ArmorPointLocation loc in Enum.GetValues(typeof(Critical.ArmorPointLocation)))
            {
                // A file with fewer entries than there are locations leaves the remaining
                // locations at the values of the new variant.
                if ((int)loc < m.armor.Length)
                    v.armor[loc].total = m.armor[(int)loc];
                // Damage is read only when its own array is present and long enough, independently
                // of the totals above.
                if (m.armorDamage != null && (int)loc < m.armorDamage.Length)
                    v.armor[loc].damage = m.armorDamage[(int)loc];
            }
        }
        if (m.internalDamage != null)
        {
            for (int i = 0; i < Critical.allParts.Length && i < m.internalDamage.Length; i++)
            {
                // Zero entries are skipped, so only positive damage is passed to
                // SetInternals_Damage. Each part with no recorded damage keeps the value it has in
                // the new variant.
                if (m.internalDamage[i] > 0)
                    v.SetInternals_Damage(Critical.allParts[i], m.internalDamage[i]);
            }
        }
        // Set after all loading steps, so a freshly converted variant reads as unmodified.
        v.modified = false;
        return v;
    }
}
