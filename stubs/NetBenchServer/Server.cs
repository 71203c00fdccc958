// Stand-in for the game's NetBench server: the authoritative end of the game's networking layer. It listens on
// 127.0.0.1 only, gives each connection a client id (IDget), answers the game version with FullAuth, announces
// NewClient/ClientQuit, relays game packets by `to` (-2 every other client, a client id, 0 the server itself),
// keeps each client's name, custom values and shard for later arrivals, and holds the session's persistent data
// (allocation, patch, removal, ownership, expiry), server flags and ints, a file cache and the admin login.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MT = NetBenchPacket.MessageType;

namespace NetBenchServer
{
    public class Server
    {
        class Peer
        {
            public int id;
            public TcpClient tcp;
            public bool authed;
            public bool admin;
            public readonly BlockingCollection<NetBenchPacket> outbox = new BlockingCollection<NetBenchPacket>();
            /// <summary>The last name, shard and custom values the client shared, by message type.</summary>
            public readonly Dictionary<MT, byte[]> state = new Dictionary<MT, byte[]>();
        }

        class Upload
        {
            public int peer;
            public byte[] data;
        }

        readonly TcpListener listener;
        readonly string adminPassword;
        readonly object sync = new object();
        readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
        readonly SortedDictionary<int, NetBenchPersistentData> pdus = new SortedDictionary<int, NetBenchPersistentData>();
        readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        int nextClientId = 1;
        int nextPduId = 1;
        volatile bool stopped;

        public Server(int port, string adminPassword)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.adminPassword = adminPassword;
        }

        /// <summary>The port listened on (useful when started on port 0).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            Background(AcceptLoop);
            Background(LifeLoop);
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
            lock (sync)
                foreach (Peer peer in peers.Values.ToList())
                    Drop(peer);
        }

        static void Background(ThreadStart work)
        {
            Thread t = new Thread(work);
            t.IsBackground = true;
            t.Start();
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                tcp.NoDelay = true;
                Peer peer = new Peer() { tcp = tcp };
                lock (sync)
                {
                    peer.id = nextClientId++;
                    peers.Add(peer.id, peer);
                    Send(peer, new NetBenchPacket() { msgType = MT.IDget, from = 0, to = peer.id });
                }
                Console.WriteLine("Client " + peer.id + " connected");
                Background(() => WriteLoop(peer));
                Background(() => ReadLoop(peer));
            }
        }

        void ReadLoop(Peer peer)
        {
            try
            {
                BinaryReader reader = new BinaryReader(peer.tcp.GetStream());
                while (true)
                {
                    NetBenchPacket p = NetBenchPacket.Read(reader);
                    lock (sync)
                    {
                        if (!peers.ContainsKey(peer.id))
                            return;
                        Handle(peer, p);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is EndOfStreamException || e is ObjectDisposedException))
                    Console.WriteLine("Client " + peer.id + ": " + e.Message);
            }
            lock (sync)
                Drop(peer);
        }

        void WriteLoop(Peer peer)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(peer.tcp.GetStream());
                foreach (NetBenchPacket p in peer.outbox.GetConsumingEnumerable())
                {
                    p.Write(writer);
                    if (peer.outbox.Count == 0)
                        writer.Flush();
                }
            }
            catch (Exception)
            {
                peer.tcp.Close();
            }
        }

        /// <summary>Counts down the life of expiring records and removes those that run out.</summary>
        void LifeLoop()
        {
            DateTime last = DateTime.UtcNow;
            while (!stopped)
            {
                Thread.Sleep(250);
                DateTime now = DateTime.UtcNow;
                float dt = (float)(now - last).TotalSeconds;
                last = now;
                lock (sync)
                {
                    List<int> expired = new List<int>();
                    foreach (NetBenchPersistentData pdu in pdus.Values)
                        if (pdu.life > 0 && (pdu.life -= dt) <= 0)
                            expired.Add(pdu.id);
                    RemovePdus(expired);
                }
            }
        }

        void Drop(Peer peer)
        {
            if (!peers.Remove(peer.id))
                return;
            peer.outbox.CompleteAdding();
            peer.tcp.Close();
            Console.WriteLine("Client " + peer.id + " left");
            if (!peer.authed)
                return;
            Broadcast(new NetBenchPacket() { msgType = MT.ClientQuit, from = peer.id, to = -2 }, null);
            foreach (NetBenchPersistentData pdu in pdus.Values)
                if (pdu.owner == peer.id)
                {
                    pdu.owner = -1;
                    Broadcast(new NetBenchPacket() { msgType = MT.FreePDU, data1 = NetBenchPacket.Serialize(pdu.id), from = 0, to = -2 }, null);
                }
        }

        static void Send(Peer peer, NetBenchPacket p)
        {
            if (!peer.outbox.IsAddingCompleted)
                peer.outbox.Add(p);
        }

        /// <summary>Sends to every authorized client except `except`.</summary>
        void Broadcast(NetBenchPacket p, Peer except)
        {
            foreach (Peer peer in peers.Values)
                if (peer.authed && peer != except)
                    Send(peer, p);
        }

        void Relay(Peer sender, NetBenchPacket p)
        {
            Peer target;
            if (p.to == -2)
                Broadcast(p, sender);
            else if (p.to > 0 && peers.TryGetValue(p.to, out target) && target.authed)
                Send(target, p);
        }

        void Handle(Peer peer, NetBenchPacket p)
        {
            p.from = peer.id;
            if (!peer.authed && p.msgType != MT.GiveGameVersion)
                return;
            switch (p.msgType)
            {
                case MT.GiveGameVersion:
                    if (peer.authed)
                        return;
                    peer.authed = true;
                    Console.WriteLine("Client " + peer.id + " runs version " + Encoding.ASCII.GetString(p.data1 ?? new byte[0]));
                    Send(peer, new NetBenchPacket() { msgType = MT.FullAuth, from = 0, to = peer.id });
                    foreach (Peer other in peers.Values)
                        if (other.authed && other != peer)
                            foreach (KeyValuePair<MT, byte[]> kvp in other.state)
                                Send(peer, new NetBenchPacket() { msgType = kvp.Key == MT.SetShard ? MT.SetShardUnidirectional : kvp.Key, data1 = kvp.Value, from = other.id, to = peer.id });
                    foreach (NetBenchPersistentData pdu in pdus.Values)
                        Send(peer, Record(MT.CompletePersistentData, pdu));
                    foreach (KeyValuePair<string, bool> flag in flags)
                        Send(peer, new NetBenchPacket() { msgType = flag.Value ? MT.FlagSet : MT.FlagUnSet, data1 = Encoding.ASCII.GetBytes(flag.Key), from = 0, to = peer.id });
                    foreach (KeyValuePair<string, int> value in ints)
                        Send(peer, new NetBenchPacket() { msgType = MT.IntSet, data1 = IntRecord(value.Key, value.Value), from = 0, to = peer.id });
                    Broadcast(new NetBenchPacket() { msgType = MT.NewClient, from = peer.id, to = -2 }, peer);
                    break;
                case MT.AllocationRequest:
                    {
                        NetBenchPersistentData pdu = (NetBenchPersistentData)NetBenchPacket.Deserialize(p.data1);
                        pdu.id = nextPduId++;
                        pdus.Add(pdu.id, pdu);
                        Broadcast(Record(MT.AllocationConfirm, pdu), null);
                    }
                    break;
                case MT.PersistentDataPatch:
                    {
                        // [int id][int field][value]; field 0 is data0
                        NetBenchPersistentData pdu;
                        if (p.data1.Length >= 8 && pdus.TryGetValue(BitConverter.ToInt32(p.data1, 0), out pdu) && BitConverter.ToInt32(p.data1, 4) == 0)
                        {
                            pdu.data0 = p.data1.Skip(8).ToArray();
                            Broadcast(p, peer);
                        }
                    }
                    break;
                case MT.PersistentDataRemove:
                    {
                        List<int> ids = new List<int>();
                        for (int i = 0; i + 4 <= p.data1.Length; i += 4)
                            ids.Add(BitConverter.ToInt32(p.data1, i));
                        RemovePdus(ids);
                    }
                    break;
                case MT.AllPDUs:
                    foreach (Peer other in peers.Values)
                        if (other.authed)
                            foreach (NetBenchPersistentData pdu in pdus.Values)
                                Send(other, Record(MT.CompletePersistentData, pdu));
                    Relay(peer, p);
                    break;
                case MT.ClaimPDU:
                case MT.ReleasePDU:
                case MT.DonatePDU:
                    {
                        NetBenchPersistentData pdu;
                        if (!pdus.TryGetValue((int)NetBenchPacket.Deserialize(p.data1), out pdu))
                            return;
                        if (p.msgType == MT.ClaimPDU)
                        {
                            // the first claim of a record that nobody present owns wins
                            if (pdu.owner != -1 && pdu.owner != peer.id && peers.ContainsKey(pdu.owner))
                                return;
                            pdu.owner = peer.id;
                        }
                        else if (p.msgType == MT.DonatePDU)
                        {
                            if (pdu.owner != peer.id || !peers.ContainsKey(p.to))
                                return;
                            pdu.owner = p.to;
                        }
                        else
                            pdu.owner = -1;
                        Broadcast(p, null);
                    }
                    break;
                case MT.FlagSet:
                case MT.FlagUnSet:
                    flags[Encoding.ASCII.GetString(p.data1)] = p.msgType == MT.FlagSet;
                    Broadcast(p, null);
                    break;
                case MT.IntSet:
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
                        ints[reader.ReadString()] = reader.ReadInt32();
                    Broadcast(p, null);
                    break;
                case MT.CacheFetch:
                    CacheFetch(peer, p);
                    break;
                case MT.CacheStoreRequest:
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
                    {
                        string name = reader.ReadString();
                        bool allowOverwrite = reader.ReadBoolean();
                        uint length = reader.ReadUInt32();
                        bool accepted = name.Length > 0 && (allowOverwrite || !files.ContainsKey(name));
                        if (accepted)
                            uploads[name] = new Upload() { peer = peer.id, data = new byte[length] };
                        MemoryStream m = new MemoryStream();
                        using (BinaryWriter writer = new BinaryWriter(m))
                        {
                            writer.Write(name);
                            writer.Write(accepted);
                        }
                        Send(peer, new NetBenchPacket() { msgType = MT.CacheStoreRequest, data1 = m.ToArray(), from = 0, to = peer.id });
                    }
                    break;
                case MT.CacheStoreChunk:
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
                    {
                        string name = reader.ReadString();
                        uint total = reader.ReadUInt32();
                        int offset = (int)reader.ReadUInt32();
                        byte[] chunk = reader.ReadBytes(p.data1.Length - (int)reader.BaseStream.Position);
                        Upload upload;
                        if (!uploads.TryGetValue(name, out upload) || upload.peer != peer.id || upload.data.Length != total || offset + chunk.Length > total)
                            return;
                        Array.Copy(chunk, 0, upload.data, offset, chunk.Length);
                        if (offset + chunk.Length == total)
                        {
                            files[name] = upload.data;
                            uploads.Remove(name);
                            Console.WriteLine("Cached " + name + " (" + total + " bytes)");
                        }
                    }
                    break;
                case MT.RQusConvArray:
                    if (adminPassword != null && NetBenchPacket.Deserialize(p.data1) as string == adminPassword)
                    {
                        peer.admin = true;
                        Send(peer, new NetBenchPacket() { msgType = MT.GRarrayConvert, from = 0, to = peer.id });
                    }
                    break;
                case MT.RestartSession:
                    if (!peer.admin)
                        return;
                    foreach (string flag in flags.Keys)
                        Broadcast(new NetBenchPacket() { msgType = MT.FlagRemove, data1 = Encoding.ASCII.GetBytes(flag), from = 0, to = -2 }, null);
                    ClearSession();
                    Broadcast(new NetBenchPacket() { msgType = MT.PersistentDataNuke, from = 0, to = -2 }, null);
                    break;
                case MT.ExpireSession:
                    if (!peer.admin)
                        return;
                    ClearSession();
                    foreach (Peer other in peers.Values.ToList())
                    {
                        other.authed = false;
                        Drop(other);
                    }
                    break;
                case MT.Data:
                    Relay(peer, p);
                    break;
                default:
                    if (NetBenchPacket.IsClientState(p.msgType))
                    {
                        peer.state[p.msgType == MT.SetShardUnidirectional ? MT.SetShard : p.msgType] = p.data1;
                        Relay(peer, p);
                    }
                    break;
            }
        }

        void ClearSession()
        {
            pdus.Clear();
            flags.Clear();
            ints.Clear();
            uploads.Clear();
        }

        void RemovePdus(List<int> ids)
        {
            List<byte> removed = new List<byte>();
            foreach (int id in ids)
                if (pdus.Remove(id))
                    removed.AddRange(BitConverter.GetBytes(id));
            if (removed.Count > 0)
                Broadcast(new NetBenchPacket() { msgType = MT.PersistentDataRemove, data1 = removed.ToArray(), from = 0, to = -2 }, null);
        }

        /// <summary>[string name] asks for a cached file, sent back in CacheStoreChunk packets; [string name][uint crc] asks whether the client's copy matches.</summary>
        void CacheFetch(Peer peer, NetBenchPacket p)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(p.data1)))
            {
                string name = reader.ReadString();
                byte[] data;
                if (!files.TryGetValue(name, out data))
                    return;
                if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
                {
                    bool correct = reader.ReadUInt32() == NetBenchPacket.Crc32(data);
                    Send(peer, new NetBenchPacket() { msgType = correct ? MT.CacheCRCCorrect : MT.CacheCRCWrong, data1 = NetBenchPacket.Serialize(name), from = 0, to = peer.id });
                    return;
                }
                int offset = 0;
                do
                {
                    int length = Math.Min(16384, data.Length - offset);
                    Send(peer, new NetBenchPacket() { msgType = MT.CacheStoreChunk, data1 = NetBenchPacket.CacheChunk(name, data, offset, length), from = 0, to = peer.id });
                    offset += length;
                } while (offset < data.Length);
            }
        }

        static NetBenchPacket Record(MT type, NetBenchPersistentData pdu)
        {
            return new NetBenchPacket() { msgType = type, data1 = NetBenchPacket.Serialize(pdu), from = 0, to = -2 };
        }

        static byte[] IntRecord(string name, int value)
        {
            MemoryStream m = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(m))
            {
                writer.Write(name);
                writer.Write(value);
            }
            return m.ToArray();
        }
    }
}
