/*
 * Gives every test a fresh world. The constructor resets Player, points the data path at the test
 * assets and the persistent path at a new temporary folder, and copies each logged message into
 * Log until Dispose unsubscribes. Frames advances the player loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty world that reads the test assets, and sees what the game logs.
public abstract class PlayerTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();

    protected PlayerTest()
    {
        Player.Reset();
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        Log.Add(message);
    }

    /// <summary>
    /// With the default step, Frames(10) is one simulated second.
    /// </summary>
    protected static void Frames(int count, float step = 0.1f)
    {
        for (int i = 0; i < count; i++)
        {
            Player.Frame(step);
        }
    }
}
