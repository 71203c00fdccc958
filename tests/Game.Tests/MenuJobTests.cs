using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>The menus from the start through the host: main menu, options, mech lab.</summary>
public class MenuJobTests : GameTest
{
    string game;

    void StartGame()
    {
        game = game ?? SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
        Run("frames 120");
    }

    /// <summary>Runs host commands; each must print nothing (no "nothing at", "no button" ...).</summary>
    static void Run(params string[] commands)
    {
        foreach (string c in commands)
            Assert.Equal("", PlayerHost.Execute(c));
    }

    /// <summary>The active text that reads label (under root when given).</summary>
    static Text Label(string label, Component root = null)
    {
        Text[] texts = root != null ? root.GetComponentsInChildren<Text>() : UnityEngine.Object.FindObjectsOfType<Text>();
        return texts.First(t => t.text == label);
    }

    /// <summary>What a click on a control the host can't reach by label or path does (unlabelled, or its label taken elsewhere).</summary>
    static void Press(Button button)
    {
        button.Press();
        PlayerHost.Frames(1);
    }

    /// <summary>The pointer entering what shows label (a hover the host has no command for).</summary>
    static void Hover(string label)
    {
        UnityEngine.Object.FindObjectsOfType<Text>(true).First(t => t.text == label).GetComponentInParent<UIHoverTool>().OnPointerEnter(new PointerEventData(EventSystem.current));
    }

    static string Json(string file)
    {
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, file));
    }

    [Fact]
    public void StartShowsTheMainMenuUpdateReportsTheMissingUpdaterAndQuitEnds()
    {
        StartGame();
        string screen = PlayerHost.Screen();
        foreach (string label in new[] { "M E C H L A B", "I N S T A N T   A C T I O N", "M U L T I P L A Y E R", "O P T I O N S", "U P D A T E", "Q U I T" })
            Assert.Contains("  Text \"" + label + "\"", screen);
        // The options and multiplayer pages stay a screen width off to the sides until their stage slides them in.
        MainUI ui = MainUI.mainUI;
        Assert.True(Mathf.Abs(ui.optionsMenu.transform.position.x - Screen.width / 2f) >= Screen.width);
        Assert.True(Mathf.Abs(ui.page_MultiplayerSetup.position.x - Screen.width / 2f) >= Screen.width);

        Run("click U P D A T E");
        Assert.Contains("\"Updater batch file not found!\"", PlayerHost.Screen());
        Run("click Updater batch file not found!");
        Assert.DoesNotContain("Updater batch file not found!", PlayerHost.Screen());
        Assert.False(Application.quitRequested);
        Run("click Q U I T");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void OptionsChangesAreWrittenAndReadBackAtTheNextStart()
    {
        StartGame();
        Run("click O P T I O N S", "frames 20");
        Label("Proportional UI size  ").transform.parent.GetComponentInChildren<Toggle>().isOn = true;
        Run("frames 20", "click AUDIO");
        Label("Master volume").transform.parent.GetComponentInChildren<Slider>().value = 0.25f;
        Run("click CONTROLS", "click Invert", "click L", "key H", "click R", "key T");
        Assert.Equal("T", Label("T").text);
        Transform cell = Label("T").transform.parent;
        Press(cell.GetChild(cell.childCount - 1).GetComponent<Button>());
        Assert.Equal("R", cell.GetComponentInChildren<Text>().text);

        Environment.SetEnvironmentVariable("SFB_ANSWER", Path.Combine(game, "Mech3.exe"));
        Run("click SYSTEM", "click Browse", "click LATER");
        Environment.SetEnvironmentVariable("SFB_ANSWER", null);
        Run("click B A C K", "frames 20");
        Assert.Equal(MainUI.Stage.Main, MainUI.mainUI.stage);
        Assert.Contains("<Keyboard>/h", Json("keymaps.json"));
        Assert.DoesNotContain("<Keyboard>/t", Json("keymaps.json"));

        EngineLoop.Reset();
        StartGame();
        Main.QuickSettings s = Main.reader.quickSettings;
        Assert.Equal((1, 0.25f, -1f, game), (s.uiScale, s.masterVolume, s.axisZsens, s.pmLocation));
        Assert.Equal(1280, MainUI.uiWidth);
        Assert.Equal("H", Main.reader.inputs.actions.FindAction("Headlights").GetBindingDisplayString(0));
    }

    static string VariantFile(string name)
    {
        return Path.Combine(Application.persistentDataPath, "variants", "Puma", name + ".json");
    }

    /// <summary>Opens the mech lab and clones the stock Puma Prime as "Puma Mine" (the name typed into the focused field).</summary>
    MainUI.MechLab OpenLabWithClone()
    {
        StartGame();
        Run("click M E C H L A B", "frames 5", "click Puma", "click Puma Prime");
        MainUI.MechLab lab = MainUI.mainUI.mechLab;
        Assert.True(lab.diagram.variant.readOnly);
        Run("click Clone", "type \"\" Puma Mine");
        Assert.True(File.Exists(VariantFile("Puma Mine")));
        Assert.Equal("Puma Mine", lab.diagram.variant.name);
        return lab;
    }

    [Fact]
    public void MechLabSortsChoosesAndKeepsVariantsAndLanceSlots()
    {
        MainUI.MechLab lab = OpenLabWithClone();
        Func<string, int> cardIndex = name => Label(name, lab.chassisPanel).transform.parent.GetSiblingIndex();
        Press(Label("Name", lab.chassisPanel).GetComponent<Button>());
        Assert.True(cardIndex("Catapult") < cardIndex("Puma"));
        Run("click Tons");
        Assert.True(cardIndex("Catapult") > cardIndex("Puma"));

        // New onto a taken name is refused, as Clone is, and the saved file stays.
        Run("click New", "type \"\" Puma Mine");
        Assert.Contains("\"That name already exists!\"", PlayerHost.Screen());
        Assert.Equal("Puma Mine", lab.diagram.variant.name);
        Run("click That name already exists!");
        Run("click New", "type \"\" Blank");
        Assert.Equal("Blank", lab.diagram.variant.name);
        Run("click Delete");
        Assert.False(File.Exists(VariantFile("Blank")));
        Assert.NotEqual("Blank", lab.diagram.variant.name);

        // Lance slot 2 gets Puma Mine with skin 3, saved.
        Press(lab.center.GetComponentsInChildren<Button>().Where(b => b.name == "Listing(Clone)").ElementAt(1));
        Run("frames 2", "click Puma Mine");
        UnityEngine.Object.FindObjectsOfType<Dropdown>().Single(d => d.options.Count == 8).value = 3;
        Run("click Save");
        Assert.Contains("\"skin\": 3", File.ReadAllText(VariantFile("Puma Mine")));
        Assert.Equal("Puma Mine", Main.variantSelection[1].name);
        Hover("Done");
        Run("click Done");
        Assert.Null(MainUI.mainUI.mechLab);
        Assert.Equal("Puma Mine", Main.lastMechlabVariant.name);
    }

    [Fact]
    public void MechLabEditsTheLoadoutByItsRules()
    {
        MainUI.MechLab lab = OpenLabWithClone();
        Variant v = lab.diagram.variant;
        Hover("Customize");
        Run("click Customize", "click Head", "click Energy", "click Large Laser");
        Assert.Equal("mechlab_error", MainUI.UIaudio.clip.name);
        Assert.DoesNotContain(v.criticals, c => c.blueprint.name == "Large Laser");
        Hover("Small Laser");
        Assert.Matches("\"Laser [^\"]*Date:\\s*2400", PlayerHost.Screen().Replace("\\t", " "));

        // A heat sink put inside a 275 engine's spare room no longer fits once the rating drops back; clicking it
        // moves it to the shown part (left arm), clicking again removes it.
        Text rate = Label("Rate:");
        Button down = rate.transform.parent.GetComponentsInChildren<Button>()[0], up = rate.transform.parent.GetComponentsInChildren<Button>()[1];
        for (int i = 0; i < 27; i++)
            Press(up);
        Assert.Equal(275, v.engine.engineRate);
        // The installed-items view shows a row for each item of the variant, and no other.
        Action rowsMatch = () => Assert.True(lab.diagram.items.Select(i => i.component).ToHashSet().SetEquals(v.criticals));
        rowsMatch();
        Run("click Left torso", "click Equipment", "click Heat Sink");
        Critical sink = v.criticals.Last();
        Assert.True(sink.extraEngineHeatsink);
        for (int i = 0; i < 27; i++)
            Press(down);
        Assert.True(sink.foulEngineHeatSink);
        Assert.Contains("Item overflow", lab.errorStats.text);
        Run("click Left arm");
        Press(lab.diagram.items.First(i => i.component == sink).main.GetComponent<Button>());
        Assert.Equal(Critical.MechPart.ArmL, sink.mechPart);
        Press(lab.diagram.items.First(i => i.component == sink).main.GetComponent<Button>());
        Assert.DoesNotContain(sink, v.criticals);
        rowsMatch();
        // An anti-missile system moves outward when its row is clicked.
        Run("click Left torso", "click Equipment", "click Anti-Missile System");
        Critical ams = v.criticals.Last();
        Press(lab.diagram.items.First(i => i.component == ams).main.GetComponent<Button>());
        Assert.Equal(Critical.MechPart.ArmL, ams.mechPart);
        Assert.Equal(1, ams.CriticalsUsedOnPart(Critical.MechPart.ArmL));

        Run("click Armor");
        Press(lab.armorUI.increaseArmor);
        Assert.Equal(15f, v.armorTons);
        // Dragging the head's box 8 pixels left takes 2 points off (the drag handlers a pointer calls).
        float head = v.armor[Critical.ArmorPointLocation.Head].total;
        lab.armorUI.head.OnBeginDrag(new PointerEventData(EventSystem.current) { position = Vector2.zero });
        lab.armorUI.head.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(-8, 0) });
        Assert.Equal(head - 2, v.armor[Critical.ArmorPointLocation.Head].total);

        Hover("Weapon grouping");
        Run("click Weapon grouping");
        Critical laser = v.criticals.First(c => c.blueprint.name == "Medium Laser");
        // Lasers keep a row on the groups page.
        PlayerHost.Frames(30);
        Assert.True(lab.diagram.items.First(i => i.component == laser).main.gameObject.activeInHierarchy);
        lab.diagram.items.First(i => i.component == laser).group2.isOn = true;
        Assert.Equal(Critical.Group.Group1 | Critical.Group.Group2, laser.group);

        // Removing the gyro takes the engine with it; the overview tells what is missing.
        Hover("Customize");
        Run("click Customize", "click Energy", "click Standard Gyro");
        Run("click Center torso", "click Engine", "click Standard Engine");
        Assert.Contains("\"You need to install a gyro first.\"", PlayerHost.Screen());
        rowsMatch();
        Hover("Chassis and overview");
        Run("click Chassis and overview");
        Assert.Contains("Mech tonnage: 35 Tons", lab.mainStats.text);
        Assert.Contains("Engine not installed", lab.errorStats.text);
        Assert.Contains("Gyro not installed", lab.errorStats.text);
        Hover("Done");
        Run("click Done");
        Assert.Contains("\"You've made some unsaved changes to this config...\"", PlayerHost.Screen());
        Assert.NotNull(MainUI.mainUI.mechLab);

        // Discarding the changes for another lance slot reads the clone back from its file, then switches.
        Run("click You've made some unsaved changes to this config...");
        Press(lab.center.GetComponentsInChildren<Button>().Where(b => b.name == "Listing(Clone)").ElementAt(1));
        Run("frames 2", "click OK");
        Assert.NotSame(v, MainUI.MechLab.allVariants[v.chassis]["Puma Mine"]);
        Assert.Equal(Main.variantSelection[1], lab.diagram.variant);
    }
}
