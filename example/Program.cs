using System;
using System.IO;
using UnityEngine;

// The host: plays the engine's part for the game's scripts.
public static class Program
{
    public static void Main(string[] args)
    {
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        for (int i = 0; i < 10; i++)
        {
            Player.Frame(1f / 30f);
        }
    }
}
