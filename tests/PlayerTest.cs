using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty world that reads the test assets.
public abstract class PlayerTest
{
    protected PlayerTest()
    {
        Player.Reset();
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
    }

    protected static void Frames(int count, float step = 0.1f)
    {
        for (int i = 0; i < count; i++)
        {
            Player.Frame(step);
        }
    }
}
