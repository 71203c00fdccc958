using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Part = Critical.MechPart;
using Loc = Critical.ArmorPointLocation;

/// <summary>The loadout model: install rules, removal, armor, damage, the mech lab's save/load and the teams.</summary>
public class LoadoutTests : GameTest
{
    const Mech.Chassis Puma = Mech.Chassis.Puma; // 35 tons; internals head 3, centre 11, side torsos 8, arms 6, legs 8

    public LoadoutTests()
    {
        // Main (not started: the loadout needs no UI) over the test game data, where chassis definitions are looked up.
        SampleGame.Create(dataPath);
        GameObject holder = new GameObject("Main");
        holder.SetActive(false);
        Main.reader = holder.AddComponent<Main>();
        Main.reader.mech3GameLocation = dataPath;
    }

    static CriticalBlueprint Bp(int id) { return Main.vault.stockpile[id]; }
    static int Free(Variant v, Part p) { return Critical.AvailableCriticalSpaceOnPart(v, p); }
    static int Stored(Variant v) { return v.criticals.Count(c => c.engineStoredHeatsink); }

    [Fact]
    public void ItemsGoOnlyOnTheirPartsWithinTheSlots()
    {
        Variant v = new Variant(Puma, true);
        Assert.Equal(1, Free(v, Part.Head));    // 6: cockpit 1, life support 2, sensors 2
        Assert.Equal(2, Free(v, Part.TorsoC));  // 12: engine 6, gyro 4
        Assert.Equal(12, Free(v, Part.ArmL));
        Assert.Equal(6, Free(v, Part.LegR));

        Assert.Null(Critical.Add(v, Bp(10), Part.Head));          // a second cockpit, though a slot is free
        v.gyro.owner = null;
        Assert.Null(Critical.Add(v, Bp(30), Part.TorsoC));        // a second engine
        Assert.Null(Critical.Add(v, Bp(20), Part.TorsoL));        // gyro: centre torso only
        Assert.NotNull(Critical.Add(v, Bp(20), Part.TorsoC));
        Assert.Null(Critical.Add(v, Bp(50), Part.ArmL));          // jump jets: torsos and legs
        Assert.NotNull(Critical.Add(v, Bp(50), Part.LegL));
        Assert.Null(Critical.Add(v, Bp(108), Part.TorsoC));       // CASE: side torsos
        Assert.NotNull(Critical.Add(v, Bp(108), Part.TorsoR));

        Assert.NotNull(Critical.Add(v, Bp(74), Part.ArmR));       // gauss rifle, 7 slots of 12
        Assert.Null(Critical.Add(v, Bp(74), Part.ArmR));
        Assert.NotNull(Critical.Add(v, Bp(61), Part.Head));       // the head's last slot
        Assert.Null(Critical.Add(v, Bp(61), Part.Head));

        Variant bare = new Variant(Puma, false);
        Assert.Null(Critical.Add(bare, Bp(30), Part.LegL));       // engine: centre torso only
        Assert.Null(Critical.Add(bare, Bp(12), Part.TorsoC));     // sensors: head only
    }

    [Fact]
    public void WeightJumpJetsAndEngineHeatSinksFollowTheEngineRate()
    {
        Variant v = new Variant(Puma, true);
        Critical engine = v.engine;
        Assert.Equal(140, engine.engineRate);                     // 4 per ton
        Assert.Equal(5f, engine.weight);                          // table: standard 140
        Assert.Equal(3.5f, v.criticals.Single(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.ModularInternal).weight);
        Assert.Equal(10f, v.armorTons);                           // half the 20.5 tons left
        Assert.Equal(3.5f + 3f + 3f + 5f + 10f, v.usedWeight);    // structure, cockpit, gyro, engine, armor
        Assert.Equal(4, v.maxAllowedJumpJets);                    // 140 / 35
        Assert.Equal(5, Stored(v));                               // 140 / 25, no slot, no weight
        Assert.Equal(0, v.extraEngineHeatSinkSpaceAvailable);

        engine.engineRate = 300;                                  // the lab's rate buttons
        Assert.Equal(19f, engine.weight);
        Assert.Equal(8, v.maxAllowedJumpJets);
        Assert.Equal(10, Stored(v));                              // at most the engine's 10
        Assert.Equal(2, v.extraEngineHeatSinkSpaceAvailable);     // 12 fit in a 300
        float before = v.usedWeight;
        Critical inside = Critical.Add(v, Bp(40), Part.TorsoL);
        Assert.True(inside.extraEngineHeatsink);
        Assert.Equal(12, Free(v, Part.TorsoL));
        Assert.Equal(before + 1f, v.usedWeight);
        Assert.True(Critical.Add(v, Bp(40), Part.TorsoR).extraEngineHeatsink);
        Assert.False(Critical.Add(v, Bp(40), Part.TorsoL).engineHeatsink);   // engine full: takes a slot
        Assert.Equal(11, Free(v, Part.TorsoL));
        Assert.False(v.irregularCriticals);

        engine.engineRate = 140;
        Assert.Equal(5, Stored(v));
        Assert.True(v.irregularCriticals);                        // the extra sinks no longer fit inside
    }

    [Fact]
    public void AnEngineNeedsTheTonsLeftAndTheSideTorsoSlotsOfItsFamily()
    {
        Variant v = new Variant(Puma, true);
        v.engine.owner = null;
        v.armorTons = 20;                                         // 5.5 tons left
        Assert.Null(Critical.Add(v, Bp(30), Part.TorsoC));        // standard 200: 8.5 tons
        v.armorTons = 10;
        Critical xl = Critical.Add(v, Bp(31), Part.TorsoC);       // XL 200: 4.5 tons, 3 slots per side torso
        Assert.Equal(Part.TorsoC | Part.TorsoL | Part.TorsoR, xl.mechPart);
        Assert.Equal(4.5f, xl.weight);
        Assert.Equal(9, Free(v, Part.TorsoL));
        Assert.Equal(9, Free(v, Part.TorsoR));
        Assert.Equal(2, Free(v, Part.TorsoC));
        xl.owner = null;

        for (int i = 0; i < 10; i++) Critical.Add(v, Bp(61), Part.TorsoL);
        Assert.Null(Critical.Add(v, Bp(31), Part.TorsoC));        // 2 slots left on the left torso
        Assert.NotNull(Critical.Add(v, Bp(32), Part.TorsoC));     // Clan XL takes 2 per side
        Assert.Equal(0, Free(v, Part.TorsoL));
    }

    [Fact]
    public void RemovalFreesSlotsAndWeightAndTheEngineTakesItsHeatSinks()
    {
        Variant v = new Variant(Puma, true);
        float before = v.usedWeight;
        Critical laser = Critical.Add(v, Bp(61), Part.ArmL);
        Assert.Equal(11, Free(v, Part.ArmL));
        laser.owner = null;
        Assert.DoesNotContain(laser, v.criticals);
        Assert.Equal(12, Free(v, Part.ArmL));
        Assert.Equal(before, v.usedWeight);

        v.engine.owner = null;
        Assert.Null(v.engine);
        Assert.Equal(0, Stored(v));
        Assert.Equal(8, Free(v, Part.TorsoC));                    // the gyro's 4 remain
        Assert.Equal(before - 5f, v.usedWeight);
        Assert.Equal(0, v.maxAllowedJumpJets);
    }

    [Fact]
    public void ArmorPointsComeFromTonsAndTypeUpToTheLocationMaxima()
    {
        Variant v = new Variant(Puma, true);
        Assert.Equal(20, v.totalArmorPoints);                     // 2 per ton, all given out
        Assert.Equal(0f, v.GetArmor_Total(Loc.None));
        Assert.Equal(9, v.MaxAllowedArmorPoints(Loc.Head));       // 3 x internals
        Assert.Equal(22, v.MaxAllowedArmorPoints(Loc.TorsoC));    // 2 x internals
        Assert.Equal(22, v.MaxAllowedArmorPoints(Loc.TorsoC_B));
        Assert.Equal(12, v.MaxAllowedArmorPoints(Loc.ArmL));

        Assert.Null(Critical.Add(v, Bp(3), Part.TorsoC));         // one armor type at a time
        v.armorType.owner = null;
        Assert.NotNull(Critical.Add(v, Bp(3), Part.TorsoC));      // ferro-fibrous: x1.12
        Assert.Equal(2f, v.GetArmor_Total(Loc.None));             // floor(22.4) - 20 given

        v.armorTons = 100;
        v.AutoDistributeArmorPoints();
        Assert.Equal(9f, v.GetArmor_Total(Loc.Head));
        Assert.Equal(22f, v.GetArmor_Total(Loc.TorsoC) + v.GetArmor_Total(Loc.TorsoC_B));   // front and rear share
        Assert.Equal(16f, v.GetArmor_Total(Loc.TorsoL) + v.GetArmor_Total(Loc.TorsoL_B));
        Assert.Equal(16f, v.GetArmor_Total(Loc.LegR));
        Assert.Equal(119, v.totalArmorPoints);
        Assert.Equal(224f - 119f, v.GetArmor_Total(Loc.None));    // the rest stays unassigned
    }

    [Fact]
    public void DamageGoesThroughArmorThenInternalsUntilPartsAndTheMechAreLost()
    {
        Random.InitState(7);                                      // critical hits are by chance; none is asserted
        Variant v = new Variant(Puma, true);
        v.SetArmor_Total(Loc.ArmL, 4);
        v.SetArmor_Total(Loc.TorsoL, 5);
        v.SetArmor_Total(Loc.TorsoR, 2);
        v.SetArmor_Total(Loc.TorsoC, 10);
        v.SetArmor_Total(Loc.LegL, 1);
        v.SetArmor_Total(Loc.Head, 2);
        Critical laserL = Critical.Add(v, Bp(61), Part.ArmL);
        Critical laserR = Critical.Add(v, Bp(61), Part.ArmR);

        v.AddArmor_Damage(Loc.ArmL, 3);
        Assert.Equal(3f, v.GetDamage_Total(Loc.ArmL));
        Assert.Equal(0, v.GetInternals_Damage(Part.ArmL));
        Assert.True(laserL.functional);

        v.AddArmor_Damage(Loc.ArmL, 1 + 6 + 2);                   // last armor, all internals, 2 over
        Assert.Equal(4f, v.GetDamage_Total(Loc.ArmL));
        Assert.Equal(6, v.GetInternals_Damage(Part.ArmL));
        Assert.False(laserL.functional);
        Assert.Equal(2f, v.GetDamage_Total(Loc.TorsoL));          // passed inward
        Assert.Equal(0, v.GetInternals_Damage(Part.TorsoL));

        v.AddArmor_Damage(Loc.TorsoR, 2 + 8 + 3);                 // the side torso takes its arm
        Assert.Equal(6, v.GetInternals_Damage(Part.ArmR));
        Assert.False(laserR.functional);
        Assert.Equal(3f, v.GetDamage_Total(Loc.TorsoC));

        v.AddArmor_Damage(Loc.LegL, 1 + 8);
        Assert.True(v.legLblownOff);
        Assert.False(v.legRblownOff);

        v.AddArmor_Damage(Loc.Head, 2 + 3);                       // no life support: the mech is lost
        Assert.False(v.lifeSupport.functional);
        Assert.True(v.engine.functional);
        v.AddArmor_Damage(Loc.TorsoC, 7 + 11);                    // so it is without its engine
        Assert.False(v.engine.functional);
    }

    [Fact]
    public void AVariantSavedAsTheMechLabDoesLoadsBackTheSame()
    {
        Variant v = new Variant(Puma, true) { name = "Raider" };
        Critical.Add(v, Bp(61), Part.ArmL).group = Critical.Group.Group2;
        Critical.Add(v, Bp(82), Part.TorsoL);
        Critical.Add(v, Bp(83), Part.TorsoL).ammoRounds = 37;
        v.SetArmor_Total(Loc.Head, 7);
        v.SetArmor_Total(Loc.LegR, 5);
        v.AddArmor_Damage(Loc.LegR, 2, false);

        // The Save button: through VariantMini to persistentDataPath/variants/<Chassis>/<name>.json.
        string dir = Application.persistentDataPath + "/variants/" + Puma;
        Directory.CreateDirectory(dir);
        VariantMini mini = (VariantMini)v;
        File.WriteAllText(dir + "/Raider.json", JsonUtility.ToJson(mini, true));
        MainUI.MechLab.ReadChassisVariants(Puma, true);
        Variant back = MainUI.MechLab.allVariants[Puma]["Raider"];

        Assert.Equal("Raider", back.name);
        Assert.Equal(Puma, back.chassis);
        Assert.False(back.readOnly);
        Assert.Equal(v.armorTons, back.armorTons);
        Assert.Equal(7f, back.GetArmor_Total(Loc.Head));
        Assert.Equal(2f, back.GetDamage_Total(Loc.LegR));
        Assert.Equal(v.GetArmor_Total(Loc.None), back.GetArmor_Total(Loc.None));
        Assert.Equal(Items(v), Items(back));
        Assert.Equal(v.usedWeight, back.usedWeight);
        Assert.True(MainUI.MechLab.allVariants[Puma]["Puma Prime"].readOnly);   // the stock variant beside it
    }

    static List<string> Items(Variant v)
    {
        return v.criticals.Select(c => c.blueprint.id + " " + c.mechPart + " " + c.group + " " + c.ammoRounds + " " + c.engineRate + " " + c.engineStoredHeatsink)
            .OrderBy(s => s).ToList();
    }

    [Fact]
    public void TeamsAreEnemiesWhenEitherSaysSoAndAlliesOnlyWhenNotEnemies()
    {
        IFF davion = IFF.teams[0];
        IFF grudge = new IFF { id = 9, allies = new[] { 0 }, enemies = new[] { 0 } };
        Assert.True(davion.IsEnemy(grudge));                      // only the other side lists it
        Assert.False(grudge.IsAllied(davion));
    }
}
