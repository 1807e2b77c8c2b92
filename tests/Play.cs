// Shared helpers: start the game through the example's scenes, run its commands, read what it shows.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    static readonly string saveFolder = Path.Combine(Path.GetTempPath(), "claw-crane-tests");

    public static string SaveFile => Path.Combine(saveFolder, "claw_on_claw.json");

    public static GameManager Game => GameManager.Global;

    /// <summary>Starts the game with this save file (none when null) and runs its first frames.</summary>
    public static GameManager Start(string save = null)
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
        Directory.CreateDirectory(saveFolder);
        if (save == null) File.Delete(SaveFile);
        else File.WriteAllText(SaveFile, save);
        UnityEngine.Random.InitState(1);
        Host.Start();
        Host.Wait(0.5f);
        return Game;
    }

    /// <summary>Starts a round and skips its intro, up to the machine's Idle.</summary>
    public static ClawMachine Round(string save = null)
    {
        Start(save);
        Run("click Play", "click Skip", "click Skip", "wait 5");
        return Game.CurrentClawMachine;
    }

    public static void Run(params string[] commands) => Array.ForEach(commands, c => Host.Run(c));

    public static string Text(string name) => Host.Find(name).GetComponent<TextMeshProUGUI>().text;

    public static string[] Sounding() =>
        UnityEngine.Object.FindObjectsOfType<AudioSource>().SelectMany(s => s.playingClips).Select(c => c.name).ToArray();

    public static PrizeParent[] Prizes() => UnityEngine.Object.FindObjectsOfType<PrizeParent>();
}
