using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Loc = Critical.ArmorPointLocation;

/// <summary>The mech at run time in the sample world: heat and shutdown, engine speed, weapon damage and the AI's choice of target.</summary>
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
    public void HeatPastTheHighestLevelShutsTheMechDownUntilItCoolsUnlessOverridden()
    {
        Mech p = Launch();
        p.heat = 56;                                  // crossing 55 sounds the alarm only
        Assert.True(p.power);
        p.heat = 57;                                  // a further rise at the highest level shuts it down
        Assert.False(p.power);
        p.power = true;                               // a power-up is refused from 30
        Assert.False(p.power);
        int frames = 0;
        for (; !p.power && frames < 600; frames++)    // heat sinks cool it, and the forced shutdown ends under 30
            EngineLoop.Frame();
        Assert.True(p.power);
        Assert.InRange(p.heat, 0f, 30f);
        Assert.InRange(frames, 60, 300);
        Assert.Equal(Mech.State.Motion, p.state);

        p.shutdownOverride = true;                    // the override keeps it running at the highest level...
        p.heat = 56;
        p.heat = 57;
        Assert.True(p.power);
        for (int i = 0; i < 150; i++) { p.heat = 60; EngineLoop.Frame(); }
        Assert.Equal(Mech.State.Motion, p.state);
        for (int i = 0; i < 60; i++) { p.heat = 60; EngineLoop.Frame(); }
        Assert.Equal(Mech.State.Destroyed, p.state);  // ...until more than 3 s there destroy it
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
    public void WeaponHitsTakeArmorThenInternalsAndDestroyTheMech()
    {
        Mech p = Launch(2);                               // Falcon: the mission's AI Puma (Steiner) is an enemy
        Mech ai = AIPuma();
        ai.mNode.TeleportToPosition(p.mNode.transform.position + p.mNode.transform.forward * 30);
        // The AI targets the player and fires its lasers and missiles; the shots land on the player's hit locations.
        Loc[] locs = Enum.GetValues<Loc>().Skip(1).ToArray();
        int frames = 0;
        for (; frames < 600 && locs.Sum(l => p.variant.GetDamage_Total(l)) == 0; frames++)
            EngineLoop.Frame();
        Assert.Same(p.unit, ai.targetUnit);
        Assert.True(frames < 600);
        Assert.True(p.threats[ai.unit] > 0);              // the shooter is credited with the threat

        // The player's laser on the AI's centre torso: 5 armor, then 11 internals holding the engine.
        Assert.Equal(5f, ai.variant.GetArmor_Total(Loc.TorsoC));
        Hit(ai, p, 3);
        Assert.Equal(3f, ai.variant.GetDamage_Total(Loc.TorsoC));
        Assert.Equal(0, ai.variant.GetInternals_Damage(Critical.MechPart.TorsoC));
        Hit(ai, p, 3);
        Assert.Equal(5f, ai.variant.GetDamage_Total(Loc.TorsoC));
        Assert.Equal(1, ai.variant.GetInternals_Damage(Critical.MechPart.TorsoC));
        Assert.Equal(0f, ai.variant.GetDamage_Total(Loc.TorsoL));
        EngineLoop.Frame();
        Assert.NotEqual(Mech.State.Destroyed, ai.state);
        for (int i = 0; i < 4; i++)
            Hit(ai, p, 3);
        Assert.False(ai.variant.engine.functional);
        EngineLoop.Frame();
        Assert.Equal(Mech.State.Destroyed, ai.state);
        Assert.False(ai.power);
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
