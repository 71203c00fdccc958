/// <summary>
/// The lobby's area tab. Its drop nodes are the drop points listed for the area shown; they are
/// listed again after the area list changes, since op points may have come, gone or changed hands.
/// </summary>
public static class MPAreaTabUI
{
    public static void RefreshAllDropnodes()
    {
        MPScreen lobby = MPScreen.main;
        if (lobby != null && lobby.area != null && lobby.listedNavsList != null)
        {
            lobby.listedNavsList.Refresh();
        }
    }
}
