using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet;
using Mech3DotNet.Types.Gamez;

/// <summary>
/// Main's world members: the chosen world, mission and custom area, the loaded world, and the
/// loading and deleting of a world.
/// </summary>
public partial class Main
{
    public ZRoot world;
    /// <summary>The world folder name, such as "c1".</summary>
    public string cWorld;
    /// <summary>The mission archive name within the world folder, such as "reader01"; null in a custom area.</summary>
    public string cMap;
    public CustomAreaData cCustomArea;

    /// <summary>
    /// The world data is mirrored on x into the engine's handedness.
    /// </summary>
    public static bool mirrorData = true;
    public static bool loadingWorld;

    /// <summary>
    /// Animation events and prerequisites that name another animation. FineTuneAnimations resolves
    /// them once every animation of the world is built.
    /// </summary>
    public List<object> fineTuneCallAnimEvents = new List<object>();

    /// <summary>
    /// The shard of the chosen world: the custom area's ID, else the world's number. It is set
    /// while the world still loads.
    /// </summary>
    public static int worldIDUnsafe
    {
        get
        {
            if (reader.cCustomArea != null)
                return reader.cCustomArea.ID;
            return NametoWorldID(reader.cWorld);
        }
    }

    /// <summary>
    /// The shard of the world being played, 0 while none is loaded or one is still loading.
    /// </summary>
    public static int worldID
    {
        get
        {
            if (loadingWorld || reader.world == null)
                return 0;
            return worldIDUnsafe;
        }
    }

    /// <summary>
    /// The world number of a world folder name, the reverse of MainUI.AreaIDtoCodename; 0 for an
    /// unknown name.
    /// </summary>
    public static int NametoWorldID(string name)
    {
        for (int id = 1; id <= 6; id++)
            if (MainUI.AreaIDtoCodename(id) == name)
                return id;
        return 0;
    }

    /// <summary>
    /// Calls Recache on every entry of fineTuneCallAnimEvents.
    /// </summary>
    public void FineTuneAnimations()
    {
        foreach (object o in fineTuneCallAnimEvents)
        {
            if (o is AnimDef.ActivationPrereq)
                (o as AnimDef.ActivationPrereq).Recache();
            else if (o is AnimDef.Event.EventData.CallAnimation)
                (o as AnimDef.Event.EventData.CallAnimation).Recache();
            else if (o is AnimDef.Event.EventData.StopAnimation)
                (o as AnimDef.Event.EventData.StopAnimation).Recache();
            else if (o is AnimDef.Event.EventData.ResetAnimation)
                (o as AnimDef.Event.EventData.ResetAnimation).Recache();
            else if (o is AnimDef.Event.EventData.InvalidateAnimation)
                (o as AnimDef.Event.EventData.InvalidateAnimation).Recache();
        }
    }

    /// <summary>
    /// Loads the chosen world and mission a step per frame, spawns the player's mech, then hands
    /// over to MainUI's WorldReady stage.
    /// </summary>
    public IEnumerator LoadWorld()
    {
        loadingWorld = true;
        ui.ProgressLoadingBar(0f);
        yield return null;

        world = ZRoot.GetCachedOrNew(cWorld);
        world.missionName = cMap;
        if (world.zTextures == null)
            world.zTextures = LoadTextures(mech3ZbdLocation, cWorld, "rtexture.zbd");
        world.materials = MaterialsFromDotNet(world.materialsDotNet, world.zTextures);
        ui.ProgressLoadingBar(0.2f);
        yield return null;

        BuildWorldNodes();
        world.CleanupHierarchy();
        ui.ProgressLoadingBar(0.5f);
        yield return null;

        fineTuneCallAnimEvents.Clear();
        AnimDef.SetupWorldAnimMachine();
        ui.ProgressLoadingBar(0.7f);
        yield return null;

        world.LoadAINets(AStar.Net.NetType.AINet);
        world.LoadAINets(AStar.Net.NetType.Region);
        world.LoadValves();
        world.LoadAITurrets();
        ui.ProgressLoadingBar(0.85f);
        yield return null;

        SpawnPlayerMech();
        // The mission places the player and adds its AI mechs and vehicles.
        world.LoadAIVehiclesAndMechs();
        if (networked)
        {
            foreach (AreaAsset asset in netBenchWrapper.customAreaAssets.Values)
                asset.ReDeploy(true);
            foreach (CustomAreaMechSpawner spawner in netBenchWrapper.customAMekSpawn.Values)
                spawner.ReDeploy(true);
        }
        ui.ProgressLoadingBar(1f);

        // MainUI's WorldReady closes the letterbox over a quarter second; play begins when loading ends.
        ui.stage = MainUI.Stage.WorldReady;
        yield return new WaitForSeconds(0.25f);
        loadingWorld = false;
    }

    void SpawnPlayerMech()
    {
        if (lastMechlabVariant == null)
            return;
        GameObject g = new GameObject("Mech");
        IFF team = IFF.teams[quickSettings.team];
        // Online the mech drops at the op point chosen in the lobby, else at a node clear of enemies.
        if (networked && netBenchWrapper.selectedStartOpPoint != null)
            g.transform.position = netBenchWrapper.selectedStartOpPoint.spawnLocation;
        else if (networked)
            MoveToRandomNode(g, team, true);
        Mech m = g.AddComponent<Mech>();
        VariantMini v = (VariantMini)lastMechlabVariant;
        v.FullRepair();
        m.variant = v;
        m.chassis = m.variant.chassis;
        m.iff = team;
        m.controlMode = UnitEntity.ControlMode.Player;
        m.SetUp();
        playerMech = m;
        if (networked)
            m.RespawnOnRemote(-2, true);
    }

    /// <summary>
    /// Builds a GameObject with a ZNodeInstance for every node of the world's gamez data, keyed by
    /// the node's index, with its transform, parent and mesh. Nodes with a mesh are ChildrenNode
    /// nodes carrying a box collider of the mesh bounds; the rest are empty nodes.
    /// </summary>
    void BuildWorldNodes()
    {
        world.ClearNodeData();
        List<NodeData> data = new List<NodeData>();
        List<MeshData> meshes = new List<MeshData>();
        switch (world.worldType)
        {
            case GameType.MW:
                data.AddRange(world.nodesDotNet_mw);
                meshes.AddRange(world.meshesDotNet_mw);
                break;
            case GameType.PM:
                data.AddRange(world.nodesDotNet_pm);
                meshes.AddRange(world.meshesDotNet_ng);
                break;
            case GameType.RC:
                data.AddRange(world.nodesDotNet_rc);
                meshes.AddRange(world.meshesDotNet_rc);
                break;
        }

        for (int i = 0; i < data.Count; i++)
        {
            NodeData d = data[i];
            ZNode n = new ZNode();
            n.name = d.name;
            n.realIndex = i;
            n.obj = d;
            n.abstractNodeType = ZNode.NodeType.Empty;
            n.unityOb = new GameObject(d.name);
            n.unityOb.AddComponent<ZNodeInstance>().zNode = n;
            world.nodes.Add(i, n);
        }
        for (int i = 0; i < data.Count; i++)
        {
            NodeData d = data[i];
            ZNode n = world.nodes[i];
            Transform t = n.unityOb.transform;
            ZNode parent;
            if (d.parent.HasValue && world.nodes.TryGetValue(d.parent.Value, out parent))
                t.SetParent(parent.unityOb.transform, false);
            t.localPosition = AnimDef.Event.EventData.CommonExt.VectorHack(Conversions.ToUnity(d.translation));
            t.localRotation = ReflectRotation(Quaternion.Euler(Conversions.ToUnity(d.rotation) * Mathf.Rad2Deg), Vector3.right);
            t.localScale = Conversions.ToUnity(d.scale);
            if (d.meshIndex.HasValue && d.meshIndex.Value >= 0 && d.meshIndex.Value < meshes.Count)
            {
                n.abstractNodeType = ZNode.NodeType.ChildrenNode;
                n.object3D = new ZObject3D();
                Mesh mesh = ZMesh.ToUnity(meshes[d.meshIndex.Value], world.materials, n.unityOb);
                n.object3D.bboxes.unk140 = mesh.bounds;
                n.object3D.flags.altitude_surface = (d.flags & NodeFlags.AltitudeSurface) != 0;
                BoxCollider box = n.unityOb.AddComponent<BoxCollider>();
                box.center = mesh.bounds.center;
                box.size = mesh.bounds.size;
            }
        }
        for (int i = 0; i < data.Count; i++)
            if (!data[i].active)
                world.nodes[i].unityOb.SetActive(false);
    }

    /// <summary>
    /// Removes the loaded world: stops its animations, removes every mech and vehicle and
    /// destroys the world's objects. The world data stays cached for the next load.
    /// </summary>
    public void DeleteWorld()
    {
        if (world == null)
            return;
        if (world.worldAnimation != null)
            foreach (object entry in world.worldAnimation.Values)
            {
                List<AnimDef> anims = entry as List<AnimDef>;
                if (anims == null)
                    anims = new List<AnimDef> { (AnimDef)entry };
                foreach (AnimDef anim in anims)
                {
                    anim.Stop();
                    if (anim.reset_sequence != null)
                        anim.reset_sequence.FullStop();
                }
            }
        foreach (Mech m in mechs.ToArray())
            m.Del();
        foreach (Vehicle v in FindObjectsOfType<Vehicle>())
            Destroy(v.gameObject);
        world.ClearNodeData();
        world.worldAnimation = null;
        fineTuneCallAnimEvents.Clear();
        world = null;
    }
}
