/// <summary>
/// What this client knows of one client of the server: its id, name, shard channel and the custom values
/// it shares. Compared by reference.
/// </summary>
public class NetBenchClient
{
    public int id;
    public string clientName;
    public int shardChannel;
    public int customInt1;
    public int customInt2;
    public int customInt3;
    public int customInt4;
    public int customInt5;
    public int customInt6;
    public int customInt7;
    public int customInt8;
    public float customFloat1;
    public float customFloat2;
    public float customFloat3;
}
