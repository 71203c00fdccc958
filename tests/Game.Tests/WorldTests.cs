/*
 * Checks that the sample game's world c1 loads into nodes, AI nets, regions, valves and one AI
 * mech. It also checks that the startup and hit sequences run over engine frames and that A* finds
 * the shortest route on a mission net. The constructor builds a fresh sample game and starts the
 * player host for each test, and Dispose deletes the loaded world before the base cleanup runs,
 * whether or not the test launched it.
 */
using System;
using System.Linq;
using AStar;
using Mech3AxInterop;
using Mech3DotNet;
using UnityEngine;
using Xunit;

/// <summary>The test's world c1 loads through Main.LoadWorld as MainUI starts it, and its animations run.</summary>
public class WorldTests : GameTest, IDisposable
{
    /// <summary>
    /// Root folder returned by SampleGame.Create; the A* test reads its reader01.zbd straight from
    /// here.
    /// </summary>
    readonly string location;

    public WorldTests()
    {
        location = SampleGame.Create(System.IO.Path.Combine(dataPath, "game"));
        PlayerHost.Start();
    }

    public new void Dispose()
    {
        Main.reader.DeleteWorld();
        base.Dispose();
    }


    /// <summary>
    /// Returns the Unity object of the first loaded node with this name; First throws if no node
    /// matches.
    /// </summary>
    static GameObject Node(string name)
    {
        return Main.reader.world.nodes.Values.First(n => n.name == name).unityOb;
    }

    [Fact]
    public void WorldArchiveLoadsIntoNodesAndObjects()
    {
        LaunchSampleWorld();
        ZRoot world = Main.reader.world;
        Assert.Equal(7, world.nodes.Count);
        Assert.Equal(new[] { "ground", "beacon", "bunker" }, world.rootNodes.Keys);
        // bunker_top sits two levels below the world node, so the nesting of nodes is kept in the
        // transform tree.
        Assert.Same(world.worldNode.unityOb.transform, Node("bunker_top").transform.parent.parent);
        Assert.Equal(new Vector3(20, 0, 44), Node("bunker_top").transform.position);
        Assert.NotNull(Node("ground").GetComponent<BoxCollider>());
        Assert.NotNull(Node("ground").GetComponent<MeshRenderer>().sharedMaterials[0]);
        Assert.Equal(new[] { "beacon_anim", "bunker_anim", "signal_anim" }, world.worldAnimation.Keys.OrderBy(k => k));
        Assert.Same(world.WorldAnimation_FirstOf("bunker_anim"), Node("bunker").GetComponent<ZAnimDefInstance>().def);

        Assert.Equal(5, Assert.Single(world.aiNets).nodes.Count);
        Assert.Equal("reg_1", Assert.Single(ZRegInstance.worldRegs).myNet.name);
        Assert.Equal("valve1", Assert.Single(Valve.worldValves).valveName);
        Mech ai = Assert.Single(Main.reader.mechs);
        Assert.Equal(Mech.Chassis.Puma, ai.chassis);
        Assert.Equal(IFF.teams[1], ai.iff);
    }

    [Fact]
    public void StartupSequenceRunsIfElseAndTimedEventInOrder()
    {
        LaunchSampleWorld();
        EngineLoop.Frame();
        GameObject beacon = Node("beacon");
        Assert.True(Node("lamp_a").activeSelf);
        Assert.False(Node("lamp_b").activeSelf);
        // After the first frame the if/else branch has already chosen lamp_a over lamp_b, but the
        // timed event has not yet moved the beacon.
        Assert.Equal(0f, beacon.transform.position.y);
        // 35 more frames, 36 in all, are enough for the timed move to finish.
        for (int i = 0; i < 35; i++)
            EngineLoop.Frame();
        Assert.Equal(new Vector3(20, 10, 30), beacon.transform.position);
    }

    [Fact]
    public void AStarFindsTheShortestPathOnTheMissionNet()
    {
        // Builds only net_main from the archive, without launching the world.
        Net net = ZRoot.LoadNetPath(Wrapper.ReaderMain(location + "/zbd/c1/reader01.zbd", GameType.MW), "net_main");
        Node start = net.nodes.First(n => n.myIndex == 0), goal = net.nodes.First(n => n.myIndex == 3);
        Assert.Equal(new Vector3(-30, 0, 0), goal.position);
        Assert.Equal("point 3", goal.name);
        AStar.Path path = new AStar.Path(new GameObject("follower"), 1f);
        path.BuildPath(start.position, goal.position, net);
        // The path is listed from the goal back to the start.
        Assert.Equal(new[] { 3, 2, 1, 0 }, path.currentPath.Select(n => n.myIndex));
    }

    [Fact]
    public void SceneryHealthReachingZeroStartsItsHitSequences()
    {
        LaunchSampleWorld();
        GameObject bunker = Node("bunker"), top = Node("bunker_top");
        AnimDef def = bunker.GetComponent<ZAnimDefInstance>().def;
        // A weapon hit on a part below a node of the animation passes up to it and takes from the animation's health.
        GameObject part = new GameObject("part");
        part.transform.SetParent(top.transform);
        // The hit on the child part passes up to bunker_top and counts against the bunker
        // animation's health.
        Assert.True(Weapon.ProjectileDef.Collide(part, 30f, 0f, Vector3.zero, top.transform.position, null, AnimDef.AnimActivation.WeaponHit));
        // 30 damage leaves 20, so the health starts at 50.
        Assert.Equal(20f, def.health);
        EngineLoop.Frame();
        Assert.True(top.activeSelf);

        Weapon.ProjectileDef.Collide(bunker, 30f, 0f, Vector3.zero, bunker.transform.position, null, AnimDef.AnimActivation.WeaponHit);
        // A second 30 takes 20 down to 0 rather than -10, and the hidden top shows that the hit
        // sequences ran on the next frame.
        Assert.Equal(0f, def.health);
        EngineLoop.Frame();
        Assert.False(top.activeSelf);
    }
}
