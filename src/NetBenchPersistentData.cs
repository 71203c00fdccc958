using System;

/// <summary>
/// A persistent data unit (pdu): a record the server keeps for the session, with the client that owns it, the
/// shard it belongs to and its payload. Also used for files of the server's cache while they travel.
/// </summary>
[Serializable]
public class NetBenchPersistentData
{
    public int id = -1;
    public int owner = -1;
    public int shardChannel;
    public byte[] data0;
    /// <summary>Seconds left before the server drops the record; 0 or less never expires.</summary>
    public float life;
    public bool localToShard;
    public int lockedToID = -1;
    public bool beingBuilt;
}
