using System.Collections;
using System.IO;
using System.Linq;
using Mech3DotNet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Rules once broken by slips in the game's own code.</summary>
public class SlipTests : GameTest
{
    [Fact]
    public void OnlyTheFirstTrueBranchOfAnIfChainRuns()
    {
        // Sequences run only in game; the stage change clears the two menu backgrounds.
        MainUI.mainUI = new GameObject("Canvas").AddComponent<MainUI>();
        MainUI.mainUI.commonBG = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
        MainUI.mainUI.bannerBG = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
        MainUI.mainUI.stage = MainUI.Stage.InGame;
        // HWRender false is a condition that holds, true one that fails; each body hides its own node.
        string hide = "{{\"data\":{{\"ObjectActiveState\":{{\"node\":\"{0}\",\"state\":false}}}}}}";
        string json = "{\"name\":\"s\",\"events\":["
            + "{\"data\":{\"If\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "a")
            + ",{\"data\":{\"Elif\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "b")
            + ",{\"data\":\"Else\"}," + string.Format(hide, "c") + ",{\"data\":\"Endif\"}"
            + ",{\"data\":{\"If\":{\"HWRender\":{\"value\":true}}}}," + string.Format(hide, "d")
            + ",{\"data\":{\"Elif\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "e")
            + ",{\"data\":\"Else\"}," + string.Format(hide, "f") + ",{\"data\":\"Endif\"}]}";
        GameObject[] nodes = new GameObject[6];
        for (int i = 0; i < nodes.Length; i++)
            nodes[i] = new GameObject(((char)('a' + i)).ToString());
        AnimDef anim = new AnimDef() { overrideNodes = nodes };
        IEnumerator flow = AnimDef.SeqDef.FromLib(Archive.FromJson<Mech3DotNet.Types.Anim.SeqDef>(json), anim).Flow();
        while (flow.MoveNext()) { }

        Assert.Equal(new[] { false, true, true, true, false, true }, System.Array.ConvertAll(nodes, n => n.activeSelf));
    }

    /// <summary>Starts on the sample game and runs frames until the main menu takes clicks.</summary>
    void StartToMainMenu()
    {
        SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
        for (int i = 0; i < 300 && Main.reader.ui.stage != MainUI.Stage.Main; i++)
            EngineLoop.Frame();
    }

    static void Press(string label)
    {
        Object.FindObjectsOfType<Button>().First(b => b.GetComponentInChildren<Text>(true)?.text == label).Press();
        PlayerHost.Frames(1);
    }

    [Fact]
    public void MechLabRelocatesToAPartWithRoomAndRemovesItemsAfterSave()
    {
        StartToMainMenu();
        Press("M E C H L A B");
        Assert.Equal("", PlayerHost.Execute("click Puma"));
        MainUI.MechLab lab = Main.reader.ui.mechLab;
        Variant v = new Variant(Mech.Chassis.Puma, true) { name = "Mine" };
        Critical.Add(v, Main.vault.stockpile.Values.First(b => b.name == "Medium Laser"), Critical.MechPart.ArmL);
        // A relocatable item on the head's last free slot; the lab shows the head, so the walk goes outward.
        CriticalBlueprint ams = new CriticalBlueprint { name = "AMS", critsTotal = 1, specificType = CriticalBlueprint.SpecificType.AMS, criticalType = CriticalBlueprint.CriticalType.Equipment, isSplitModularCustomizable = true };
        Critical moved = Critical.Add(v, ams, Critical.MechPart.Head);
        MainUI.MechLab.allVariants[Mech.Chassis.Puma]["Mine"] = v;
        lab.ResetVariantDiagram(v);
        Press("Customize");
        lab.diagram.mechPart = Critical.MechPart.Head;
        lab.diagram.items.First(i => i.critical == moved).main.GetComponent<Button>().Press();
        Assert.Equal(Critical.MechPart.TorsoC, moved.mechPart);   // the next part out with a free slot
        // The diagram on another part with room: the item goes there, with the move sound and no error.
        lab.diagram.mechPart = Critical.MechPart.ArmR;
        lab.diagram.items.First(i => i.critical == moved).main.GetComponent<Button>().Press();
        Assert.Equal(Critical.MechPart.ArmR, moved.mechPart);
        Assert.Same(MainUI.mechlab_move.clip, MainUI.UIaudio.clip);

        Press("Chassis and overview");
        Press("Save");
        Press("Customize");
        lab.diagram.items.First(i => i.critical.blueprint.name == "Medium Laser").main.GetComponent<Button>().Press();
        Assert.False(lab.diagram.variant.criticals.Any(c => c.blueprint.name == "Medium Laser"));
    }

    [Fact]
    public void SettingsChosenInTheMenusReachTheCodeThatReadsThem()
    {
        File.WriteAllText(Path.Combine(dataPath, "settings.json"), "{\"map\":\"c1\",\"mission\":\"reader02\"}");
        StartToMainMenu();
        string world = Path.Combine(dataPath, "game", "zbd", SampleGame.World);
        File.Copy(Path.Combine(world, SampleGame.Mission + ".zbd"), Path.Combine(world, "reader02.zbd"));
        Assert.Equal("", PlayerHost.Execute("click I N S T A N T   A C T I O N"));
        Assert.Equal("reader02", Main.reader.cMap);                       // the saved mission, not the first
        Assert.Equal("reader02", Main.reader.quickSettings.mission);

        Assert.Equal("", PlayerHost.Execute("click O P T I O N S"));
        Assert.Equal("", PlayerHost.Execute("click CONTROLS"));
        Text label = Object.FindObjectsOfType<Text>().First(t => t.text.StartsWith("Mouse torso twist"));
        label.transform.parent.GetComponentInChildren<Slider>().value = 0.5f;
        Assert.Equal(0.5f, Main.torsoTwistMouseSens);                     // what the mech's torso twist reads
    }
}
