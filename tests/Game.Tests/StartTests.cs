using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void SettingsSavedAreReadBackAtTheNextStart()
    {
        PlayerHost.Start();
        Main.reader.quickSettings.playerName = "Ace";
        Main.reader.quickSettings.masterVolume = 0.25f;
        Main.reader.SaveSettings();
        Assert.True(File.Exists(Path.Combine(dataPath, "settings.json")));

        EngineLoop.Reset();
        PlayerHost.Start();
        Assert.Equal("Ace", Main.reader.quickSettings.playerName);
        Assert.Equal(0.25f, Main.reader.quickSettings.masterVolume);
    }

    [Fact]
    public void QuitEndsTheHostLoop()
    {
        StringWriter output = new StringWriter();
        int code = PlayerHost.Run(new StringReader("frames 3\nquit\nframes 5\n"), output);
        Assert.Equal(0, code);
        Assert.True(Application.quitRequested);
    }
}
