using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The engine weight table (Resources/Engines.csv): tons of each engine family for each engine rate.
/// </summary>
public class EnginesReader
{
    /// <summary>
    /// One rate's weights per engine family.
    /// </summary>
    public class Row
    {
        public int rate;
        public float Std, XL, Cell, Light, Compact, ICE, Fission, XXL;
    }

    readonly Dictionary<int, Row> rows = new Dictionary<int, Row>();

    /// <summary>
    /// Reads a table whose first line names the columns (Rating
    /// and the family names) and each further line is one rate.
    /// </summary>
    public EnginesReader(string csv)
    {
        string[] lines = csv.Replace("\r", "").Split('\n');
        if (lines.Length == 0)
            return;
        string[] head = lines[0].Split(',');
        for (int i = 1; i < lines.Length; i++)
        {
            string[] cells = lines[i].Split(',');
            if (cells.Length < head.Length)
                continue;
            Row r = new Row();
            for (int c = 0; c < head.Length; c++)
            {
                float v = float.Parse(cells[c], CultureInfo.InvariantCulture);
                switch (head[c].Trim())
                {
                    case "Rating":
                        r.rate = (int)v;
                        break;
                    case "Std":
                        r.Std = v;
                        break;
                    case "XL":
                        r.XL = v;
                        break;
                    case "Cell":
                        r.Cell = v;
                        break;
                    case "Light":
                        r.Light = v;
                        break;
                    case "Compact":
                        r.Compact = v;
                        break;
                    case "ICE":
                        r.ICE = v;
                        break;
                    case "Fission":
                        r.Fission = v;
                        break;
                    case "XXL":
                        r.XXL = v;
                        break;
                }
            }
            rows[r.rate] = r;
        }
    }

    /// <summary>
    /// The row of a rate, or null when the table has none.
    /// </summary>
    public Row Find_Rate(int rate)
    {
        Row r;
        return rows.TryGetValue(rate, out r) ? r : null;
    }

    /// <summary>
    /// An engine's weight from the table; a rate the table lacks gives the fallback.
    /// </summary>
    internal static float Weight(int rate, CriticalBlueprint.EngineFamily family, float fallback)
    {
        Row r = Main.engines != null ? Main.engines.Find_Rate(rate) : null;
        if (r == null)
            return fallback;
        switch (family)
        {
            case CriticalBlueprint.EngineFamily.Std:
                return r.Std;
            case CriticalBlueprint.EngineFamily.XL:
                return r.XL;
            case CriticalBlueprint.EngineFamily.Cell:
                return r.Cell;
            case CriticalBlueprint.EngineFamily.Light:
                return r.Light;
            case CriticalBlueprint.EngineFamily.Comp:
                return r.Compact;
            case CriticalBlueprint.EngineFamily.ICE:
                return r.ICE;
            case CriticalBlueprint.EngineFamily.Fis:
                return r.Fission;
            case CriticalBlueprint.EngineFamily.XXL:
                return r.XXL;
            default:
                return fallback;
        }
    }
}
