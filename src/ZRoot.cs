/*
 * Builds and caches a loaded world and brings its mission content into the Unity scene.
 * GetCachedOrNew tries the MW geometry reader first, then PM, then RC, and stores each world in a
 * static list keyed by name. The lazily filled reader properties supply raw blocks that the
 * loaders parse as JSON. LoadAIVehiclesAndMechs, LoadAITurrets, LoadValves and the AI-net loaders
 * each read their own block and add components to new or existing GameObjects. Several loaders
 * parent new objects under nodes[0] or the world node, so the node hierarchy must exist before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using SimpleJSON;
using static Mech3AxInterop.Wrapper;
using AStar;
using Mech3DotNet.Zbd;
using Mech3DotNet;

[Serializable]
public class ZRoot
{
    public GameType worldType;
    ZNode _worldNode;
    public ZNode worldNode
    {
        get
        {
            // A destroyed Unity object compares equal to null, so once the cached node's
            // GameObject is destroyed the cache is dropped and the search runs again.
            if (_worldNode != null && _worldNode.unityOb == null)
                _worldNode = null;
            // Takes the first node named "World" in dictionary enumeration order. If there is
            // none, null is returned and the search repeats on the next access.
            if (_worldNode == null)
                foreach (ZNode n in nodes.Values)
                    if (n.name == "World")
                    {
                        _worldNode = n;
                        break;
                    }
            return _worldNode;
        }
    }

    Dictionary<string, ZNode> _rootNodes;
    public Dictionary<string, ZNode> rootNodes
    {
        get
        {
            // Built once from the world node's direct children and never rebuilt, so children
            // added later are not included.
            if (_rootNodes == null)
            {
                _rootNodes = new Dictionary<string, ZNode>();
                for (int i = 0; i < worldNode.unityOb.transform.childCount; i++)
                {
                    Transform child = worldNode.unityOb.transform.GetChild(i);
                    // This reads the property while _rootNodes is already set, so it sees the
                    // dictionary being filled. If two children share a name, the first one wins,
                    // and children without a ZNodeInstance are skipped.
                    if (rootNodes.ContainsKey(child.gameObject.name) == false)
                    {
                        ZNodeInstance nodeInstance = child.gameObject.GetComponent<ZNodeInstance>();
                        if (nodeInstance != null)
                            _rootNodes.Add(child.name, nodeInstance.zNode);
                    }
                }
            }
            return _rootNodes;
        }
    }
    
    public void LoadAIVehiclesAndMechs()
    {

        // The setter accepts only null, so this clears the cached mission reader and the getter
        // below reloads the mission file from disk.
        readerMissionFile = null;
        string blockID = "aiv";
        if (readerMissionFile != null)
            foreach (RawDataBlock b in readerMissionFile)
                if (b.onlyFileName == blockID)
                {
                    JSONNode theNode = JSONNode.Parse(GetBlockEntry(readerMissionFile, blockID).dataAsText);
                    if (theNode != null)
                    {
                        JSONNode n = theNode[0];
                        // The block's first element alternates between a unit name and its data
                        // array, so the loop steps in pairs. Within the data, index 1 is the
                        // position, index 2 is the yaw and index 3 is the team.
                        for (int j = 0; j < n.Count; j += 2)
                        {
                            string name = (string)n[j];
                            JSONNode node2 = n[j + 1];
                            JSONNode pos = node2[1];
                            Vector3 position = new Vector3(pos[0], pos[1], pos[2]);
                            if (Main.mirrorData)
                                position = Vector3.Reflect(position, Vector3.right);
                            // The stored value is negated before it is used as the Y Euler angle,
                            // so 90 in the data gives a yaw of -90 degrees.
                            float rot = -(int)node2[2];
                            int team = ((int)node2[3]);
                            // Team numbers in the data are one-based; team 1 maps to IFF.teams[0].
                            team--;

                            bool isPlayer = name == "player";
                            Mech player = Main.reader.playerMech;
                            if (isPlayer)
                                if (player != null)
                                    player.mNode.TeleportToPosition(position);
                            bool creationSuccess = false;
                            Mech.Chassis chassisForMech = Mech.Chassis.Annihilator;
                            int skin = 0;

                            // Scans every element for the keywords "vlist", "skin" and "p12". The
                            // value for each keyword is the element right after it.
                            for (int i = 0; i < node2.Count; i++)
                            {
                                JSONNode entry = node2[i];
                                if (entry == "vlist")
                                {
                                    if (isPlayer)
                                        if (player != null)
                                        {
                                            JSONNode vlist = node2[i + 1];
                                            foreach (KeyValuePair<string, JSONNode> valveEntry in vlist)
                                            {
                                                JSONNode valveWorldData = valveEntry.Value;
                                                // Element 9 of a valve entry names a region net and
                                                // element 15 names a valve.
                                                string regNetName = (string)valveWorldData[9];
                                                string valveName = (string)valveWorldData[15];
                                                ZRegInstance chosenReg = null;
                                                // If several regs share the net name, the last one
                                                // in worldRegs is chosen.
                                                foreach (ZRegInstance r in ZRegInstance.worldRegs)
                                                    if (r.myNet.name == regNetName)
                                                        chosenReg = r;
                                                if (chosenReg != null)
                                                    foreach (Valve v in Valve.worldValves)
                                                        if (v.valveName == valveName)
                                                        {
                                                            // Adds one handler per matching valve. A handler
                                                            // runs its valve only when the region the player
                                                            // enters is the chosen reg.
                                                            player.regCol.EntryCommands += () =>
                                                            {
                                                                if (player.regCol.entity == chosenReg)
                                                                {
                                                                    v.Execute(player, chosenReg);

                                                                }
                                                            };
                                                        }
                                            }
                                        }
                                }
                                if (entry == "skin")
                                {
                                    skin = (int)node2[i + 1][0];
                                }
                                if (entry == "p12")
                                {
                                    string non12 = node2[i + 1][0].Value;
                                    // "notmech" means the chassis comes from the unit name with
                                    // its last three characters removed, the same rule used below.
                                    if (non12 == "notmech")
                                        non12 = name.Substring(0, name.Length - 3);
                                    // Creation counts as a success only if the text parses to a
                                    // Chassis value, ignoring case, and that chassis is available.
                                    if (Enum.TryParse(non12, true, out chassisForMech))
                                        if (Mech.ChassisAvailable(chassisForMech))
                                            creationSuccess = true;
                                }
                            }
                            // Drops the last three characters, so "apc_01" gives "apc". Names
                            // shorter than three characters make Substring throw.
                            string nameChassisAttempt = name.Substring(0, name.Length - 3);

                            if (!creationSuccess)
                                if (Enum.TryParse(nameChassisAttempt, true, out chassisForMech))
                                    if (Mech.ChassisAvailable(chassisForMech))
                                        creationSuccess = true;

                            if (creationSuccess)
                            {
                                GameObject mechaOb = new GameObject("Mech");
                                mechaOb.transform.position = position;
                                mechaOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                Mech m = mechaOb.AddComponent<Mech>();
                                // The mech lab drops the variants it has read; the chassis' are read again if so.
                                MainUI.MechLab.ReadChassisVariants(chassisForMech);
                                Dictionary<string, Variant> vars = MainUI.MechLab.allVariants[chassisForMech];
                                // Picks one of the chassis' variants uniformly at random. Each
                                // stored variant is expected to be a VariantMini, or the cast
                                // throws.
                                VariantMini r = (VariantMini)vars.ElementAt(UnityEngine.Random.Range(0, vars.Values.Count)).Value;
                                m.variant = r;
                                m.variant.skin = skin;
                                m.controlMode = UnitEntity.ControlMode.AI;
                                m.iff = IFF.teams[team];
                                m.task.taskType = Mech.Task.TaskType.EngageAtWill;
                                m.SetUp();
                            }
                            else //ADDING THE MECH FAILED, if it's a vehicle try that
                            {
                                Transform networthyObject = Main.reader.world.worldNode.unityOb.transform;
                                // Names not listed here create nothing.
                                switch (nameChassisAttempt)
                                {
                                    case "mobilehq":
                                        AnimDef hqAD = Main.reader.world.WorldAnimation_FirstOf(nameChassisAttempt);
                                        if (hqAD != null)
                                        {
                                            // mobilehq, harasser and bulldog are cloned under the
                                            // world node. ttruck and apc below are cloned without
                                            // a parent.
                                            GameObject hqOb = UnityEngine.Object.Instantiate(hqAD.mainManagerNode.unityOb, networthyObject);
                                            hqOb.transform.position = position;
                                            hqOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                            Vehicle v = hqOb.AddComponent<Vehicle>();
                                            v.iff = IFF.teams[team];
                                            v.type = Vehicle.VehicleType.MFB;

                                        }
                                        break;
                                    case "harasser":
                                        AnimDef hAD = Main.reader.world.WorldAnimation_FirstOf(nameChassisAttempt);
                                        if (hAD != null)
                                        {
                                            GameObject hOb = UnityEngine.Object.Instantiate(hAD.mainManagerNode.unityOb, networthyObject);
                                            hOb.transform.position = position;
                                            hOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                            Vehicle v = hOb.AddComponent<Vehicle>();
                                            v.iff = IFF.teams[team];
                                            v.type = Vehicle.VehicleType.Harasser;

                                        }
                                        break;
                                    case "bulldog":
                                        AnimDef bAD = Main.reader.world.WorldAnimation_FirstOf(nameChassisAttempt);
                                        if (bAD != null)
                                        {
                                            GameObject bOb = UnityEngine.Object.Instantiate(bAD.mainManagerNode.unityOb, networthyObject);
                                            bOb.transform.position = position;
                                            bOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                            Vehicle v = bOb.AddComponent<Vehicle>();
                                            v.iff = IFF.teams[team];
                                            v.type = Vehicle.VehicleType.Bulldog;
                                        }
                                        break;
                                    case "ttruck":
                                        AnimDef tAD = Main.reader.world.WorldAnimation_FirstOf(nameChassisAttempt);
                                        if (tAD != null)
                                        {
                                            GameObject tOb = UnityEngine.Object.Instantiate(tAD.mainManagerNode.unityOb);
                                            tOb.transform.position = position;
                                            tOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                            Vehicle v = tOb.AddComponent<Vehicle>();
                                            v.iff = IFF.teams[team];
                                            v.type = Vehicle.VehicleType.TTruck;
                                        }
                                        break;
                                    case "apc":
                                        AnimDef aAD = Main.reader.world.WorldAnimation_FirstOf(nameChassisAttempt);
                                        if (aAD != null)
                                        {
                                            GameObject aOb = UnityEngine.Object.Instantiate(aAD.mainManagerNode.unityOb);
                                            aOb.transform.position = position;
                                            aOb.transform.rotation = Quaternion.Euler(0, rot, 0);
                                            Vehicle v = aOb.AddComponent<Vehicle>();
                                            v.iff = IFF.teams[team];
                                            v.type = Vehicle.VehicleType.APC;
                                        }
                                        break;
                                }
                            }

                        }
                    }
                }
    }
    public void LoadAITurrets()
    {
        // Turret profiles live in a static registry. They are parsed only while it is empty, so a
        // later world reuses the profiles already there.
        if(Turret.Turrets.Count == 0)
        {
            Dictionary<string, int> d = new Dictionary<string, int>();

            RawDataBlock[] rawReaderData = Main.reader.rawMainReaderData;
            string turretBlockID = "aiTurrets";
            if (rawReaderData != null)
                foreach (RawDataBlock b in rawReaderData)
                    if (b.onlyFileName == turretBlockID)
                    {
                        JSONNode theNode = JSONNode.Parse(GetBlockEntry(rawReaderData, turretBlockID).dataAsText);
                        if (theNode != null)
                        {
                            // Rows sit under the second element of the first entry, as alternating
                            // name and value pairs. A row name that is already registered is
                            // skipped entirely.
                            JSONNode rootNode = theNode[0][1];
                            for (int i = 0; i < rootNode.Count; i += 2)
                            {
                                JSONNode rowName = rootNode[i];
                                if (Turret.Turrets.ContainsKey(rowName) == false)
                                {
                                    TurretProfile r = new TurretProfile();
                                    r.name = rowName;
                                    Turret.Turrets.Add(rowName, r);

                                    JSONNode rowVal = rootNode[i + 1];
                                    JSONNode limits = ZMechDFN.ZRDnode(rowVal, "LIMITS/YAW");
                                    if (limits != null)
                                        r.yawLimit = new TurretProfile.YawLimit { l = limits[0], r = limits[1] };
                                    JSONNode weapon = ZMechDFN.ZRDnode(rowVal, "WEAPON/NAME");
                                    if (weapon != null)
                                    {
                                        string weaponName = (string)weapon[0];
                                        // Weapon names in the data are mapped to numeric weapon
                                        // IDs.
                                        r.weaponIds.Add(Critical.OldNameToID(weaponName));
                                    }
                                    JSONNode health = ZMechDFN.ZRDnode(rowVal, "HEALTH");
                                    if (health != null)
                                        r.health = health[0];
                                    JSONNode destroyAnim = ZMechDFN.ZRDnode(rowVal, "DESTROY_ANIM");
                                    if (destroyAnim != null)
                                    {
                                        string destroyAnimString = (string)destroyAnim[0];
                                        // The destroy animation is looked up by name in this
                                        // world's animations and is left unset when nothing
                                        // matches.
                                        AnimDef ad = WorldAnimation_FirstOf(destroyAnimString);
                                        if (ad != null)
                                            r.destroyAnimation = ad;
                                    }
                                }
                            }
                        }
                    }
            foreach(KeyValuePair<string,int> p in d)
            {
                Debug.LogError(p.Key);
            }
        }
        // Runs on every call, even when no profiles were parsed. Each node whose name contains a
        // profile name gets a Turret on team IFF.teams[1]. A node matching several profile names
        // gets one Turret per match.
        foreach (ZNode n in Main.reader.world.nodes.Values)
            foreach (KeyValuePair<string, TurretProfile> p in Turret.Turrets)
            {
                if (n.name.Contains(p.Key))
                {
                    Turret t = n.unityOb.gameObject.AddComponent<Turret>();
                    t.profile = p.Value;
                    t.iff = IFF.teams[1];
                }
            }
    }
    //AINets
    public AStar.Net reg_ionet;
    public AStar.Net waynet;
    List<AStar.Net> _aiNets;
    public List<AStar.Net> aiNets
    {
        get
        {
            // Created on first access, so callers never see null.
            if (_aiNets == null)
                _aiNets = new List<Net>();
            return _aiNets;
        }
    }
    LinkedList<AStar.Net> _regions;
    public LinkedList<AStar.Net> regions
    {
        get
        {
            if (_regions == null)
                _regions = new LinkedList<Net>();
            return _regions;
        }
    }
    public void LoadValves()
    {
        // Clears the cached mission reader so the getter reloads the mission file.
        readerMissionFile = null;
        string blockID = "valves";
        if (readerMissionFile != null)
            foreach (RawDataBlock b in readerMissionFile)
                if (b.onlyFileName == blockID)
                {
                    JSONNode theNode = JSONNode.Parse(GetBlockEntry(readerMissionFile, b.onlyFileName).dataAsText);
                    if (theNode != null)
                    {
                        theNode = theNode[0];
                        // Valve entries alternate between name and data, so the loop steps in
                        // pairs.
                        for (int i = 0; i < theNode.Count; i += 2)
                        {
                            string valveName = (string)theNode[i];
                            JSONNode valveNode = theNode[i + 1];
                            GameObject newOb = new GameObject("Valve " + valveName);
                            Valve val = newOb.AddComponent<Valve>();
                            val.valveName = valveName;
                            // Parented under the node stored at key 0 of nodes, which must already
                            // exist.
                            newOb.transform.SetParent(nodes[0].unityOb.transform);
                            // Each pair overwrites the same fields, so only the last pair's
                            // command type and values remain when Init runs.
                            for (int i2 = 0; i2 < valveNode.Count; i2 += 2)
                            {
                                val.commandType = valveNode[i2];
                                JSONNode innerValveNode = valveNode[i2 + 1];
                                val.unk1 = innerValveNode[0];
                                val.unk2 = innerValveNode[1];
                            }
                            val.Init();
                        }
                    }

                }
    }
    public void LoadAINet_Specific(string areaAndMis, Net.NetType nType = AStar.Net.NetType.AINet)
    {
        // Reads the zbd file named by areaAndMis directly under the game's zbd folder, always as
        // an MW file.
        RawDataBlock[] readerData = ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + areaAndMis + ".zbd", GameType.MW);
        LoadAINet_Specific(readerData, nType);

    }
    public void LoadAINet_Specific(RawDataBlock[] readerData, Net.NetType nType = AStar.Net.NetType.AINet)
    {
        if (readerData != null)
        {
            // Region nets are blocks whose names start with "reg_" and AI nets use "net_". Any
            // other NetType keeps "net_".
            string blockID = "net_";
            if (nType == AStar.Net.NetType.Region)
                blockID = "reg_";
            else if (nType == AStar.Net.NetType.AINet)
                blockID = "net_";
            

            
            foreach (RawDataBlock b in readerData)
                if (b.onlyFileName.Length > 4 && b.onlyFileName.Substring(0, 4) == blockID)
                {
                    Net n = LoadNetPath(readerData, b.onlyFileName);
                    if(n != null)
                    {
                        GameObject newOb = new GameObject(blockID + " instance");
                        ZRegInstance netInstance = newOb.AddComponent<ZRegInstance>();
                        
                        netInstance.myNet = n;
                        newOb.transform.SetParent(nodes[0].unityOb.transform);
                        // A net of any other NetType still gets a GameObject and Init, but it is
                        // added to neither list and its netType is left unchanged.
                        if (nType == AStar.Net.NetType.Region)
                        {
                            n.netType = AStar.Net.NetType.Region;
                            regions.AddLast(n);
                        }
                        else if (nType == AStar.Net.NetType.AINet)
                        {
                            n.netType = AStar.Net.NetType.AINet;
                            aiNets.Add(n);
                        }
                        netInstance.Init();
                    }
                }
        }
    }
    public void LoadAINets(Net.NetType nType = AStar.Net.NetType.AINet, bool clearPrevious = true)
    {
        // Clears the cached mission reader so the next read goes back to disk.
        readerMissionFile = null;
        // Only the list matching nType is cleared. Passing false appends the new nets to those
        // already loaded.
        if (clearPrevious)
        {
            if (nType == AStar.Net.NetType.AINet)
                aiNets.Clear();
            else if (nType == AStar.Net.NetType.Region)
                regions.Clear();
        }
        if(readerMissionFile != null)
        {
            LoadAINet_Specific(readerMissionFile, nType);
        }
        
    }
    public static Net LoadNetPath(RawDataBlock[] readerData, string internalFileName)
    {
        if (readerData != null)
            try
            {
                JSONNode networthNode = JSONNode.Parse(GetBlockEntry(readerData, internalFileName).dataAsText);
                Net n = null;
                if (networthNode != null)
                {
                    n = new Net();
                    n.name = internalFileName;
                    JSONNode n0 = networthNode[0];
                    // Starts at 4, skipping the first two name and value pairs, then reads each
                    // remaining pair as a node name and its data.
                    for (int i = 4; i < n0.Count; i += 2)
                    {
                        JSONNode nX = n0[i + 1];
                        if (nX != null)
                        {
                            string nodeName = (string)n0[i];
                            Vector3 position = nX[1];
                            // Reflecting across Vector3.right negates x, so (10, 0, 5) becomes
                            // (-10, 0, 5).
                            position = Vector3.Reflect(position, Vector3.right);
                            Node node = new Node(n, position);
                            // Element 2 lists the indices of this node's linked nodes; they are
                            // matched against myIndex below.
                            node.strangeIndex = new int[nX[2].Count];
                            for (int i2 = 0; i2 < node.strangeIndex.Length; i2++)
                                node.strangeIndex[i2] = nX[2][i2];
                            // A name shorter than five characters makes Substring throw, and the
                            // catch below then discards the whole net.
                            if (nodeName.Substring(0, 5) == "node_" && nX[0] == 12)
                                node.hasCoordinates = true;
                            node.nameInArray = nodeName;
                            // The number after the five-character prefix becomes the index, so
                            // "node_12" gives 12. If the suffix is not a number, the index is left
                            // at 0.
                            int.TryParse(node.nameInArray.Substring(5), out node.myIndex);
                            JSONNode nameField = ZMechDFN.ZRDnode(nX, "name");
                            if (nameField != null)
                                node.name = (string)nameField[0];
                            JSONNode auxNameField = ZMechDFN.ZRDnode(nX, "auxname");
                            if (auxNameField != null)
                                node.auxname = (string)auxNameField[0];
                            JSONNode arrangenodesField = ZMechDFN.ZRDnode(nX, "arrangenodes");
                            if (arrangenodesField != null)
                                node.arrangenodes = arrangenodesField[0];
                            n.nodes.AddLast(node);
                        }
                    }
                    // Compares every ordered pair of nodes, about n² times the index count. A
                    // Connection is added for each listed index that matches. If A lists B and B
                    // lists A, two Connections are stored, but each neighbor list holds the other
                    // node only once.
                    foreach (Node nodeA in n.nodes)
                        foreach (Node nodeB in n.nodes)
                        {
                            if (nodeA != nodeB)
                            {
                                foreach (int ind in nodeA.strangeIndex)
                                {
                                    if (nodeB.myIndex == ind)
                                    {
                                        Connection newCon = new Connection();
                                        newCon.a = nodeA;
                                        newCon.b = nodeB;
                                        if (newCon.a.neighbors.Contains(newCon.b) == false)
                                            newCon.a.neighbors.AddLast(newCon.b);
                                        if (newCon.b.neighbors.Contains(newCon.a) == false)
                                            newCon.b.neighbors.AddLast(newCon.a);
                                        n.connections.AddLast(newCon);
                                    }
                                }
                            }
                        }
                }
                return n;
            }
            catch
            {
                // Any exception while parsing drops the whole net; the caller gets null and
                // creates no instance for it.
                Debug.LogError("Error loading net data.");
                return null;
            }
        else
            return null;
    }

    public RawDataBlock[] _rawWorldReaderData;
    public RawDataBlock[] rawWorldReaderData
    {
        get
        {   
            // Loaded on first access from the world's reader.zbd and kept for the life of this
            // root.
            if (_rawWorldReaderData == null)
                _rawWorldReaderData = ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/reader.zbd", worldType);
            return _rawWorldReaderData;
        }
    }

    //Current World and Mission Reader
    public RawDataBlock[] _readerMissionFile;
    public RawDataBlock[] readerMissionFile
    {
        get
        {
            // A failed load is only logged and leaves the field null, so every later access tries
            // to load the file again.
            if (_readerMissionFile == null)
                try
                {
                    _readerMissionFile = ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/" + missionName + ".zbd", GameType.MW);
                }
                catch
                {
                    UnityEngine.Debug.Log("Specific mission reader not loaded. Could not exist at all, or it's a new-format multiplayer session or mission.");
                }

            return _readerMissionFile;
        }
        set
        {
            // Only null is stored, which clears the cache and forces a reload. A non-null value is
            // ignored.
            if (value == null)
                _readerMissionFile = value;
        }
    }
    Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> _rawWorldAnimStateMachineData;
    public Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> rawWorldAnimStateMachineData
    {
        get
        {
            // Only MW worlds load anim.zbd. For PM and RC the field stays null, so this switch
            // runs again on each access.
            if (_rawWorldAnimStateMachineData == null)
                switch (worldType)
                {
                    case GameType.MW:
                        _rawWorldAnimStateMachineData = AnimMw.ReadAsDict(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/anim.zbd");
                        break;
                    case GameType.PM:
                    case GameType.RC:
                        _rawWorldAnimStateMachineData = null;
                        break;
                }


            return _rawWorldAnimStateMachineData;
        }
    }

    //Cached Worlds
    static LinkedList<ZRoot> _cachedWorlds;

    public static LinkedList<ZRoot> cachedWorlds
    {
        get
        {
            if (_cachedWorlds == null)
                _cachedWorlds = new LinkedList<ZRoot>();
            return _cachedWorlds;
        }
    }
    public static ZRoot GetCachedOrNew(string worldName)
    {
        // A world is reused when its name matches, even if its worldType differs.
        foreach (ZRoot zr in cachedWorlds)
            if (zr.worldName == worldName)
                return zr;
        ZRoot newZRoot = new ZRoot();
        newZRoot.worldName = worldName;
        // The loaders are tried in the order MW, PM, RC, and a throw moves on to the next one. The
        // MW branch leaves worldType unchanged. If the RC loader also throws, the exception
        // propagates and nothing is cached.
        try
        {
            GameZDataMw gmz =Main.reader.LoadGamezMw(worldName);
            newZRoot.materialsDotNet = gmz.materials;
            newZRoot.meshesDotNet_mw = gmz.meshes;
            newZRoot.nodesDotNet_mw = gmz.nodes;

        }
        catch
        {
            try
            {
                GameZDataPm gmz = Main.reader.LoadGamezPm(worldName);
                newZRoot.materialsDotNet = gmz.materials;
                newZRoot.meshesDotNet_ng = gmz.meshes;
                newZRoot.nodesDotNet_pm = gmz.nodes;
                newZRoot.worldType = GameType.PM;
            }
            catch
            {
                GameZDataRc gmz = Main.reader.LoadGamezRc(worldName);
                newZRoot.materialsDotNet = gmz.materials;
                newZRoot.meshesDotNet_rc = gmz.meshes;
                newZRoot.nodesDotNet_rc = gmz.nodes;
                newZRoot.worldType = GameType.RC;
            }
            

        }
        cachedWorlds.AddLast(newZRoot);
        return newZRoot;
    }
    public enum WorldType
    {
        MW, PM, RC, CS
    }

    Dictionary<int, ZNode> _nodes;

    public Dictionary<int, ZNode> nodes
    {
        get
        {
            if (_nodes == null)
                _nodes = new Dictionary<int, ZNode>();
            return _nodes;
        }
        set { _nodes = value; }
    }

    public Dictionary<string, ZTexture> zTextures;
    public ZMaterial[] materials;
    public ZMesh[] meshes;
    public Dictionary<string, object> worldAnimation;
    /// <summary>
    /// A name can map to one AnimDef or to a list of them. A list gives its first entry, and an
    /// empty list or an unknown name gives null.
    /// </summary>
    public AnimDef WorldAnimation_FirstOf(string name)
    {
        object o;
        if(worldAnimation.TryGetValue(name, out o))
        {
            if (o is AnimDef)
                return (AnimDef)o;

            if(o is List<AnimDef>)
            {
                List<AnimDef> definitions = (List<AnimDef>)o;
                if (definitions.Count > 0)
                    return definitions.First();
            }
        }
        return null;
    }
    public void ClearNodeData()
    {
        // The nodes getter creates an empty dictionary when none exists, so this check always
        // passes. Destroy removes the GameObjects at the end of the frame, not right away.
        if (nodes != null)
        {
            foreach (ZNode n in nodes.Values)
                if (n.unityOb != null)
                    UnityEngine.Object.Destroy(n.unityOb);
            // Setting the field to null makes the next access to nodes return a new empty
            // dictionary.
            _nodes = null;
        }

        if (unknownPurposeNodes != null)
        {
            foreach (ZNode n in unknownPurposeNodes)
                if (n.unityOb != null)
                    UnityEngine.Object.Destroy(n.unityOb);
            unknownPurposeNodes = null;
        }
    }
    public Material[] sceneMaterials;

    public List<Mech3DotNet.Types.Nodes.Mw.NodeMw> nodesDotNet_mw;
    public List<Mech3DotNet.Types.Nodes.Rc.NodeRc> nodesDotNet_rc;
    public List<Mech3DotNet.Types.Nodes.Pm.NodePm> nodesDotNet_pm;
    public List<Mech3DotNet.Types.Gamez.Mesh.Mw.MeshMw> meshesDotNet_mw;
    public List<Mech3DotNet.Types.Gamez.Mesh.Ng.MeshNg> meshesDotNet_ng;
    public List<Mech3DotNet.Types.Gamez.Mesh.Rc.MeshRc> meshesDotNet_rc;
    public List<Mech3DotNet.Types.Gamez.Materials.Material> materialsDotNet;




    public string worldName;
    public string missionName;
    public string abbreviatedMissionName;

    //- Unknown Purpose Nodes -
    public ZNode[] unknownPurposeNodes;

    internal Dictionary<string, ZMaterial> cachedMaterials = new Dictionary<string, ZMaterial>();
    internal ZMaterial GetCachedMaterial(string name)
    {
        ZMaterial zm = null;
        // Misses are cached as well: a name with no matching texture is stored with null and is
        // not scanned for again.
        if (cachedMaterials.TryGetValue(name, out zm))
            return zm;
        else
        {
            // Takes the first material whose texture carries the requested name.
            foreach (ZMaterial matzbd in materials)
                if (matzbd.textured != null && matzbd.textured.zTex != null)
                    if (matzbd.textured.zTex.name == name)
                    {
                        zm = matzbd;
                        break;
                    }
            cachedMaterials.Add(name, zm);
        }
        return zm;
    }
    public void CleanupHierarchy()
    {
        List<ZNode> filterList = new List<ZNode>();
        // Parentless GameObjects of ChildrenNode nodes mark subtrees to be moved out, together
        // with everything beneath them.
        foreach (ZNode n in nodes.Values)

            if (n.abstractNodeType == ZNode.NodeType.ChildrenNode)
                if (n.unityOb.transform.parent == null)
                    Filter(n, filterList);

        List<ZNode> nodeList = new List<ZNode>();
        foreach (ZNode n in nodes.Values)
            nodeList.Add(n);
        foreach (ZNode n in filterList)
            nodeList.Remove(n);
        // Rebuilds the dictionary keyed by realIndex. Two remaining nodes with the same realIndex
        // make Add throw.
        _nodes = null;
        foreach (ZNode n in nodeList)
            nodes.Add(n.realIndex, n);
        unknownPurposeNodes = new ZNode[filterList.Count];
        filterList.CopyTo(unknownPurposeNodes);

    }
    /// <summary>
    /// Walks the Unity transform tree depth first. A child without a ZNodeInstance is skipped
    /// together with its whole subtree.
    /// </summary>
    void Filter(ZNode n, List<ZNode> filterList)
    {
        if (n.unityOb != null)
        {
            filterList.Add(n);
            foreach (Transform child in n.unityOb.transform)
            {
                ZNodeInstance zni = child.gameObject.GetComponent<ZNodeInstance>();
                if (zni != null)
                    Filter(zni.zNode, filterList);
            }
        }
    }
    public class CachedMechMesh
    {
        public Mech.Chassis chassis;
        public GameObject cachedWhole;
    }
}
