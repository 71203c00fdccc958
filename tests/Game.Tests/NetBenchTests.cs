extern alias nbserver;

using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using MT = NetBenchPacket.MessageType;

/// <summary>The game's NetBench client against the server stand-in, started in-process on a free loopback port.</summary>
public class NetBenchTests : GameTest, IDisposable
{
    readonly nbserver::NetBenchServer.Server server = new nbserver::NetBenchServer.Server(0, "secret");

    public NetBenchTests()
    {
        server.Start();
    }

    public new void Dispose()
    {
        server.Stop();
        base.Dispose();
    }

    static void Until(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > TimeSpan.FromSeconds(10))
                throw new TimeoutException();
            Thread.Sleep(5);
            EngineLoop.Frame();
        }
    }

    static NetBenchPacket Take(NetBench net, MT type)
    {
        NetBenchPacket p = null;
        Until(() => (p = net.dataPackets.FirstOrDefault(x => x.msgType == type)) != null);
        net.dataPackets.Remove(p);
        return p;
    }

    /// <summary>Connects and authorizes as the game does: GiveGameVersion on IDget, then FullAuth.</summary>
    NetBench Join(string name)
    {
        NetBench net = new GameObject(name).AddComponent<NetBench>();
        net.QuickJoin("127.0.0.1", server.Port);
        Take(net, MT.IDget);
        net.SendReliableFile(new NetBenchPacket() { msgType = MT.GiveGameVersion, data1 = Encoding.ASCII.GetBytes(Application.version), from = net.myClientID });
        Take(net, MT.FullAuth);
        net.SendReliableFile(new NetBenchPacket() { msgType = MT.SetClientName, data1 = Encoding.ASCII.GetBytes(name), from = net.myClientID, to = -2 });
        return net;
    }

    /// <summary>A custom-data payload as NBPCustomData lays it out: int dType, int subID, data.</summary>
    static byte[] CustomData(int dType, byte[] data)
    {
        return BitConverter.GetBytes(dType).Concat(BitConverter.GetBytes(-1)).Concat(data).ToArray();
    }

    [Fact]
    public void TwoClientsMeetChatAndShareData()
    {
        NetBench a = Join("Alpha");
        Assert.True(a.myClientID > 0);
        Assert.True(a.fullAuthLocal);

        NetBench b = Join("Bravo");
        Assert.Equal(b.myClientID, Take(a, MT.NewClient).from);
        Until(() => a.clients.ContainsKey(b.myClientID) && a.clients[b.myClientID].clientName == "Bravo");

        // a chat line to everyone (DataType.ChatAll is 40) and a custom-data packet to one client
        a.SendReliableFile(new NetBenchPacket() { data1 = CustomData(40, Encoding.ASCII.GetBytes("hello")), from = a.myClientID, to = -2 });
        b.SendReliableFile(new NetBenchPacket() { data1 = CustomData(0, new byte[] { 1, 2, 3 }), from = b.myClientID, to = a.myClientID });
        NetBenchPacket chat = Take(b, MT.Data);
        Assert.Equal(a.myClientID, chat.from);
        Assert.Equal("hello", Encoding.ASCII.GetString(chat.data1, 8, chat.data1.Length - 8));
        NetBenchPacket custom = Take(a, MT.Data);
        Assert.Equal(b.myClientID, custom.from);
        Assert.Equal(CustomData(0, new byte[] { 1, 2, 3 }), custom.data1);
        Assert.DoesNotContain(a.dataPackets, p => p.msgType == MT.Data);

        // persistent data allocated by one is seen by the other
        NetBenchPersistentData store = new NetBenchPersistentData() { shardChannel = 3, owner = a.myClientID, data0 = a.SerializeData(new SerVector3(1, 2, 3)).ToArray() };
        a.SendReliableFile(new NetBenchPacket() { msgType = MT.AllocationRequest, data1 = a.SerializeData(store).ToArray(), from = a.myClientID });
        NetBenchPersistentData confirmed = (NetBenchPersistentData)b.DeserializeData(Take(b, MT.AllocationConfirm).data1);
        NetBenchPersistentData seen = b.persistentData[confirmed.id];
        Assert.Equal(a.myClientID, seen.owner);
        Assert.Equal(3, seen.shardChannel);
        Assert.Equal(new SerVector3(1, 2, 3), (SerVector3)b.DeserializeData(seen.data0));
        Take(a, MT.AllocationConfirm);
        Assert.True(a.persistentData.ContainsKey(confirmed.id));

        // when its owner leaves, the other sees ClientQuit and the record freed
        int alpha = a.myClientID;
        a.ShutDown();
        Assert.Equal(alpha, Take(b, MT.ClientQuit).from);
        Assert.False(b.clients.ContainsKey(alpha));
        Take(b, MT.FreePDU);
        Assert.Equal(-1, seen.owner);
    }

    [Fact]
    public void NoServerEndsTheConnection()
    {
        int port = server.Port;
        server.Stop();
        NetBench net = new GameObject("net").AddComponent<NetBench>();
        net.QuickJoin("127.0.0.1", port);
        Take(net, MT.ConnTerminated);
        Assert.Equal(-1, net.myClientID);
    }
}
