using System;
using System.IO;
using UnityEngine;

// The host: plays the engine's part for the game's scripts. It puts a prefab from Resources into the scene,
// steps frames, and hands each line typed on standard input to the scene's console.
public static class Program
{
    private const float c_frameStep = 1f / 30f;
    private const int c_framesPerCommand = 10;

    public static int Main(string[] args)
    {
        string prefabPath = args.Length > 0 ? args[0] : "Demo/QuestDemo";
        Application.dataPath = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "Assets");

        GameObject prefab = Resources.Load(prefabPath, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Console.Error.WriteLine(string.Format("No prefab Resources/{0} in {1}", prefabPath, Application.dataPath));
            return 1;
        }
        UnityEngine.Object.Instantiate(prefab);
        StepAndPrint();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            ConsoleScript console = UnityEngine.Object.FindObjectOfType<ConsoleScript>();
            if (console != null)
            {
                console.Execute(line);
            }
            else
            {
                Console.WriteLine("There is no console in the scene.");
            }
            StepAndPrint();
        }
        return 0;
    }

    // Runs a few frames, then shows every loaded quest's state and the demo's funds.
    private static void StepAndPrint()
    {
        for (int i = 0; i < c_framesPerCommand; i++)
        {
            Player.Frame(c_frameStep);
        }
        if (!QuestManager.Initialized)
        {
            return;
        }
        foreach (Quest quest in QuestManager.Instance.LoadedQuests)
        {
            Console.WriteLine(string.Format("  quest {0}: {1}", quest.name, QuestManager.Instance.GetQuestState(quest)));
        }
        Console.WriteLine("  funds: " + DemoQuestFundsDataSource.Instance.Funds);
    }
}
