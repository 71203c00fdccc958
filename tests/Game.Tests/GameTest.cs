using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene with a persistent-data folder of its own.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath;

    protected GameTest()
    {
        EngineLoop.Reset();
        // The game keeps the variants it has read and the last mech-lab variant for the whole process; each test
        // starts as a new process would.
        MainUI.MechLab.allVariants.Clear();
        Main.lastMechlabVariant = null;
        dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
    }

    /// <summary>Chooses the sample world and mission and launches: MainUI starts Main.LoadWorld; frames run until play begins.</summary>
    protected static void LaunchSampleWorld()
    {
        Main.reader.cWorld = SampleGame.World;
        Main.reader.cMap = SampleGame.Mission;
        Main.reader.ui.stage = MainUI.Stage.PrepareLaunch;
        for (int i = 0; i < 120 && Main.reader.ui.stage != MainUI.Stage.InGame; i++)
            EngineLoop.Frame();
        Assert.Equal(MainUI.Stage.InGame, Main.reader.ui.stage);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(dataPath, true);
    }
}
