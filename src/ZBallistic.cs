using System;
using System.Collections.Generic;
using SimpleJSON;
using static Mech3AxInterop.Wrapper;

/// <summary>
/// A weapon definition, read from the "weapons" block of the reader archive:
/// [["weapon name", [tag list], ...]], with the tags "damage", "range", "recoil", "impact_force",
/// "velocity", "acceleration", "recycle_time", "fire_time", "heat" ([number]) and, for weapons
/// that fire in salvos, "salvo" ([1]).
/// </summary>
public class ZBallistic
{
    public string name;
    public float damage;
    public float range;
    public float recoil;
    public float impact_force;
    public float velocity;
    public float acceleration;
    public float recycleTime;
    public float u_fire_time;
    /// <summary>
    /// Heat of one shell.
    /// </summary>
    public float heat;
    /// <summary>
    /// Null unless the weapon fires in salvos.
    /// </summary>
    public Salvo salvo;

    public class Salvo
    {
    }

    /// <summary>
    /// Heat of firing the given number of shells.
    /// </summary>
    public float vHeat(int shells)
    {
        return heat * shells;
    }

    static Dictionary<string, ZBallistic> _all;

    /// <summary>
    /// The weapon definition with that name, matched without case, or null.
    /// </summary>
    public static ZBallistic Find(string name)
    {
        if (_all == null)
        {
            _all = new Dictionary<string, ZBallistic>(StringComparer.OrdinalIgnoreCase);
            RawDataBlock block = GetBlockEntry(Main.reader.rawMainReaderData, "weapons");
            JSONNode top = block != null ? JSON.Parse(block.dataAsText) : null;
            if (top != null)
            {
                JSONNode list = top[0];
                for (int i = 0; i + 1 < list.Count; i += 2)
                {
                    ZBallistic b = FromNode(list[i], list[i + 1]);
                    _all[b.name] = b;
                }
            }
        }
        ZBallistic found;
        _all.TryGetValue(name, out found);
        return found;
    }

    static float Number(JSONNode body, string tag)
    {
        JSONNode n = ZMechDFN.ZRDnode(body, tag);
        return n != null ? (float)n[0] : 0f;
    }

    static ZBallistic FromNode(string name, JSONNode body)
    {
        ZBallistic b = new ZBallistic();
        b.name = name;
        b.damage = Number(body, "damage");
        b.range = Number(body, "range");
        b.recoil = Number(body, "recoil");
        b.impact_force = Number(body, "impact_force");
        b.velocity = Number(body, "velocity");
        b.acceleration = Number(body, "acceleration");
        b.recycleTime = Number(body, "recycle_time");
        b.u_fire_time = Number(body, "fire_time");
        b.heat = Number(body, "heat");
        JSONNode salvo = ZMechDFN.ZRDnode(body, "salvo");
        if (salvo != null)
            b.salvo = new Salvo();
        return b;
    }
}
