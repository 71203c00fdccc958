extern alias nbserver;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// Multiplayer as users play it: the NetBench server stand-in in-process on a free loopback port and each
/// player a host process (Player.dll beside the tests, own persistent-data folder, the same sample game), driven
/// through its standard input and read through its `screen` output.
/// </summary>
public class MultiplayerJobTests : GameTest, IDisposable
{
    const string Setup = "Canvas/rGUI/page_Main/page_MultiplayerSetup/MultiplayerMenu(Clone)/";
    const string Lobby = "Canvas/rGUI/page_Main/page_MultiplayerSetup/MPScreen(Clone)/";

    readonly nbserver::NetBenchServer.Server server = new nbserver::NetBenchServer.Server(0, "secret");
    readonly List<Player> players = new List<Player>();
    string game;

    public MultiplayerJobTests()
    {
        server.Start();
        game = SampleGame.Create(Path.Combine(dataPath, "game"));
    }

    public new void Dispose()
    {
        foreach (Player p in players)
            p.Dispose();
        server.Stop();
        base.Dispose();
    }

    /// <summary>One player's program: commands go to its standard input, `screen` prints what it shows. Between
    /// commands its frames go on running, as a game does.</summary>
    sealed class Player : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly Timer ticker;

        public Player(string game, string data)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
            info.Environment["MECH3_GAME_LOCATION"] = game;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            ticker = new Timer(_ => Send("frames 1"), null, 0, 20);
        }

        void Send(params string[] lines)
        {
            lock (process)
            {
                try
                {
                    foreach (string line in lines)
                        process.StandardInput.WriteLine(line);
                    process.StandardInput.Flush();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Runs the commands, then prints the screen; returns all they printed.</summary>
        public string Run(params string[] commands)
        {
            int start;
            lock (output)
                start = output.Length;
            Send(commands.Concat(new[] { "screen", "end" }).ToArray());
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                string s;
                lock (output)
                    s = output.ToString(start, output.Length - start);
                if (s.Contains("unknown command end"))
                    return s;
                if (process.HasExited || watch.Elapsed > TimeSpan.FromSeconds(30))
                    throw new Exception("no screen:\n" + s);
                Thread.Sleep(10);
            }
        }

        /// <summary>Lets frames run (and the network answer), doing the commands each time, until the screen shows the text.</summary>
        public string Until(string text, bool shown = true, string command = "frames 1")
        {
            Stopwatch watch = Stopwatch.StartNew();
            string s = Run(command);
            while (s.Contains(text) != shown)
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    throw new Exception((shown ? "never shown: " : "still shown: ") + text + "\n" + s);
                Thread.Sleep(20);
                s = Run("frames 10", command);
            }
            return s;
        }

        /// <summary>Types console lines (the console opened, its input selected).</summary>
        public void Console(params string[] lines)
        {
            Run("action DevConsole", "frames 20");
            foreach (string line in lines)
                Run("type \"\" " + line);
            Run("action DevConsole", "frames 20");
        }

        public void Dispose()
        {
            ticker.Dispose();
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit(5000);
            process.Dispose();
        }
    }

    Player Start(string name)
    {
        Player p = new Player(game, Path.Combine(dataPath, name));
        players.Add(p);
        p.Until("M U L T I P L A Y E R");
        p.Run("frames 100");
        return p;
    }

    /// <summary>Starts a player and connects from the MULTIPLAYER page; returns the program at the lobby.</summary>
    Player Join(string name, int port = 0)
    {
        Player p = Start(name);
        Connect(p, name, port == 0 ? server.Port : port);
        p.Until("stage MultiplayerLobby\n");
        p.Until("Name \"" + name + "\"");
        return p;
    }

    static void Connect(Player p, string name, int port)
    {
        p.Run("click M U L T I P L A Y E R", "frames 30", "type " + Setup + "Name/InputField " + name, "type " + Setup + "IP/InputField 127.0.0.1",
            "type " + Setup + "Port/InputField " + port, "click CONNECT", "frames 90");
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>The roster's first mech set in the mech lab (the variant a launch takes).</summary>
    static void PickRosterMech(Player p)
    {
        p.Run("click 35ton Puma", "frames 30", "click Puma Prime", "frames 5", "key Escape", "frames 30");
    }

    [Fact]
    public void ConnectOpensTheLobbyAndAWrongAddressShowsTheMessage()
    {
        Player alice = Join("Alice");
        Assert.Contains("Relations \"Your banner: Federated Suns\"", alice.Run());

        Player carl = Start("Carl");
        Connect(carl, "Carl", FreePort());
        string s = carl.Until("\"Message 2\"");   // reader.strings[2] of the sample game
        Assert.DoesNotContain("stage MultiplayerLobby\n", s);
    }

    [Fact]
    public void LobbyTeamsRosterPlayersChatScoresAndYear()
    {
        Player alice = Join("Alice");
        Player bob = Join("Bob");
        alice.Until("Name \"Bob\"");
        bob.Until("Name \"Alice\"");

        alice.Run("type \"" + Lobby + "Chat input\" hello bob");
        bob.Until("< Alice to all > \\nhello bob");
        bob.Run("type \"" + Lobby + "Chat input\" hi alice");
        alice.Until("< Bob to all > \\nhi alice");

        string s = alice.Run("click ALLEGIANCE", "type \"" + Lobby + "Allegiance panel/Teams\" Jade Falcon");
        Assert.Contains("Relations \"Your banner: Clan Jade Falcon\"", s);
        Assert.Contains("Team(Clone) \"Federated Suns\"", s.Substring(s.IndexOf("Enemies"), s.IndexOf("Allies") - s.IndexOf("Enemies")));
        alice.Run("click OK");

        PickRosterMech(alice);
        Assert.Contains("Text \"35ton Puma Prime\"", alice.Run());
        Assert.Contains("Puma Prime", File.ReadAllText(Path.Combine(dataPath, "Alice", "usermechs.json")));

        s = bob.Run("click SCORES");
        Assert.Matches("Name \"Bob\"\\s+Frags \"0\"", s);
        Assert.Matches("Name \"Alice\"\\s+Frags \"0\"", s);

        bob.Run("click " + Lobby + "Year", "type " + Lobby + "Date/Slider 3050", "click " + Lobby + "Date/Submit");
        alice.Until("Year \"3050\"");
        bob.Until("Year \"3050\"");
        Assert.Contains("wait a while before changing it again", bob.Run("click " + Lobby + "Year"));

        // The roster survives a restart: the next start reads usermechs.json back.
        players.Remove(alice);
        alice.Dispose();
        Assert.Contains("Text \"35ton Puma Prime\"", Join("Alice").Run());
    }

    [Fact]
    public void ConsoleAreasAppearInBothLobbiesAndAreadelRemovesThem()
    {
        Player alice = Join("Alice");
        alice.Console("adminlogin secret", "newareadata Test Valley", "areaforceid 7", "areascorelimit 3", "areaspawnpoint 0,0,0", "areasubmit",
            "areaspawnpointteam 10,0,10,0,davion,7,false,true", "areaspawnpointteam -10,0,-10,180,falcon,7,false,true",
            "newareadata Second", "areaforceid 8", "areasubmit");
        alice.Until("\"Logged in as admin.\"");
        alice.Until("Areas {Test Valley}");

        // a later arrival gets the areas and their op points and shows the first area
        Player bob = Join("Bob");
        string s = bob.Until("Map details \"Area details:");
        Assert.Contains("Areas {Test Valley}", s);
        Assert.Contains("Score limit: 3", s);
        Assert.Contains("Teams required", s);
        bob.Until("Label \"Op Point Able\"");

        alice.Console("areadel 7");
        Assert.Contains("\"Deleting Test Valley\"", alice.Until("Areas {Second}"));
        bob.Until("Areas {Second}");
    }

    /// <summary>Alice (Jade Falcon) and Bob (Federated Suns) launched into the area Arena with the score limit, each weapon
    /// strong enough that a few hits destroy a mech.</summary>
    (Player, Player) LaunchArena(int scoreLimit)
    {
        game = SampleGame.Create(Path.Combine(dataPath, "strong"), a =>
        {
            object[] weapons = (object[])((object[])a["zbd/reader.zbd"]["weapons"])[0];
            for (int i = 1; i < weapons.Length; i += 2)
                ((object[])weapons[i])[1] = SampleGame.N(10);
        });
        Player alice = Join("Alice");
        alice.Run("click ALLEGIANCE", "type \"" + Lobby + "Allegiance panel/Teams\" Jade Falcon", "click OK");
        // drop points for each team (named in the order they are made), and a contested Jade Falcon point 70 m ahead
        // of where the mechs come down
        // (the one area, made after she joined, is the area chosen; Bob, joining later, gets it chosen too)
        alice.Console("adminlogin secret", "newareadata Arena", "areaforceid 7", "areascorelimit " + scoreLimit, "areasubmit",
            "areaspawnpointteam 0,0,0,0,davion,7,false,true");
        alice.Until("Label \"Op Point Able\"");
        alice.Console("areaspawnpointteam 0,0,-60,0,falcon,7,false,true");
        alice.Until("Label \"Nav Beta\"");
        alice.Console("areaspawnpointteam 0,0,70,0,falcon,7,true,false");
        Player bob = Join("Bob");
        bob.Until("Label \"Op Point Able\"");
        foreach (var (p, dropPoint) in new[] { (alice, "Nav Beta"), (bob, "Op Point Able") })
        {
            PickRosterMech(p);
            p.Run("click " + dropPoint, "frames 30", "click LAUNCH");
        }
        alice.Until("Speed bar");
        bob.Until("Speed bar");
        return (alice, bob);
    }

    [Fact]
    public void LaunchedPlayersSeeEachOtherMoveLandHitsAndCaptureAPoint()
    {
        var (alice, bob) = LaunchArena(1);
        string s = alice.Run();
        Assert.Contains("\\nAlice\t0\t0\t0", s);    // the HUD's score list
        Assert.Contains("\\nBob\t0\t0\t0", s);

        // Alice targets Bob's mech; she sees it walk off ahead of her
        alice.Until("Extras1 \"Bob\"", true, "action Next Enemy");
        int start = TargetDistance(alice);
        bob.Run("action Throttle 5", "frames 60");
        Assert.Matches("Text \"[1-9][0-9]* km/h\"", bob.Run());
        Stopwatch watch = Stopwatch.StartNew();
        while (TargetDistance(alice) < start + 25)
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "Bob's mech did not move on Alice's screen");
        bob.Run("action Throttle stop");

        // Bob stands within the Jade Falcon point, Alice out of it: it turns neutral (her screen tells so, not as his
        // capture begins), then his team's, on both screens
        alice.Until("Jade Falcon Node 2 now neutral.");
        alice.Until("Op Point Charlie fully captured by Federated Suns");
        bob.Until("Op Point Charlie fully captured by Federated Suns");
        Assert.DoesNotContain("Davion Op Point Charlie now neutral.", alice.Run() + bob.Run());

        // her shots at the middle of the screen hit his mech (the console's debugdamageon lists the hits on her HUD)
        alice.Console("debugdamageon");
        alice.Run("mouse 960 540");
        alice.Until(" damage to ", true, "action Fire");
        // until one destroys it: her frag reaches the area's score limit of 1 and both see the highlight screen, she as
        // the winner, he as the loser (the sample's miscStrings[1])
        Assert.Contains("Trial phase successful", alice.Until("Text \"Alice of Clan Jade Falcon\"", true, "action Fire"));
        Assert.Contains("\"Comment 1: Alice and Jade Falcon of Davion\"", bob.Until("Text \"Alice of Clan Jade Falcon\""));
        // back in the lobby, the scoreboard counts his mech destroyed on both clients: her frag (counted by her client)
        // and his defeat (by his)
        foreach (Player p in new[] { alice, bob })
        {
            p.Until("Highlight", false);
            s = p.Run("click SCORES");
            Assert.Matches("Name \"Alice\"\\s+Frags \"1\"\\s+Defeats \"0\"", s);
            Assert.Matches("Name \"Bob\"\\s+Frags \"0\"\\s+Defeats \"1\"", s);
        }
    }

    [Fact]
    public void ATeamWithNoDropPointLeftIsDefeated()
    {
        // Alice destroys Bob's mech; his respawn (once its timer has run out) finds his team's only drop point within
        // 120 m of her mech: his team is defeated, and both go back to the lobby with the message (sample miscStrings)
        var (alice, bob) = LaunchArena(0);
        alice.Until("Extras1 \"Bob\"", true, "action Next Enemy");
        alice.Run("mouse 960 540");
        alice.Until("Bob has been defeated by you.", true, "action Fire");
        foreach (var (p, message) in new[] { (bob, "Comment 12: Federated Suns"), (alice, "Comment 13: Federated Suns") })
        {
            p.Until(message);
            string s = p.Until("stage MultiplayerLobby\n");
            Assert.DoesNotContain("Speed bar", s);
        }
    }

    /// <summary>The distance on the target damage panel, which names the target's pilot.</summary>
    static int TargetDistance(Player p)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (true)
        {
            string screen = p.Run("frames 10");
            Match m = Regex.Match(screen, "Extras1 \"Bob\"\\s+Extras2 \"[^\"]*\"\\s+Extras3 \"([0-9]+)m\"");
            if (m.Success)
                return int.Parse(m.Groups[1].Value);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no distance to Bob:\n" + screen);
        }
    }

    [Fact]
    public void LeavingTheLobbyReachesTheOthersAndADroppedServerReturnsToTheMainMenu()
    {
        Player alice = Join("Alice");
        Player bob = Join("Bob");
        alice.Until("Name \"Bob\"");

        bob.Run("click " + Lobby + "Back", "frames 150");
        bob.Until("stage Main\n");
        alice.Until("Name \"Bob\"", false);

        // the server goes away: both players, back at the main menu, can join another server
        server.Stop();
        Thread.Sleep(3000);
        nbserver::NetBenchServer.Server other = new nbserver::NetBenchServer.Server(0, "secret");
        other.Start();
        try
        {
            Connect(alice, "Alice", other.Port);
            Thread.Sleep(1000);
            Connect(bob, "Bob", other.Port);
            bob.Until("Name \"Alice\"");
            alice.Until("Name \"Bob\"");
        }
        finally
        {
            other.Stop();
        }
    }
}
