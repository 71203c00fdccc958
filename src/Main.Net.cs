using System.Collections.Generic;

/// <summary>
/// Main's networking members: the NetBench connection, the game layer on top of it (NetWrapper) and the op
/// points in play.
/// </summary>
public partial class Main
{
    public NetBench network;
    public NetWrapper netBenchWrapper;
    public bool commanderMode;
    public List<OpPointNode> opPointNodes = new List<OpPointNode>();

    /// <summary>True from QuickJoin until the connection is shut down.</summary>
    public bool networked
    {
        get
        {
            return network != null && network.mode == NetBench.Mode.Client;
        }
    }

    public static string playerName
    {
        get
        {
            return reader.quickSettings.playerName;
        }
    }

    /// <summary>Adds the networking components to Main's object; Main's start calls it once.</summary>
    internal void StartNetwork()
    {
        network = gameObject.AddComponent<NetBench>();
        netBenchWrapper = gameObject.AddComponent<NetWrapper>();
    }
}
