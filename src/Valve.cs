using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission valve: a named command that runs when the player's mech is inside the region the
/// mission ties it to. The command names a world animation to start (unk1, else the valve's own
/// name).
/// </summary>
public class Valve : MonoBehaviour
{
    public string valveName;
    public string commandType;
    public string unk1;
    public string unk2;

    static List<Valve> _worldValves;
    public static List<Valve> worldValves
    {
        get
        {
            if (_worldValves == null)
                _worldValves = new List<Valve>();
            // Valves of a world that was deleted are dropped.
            _worldValves.RemoveAll(v => v == null);
            return _worldValves;
        }
    }

    AnimDef target;

    public void Init()
    {
        if (!worldValves.Contains(this))
            worldValves.Add(this);
        if (Main.reader.world.worldAnimation != null)
        {
            if (unk1 != null)
                target = Main.reader.world.WorldAnimation_FirstOf(unk1);
            if (target == null)
                target = Main.reader.world.WorldAnimation_FirstOf(valveName);
        }
    }

    public void Execute(Mech by, ZRegInstance inRegion)
    {
        if (target != null)
            target.StartSequences(AnimDef.SeqActivation.Initial);
    }
}
