/// <summary>
/// Data of an empty node: a named point in the hierarchy with no mesh. parent is the index of the
/// parent node, -1 for none.
/// </summary>
[System.Serializable]
public class ZEmpty
{
    public string name;
    public int parent = -1;
}
