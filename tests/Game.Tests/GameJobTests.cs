extern alias nbserver;

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Instant action, piloting, the pause menu and the developer console, from the start through the host.</summary>
public class GameJobTests : GameTest, IDisposable
{
    public new void Dispose()
    {
        if (Main.reader != null)
            Main.reader.DeleteWorld();
        base.Dispose();
    }

    static string Run(string commands)
    {
        return string.Concat(commands.Split('\n').Select(PlayerHost.Execute));
    }

    /// <summary>From the main menu: the variant chosen in the mech lab, then INSTANT ACTION and LAUNCH until play begins.</summary>
    static Mech Launch(string variant = "Puma Prime")
    {
        Assert.Equal("", Run("frames 100\nclick M E C H L A B\nframes 2\nclick " + variant + "\nkey Escape\nclick I N S T A N T   A C T I O N\nframes 2\nclick LAUNCH"));
        for (int i = 0; i < 200 && Main.reader.ui.stage != MainUI.Stage.InGame; i++)
            PlayerHost.Frames(1);
        Assert.Equal(MainUI.Stage.InGame, Main.reader.ui.stage);
        return Main.reader.playerMech;
    }

    static void Hold(Key key, int frames)
    {
        Keyboard.current[key].SetPressed(true);
        PlayerHost.Frames(frames);
        Keyboard.current[key].SetPressed(false);
        PlayerHost.Frames(1);
    }

    [Fact]
    public void ACatapultVariantIsMadeSavedAndLaunched()
    {
        // This Catapult's model has no head, centre or left torso firepoint, so its headlight has none to go on.
        SampleGame.Create(Path.Combine(dataPath, "game"), a => a["zbd/reader.zbd"]["dfn_catapult"] = SampleGame.Top(SampleGame.L("max_mass", SampleGame.N(65),
            "firepoints", SampleGame.L("TorsoR", SampleGame.L("fp_rarm"), "ArmL", SampleGame.L("fp_larm"), "ArmR", SampleGame.L("fp_rarm")))));
        PlayerHost.Start();
        Assert.Equal("", Run("frames 100\nclick M E C H L A B\nframes 2\nclick Catapult\nclick New\ntype \"\" Cat\nhover Customize\nclick Customize\nclick Right torso\nclick Ballistic\nclick AC/10"
            + "\nclick Ammo\nclick AC/10 Ammo\nhover Chassis and overview\nclick Chassis and overview\nclick Save\nkey Escape"));
        Assert.True(File.Exists(Path.Combine(dataPath, "variants", "Catapult", "Cat.json")));
        Mech mech = Launch("Cat");
        Assert.Equal(Mech.Chassis.Catapult, mech.chassis);
        Vector3 start = mech.transform.position;
        Run("frames 130\naction Throttle max\nframes 60");
        Assert.True(mech.transform.position.z - start.z > 1);

        // The autocannon's shell is a cannon bullet, handed back to the pool when it is spent.
        Run("action Fire\nframes 120");
        Assert.Equal(9, mech.weapons.Values.Single().crit.totalAmmo);
        Assert.NotNull(ParticleMachine.bulletPool.Last().GetComponent<TrailRenderer>());
    }

    [Fact]
    public void InstantActionLaunchesTheChosenMissionWithTheLabsMech()
    {
        // A second mission with the AI mech elsewhere, and a multiplayer one that the selector leaves out.
        SampleGame.Create(Path.Combine(dataPath, "game"), a =>
        {
            var first = a["zbd/c1/reader01.zbd"];
            a["zbd/c1/readermp01.zbd"] = first;
            a["zbd/c1/reader02.zbd"] = new System.Collections.Generic.Dictionary<string, object>(first) { ["aiv"] = SampleGame.Json(first["aiv"]).Replace("[60,0,60]", "[30,0,90]") };
        });
        PlayerHost.Start();
        // Without a mech chosen in the mech lab the launch is refused.
        Run("frames 100\nclick I N S T A N T   A C T I O N\nframes 2\nclick LAUNCH");
        Assert.Contains("\"A 'Mech must be selected on the Mechlab.\"", PlayerHost.Screen());
        Assert.Equal(MainUI.Stage.Main, Main.reader.ui.stage);
        Run("key Escape\nframes 2");
        Assert.DoesNotContain("LAUNCH", PlayerHost.Screen());

        // The selector lists the chosen world's missions from its folder; reader02 is picked.
        Run("click M E C H L A B\nframes 2\nclick Puma Prime\nkey Escape\nclick I N S T A N T   A C T I O N\nframes 2");
        Assert.Contains("{c1}", PlayerHost.Screen());
        Dropdown missions = UnityEngine.Object.FindObjectsOfType<Dropdown>().Single(d => d.options.Any(o => o.text.StartsWith("reader")));
        Assert.Equal(new[] { "reader01", "reader02" }, missions.options.Select(o => o.text).OrderBy(t => t));
        Run("type " + missions.options[missions.value].text + " reader02");
        Assert.Contains("{reader02}", PlayerHost.Screen());
        Run("click LAUNCH\nframes 20");
        Assert.True(Main.loadingWorld || Main.reader.ui.stage == MainUI.Stage.LoadWorld_GoTo);
        Assert.True(Main.reader.ui.loadingLogos.gameObject.activeSelf);
        for (int i = 0; i < 200 && Main.reader.ui.stage != MainUI.Stage.InGame; i++)
            PlayerHost.Frames(1);
        Assert.Equal(MainUI.Stage.InGame, Main.reader.ui.stage);
        Assert.False(Main.reader.ui.loadingLogos.gameObject.activeSelf);
        Assert.Equal(0f, Main.reader.ui.swipeMat.GetFloat("_LetterOpen"));   // the letterbox closed before play began
        Assert.True(Main.reader.world.nodes.Values.Single(n => n.name == "ground").object3D.flags.altitude_surface);

        Assert.Equal("reader02", Main.reader.world.missionName);
        Assert.Equal(7, Main.reader.world.nodes.Count);
        Mech player = Main.reader.playerMech;
        Assert.Equal("Puma Prime", player.variant.name);
        Assert.Equal(UnitEntity.ControlMode.Player, player.controlMode);
        Assert.Equal(new Vector3(-30, 0, 90), Main.reader.mechs.Single(m => m != player).transform.position);
        // The main camera sits in the player's cockpit.
        Assert.True(Vector3.Distance(Camera.main.transform.position, player.torso.position) < 3);
    }

    /// <summary>Holds Fire until the condition holds (at most 5 s); returns the highest heat reached.</summary>
    static float FireUntil(Func<bool> condition)
    {
        InputAction fire = Main.reader.inputs.actions.FindAction("Fire");
        float heat = 0;
        fire.SimulatePress();
        for (int i = 0; i < 300 && !condition(); i++)
        {
            PlayerHost.Frames(1);
            heat = Mathf.Max(heat, Main.reader.playerMech.heat);
        }
        fire.SimulateRelease();
        PlayerHost.Frames(1);
        return heat;
    }

    [Fact]
    public void PilotDrivesTheMechAndTheHudFollows()
    {
        // A saved variant of the Puma Prime with two jump jets in the legs.
        string jumper = Resources.Load<TextAsset>("Variants/Puma/Puma Prime").text.Replace("\"Puma Prime\"", "\"Jumper\"")
            .Replace("\"criticals\":[", "\"criticals\":[{\"id\":50,\"mechPart\":64},{\"id\":50,\"mechPart\":128},");
        Directory.CreateDirectory(Path.Combine(dataPath, "variants", "Puma"));
        File.WriteAllText(Path.Combine(dataPath, "variants", "Puma", "Jumper.json"), jumper);
        SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
        Mech p = Launch("Jumper");
        MainUI ui = Main.reader.ui;
        Mech ai = Main.reader.mechs.First(m => m != p);

        // The mech powers up by itself; Powerup shuts it down and starts it again.
        Assert.False(p.power);
        PlayerHost.Frames(130);
        Assert.True(p.power);
        Run("action Powerup");
        Assert.False(p.power);
        Run("action Powerup");
        Assert.True(p.power);

        // HUD: weapon list, speed bar, radar with the (allied) AI's icon, compass, reticle pips, heat bar, HTAL
        // panel with the armor share of each part in its material.
        string screen = PlayerHost.Screen();
        foreach (string part in new[] { "\"Medium laser\"", "\"SRM 4\"", "Speed bar", "\"0 km/h\"", "Radar", "Compass", "Pips(Clone)", "\"Heat:\"", "HTALPanel(Clone)" })
            Assert.Contains(part, screen);
        Assert.Equal("hud_mech_ally_sm", ai.unit.radarIcon.main.GetComponentInChildren<Image>().sprite.name);
        Critical.ArmorPointLocation torso = Critical.ArmorPointLocation.TorsoC;
        Assert.Equal((float)p.variant.GetArmor_Total(torso) / p.variant.MaxAllowedArmorPoints(torso), ui.htalPlayer.torsoC.material.GetFloat("_Armor"), 3);
        Assert.True(ui.htalPlayer.torsoC.material.GetFloat("_Armor") > 0);

        // The reticle over the AI mech and "Target under reticle": the target triangle sits on it.
        Mouse.current.WarpCursorPosition(Camera.main.WorldToScreenPoint(ai.torso.position));
        Run("frames 2\naction Target under reticle\nframes 2");
        Assert.Same(ai.unit, p.targetUnit);
        Assert.True(ui.targeting.onScreen);
        Assert.NotNull(ui.htalOther);

        // Throttle forward, then reverse, then stop; turning; the torso follows the mouse.
        Vector3 start = p.transform.position;
        Run("action Throttle max\nframes 60");
        Assert.True(p.mNode.speedForward > 0);
        Assert.True(p.transform.position.z - start.z > 5);
        Run("frames 60");
        Assert.Contains("\"65 km/h\"", PlayerHost.Screen());   // the mech lab's 64.8 Kph at full throttle
        // A critical hit on the left hip actuator costs that leg half the engine rating: 21.6 km/h.
        p.variant.legActuators[Critical.MechPart.LegL][0].hits = Critical.criticalHitMultiplier;
        Run("frames 150");
        Assert.Contains("\"22 km/h\"", PlayerHost.Screen());
        p.variant.ActuatorsReset();
        start = p.transform.position;
        Run("action Throttle reverse\nframes 120");
        Assert.True(p.mNode.speedTarget < 0);
        Assert.True(p.transform.position.z - start.z < -5);
        Run("action Throttle stop\nframes 60");
        float yaw = p.transform.eulerAngles.y;
        Hold(Key.D, 60);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(yaw, p.transform.eulerAngles.y)) > 20);
        // The mouse moves only the reticle; the arrow keys twist the torso, and so does the mouse with the torso locked.
        Vector2 mouse = Mouse.current.position.ReadValue();
        Run("mouse " + (mouse.x + 200) + " " + mouse.y + "\nframes 2");
        Assert.Equal(0, p.torsoTwist.x);
        Run("hold RightArrow 30");
        Assert.True(p.torsoTwist.x > 20);
        Run("frames 120\naction Lock torso");
        mouse = Mouse.current.position.ReadValue();
        for (int i = 1; i <= 30; i++)
            Run("mouse " + (mouse.x + i * 5) + " " + mouse.y);
        Assert.True(p.torsoTwist.x > 20);

        // Jump jets lift the mech and drain the fuel that the JJ bar shows.
        Hold(Key.Space, 30);
        Assert.True(p.mNode.airborne);
        Assert.True(p.jumpjetFuel < p.maxjumpjets);
        Assert.Equal(p.jumpjetFuel / p.maxjumpjets, ui.JumpJetUI.fillBar.localScale.y, 2);

        // Camera modes cycle first person, side, high and back.
        foreach (Mech.CameraMode mode in new[] { Mech.CameraMode.ThirdSide, Mech.CameraMode.ThirdHigh, Mech.CameraMode.First })
        {
            Run("action External camera\nframes 30");
            Assert.Equal(mode, p.cameraMode);
            Assert.Equal(mode != Mech.CameraMode.First, Vector3.Distance(Camera.main.transform.position, p.torso.position) > 5);
        }

        // Firing every weapon together heats the mech past its core warning: it shuts down and can't power up until cool.
        Run("action Fire mode");
        Assert.True(FireUntil(() => !p.power) >= 35);
        Run("action Powerup");
        Assert.False(p.power);
        // Cooled under 30, the mech powers up again by itself.
        for (int i = 0; i < 900 && !p.power; i++)
            PlayerHost.Frames(1);
        Assert.True(p.power);
        Assert.True(p.heat < 30);
        // In a 150 degree area the outside adds 10 heat a second, not a frame.
        Main.reader.cCustomArea = new CustomAreaData { temperature = 150 };
        float cooled = p.heat;
        PlayerHost.Frames(60);
        Assert.True(p.heat < cooled + 10);
        Main.reader.cCustomArea = null;
        // With the override on even the top heat level leaves the power on.
        Run("action Heat override");
        Assert.True(FireUntil(() => p.heatLevelHighest) >= 55);
        PlayerHost.Frames(60);
        Assert.True(p.power);

        // A fallen mech is alive: its instability goes on settling.
        p.instability = 1;
        p.myAnimator.state = CustomAnimator.State.FallenForward;
        PlayerHost.Frames(60);
        Assert.Equal(Mech.State.Fallen, p.state);
        Assert.InRange(p.instability, 0.4f, 0.6f);

        // Eject: the mech is lost and the camera leaves the cockpit.
        Run("action Eject\nframes 2");
        Assert.Equal(Mech.State.Destroyed, p.state);
        Assert.Equal(Mech.CameraMode.Ejected, p.cameraMode);
    }

    [Fact]
    public void PauseMenuResumesOpensOptionsAndExitsToTheMainMenu()
    {
        SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
        Mech player = Launch();
        PlayerHost.Frames(130);
        Run("action Throttle max\nframes 30");
        GameObject ground = Main.reader.world.nodes.Values.First(n => n.name == "ground").unityOb;

        // Escape pauses with the menu and stops the mech.
        Run("key Escape");
        Assert.Equal(MainUI.Stage.Pause, Main.reader.ui.stage);
        string menu = PlayerHost.Screen();
        foreach (string item in new[] { "Resume", "Options", "Exit", "Quit to desktop" })
            Assert.Contains("\"" + item + "\" [button]", menu);
        Assert.Equal(0, player.mNode.speedTarget);
        Run("click Resume");
        Assert.Equal(MainUI.Stage.InGame, Main.reader.ui.stage);
        Assert.DoesNotContain("Quit to desktop", PlayerHost.Screen());

        // Options from the pause menu; Escape there returns to the game, whose same Escape brings the pause menu back.
        // (The host's "click Options" finds the options page object of that name first, so the button is pressed here.)
        Run("key Escape");
        UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.GetComponentInChildren<Text>()?.text == "Options").Press();
        Run("frames 30");
        Assert.Equal(MainUI.Stage.Options, Main.reader.ui.stage);
        Run("key Escape");
        Assert.Equal(MainUI.Stage.Pause, Main.reader.ui.stage);
        Run("click Resume");
        Assert.Equal(MainUI.Stage.InGame, Main.reader.ui.stage);

        // Exit returns to the main menu; the world is deleted.
        Run("key Escape\nclick Exit\nframes 150");
        Assert.Equal(MainUI.Stage.Main, Main.reader.ui.stage);
        Assert.Null(Main.reader.world);
        Assert.True(ground == null);
        Assert.Empty(Main.reader.mechs);
        Assert.Contains("\"I N S T A N T   A C T I O N\"", PlayerHost.Screen());

        // Quit to desktop ends the program.
        Launch();
        Run("key Escape\nclick Quit to desktop\nframes 60");
        Assert.True(Application.quitRequested);
    }

    /// <summary>Types a command into the focused console input, presses Enter and returns the console log.</summary>
    static string Command(string command)
    {
        Assert.Equal("", Run("type \"\" " + command + "\nframes 1"));
        return Main.reader.ui.consoleLog.text;
    }

    [Fact]
    public void DeveloperConsoleCommandsDoWhatTheySay()
    {
        SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
        MainUI ui = Main.reader.ui;
        Run("frames 100\naction DevConsole\nframes 20");
        Assert.True(ui.console);
        Assert.StartsWith("Developer console", ui.consoleLog.text);

        // Out of play: no mech for coord; cheats are allowed offline (tampere gets as far as the mech check).
        Assert.EndsWith("coord\nNo player mech found for this command.", Command("coord"));
        Assert.EndsWith("tampere\nNo player mech found for this command.", Command("tampere"));
        Assert.Contains("Incorrect parameters.", Command("cgamez"));
        Command("cgamez c1,rtexture.zbd");
        Assert.Equal("c1", Main.reader.cWorld);
        Assert.Equal(2, Main.reader.world.materials.Length);
        Assert.EndsWith("Mechlab loading stock mechs: False", Command("stockmechs on"));
        Assert.EndsWith("Inflicted damage displayed on HUD: True", Command("debugdamage on"));
        Assert.Equal("", Command("cls"));

        // The stock variants are gone from the mech lab.
        Run("action DevConsole\nframes 20\nclick M E C H L A B\nframes 2");
        Assert.False(ui.console);
        Assert.DoesNotContain("Puma Prime", PlayerHost.Screen());
        Run("key Escape\nframes 2\naction DevConsole\nframes 20");
        Command("stockmechs");
        Run("action DevConsole\nframes 20");
        Mech player = Launch();
        Mech ai = Main.reader.mechs.First(m => m != player);
        PlayerHost.Frames(130);

        // In play: coord prints the mech's place, animseq runs a world animation's sequences, and inflicted damage
        // shows on the HUD.
        Run("action DevConsole\nframes 20");
        Vector3 at = player.mNode.transform.position;
        Assert.EndsWith("coord\n" + at.x + "," + at.y + "," + at.z, Command("coord"));
        GameObject top = Main.reader.world.nodes.Values.First(n => n.name == "bunker_top").unityOb;
        Assert.True(top.activeSelf);
        Command("animseq bunker_anim");
        Assert.False(ui.console);
        PlayerHost.Frames(2);
        Assert.False(top.activeSelf);
        Mouse.current.WarpCursorPosition(Camera.main.WorldToScreenPoint(ai.torso.position));
        Run("frames 2\naction Fire group 1\nframes 30");
        Assert.True(Enum.GetValues<Critical.ArmorPointLocation>().Sum(l => ai.variant.GetDamage_Total(l)) > 0);
        Assert.Contains(" damage to ", PlayerHost.Screen());

        // Online, cheats are refused (tampere prints nothing) until the player logs in as the server's admin.
        var server = new nbserver::NetBenchServer.Server(0, "secret");
        server.Start();
        try
        {
            string setup = "Canvas/rGUI/page_Main/page_MultiplayerSetup/MultiplayerMenu(Clone)/";
            Run("key Escape\nclick Exit\nframes 150\nclick M U L T I P L A Y E R\nframes 30\ntype " + setup + "IP/InputField 127.0.0.1\ntype " + setup + "Port/InputField " + server.Port + "\nclick CONNECT");
            for (int i = 0; i < 600 && ui.stage != MainUI.Stage.MultiplayerLobby; i++)
            {
                System.Threading.Thread.Sleep(5);
                PlayerHost.Frames(1);
            }
            Assert.True(Main.reader.networked);
            Run("action DevConsole\nframes 20");
            Assert.EndsWith("\ntampere", Command("tampere"));
            Command("adminlogin secret");
            for (int i = 0; i < 600 && !Main.reader.netBenchWrapper.admin; i++)
            {
                System.Threading.Thread.Sleep(5);
                PlayerHost.Frames(1);
            }
            Assert.EndsWith("tampere\nNo player mech found for this command.", Command("tampere"));
            Command("closeapp");
            Assert.True(Application.quitRequested);
        }
        finally
        {
            server.Stop();
        }
    }
}
