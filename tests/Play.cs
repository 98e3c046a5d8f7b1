using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CalmeTec;
using Example;
using UnityEngine;

/// <summary>
/// The start as a test drives it: a fresh engine, a fresh save folder, the start's own scenes
/// and host. Run(...) types commands and returns what the screen showed meanwhile.
/// </summary>
public sealed class Play
{
    public readonly StringWriter Output = new StringWriter();
    public readonly Host Host;
    public readonly string DataFolder;

    public Play(bool start = true, string dataFolder = null)
    {
        EngineHost.Reset();
        ResetGameStatics();
        Debug.Quiet = true;
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "play-" + Path.GetRandomFileName());
        Directory.CreateDirectory(DataFolder);
        Application.persistentDataPath = DataFolder;
        Scenes.RegisterAll();
        Host = new Host(Output);
        if (start)
        {
            Host.Start();
        }
    }

    /// <summary>Types the lines; returns the output they caused.</summary>
    public string Run(params string[] lines)
    {
        int mark = Output.GetStringBuilder().Length;
        foreach (var line in lines)
        {
            Host.Execute(line);
        }
        return Output.ToString().Substring(mark);
    }

    /// <summary>Opens a level from where the game is, as the level select's transition does; returns what that showed.</summary>
    public string OpenLevel(string level)
    {
        int mark = Output.GetStringBuilder().Length;
        SceneStack.Instance.TransitionToScene(Levels.PathOf(level));
        Host.Settle();
        Host.Report();
        Xunit.Assert.Equal(level, Level.LastInitializedLevel.gameObject.scene.name);
        return Output.ToString().Substring(mark);
    }

    /// <summary>The game's own statics that outlive the engine's objects (a new program run starts without them).</summary>
    static void ResetGameStatics()
    {
        var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        typeof(FileBasedPrefs).GetField("_Data", flags).SetValue(null, null);
        foreach (var field in new[] { "ActiveWindows", "ActiveModalDialogStack" })
        {
            ((IList)typeof(UIWindow).GetField(field, flags).GetValue(null)).Clear();
        }
        typeof(SteamAchievementManager).GetField("_AchievedAchievements", flags).SetValue(null, null);
        typeof(SteamAchievementManager).GetField("StoreStatsNeeded", flags).SetValue(null, false);
        typeof(AnalyticsHelper).GetField("GUA", flags).SetValue(null, null);
    }
}
