using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Part = Critical.MechPart;
using Loc = Critical.ArmorPointLocation;

/// <summary>
/// Fighting and world animations from the start: the player's mech (a medium laser, a machine gun and an LRM 10 in
/// group 2) in world c1 against the mission's AI Puma, driven through PlayerHost as a user would.
/// </summary>
public class FightJobTests : GameTest, IDisposable
{
    public FightJobTests()
    {
        SampleGame.Create(System.IO.Path.Combine(dataPath, "game"));
        PlayerHost.Start();
    }

    public new void Dispose()
    {
        Main.reader.DeleteWorld();
        base.Dispose();
    }

    /// <summary>
    /// Launches c1/reader01 with the player on team 2 (an enemy of the mission's AI team) in a Puma with a medium
    /// laser, a machine gun and an LRM 10 in group 2, its armor at the maximum (or on the legs only), and powers up; the AI
    /// Puma is set in front of the player's cockpit, facing the player or turned away.
    /// </summary>
    static (Mech player, Mech ai) Launch(float aiDistance, bool aiFacesPlayer, bool armor)
    {
        Variant v = new Variant(Mech.Chassis.Puma, true);
        foreach (var (id, part) in new[] { (61, Part.ArmR), (72, Part.ArmL), (73, Part.TorsoL), (80, Part.TorsoR), (81, Part.TorsoR) })
            Assert.NotNull(Critical.Add(v, Main.vault.stockpile[id], part));
        v.criticals.Single(c => c.blueprint.id == 80).group = Critical.Group.Group2;
        foreach (Loc l in v.armor.Keys.ToArray())
            if (l != Loc.None)
                v.SetArmor_Total(l, armor || l == Loc.LegL || l == Loc.LegR ? v.MaxAllowedArmorPoints(l) : 0);
        Main.lastMechlabVariant = v;
        Main.reader.quickSettings.team = 2;
        LaunchSampleWorld();
        Mech p = Main.reader.playerMech, ai = Main.reader.mechs.Single(m => m != p);
        ai.mNode.TeleportToPosition(p.transform.position + Camera.main.transform.forward * aiDistance);
        // A mech faces its -z: turned away, the AI mech cannot fire back.
        if (!aiFacesPlayer)
            ai.mNode.transform.rotation = Quaternion.LookRotation(p.transform.position - ai.transform.position);
        Assert.Equal("", PlayerHost.Execute("action Powerup"));
        PlayerHost.Frames(30);
        return (p, ai);
    }

    /// <summary>Puts the cursor (the reticle) on a point of the world; warped, not moved, so the torso does not twist.</summary>
    static void Aim(Vector3 at)
    {
        Mouse.current.WarpCursorPosition(Camera.main.WorldToScreenPoint(at));
        PlayerHost.Frames(2);
    }

    static GameObject Node(string name)
    {
        return Main.reader.world.nodes.Values.First(n => n.name == name).unityOb;
    }

    static float Damage(Mech m)
    {
        return m.variant.armor.Values.Sum(a => a.damage) + new[] { Part.Head, Part.TorsoC, Part.TorsoL, Part.TorsoR, Part.ArmL, Part.ArmR, Part.LegL, Part.LegR }.Sum(p => m.variant.GetInternals_Damage(p));
    }

    [Fact]
    public void PlayerWeaponsWearArmorThenInternalsBlowAnArmOffAndDestroyTheAIMech()
    {
        var (p, ai) = Launch(40, false, true);
        Aim(ai.larm.position);
        PlayerHost.Execute("action Target under reticle");
        Assert.Same(ai.unit, p.target);

        // Linked fire: Next weapon steps to the machine gun; one pull hits the arm's armor only.
        Assert.Equal("Medium Laser", p.currentWeapon.crit.blueprint.name);
        PlayerHost.Execute("action Next weapon");
        Assert.NotEqual("Medium Laser", p.currentWeapon.crit.blueprint.name);
        for (int i = 0; i < 2 && p.currentWeapon.crit.blueprint.name != "Machine Gun"; i++)
            PlayerHost.Execute("action Next weapon");
        Assert.Equal("Machine Gun", p.currentWeapon.crit.blueprint.name);
        PlayerHost.Execute("action Fire");
        PlayerHost.Frames(10);
        Assert.InRange(ai.variant.GetDamage_Total(Loc.ArmL), 0.01f, ai.variant.GetArmor_Total(Loc.ArmL));
        Assert.Equal(0, ai.variant.GetInternals_Damage(Part.ArmL));
        // The released trigger moved the selection on in group 1, to the laser; its beam hits too.
        Assert.Equal("Medium Laser", p.currentWeapon.crit.blueprint.name);
        float ballistic = Damage(ai);
        PlayerHost.Execute("action Fire");
        PlayerHost.Frames(10);
        Assert.True(Damage(ai) > ballistic);

        // Group fire: laser and machine gun together until the arm's armor, then its structure, is gone.
        PlayerHost.Execute("action Fire mode");
        Assert.Equal(UnitEntity.FireMode.Group, p.fireMode);
        Critical armLaser = ai.variant.criticals.Single(c => c.mechPart == Part.ArmL && c.blueprint.id == 61);
        for (int i = 0; i < 60 && ai.variant.GetInternals_Damage(Part.ArmL) < ai.variant.GetInternals_Total(Part.ArmL); i++)
        {
            Aim(ai.larm.position);
            PlayerHost.Execute("action Fire");
            PlayerHost.Frames(30);
            if (ai.variant.GetInternals_Damage(Part.ArmL) > 0)
                Assert.Equal(ai.variant.GetArmor_Total(Loc.ArmL), ai.variant.GetDamage_Total(Loc.ArmL));
        }
        Assert.Equal(ai.variant.GetInternals_Total(Part.ArmL), ai.variant.GetInternals_Damage(Part.ArmL));
        Assert.False(armLaser.functional);
        Assert.NotEqual(Mech.State.Destroyed, ai.state);

        // The LRMs (group 2) lock on while the target stays under the reticle, then a salvo hits (the
        // sample torso is a 1 m box, so a salvo may miss).
        Aim(ai.torso.position);
        Weapon lrm = p.weapons.Values.Single(w => w.crit.blueprint.id == 80);
        for (int i = 0; i < 300 && lrm.lockOn < lrm.crit.blueprint.customFloat9; i++)
            PlayerHost.Frames(1);
        Assert.True(lrm.lockOn >= lrm.crit.blueprint.customFloat9);
        float before = Damage(ai);
        for (int i = 0; i < 3 && Damage(ai) == before; i++)
        {
            PlayerHost.Execute("action Fire group 2");
            for (int f = 0; f < 150 && Damage(ai) == before; f++)
                PlayerHost.Frames(1);
        }
        Assert.True(Damage(ai) > before);

        // Critical hits roll on the structure lost, however a beam slices its damage: a point in 60 slices rolls once at most.
        ai.variant.AddArmor_Damage(Loc.TorsoC, ai.variant.GetArmor_Total(Loc.TorsoC) - ai.variant.GetDamage_Total(Loc.TorsoC), false);
        float hits = ai.variant.criticals.Sum(c => c.hits);
        for (int i = 0; i < 60; i++)
            ai.variant.AddArmor_Damage(Loc.TorsoC, 1f / 60);
        Assert.InRange(ai.variant.criticals.Sum(c => c.hits) - hits, 0, Critical.criticalHitMultiplier);

        for (int i = 0; i < 60 && ai.state != Mech.State.Destroyed; i++)
        {
            Aim(ai.torso.position);
            PlayerHost.Execute("action Fire");
            PlayerHost.Frames(60);
        }
        Assert.Equal(Mech.State.Destroyed, ai.state);
        Assert.Null(p.target);
        Assert.Same(p.betty.snd_targetDestroyed.clip, p.betty.GetComponent<AudioSource>().clip);
    }

    [Fact]
    public async System.Threading.Tasks.Task ReleasingTheTriggerWithTheCurrentWeaponLostAndItsGroupMateOutOfAmmoReturns()
    {
        var (p, _) = Launch(40, false, true);
        Weapon laser = p.currentWeapon;
        Assert.Equal("Medium Laser", laser.crit.blueprint.name);
        laser.crit.hits = Critical.criticalHitMultiplier;
        p.variant.criticals.Single(c => c.blueprint.id == 73).hits = Critical.criticalHitMultiplier;
        // The selection cycles through group 1 and comes back to the lost laser, which it started from.
        await System.Threading.Tasks.Task.Run(() => PlayerHost.Execute("action Fire")).WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Same(laser, p.currentWeapon);
    }

    [Fact]
    public void AIMechTargetsThePlayerPathsOverTheNetAndFiresUntilThePlayerMechIsDestroyed()
    {
        UnityEngine.Random.InitState(3); // critical hits are random: a fixed draw keeps the fight's length the same
        var (p, ai) = Launch(1500, false, false);
        ai.mNode.TeleportToPosition(p.transform.position + Camera.main.transform.forward * 150);
        // Mission mechs engage at will from where they stand; a mech without orders (here 150 m off, turned away,
        // against a player armored on the legs only, so that it does not just fall) turns, closes in on its target and
        // fires.
        ai.task.taskType = Mech.Task.TaskType.None;
        float distance = Vector3.Distance(ai.transform.position, p.transform.position);
        bool targeted = ai.target == p.unit, pathed = false;
        for (int i = 0; i < 3000 && p.state != Mech.State.Destroyed; i++)
        {
            PlayerHost.Frames(1);
            targeted |= ai.target == p.unit;
            pathed |= ai.path != null && ai.path.currentPath.Count > 0;
        }
        Assert.True(targeted);
        Assert.True(pathed);
        Assert.True(Vector3.Distance(ai.transform.position, p.transform.position) < distance - 10);
        Assert.Equal(Mech.State.Destroyed, p.state);
        // Offline the rules give no respawn: the wreck stays the player's mech.
        PlayerHost.Frames(400);
        Assert.Same(p, Main.reader.playerMech);
        Assert.Equal(Mech.State.Destroyed, p.state);
    }

    [Fact]
    public void CalledSequenceAppliesLightMotionSoundAndFogAndWeaponHitsRunTheBunkersHitSequence()
    {
        var (p, _) = Launch(1500, false, true); // the AI mech beyond radar range
        GameObject lamp = Node("lamp_a");
        Assert.Equal(new Vector3(0, 0, 2), lamp.transform.localPosition);
        PlayerHost.Execute("action DevConsole");
        PlayerHost.Frames(20);
        Assert.Equal("", PlayerHost.Execute("type \"\" animseq signal_anim"));
        Light light = GameObject.Find("signal_light").GetComponent<Light>();
        Assert.True(light.gameObject.activeInHierarchy);
        Assert.Equal((Color.red, 40f), (light.color, light.range));
        // The motion takes half a second; the sound (at the lamp) and the fog follow it.
        PlayerHost.Frames(40);
        Assert.Equal(new Vector3(0, 6, 0), lamp.transform.localPosition);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name == "beacon_hum" && a.isPlaying && a.transform.position == lamp.transform.position);
        Assert.Equal((new Color(0.5f, 0.5f, 0.6f), 200f), (Shader.GetGlobalColor("_FogColor"), Shader.GetGlobalFloat("_FogEnd")));

        // The bunker (health 50) takes the player's group fire; at no health its hit sequence drops the top.
        GameObject bunker = Node("bunker"), top = Node("bunker_top");
        AnimDef def = bunker.GetComponent<ZAnimDefInstance>().def;
        PlayerHost.Frames(60); // the view settles
        Aim(bunker.transform.position + Vector3.up * 4);
        Assert.Same(bunker, p.aimedObject);
        PlayerHost.Execute("action Fire mode");
        PlayerHost.Execute("action Fire");
        PlayerHost.Frames(60);
        Assert.InRange(def.health, 1f, 49f);
        Assert.True(top.activeSelf);
        for (int i = 0; i < 30 && def.health > 0; i++)
        {
            Aim(bunker.transform.position + Vector3.up * 4);
            PlayerHost.Execute("action Fire");
            PlayerHost.Frames(60);
        }
        Assert.Equal(0f, def.health);
        Assert.False(top.activeSelf);
    }
}
