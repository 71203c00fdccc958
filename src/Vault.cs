using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The item vault: every CriticalBlueprint the mech lab offers, by id, read from Resources/Stockpile.json
/// (a "stockpile" array of blueprints, enums by name).
/// </summary>
public class Vault
{
    [Serializable]
    class StockpileFile
    {
        public List<CriticalBlueprint> stockpile = new List<CriticalBlueprint>();
    }

    public Dictionary<int, CriticalBlueprint> stockpile = new Dictionary<int, CriticalBlueprint>();

    /// <summary>
    /// Reads the blueprints (kept in id order) and links each weapon with its ammo both ways.
    /// </summary>
    public Vault(string json)
    {
        JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        options.Converters.Add(new JsonStringEnumConverter());
        StockpileFile file = JsonSerializer.Deserialize<StockpileFile>(json, options);
        file.stockpile.Sort((a, b) => a.id.CompareTo(b.id));
        foreach (CriticalBlueprint b in file.stockpile)
            stockpile[b.id] = b;
        foreach (CriticalBlueprint b in file.stockpile)
        {
            if (b.ammoIds == null)
                continue;
            b.ammoTypesUsed = new List<CriticalBlueprint>();
            foreach (int id in b.ammoIds)
            {
                CriticalBlueprint ammo;
                if (!stockpile.TryGetValue(id, out ammo))
                    continue;
                b.ammoTypesUsed.Add(ammo);
                if (!ammo.ammoUsers.Contains(b))
                    ammo.ammoUsers.Add(b);
            }
        }
    }

    /// <summary>
    /// The first blueprint (lowest id) of a type that exists in the current year, or null.
    /// </summary>
    public CriticalBlueprint FirstOf(CriticalBlueprint.SpecificType type)
    {
        foreach (CriticalBlueprint b in stockpile.Values)
        {
            if (b.specificType == type && Main.year >= b.date)
                return b;
        }
        return null;
    }
}
