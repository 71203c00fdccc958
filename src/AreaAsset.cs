/*
 * Keeps op point and objective assets in step across clients. Each asset's shared state lives in a
 * networked record (pdu), and the wrapper's customAreaAssets dictionary holds the assets under the
 * record id. New op points are only requested here through an allocation request, while existing
 * ones are pushed to others as a patch. ManageAvailableAssets claims any asset on this client's
 * shard that has no live owner, and ReDeploy then binds a matching OpPointNode or spawns one based
 * on the owner. Destroy removes both the scene nodes and the dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class NetworkedZNodeState
{
    /// <summary>
    /// Pairs a life value, a node name and a shard with a record that is left out of serialization.
    /// </summary>
    public float life;
    public string nodeName;
    public int shard;
    [NonSerialized]
    public NetBenchPersistentData pdu;
}

[System.Serializable]
public class AreaAsset
{
    public enum AssetType
    {
        OpPoint,
        Objective
    }

    public AssetType type;
    /// <summary>
    /// Only index 0 is read or written by spawnLocation, and the array is created with one element
    /// when it is null.
    /// </summary>
    public SerVector3[] positions;
    public float angle;
    public int iff;
    /// <summary>
    /// NetOpPointCreate sets both iff and iffOriginal to the chosen team.
    /// </summary>
    public int iffOriginal;
    
    public bool custom1; // contested 
    public bool custom2; // selectable
    
    public int customInt1; // objective name index

    public Vector3 spawnLocation
    {
        get
        {
            if (positions == null)
            {
                positions = new SerVector3[1];
            }
            // Returns a new vector built from positions[0], so the stored position only changes
            // when it is assigned through the setter.
            var actualVec = (Vector3)positions[0];
            return new Vector3(actualVec.x, actualVec.y, actualVec.z);
        }
        set
        {
            if (positions == null)
            {
                positions = new SerVector3[1];
            }
            positions[0] = value;
        }
    }


    /// <summary>
    /// Returns -1 when pdu is null, and ManageAvailableAssets treats -1 as unowned and claims the
    /// asset.
    /// </summary>
    public int deployedBy
    {
        get
        {
            if (pdu != null)
            {
                return pdu.owner;
            }
            else
            {
                return -1;
            }
        }
    }

    public bool contested
    {
        get
        {
            return custom1;
        }
        set
        {
            custom1 = value;
        }
    }

    public bool selectable
    {
        get
        {
            return custom2;
        }
        set
        {
            custom2 = value;
        }
    }

    public int nameIndex
    {
        get
        {
            return customInt1;
        }
        set
        {
            customInt1 = value;
        }
    }

    /// <summary>
    /// Not serialized, so it never travels inside data0; ForceNetUpdate and TakeOverByID read it
    /// without a null check, so it must be attached before they are called.
    /// </summary>
    [NonSerialized]
    public NetBenchPersistentData pdu;

    public float deployProgress = 1f;

    /// <summary>
    /// Hands this asset's record to the static CustomAreaMechSpawner.TakeOverByID, which donates,
    /// claims or releases it depending on the current owner and the given ID.
    /// </summary>
    internal void TakeOverByID(int myClientID)
    {
        CustomAreaMechSpawner.TakeOverByID(pdu, myClientID);
    }

    internal void ForceNetUpdate()
    {
        Main reader = Main.reader;
        // Refreshes the local record's data0 with the current state, then sends the same state as
        // a patch.
        pdu.data0 = reader.network.SerializeData(this).ToArray();

        List<byte[]> packagedPatch = new List<byte[]>();
        // The patch holds the pdu id bytes, then a four-byte zero int, then the serialized asset;
        // CustomAreaData.RepackageAndSend builds the same layout.
        byte[] nextEntryBytes = BitConverter.GetBytes(pdu.id);
        packagedPatch.Add(nextEntryBytes);
        nextEntryBytes = BitConverter.GetBytes((int)0);
        packagedPatch.Add(nextEntryBytes);
        packagedPatch.Add(reader.network.SerializeData(this).ToArray());
        byte[] finalPatchArray = MainUI.JoinArray(packagedPatch);

        NetBenchPacket msgPacket = new NetBenchPacket
        {
            msgType = NetBenchPacket.MessageType.PersistentDataPatch,
            data1 = finalPatchArray,
            from = reader.network.myClientID,
            to = -2
        };
        // Addressed to -2, like the claim and release packets in CustomAreaMechSpawner, rather
        // than to one client ID.
        reader.network.SendReliableFile(msgPacket, 1);
    }

    /// <summary>
    /// Only assets on this client's shard channel are checked. Each one with no owner, or with an
    /// owner missing from network.clients, is claimed for this client. For example, an asset owned
    /// by client 5 gets a claim request once 5 is no longer in clients.
    /// </summary>
    internal static void ManageAvailableAssets()
    {
        Main reader = Main.reader;
        NetWrapper wrapper = reader.netBenchWrapper;
        NetBench network = reader.network;
        foreach(AreaAsset curAsset in wrapper.customAreaAssets.Values)
        {
            if (curAsset.pdu.shardChannel == network.myShardChannel)
            {
                bool needsTakeover = false;
                if (curAsset.deployedBy == -1)
                {
                    needsTakeover = true;
                } else if (!network.clients.ContainsKey(curAsset.deployedBy))
                {
                    needsTakeover = true;
                }
                if (needsTakeover)
                {
                    curAsset.TakeOverByID(network.myClientID);
                }
            }
        }
    }

    /// <summary>
    /// Only OpPoint assets on the right shard are handled. The method looks for a NetAI node that
    /// holds this same record. If there is none and an owner exists, it spawns a local node when
    /// this client is the owner, or a remote node otherwise. If there is one, it points that node
    /// at this asset and sets its control mode from the owner.
    /// </summary>
    internal void ReDeploy(bool whileLoading = false)
    {
        Main reader = Main.reader;
        NetBench network = reader.network;
        NetBenchClient deployingClient = null;
        OpPointNode relevantOpPoint = null;
        int correctShard = network.myShardChannel;

        // While loading, the shard is compared with Main.worldIDUnsafe instead of the current
        // shard channel.
        if (whileLoading)
        {
            correctShard = Main.worldIDUnsafe;
        }

        if (pdu.shardChannel == correctShard)
        {
            if (type == AssetType.OpPoint)
            {
                foreach (OpPointNode curOpPoint in reader.opPointNodes)
                {
                    switch (curOpPoint.controlMode)
                    {
                        case UnitEntity.ControlMode.NetAIRemote:
                        case UnitEntity.ControlMode.NetAILocal:
                            // Matches the record object by reference; if several nodes match, the
                            // last one in the list is used.
                            if ((pdu != null)&&(curOpPoint.localAsset.pdu == pdu))
                            {
                                relevantOpPoint = curOpPoint;
                            }
                            break;
                        default:
                            break;
                    }
                }
                if (relevantOpPoint == null)
                {
                    if (deployedBy != -1)
                    {
                        if (deployedBy == network.myClientID)
                        {
                            // spawn the localAI mech
                            OpPointNode.SpawnNetAILocal(spawnLocation, this);
                        }
                        else
                        {
                            // spawn the remoteAI mech
                            OpPointNode.SpawnNetAIRemote(spawnLocation, this);
                        }
                    }
                }
                else
                {
                    // An existing node is left as it is when deployedBy is not a key in
                    // network.clients.
                    if (network.clients.TryGetValue(deployedBy, out deployingClient))
                    {
                        relevantOpPoint.localAsset = this;
                        if (deployedBy == network.myClientID)
                        {
                            // it's for us
                            relevantOpPoint.controlMode = UnitEntity.ControlMode.NetAILocal;
                        }
                        else
                        {
                            // not for us
                            relevantOpPoint.controlMode = UnitEntity.ControlMode.NetAIRemote;
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Nothing is added locally. The serialized asset is wrapped in a record owned by this client
    /// and sent as an allocation request. A shard of -1 means this client's current shard channel.
    /// </summary>
    internal static void NetOpPointCreate(Vector3 position, float angle, int chosenTeam, bool contested, bool selectable, int shard = -1)
    {
        AreaAsset newAsset = new AreaAsset();
        if (shard == -1)
        {
            shard = Main.reader.network.myShardChannel;
        }
        newAsset.iff = chosenTeam;
        newAsset.iffOriginal = chosenTeam;
        newAsset.spawnLocation = position;
        newAsset.angle = angle;
        newAsset.type = AssetType.OpPoint;
        newAsset.contested = contested;
        newAsset.selectable = selectable;
        
        //count up previous assets for naming purposes
        int assetCount = 0;
        // nameIndex becomes the number of op points already on the target shard, so with two there
        // the new one gets 2; objectives and other shards are not counted.
        foreach(AreaAsset curAsset in Main.reader.netBenchWrapper.customAreaAssets.Values)
        {
            if ((curAsset.pdu.shardChannel == shard)&&(curAsset.type == AssetType.OpPoint))
            {
                assetCount += 1;
            }
        }
        newAsset.nameIndex = assetCount;

        NetBenchPersistentData netData = new NetBenchPersistentData();
        netData.shardChannel = shard;
        netData.data0 = Main.reader.network.SerializeData(newAsset).ToArray();
        netData.owner = Main.reader.network.myClientID;

        NetBenchPacket netPacket = new NetBenchPacket();
        netPacket.msgType = NetBenchPacket.MessageType.AllocationRequest;
        netPacket.data1 = Main.reader.network.SerializeData(netData).ToArray();
        netPacket.from = Main.reader.network.myClientID;
        Main.reader.netBenchWrapper.netBench.SendReliableFile(netPacket, 1);
    }

    internal void Destroy()
    {
        // Iterates over a copy because matching nodes are removed from opPointNodes inside the
        // loop.
        OpPointNode[] myArray = new OpPointNode[Main.reader.opPointNodes.Count];
        Main.reader.opPointNodes.CopyTo(myArray, 0);
        foreach(OpPointNode curOpPoint in myArray)
        {
            if (curOpPoint.localAsset == this)
            {
                UnityEngine.Object.Destroy(curOpPoint.gameObject);
                Main.reader.opPointNodes.Remove(curOpPoint);
                curOpPoint.localAsset = null;
            }
        }

        // The dictionary entry is removed only when pdu and the wrapper are both set; a missing
        // entry is logged as an error instead of throwing.
        if (pdu != null)
        {
            if (Main.reader.netBenchWrapper != null)
            {
                if (Main.reader.netBenchWrapper.customAreaAssets.ContainsKey(pdu.id))
                {
                    Main.reader.netBenchWrapper.customAreaAssets.Remove(pdu.id);
                }
                else
                {
                    Debug.LogError("No entry found for OpPoint index: " + pdu.id);
                }
            }
        }
    }
}
