/*
 * Keeps a client's view of a NetBench server and the link to it. QuickJoin makes a Connection
 * whose receive thread connects, starts a send thread and pushes each incoming packet into a
 * concurrent queue. Update drains that queue on the main thread through Apply, which folds each
 * packet into clients, persistentData, serverFlags, serverInts or cachedData and decides whether
 * the game also sees it in dataPackets. Outgoing packets pass through Connection.Send into a
 * locked queue that the send thread writes in batches. ShutDown closes the link and resets every
 * collection except cachedData, so the file cache outlives reconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game's networking layer: a client of a NetBench server over TCP (wire format in NetBenchPacket). A
/// background thread receives packets; Update applies what each one says to the shared state (clients,
/// persistent data, server flags and ints, the file cache) on the main thread and then queues it in
/// dataPackets for the game to read.
/// </summary>
public class NetBench : MonoBehaviour
{
    public enum Mode
    {
        None,
        Client
    }

    public Mode mode;
    /// <summary>
    /// Stays -1 until an IDget packet arrives, so packets built before then carry from = -1.
    /// </summary>
    public int myClientID = -1;
    public int myShardChannel;
    public bool fullAuthLocal;

    public Dictionary<int, NetBenchClient> clients = new Dictionary<int, NetBenchClient>();
    public List<NetBenchPacket> dataPackets = new List<NetBenchPacket>();
    public Dictionary<int, NetBenchPersistentData> persistentData = new Dictionary<int, NetBenchPersistentData>();
    /// <summary>
    /// Keyed by file name; ReceiveCacheChunk fills it, and ShutDown does not clear it.
    /// </summary>
    public Dictionary<string, NetBenchPersistentData> cachedData = new Dictionary<string, NetBenchPersistentData>();
    /// <summary>
    /// Files offered to the server, keyed by name; UploadCache removes an entry when the server
    /// answers, whether or not it accepted.
    /// </summary>
    public Dictionary<string, NetBenchPersistentData> pendingCachedDataUpload =
        new Dictionary<string, NetBenchPersistentData>();
    public Dictionary<string, bool> serverFlags = new Dictionary<string, bool>();
    public Dictionary<string, int> serverInts = new Dictionary<string, int>();

    /// <summary>
    /// Upload chunk size in bytes: a 40000-byte file goes out as chunks of 16384, 16384 and 7232
    /// bytes at offsets 0, 16384 and 32768.
    /// </summary>
    const int cacheChunkSize = 16384;

    private Connection connection;

    /// <summary>
    /// Starts connecting to the server; a failure arrives later as a ConnTerminated packet.
    /// </summary>
    public void QuickJoin(string ip, int port)
    {
        // Closes any earlier link and clears its state first, so packets from an old connection
        // never mix with the new one.
        ShutDown();
        mode = Mode.Client;
        // Returns at once; connecting happens on the Connection's own thread, and packets sent
        // before it connects wait in its queue.
        connection = new Connection(ip, port);
    }

    /// <summary>
    /// Queues a packet; TCP delivers every packet in order, so the channel makes no difference.
    /// </summary>
    public NetworkError SendReliableFile(NetBenchPacket packet, int channel = 0)
    {
        if (connection == null)
            return NetworkError.WrongConnection;
        // Our own record is updated as the packet is queued, not when the server echoes it, and
        // only if a record for myClientID already exists.
        OwnClientState(packet);
        connection.Send(packet, false);
        return NetworkError.Ok;
    }

    /// <summary>
    /// Queues a packet that replaces any such packet not yet sent.
    /// </summary>
    public NetworkError SendUnreliableOnlyLast(NetBenchPacket packet)
    {
        // Unlike SendReliableFile, this does not update our own client record.
        if (connection == null)
            return NetworkError.WrongConnection;
        connection.Send(packet, true);
        return NetworkError.Ok;
    }

    public MemoryStream SerializeData(object o)
    {
        MemoryStream m = new MemoryStream();
        // leaveOpen is true so the MemoryStream stays usable after the writer is disposed; the
        // caller gets the stream, not a byte array.
        using (BinaryWriter writer = new BinaryWriter(m, Encoding.UTF8, true))
            NetBenchPacket.WriteObject(writer, o);
        return m;
    }

    public object DeserializeData(byte[] data)
    {
        return NetBenchPacket.Deserialize(data);
    }

    /// <summary>
    /// Asks the server whether its copy of a cached file matches; it answers CacheCRCCorrect or CacheCRCWrong.
    /// </summary>
    public void CheckCRC(string filename, byte[] data)
    {
        // Payload is [string filename][uint CRC-32 of data], addressed to the server as client 0.
        MemoryStream m = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(m))
        {
            writer.Write(filename);
            writer.Write(NetBenchPacket.Crc32(data));
        }
        SendReliableFile(new NetBenchPacket()
        {
            msgType = NetBenchPacket.MessageType.CacheFetch,
            data1 = m.ToArray(),
            from = myClientID,
            to = 0
        });
    }

    /// <summary>
    /// Safe to call with no connection; it is also how QuickJoin and OnDestroy reset everything.
    /// </summary>
    public void ShutDown()
    {
        // Closing the Connection ends both of its threads; packets still in its queue are dropped
        // with it.
        if (connection != null)
            connection.Close();
        connection = null;
        mode = Mode.None;
        myClientID = -1;
        myShardChannel = 0;
        fullAuthLocal = false;
        clients.Clear();
        dataPackets.Clear();
        persistentData.Clear();
        pendingCachedDataUpload.Clear();
        serverFlags.Clear();
        serverInts.Clear();
    }

    void Update()
    {
        NetBenchPacket p;
        // Drains every packet received since the last frame, so state changes apply in arrival
        // order on the main thread.
        while (connection != null && connection.received.TryDequeue(out p))
            if (Apply(p))
                dataPackets.Add(p);

        // Counts each positive life down by frame time and stops at 0; records with life already 0
        // or below are left alone.
        foreach (NetBenchPersistentData pdu in persistentData.Values)
            if (pdu.life > 0)
                pdu.life = Mathf.Max(0, pdu.life - Time.deltaTime);
    }

    void OnDestroy()
    {
        ShutDown();
    }

    /// <summary>
    /// Applies a received packet to the shared state; false for packets only this layer reads.
    /// </summary>
    private bool Apply(NetBenchPacket p)
    {
        NetBenchPersistentData pdu;
        switch (p.msgType)
        {
            case NetBenchPacket.MessageType.IDget:
                // The server tells us our id in the packet's to field.
                myClientID = p.to;
                break;
            case NetBenchPacket.MessageType.FullAuth:
                fullAuthLocal = true;
                break;
            case NetBenchPacket.MessageType.NewClient:
                // Creates the record if it does not exist; a second NewClient for the same id
                // keeps the existing record.
                ClientRecord(p.from);
                break;
            case NetBenchPacket.MessageType.ClientQuit:
                clients.Remove(p.from);
                break;
            case NetBenchPacket.MessageType.SetClientName:
            case NetBenchPacket.MessageType.SetShard:
            case NetBenchPacket.MessageType.SetShardUnidirectional:
            case NetBenchPacket.MessageType.Client_SetCustomInt1:
            case NetBenchPacket.MessageType.Client_SetCustomInt2:
            case NetBenchPacket.MessageType.Client_SetCustomInt3:
            case NetBenchPacket.MessageType.Client_SetCustomInt4:
            case NetBenchPacket.MessageType.Client_SetCustomInt5:
            case NetBenchPacket.MessageType.Client_SetCustomInt6:
            case NetBenchPacket.MessageType.Client_SetCustomInt7:
            case NetBenchPacket.MessageType.Client_SetCustomInt8:
            case NetBenchPacket.MessageType.Client_SetCustomFloat1:
            case NetBenchPacket.MessageType.Client_SetCustomFloat2:
            case NetBenchPacket.MessageType.Client_SetCustomFloat3:
                // Updates from a client never announced by NewClient still get a record, through
                // ClientRecord.
                SetClientState(ClientRecord(p.from), p);
                // the game reads only these of them
                return p.msgType == NetBenchPacket.MessageType.SetShard
                    || p.msgType == NetBenchPacket.MessageType.SetShardUnidirectional
                    || (p.msgType >= NetBenchPacket.MessageType.Client_SetCustomInt1
                        && p.msgType <= NetBenchPacket.MessageType.Client_SetCustomInt6);
            // The payload is a serialized NetBenchPersistentData; its id picks the record to
            // update.
            case NetBenchPacket.MessageType.AllocationConfirm:
            case NetBenchPacket.MessageType.CompletePersistentData:
                NetBenchPersistentData income = (NetBenchPersistentData)DeserializeData(p.data1);
                // An existing record is updated in place, so any reference the game already holds
                // sees the new owner, shard channel, data0, life and localToShard; no other field
                // is copied.
                if (persistentData.TryGetValue(income.id, out pdu))
                {
                    pdu.owner = income.owner;
                    pdu.shardChannel = income.shardChannel;
                    pdu.data0 = income.data0;
                    pdu.life = income.life;
                    pdu.localToShard = income.localToShard;
                }
                else
                    persistentData.Add(income.id, income);
                break;
            case NetBenchPacket.MessageType.PersistentDataPatch:
                // [int id][int field][value]; field 0 is data0
                if (persistentData.TryGetValue(BitConverter.ToInt32(p.data1, 0), out pdu)
                    && BitConverter.ToInt32(p.data1, 4) == 0)
                {
                    // data0 is replaced by a new array of whatever follows the 8-byte header: a
                    // 20-byte payload gives a 12-byte data0; ids not in persistentData and field
                    // numbers other than 0 change nothing.
                    pdu.data0 = new byte[p.data1.Length - 8];
                    Array.Copy(p.data1, 8, pdu.data0, 0, pdu.data0.Length);
                }
                break;
            case NetBenchPacket.MessageType.PersistentDataRemove:
                // The payload is a run of int32 ids; a 10-byte payload removes the ids at bytes 0
                // and 4 and ignores the last 2 bytes, and unknown ids are skipped.
                for (int i = 0; i + 4 <= p.data1.Length; i += 4)
                    persistentData.Remove(BitConverter.ToInt32(p.data1, i));
                break;
            case NetBenchPacket.MessageType.PersistentDataNuke:
                persistentData.Clear();
                break;
            case NetBenchPacket.MessageType.ClaimPDU:
            case NetBenchPacket.MessageType.ReleasePDU:
            case NetBenchPacket.MessageType.FreePDU:
            case NetBenchPacket.MessageType.DonatePDU:
                // The payload is a serialized int id; the cast throws if it holds any other type,
                // and an unknown id changes nothing.
                if (persistentData.TryGetValue((int)DeserializeData(p.data1), out pdu))
                {
                    // Claim gives the record to the sender, Donate to the addressee, and Release
                    // or Free leave it with no owner (-1).
                    if (p.msgType == NetBenchPacket.MessageType.ClaimPDU)
                        pdu.owner = p.from;
                    else if (p.msgType == NetBenchPacket.MessageType.DonatePDU)
                        pdu.owner = p.to;
                    else
                        pdu.owner = -1;
                }
                break;
            case NetBenchPacket.MessageType.FlagSet:
            case NetBenchPacket.MessageType.FlagUnSet:
                // FlagUnSet keeps the name with the value false, while FlagRemove below drops the
                // name entirely.
                serverFlags[Encoding.ASCII.GetString(p.data1)] = p.msgType == NetBenchPacket.MessageType.FlagSet;
                break;
            case NetBenchPacket.MessageType.FlagRemove:
                serverFlags.Remove(Encoding.ASCII.GetString(p.data1));
                break;
            case NetBenchPacket.MessageType.IntSet:
                // Payload is [string name][int32 value]; a repeated name overwrites the old value.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
                    serverInts[reader.ReadString()] = reader.ReadInt32();
                break;
            case NetBenchPacket.MessageType.CacheStoreRequest:
                // This is the server's answer to our upload offer, so the game does not see it.
                UploadCache(p);
                return false;
            case NetBenchPacket.MessageType.CacheStoreChunk:
                // The game sees a chunk packet only when it completes a file.
                return ReceiveCacheChunk(p);
        }
        return true;
    }

    /// <summary>
    /// Returns the existing record for an id or adds a new one with only id set.
    /// </summary>
    private NetBenchClient ClientRecord(int id)
    {
        NetBenchClient c;
        if (!clients.TryGetValue(id, out c))
        {
            c = new NetBenchClient();
            c.id = id;
            clients.Add(id, c);
        }
        return c;
    }

    /// <summary>
    /// Our own name, shard and custom values go into our own record as they are sent.
    /// </summary>
    private void OwnClientState(NetBenchPacket p)
    {
        NetBenchClient me;
        // Only SetClientName through Client_SetCustomFloat3 qualify, and only when we are the
        // sender.
        if (NetBenchPacket.IsClientState(p.msgType) && p.from == myClientID && clients.TryGetValue(myClientID, out me))
            SetClientState(me, p);
    }

    private void SetClientState(NetBenchClient c, NetBenchPacket p)
    {
        if (p.msgType == NetBenchPacket.MessageType.SetClientName)
        {
            // The name travels as raw ASCII bytes, not as a serialized value, so it is read before
            // DeserializeData is tried.
            c.clientName = Encoding.ASCII.GetString(p.data1);
            return;
        }
        // Unboxing below needs the exact boxed type: an Int32 for shard and int fields and a
        // Single for float fields, or it throws InvalidCastException.
        object value = DeserializeData(p.data1);
        switch (p.msgType)
        {
            case NetBenchPacket.MessageType.SetShard:
            case NetBenchPacket.MessageType.SetShardUnidirectional:
                c.shardChannel = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt1:
                c.customInt1 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt2:
                c.customInt2 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt3:
                c.customInt3 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt4:
                c.customInt4 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt5:
                c.customInt5 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt6:
                c.customInt6 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt7:
                c.customInt7 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomInt8:
                c.customInt8 = (int)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomFloat1:
                c.customFloat1 = (float)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomFloat2:
                c.customFloat2 = (float)value;
                break;
            case NetBenchPacket.MessageType.Client_SetCustomFloat3:
                c.customFloat3 = (float)value;
                break;
        }
    }

    /// <summary>
    /// The server's answer to CacheStoreRequest ([string name][bool accepted]): on yes, sends the file in chunks.
    /// </summary>
    private void UploadCache(NetBenchPacket p)
    {
        string name;
        bool accepted;
        using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
        {
            // Answers for names we never offered are ignored.
            name = reader.ReadString();
            accepted = reader.ReadBoolean();
        }
        NetBenchPersistentData upload;
        if (!pendingCachedDataUpload.TryGetValue(name, out upload))
            return;
        pendingCachedDataUpload.Remove(name);
        if (!accepted)
            return;
        int offset = 0;
        // A do-while sends at least one chunk, so an empty file still goes out as a single empty
        // chunk with total 0.
        do
        {
            // The last chunk takes whatever is left, so chunk lengths always add up to
            // data0.Length.
            int length = Math.Min(cacheChunkSize, upload.data0.Length - offset);
            SendReliableFile(new NetBenchPacket()
            {
                msgType = NetBenchPacket.MessageType.CacheStoreChunk,
                data1 = NetBenchPacket.CacheChunk(name, upload.data0, offset, length),
                from = myClientID,
                to = 0
            });
            offset += length;
        } while (offset < upload.data0.Length);
    }

    /// <summary>
    /// Assembles a file sent by the server into cachedData; true once it is complete.
    /// </summary>
    private bool ReceiveCacheChunk(NetBenchPacket p)
    {
        using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
        {
            string name = reader.ReadString();
            // Total length and offset are sent as uint and read back as int.
            int total = (int)reader.ReadUInt32();
            int offset = (int)reader.ReadUInt32();
            byte[] chunk = reader.ReadBytes(p.data1.Length - (int)reader.BaseStream.Position);
            NetBenchPersistentData file;
            // A chunk at offset 0, a name not yet cached, or a total that differs from the stored
            // buffer starts a fresh buffer, replacing any earlier copy of the file.
            if (offset == 0 || !cachedData.TryGetValue(name, out file) || file.data0.Length != total)
            {
                file = new NetBenchPersistentData();
                file.beingBuilt = true;
                file.data0 = new byte[total];
                cachedData[name] = file;
            }
            Array.Copy(chunk, 0, file.data0, offset, Math.Min(chunk.Length, total - offset));
            // Completion is judged by the chunk reaching the end, which holds only because TCP
            // delivers chunks in order: for a 40000-byte file the chunk at 32768 with 7232 bytes
            // reaches 40000 and finishes it.
            file.beingBuilt = offset + chunk.Length < total;
            return !file.beingBuilt;
        }
    }

    /// <summary>
    /// One TCP connection with its receiving and sending threads.
    /// </summary>
    private class Connection
    {
        /// <summary>
        /// Filled by the receive thread and drained by Update on the main thread, so it must be a
        /// concurrent queue.
        /// </summary>
        internal readonly ConcurrentQueue<NetBenchPacket> received = new ConcurrentQueue<NetBenchPacket>();
        /// <summary>
        /// Reliable packets, guarded by locking the queue itself; the same lock also guards
        /// outgoingLast and is the monitor SendLoop waits on.
        /// </summary>
        private readonly Queue<NetBenchPacket> outgoing = new Queue<NetBenchPacket>();
        /// <summary>
        /// A single slot: each unreliable send overwrites what is there, so only the newest one is
        /// written.
        /// </summary>
        private NetBenchPacket outgoingLast;
        private TcpClient tcp = new TcpClient();
        /// <summary>
        /// Volatile so both threads see a Close made from another thread.
        /// </summary>
        private volatile bool closed;

        internal Connection(string ip, int port)
        {
            Thread t = new Thread(() => Receive(ip, port));
            // Background threads do not keep the process alive if the connection is never closed.
            t.IsBackground = true;
            t.Name = "NetBench receive";
            t.Start();
        }

        internal void Send(NetBenchPacket p, bool onlyLast)
        {
            lock (outgoing)
            {
                if (onlyLast)
                    outgoingLast = p;
                else
                    outgoing.Enqueue(p);
                // Wakes SendLoop if it is waiting for work.
                Monitor.Pulse(outgoing);
            }
        }

        internal void Close()
        {
            closed = true;
            // Closing the socket makes a blocked read in Receive throw, which ends that thread.
            tcp.Close();
            // The pulse lets a waiting SendLoop see closed and leave its loop.
            lock (outgoing)
                Monitor.Pulse(outgoing);
        }

        private void Receive(string ip, int port)
        {
            try
            {
                // Connecting gives up after ten seconds; the timeout goes to the catch like any
                // other failure.
                if (!tcp.ConnectAsync(ip, port).Wait(10000))
                    throw new TimeoutException();
                tcp.NoDelay = true;
                // The send thread starts only once connected, so anything queued earlier is
                // written in one first batch.
                Thread t = new Thread(SendLoop);
                t.IsBackground = true;
                t.Name = "NetBench send";
                t.Start();
                BinaryReader reader = new BinaryReader(tcp.GetStream());
                // Each loop blocks until a whole packet has been read; stream end or bad data
                // throws and leaves the loop.
                while (!closed)
                    received.Enqueue(NetBenchPacket.Read(reader));
            }
            catch (Exception)
            {
            }
            // A link closed by our own Close produces no ConnTerminated; any other end, including
            // a failed connect, does, with from 0 and to -1.
            if (!closed)
            {
                received.Enqueue(new NetBenchPacket()
                {
                    msgType = NetBenchPacket.MessageType.ConnTerminated,
                    from = 0,
                    to = -1
                });
            }
            Close();
        }

        private void SendLoop()
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(tcp.GetStream());
                List<NetBenchPacket> batch = new List<NetBenchPacket>();
                while (!closed)
                {
                    lock (outgoing)
                    {
                        while (!closed && outgoing.Count == 0 && outgoingLast == null)
                            Monitor.Wait(outgoing);
                        // Taking the whole queue into batch keeps the lock short, so Send callers
                        // never wait on network writes.
                        batch.AddRange(outgoing);
                        outgoing.Clear();
                        if (outgoingLast != null)
                            batch.Add(outgoingLast);
                        outgoingLast = null;
                    }
                    foreach (NetBenchPacket p in batch)
                        p.Write(writer);
                    // One flush per batch rather than per packet.
                    writer.Flush();
                    batch.Clear();
                }
            }
            catch (Exception)
            {
                // Closing the socket on a write failure makes Receive fail too, so the game learns
                // of it through ConnTerminated.
                tcp.Close();
            }
        }
    }
}
