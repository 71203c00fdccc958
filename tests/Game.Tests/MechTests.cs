using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The mech at run time in the sample world: engine speed and the AI's choice of target.</summary>
public class MechTests : GameTest, IDisposable
{
    public MechTests()
    {
        UnityEngine.Random.InitState(5);              // aim scatter and critical hits are by chance; none is asserted
    }

    public new void Dispose()
    {
        Main.reader.DeleteWorld();
        Main.lastMechlabVariant = null;
        base.Dispose();
    }

    /// <summary>Launches c1/reader01 with the stock Puma as the mech lab's variant, on the given team (the mission's AI Puma is team 1).</summary>
    Mech Launch(int team = 0, Action<SampleGame.Archives> edit = null)
    {
        SampleGame.Create(System.IO.Path.Combine(dataPath, "game"), edit);
        PlayerHost.Start();
        Main.lastMechlabVariant = MainUI.MechLab.allVariants[Mech.Chassis.Puma]["Puma Prime"];
        Main.reader.quickSettings.team = team;
        LaunchSampleWorld();
        Frames(150);                                 // the mech powers up 2 s after it is set up
        Assert.True(Main.reader.playerMech.power);
        return Main.reader.playerMech;
    }

    static Mech AIPuma() { return Main.reader.mechs.First(m => m.controlMode == UnitEntity.ControlMode.AI); }

    /// <summary>A hit of the shooter's first weapon on the front of the target's torso box (the mech faces the torso's -z), as a shot lands.</summary>
    static void Hit(Mech target, Mech shooter, float damage)
    {
        BoxCollider box = target.torsoCollider;
        Vector3 front = target.torso.TransformPoint(box.center - new Vector3(0, 0, box.size.z / 4));
        Assert.True(Weapon.ProjectileDef.Collide(box.gameObject, damage, 0f, Vector3.zero, front, shooter.unit, AnimDef.AnimActivation.WeaponHit, shooter.weapons.Values.First()));
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            EngineLoop.Frame();
    }

    [Fact]
    public void TopSpeedFollowsTheEngineRating()
    {
        Mech p = Launch();
        Frames(60);
        Assert.Equal(18f, p.mNode.topForwardSpeed, 2);    // 140 rating / 35 t: ceil(4 * 1.5) * 10.8 km/h = 18 m/s
        Assert.Equal(-12.6f, p.mNode.topBackwardSpeed, 2);
        PlayerHost.Execute("action Throttle max");
        Frames(180);
        Assert.Equal(18f, p.mNode.speed, 2);

        p.variant.engine.engineRate = 210;                // ceil(6 * 1.5) * 10.8 km/h = 27 m/s, reached at 8 m/s per s
        Frames(30);
        Assert.InRange(p.mNode.topForwardSpeed, 21f, 23f);
        Frames(60);
        Assert.Equal(27f, p.mNode.topForwardSpeed, 2);
        PlayerHost.Execute("action Throttle max");
        Frames(120);
        Vector3 from = p.mNode.transform.position;
        Frames(60);
        Assert.Equal(27f, p.mNode.speed, 2);
        Assert.Equal(27f, Vector3.Distance(from, p.mNode.transform.position), 0);
    }

    [Fact]
    public void TheAIMechTurnsOnTheEnemyThatThreatensItMost()
    {
        // The mission adds a Wolf Puma (file team 4), 800 m behind the AI Puma: out of its weapons' range.
        Mech p = Launch(2, a =>
        {
            object[] aiv = (object[])a["zbd/" + SampleGame.World + "/" + SampleGame.Mission + ".zbd"]["aiv"];
            aiv[0] = ((object[])aiv[0]).Concat(SampleGame.L("puma002", SampleGame.L(0, SampleGame.N(60, 0, 860), 0, 4))).ToArray();
        });
        Mech ai = AIPuma(), wolf = Main.reader.mechs.Single(m => m.iff == IFF.teams[3]);
        Assert.Same(ai.unit, wolf.targetUnit);            // the Wolf takes its nearest enemy

        // Searching for a target, an enemy that targets it comes before the nearest one (the player, 85 m away).
        ai.target = null;
        EngineLoop.Frame();
        Assert.Same(wolf.unit, ai.targetUnit);

        Hit(ai, p, 1);                                    // a hit from another enemy takes over a target that has not hurt it
        Assert.Same(p.unit, ai.targetUnit);
        Hit(ai, wolf, 2);                                 // more threat in total wins it back
        Assert.Same(wolf.unit, ai.targetUnit);
        Hit(ai, p, 1);                                    // a tie keeps the current target
        Assert.Same(wolf.unit, ai.targetUnit);
    }
}
