using UnityEngine;

/// <summary>
/// Main's loadout members: the item vault, the engine table, the game year and the player's mech roster.
/// </summary>
public partial class Main : MonoBehaviour
{
    static Vault _vault;
    static EnginesReader _engines;
    static Variant[] _variantSelection;
    static Variant _lastMechlabVariant;

    /// <summary>
    /// The stockpile of items (Resources/Stockpile.json), read on first use.
    /// </summary>
    public static Vault vault
    {
        get
        {
            if (_vault == null)
            {
                TextAsset file = Resources.Load<TextAsset>("Stockpile");
                _vault = new Vault(file != null ? file.text : "{}");
            }
            return _vault;
        }
    }

    /// <summary>
    /// The engine weight table (Resources/Engines.csv), read on first use.
    /// </summary>
    public static EnginesReader engines
    {
        get
        {
            if (_engines == null)
            {
                TextAsset file = Resources.Load<TextAsset>("Engines");
                _engines = new EnginesReader(file != null ? file.text : "");
            }
            return _engines;
        }
    }

    /// <summary>
    /// The game year items and chassis must exist in: the server's year when networked, else no limit.
    /// </summary>
    public static int year
    {
        get
        {
            if (reader != null && reader.networked && reader.netBenchWrapper != null)
                return reader.netBenchWrapper.year;
            return int.MaxValue;
        }
    }

    /// <summary>
    /// The player's four roster mechs (multiplayer lobby and lance slots).
    /// </summary>
    public static Variant[] variantSelection
    {
        get
        {
            if (_variantSelection == null)
                VariantSelectionEmptySet();
            return _variantSelection;
        }
    }

    /// <summary>
    /// The variant last shown in the mech lab: the one the player launches with.
    /// </summary>
    public static Variant lastMechlabVariant
    {
        get
        {
            return _lastMechlabVariant;
        }
        set
        {
            _lastMechlabVariant = value;
        }
    }

    /// <summary>
    /// The variant the player's next (re)spawn uses: the last mech lab variant, else the first roster mech.
    /// </summary>
    public static Variant nextVariant
    {
        get
        {
            return lastMechlabVariant != null ? lastMechlabVariant : variantSelection[0];
        }
    }

    /// <summary>
    /// Fills the roster with fresh default variants of the player's
    /// chassis, or of the first chassis available in the current year.
    /// </summary>
    public static void VariantSelectionEmptySet()
    {
        _variantSelection = new Variant[4];
        for (int i = 0; i < _variantSelection.Length; i++)
            _variantSelection[i] = new Variant(FirstAvailableChassis(), true);
    }

    /// <summary>
    /// Keeps the roster at four mechs, each of a chassis available
    /// in the current year (others get a default variant).
    /// </summary>
    public static void VariantSelectionClamp()
    {
        Variant[] sel = variantSelection;
        if (sel.Length != 4)
            System.Array.Resize(ref _variantSelection, 4);
        for (int i = 0; i < _variantSelection.Length; i++)
        {
            if (_variantSelection[i] == null || !Mech.ChassisAvailable(_variantSelection[i].chassis))
                _variantSelection[i] = new Variant(FirstAvailableChassis(), true);
        }
    }

    /// <summary>
    /// The player's own chassis (quick settings, as the mech lab's
    /// fallback variant) when available, else the first available one.
    /// </summary>
    static Mech.Chassis FirstAvailableChassis()
    {
        if (reader != null && Mech.ChassisAvailable(reader.quickSettings.chassis))
            return reader.quickSettings.chassis;
        for (int i = 0; i < (int)Mech.Chassis.Last; i++)
        {
            if (Mech.ChassisAvailable((Mech.Chassis)i))
                return (Mech.Chassis)i;
        }
        return (Mech.Chassis)0;
    }
}
