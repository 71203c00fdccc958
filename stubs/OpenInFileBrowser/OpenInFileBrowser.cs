// Stand-in for the OpenInFileBrowser helper: no file manager opens here; the folder asked for is logged.
using UnityEngine;

public static class OpenInFileBrowser
{
    public static void Open(string path)
    {
        Debug.Log("Open in file browser: " + path);
    }
}
