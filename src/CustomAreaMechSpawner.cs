/*
 * A serializable spawn entry for an AI mech, made of a chassis, a variant name, a position and a
 * team, kept in the wrapper's customAMekSpawn dictionary with its networked record in pdu. The
 * static TakeOverByID, which AreaAsset also uses, changes ownership with donate, claim or release
 * packets. ManageAvailableMechs claims unowned or orphaned spawners on this client's shard.
 * ReDeploy then binds an existing mech or spawns one.
 */
using System;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CustomAreaMechSpawner
{
    public Mech.Chassis chassis;
    public SerVector3 spawnLocation;
    public int iff;

    [NonSerialized]
    public NetBenchPersistentData pdu;

    public string variantName;

    public Vector3 spawnLocationUI
    {
        get
        {
            // Swaps y and z, so a stored (1, 2, 3) comes back as (1, 3, 2).
            var actualVec = (Vector3)spawnLocation;
            return new Vector3(actualVec.x, actualVec.z, actualVec.y);
        }
    }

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

    internal void TakeOverByID(int newOwnerID)
    {
        TakeOverByID(pdu, newOwnerID);
    }

    /// <summary>
    /// A newOwnerID of -1 means release, and a release packet is sent only if the record has an
    /// owner. Otherwise, when this client is the owner it donates the record directly to
    /// newOwnerID. If not, it sends a claim to -2, and newOwnerID only picks the branch and is not
    /// sent. Only the pdu id goes into the packet, and the local owner field is not changed here.
    /// </summary>
    internal static void TakeOverByID(NetBenchPersistentData pdu, int newOwnerID)
    {
        Main reader = Main.reader;
        if (newOwnerID != -1)
        {
            NetBenchPacket netPacket;
            if (pdu.owner == reader.network.myClientID)
            {
                // we're donating
                netPacket = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.DonatePDU,
                    data1 = reader.network.SerializeData(pdu.id).ToArray(),
                    from = reader.network.myClientID,
                    to = newOwnerID
                };
                reader.network.SendReliableFile(netPacket, 1);
            }
            else
            {
                // we're claiming
                netPacket = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.ClaimPDU,
                    data1 = reader.network.SerializeData(pdu.id).ToArray(),
                    from = reader.network.myClientID,
                    to = -2
                };
                reader.network.SendReliableFile(netPacket, 1);
            }
        }
        else
        {
            // We're ready to release
            if (pdu.owner != -1)
            {
                NetBenchPacket netPacket = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.ReleasePDU,
                    data1 = reader.network.SerializeData(pdu.id).ToArray(),
                    from = reader.network.myClientID,
                    to = -2
                };
                reader.network.SendReliableFile(netPacket, 1);
            }
        }
    }

    /// <summary>
    /// Does the same as AreaAsset.ManageAvailableAssets, but for mech spawners.
    /// </summary>
    internal static void ManageAvailableMechs()
    {
        Main reader = Main.reader;
        NetWrapper wrapper = reader.netBenchWrapper;
        NetBench network = reader.network;
        foreach (CustomAreaMechSpawner curAsset in wrapper.customAMekSpawn.Values)
        {
            if (curAsset.pdu.shardChannel == network.myShardChannel)
            {
                bool needsTakeover = false;
                if (curAsset.deployedBy == -1)
                {
                    needsTakeover = true;
                }
                else if (!network.clients.ContainsKey(curAsset.deployedBy))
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
    /// Matches NetAI mechs by the id of their localCamek record, not by object reference. With no
    /// match, a local AI mech is spawned only when this client owns the spawner, so remote mechs
    /// are never created here. With a match and a known owner, the sub ID is reset, the mech is
    /// pointed at this spawner, and its control mode follows the owner.
    /// </summary>
    internal void ReDeploy(bool whileLoading = false)
    {
        Main reader = Main.reader;

        NetBench network = reader.network;
        int correctShard = network.myShardChannel;

        if (whileLoading)
        {
            correctShard = Main.worldIDUnsafe;
        }

        Mech relevantMech = null;

        if (pdu.shardChannel == correctShard)
        {
            foreach (Mech curMech in reader.mechs)
            {
                switch (curMech.controlMode)
                {
                    case UnitEntity.ControlMode.NetAIRemote:
                    case UnitEntity.ControlMode.NetAILocal:
                        if ((pdu != null)&&(curMech.localCamek.pdu.id == pdu.id))
                        {
                            relevantMech = curMech;
                        }
                        break;
                    default:
                        break;
                }
            }
            if (relevantMech == null)
            {
                if (deployedBy == network.myClientID)
                {
                    // spawn the localAI mech
                    Mech.SpawnNetAILocal((VariantMini)MainUI.MechLab.allVariants[chassis][variantName], IFF.teams[iff],
                        (Vector3)spawnLocation, this);
                }
            }
            else
            {

                NetBenchClient deployingClient = null;
                if (network.clients.TryGetValue(deployedBy, out deployingClient))
                {
                    relevantMech.unit.ResetSubID(true);
                    relevantMech.localCamek = this;
                    if (deployedBy == network.myClientID)
                    {
                        // it's for us
                        relevantMech.controlMode = UnitEntity.ControlMode.NetAILocal;
                    }
                    else
                    {
                        // not for us
                        relevantMech.controlMode = UnitEntity.ControlMode.NetAIRemote;
                        // Only remote mechs get the owning client's data attached to their network
                        // controller.
                        relevantMech.myNetworkController.myClientData = deployingClient;
                    }
                }
            }
        }
    }
}
