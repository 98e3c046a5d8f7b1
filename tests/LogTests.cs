/*
 * Tests run real play sessions and read what they leave behind: move logs written under the data
 * folder, replays of the logs shipped in an ActionLogs folder, the automatic test player and the
 * developer key bindings. Several tests change process-wide state: the working directory, the
 * console writer and the static RunAutoTest and DeveloperControls flags. Dispose puts all of these
 * back after each test. Logs are read back through the same Log alias that writes them, so action
 * types, directions and initial states are compared as parsed values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalmeTec;
using Example;
using UnityEngine;
using Xunit;
using Log = CalmeTec.PlayerActionLog<LevelActionLogInitialState, LevelLogAction>;

/// <summary>
/// Move logs, their replay, the automatic test player and the developer keys, as the start runs
/// them (--autotest / --developer set the same flags these tests set).
/// </summary>
public class LogTests : IDisposable
{
    /// <summary>
    /// Captured when the test class is built, before a test changes them, so Dispose can restore
    /// them.
    /// </summary>
    readonly string WorkingFolder = Directory.GetCurrentDirectory();
    readonly TextWriter Console0 = Console.Out;

    public void Dispose()
    {
        Scenes.RunAutoTest = false;
        Scenes.DeveloperControls = false;
        // Instance is null when no test started the automatic player.
        AutoTestPlayer.Instance?.Stop();
        Directory.SetCurrentDirectory(WorkingFolder);
        Console.SetOut(Console0);
    }

    /// <summary>
    /// The shipped logs sit beside the test binaries; Single throws unless exactly one file matches
    /// the scene.
    /// </summary>
    static string StartLog(string scene) => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ActionLogs"), $"actionlog {scene}*.json").Single();

    static Play InTutorial()
    {
        var play = new Play();
        play.Run("click Play", "click Slot1", "click Continue");
        return play;
    }

    /// <summary>
    /// The first character's pivot as text, so expected vectors are compared in the same format.
    /// </summary>
    static string KnightAt(Level level) => level.CurrentState.GetStateForObject(level.AllCharacters[0]).GridPivot.ToString();

    // ------------------------------------------------------------------ 1 move log

    [Fact]
    public void AWonLevelWritesItsMovesFailedMovesUndoAndResetAsALogThatReadsBack()
    {
        var play = InTutorial();
        // Seven actions: up, undo, a refused right logged as FailedMove with its direction, up,
        // reset, then up twice to win; the file name ends with the count, actions-7.
        play.Run("up", "press Undo", "right", "up", "press ResetLevel", "up", "up");
        var file = Directory.GetFiles(Path.Combine(play.DataFolder, "PlayerActionLogs")).Single();
        Assert.Matches(@"actionlog Tutorial solved \d{4}(-\d\d){5} actions-7\.json$", file);
        var log = Log.ReadFromFile(file);
        var T = LevelLogAction.ActionType.Move;
        Assert.Equal(new[] { T, LevelLogAction.ActionType.Undo, LevelLogAction.ActionType.FailedMove, T, LevelLogAction.ActionType.Reset, T, T },
            log.PlayerActions.Select(a => a.Type));
        Assert.Equal(Vector2Int.right, log.PlayerActions[2].Direction);
        Assert.Equal(Log.ReadFromFile(StartLog("Tutorial")).InitialState, log.InitialState);
    }

    [Fact]
    public void LeavingALevelUnfinishedWritesAnUnloadedLogAndAResetOnAFreshLevelIsNotLogged()
    {
        var play = InTutorial();
        // The reset comes before any move and leaves no entry, so the unloaded log holds just the
        // one up.
        play.Run("press ResetLevel", "up", "press Pause", "wait 1", "click ExitToLevelSelect");
        var file = Directory.GetFiles(Path.Combine(play.DataFolder, "PlayerActionLogs")).Single();
        Assert.Contains("actionlog Tutorial unloaded ", file);
        Assert.Equal(LevelLogAction.ActionType.Move, Log.ReadFromFile(file).PlayerActions.Single().Type);
    }

    // ------------------------------------------------------------------ 2 replay

    [Fact]
    public void StartTestReplaysTheStartsLogForItsSceneAndWinsWithoutWritingALog()
    {
        // StartTest finds ActionLogs under the working directory, as the theory below shows by
        // placing its files there.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var play = InTutorial();
        var level = Level.LastInitializedLevel;
        play.Run("up");
        // The knight has already moved, yet the replay still wins and ends at pivot (0,0,4), two
        // rows up, where the tutorial's solution ends; no log folder is written.
        level.StartTest();
        play.Host.Wait(2);
        Assert.True(level.Win);
        Assert.Equal(new Vector3Int(0, 0, 4).ToString(), KnightAt(level));
        Assert.False(Directory.Exists(Path.Combine(play.DataFolder, "PlayerActionLogs")));
    }

    /// <summary>Logs that don't fit end in the developer skip (a win with the knight unmoved); no log, no replay.</summary>
    [Theory]
    [InlineData("other level", "recorded in a different level", true)]
    [InlineData("empty", "Player action log is empty", true)]
    [InlineData("no longer fits", "Move from action log did not succeed", true)]
    [InlineData("missing", null, false)]
    public void ALogThatDoesNotFitTheLevelEndsInTheDeveloperSkip(string kind, string error, bool skipped)
    {
        // A new temporary folder holds the only candidate log, named for the tutorial whatever it
        // contains.
        var folder = Path.Combine(Path.GetTempPath(), "logs-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "ActionLogs"));
        // In the "other level" case Level2-1's shipped log is saved under the tutorial's name.
        var json = File.ReadAllText(StartLog(kind == "other level" ? "Level2-1" : "Tutorial"));
        if (kind == "empty")
        {
            var log = Log.FromJson(json);
            log.PlayerActions.Clear();
            json = log.ToJson();
        }
        // Every recorded step north, (0,1), is rewritten as a step west, (-1,0), so the replayed
        // moves no longer succeed.
        if (kind == "no longer fits") json = json.Replace("\"Direction\":{\"x\":0,\"y\":1}", "\"Direction\":{\"x\":-1,\"y\":0}");
        if (kind != "missing") File.WriteAllText(Path.Combine(folder, "ActionLogs", "actionlog Tutorial old.json"), json);
        Directory.SetCurrentDirectory(folder);
        var play = InTutorial();
        var level = Level.LastInitializedLevel;
        var errors = new StringWriter();
        // The skip's explanation goes to the console, so swapping the writer captures it.
        Console.SetOut(errors);
        level.StartTest();
        play.Host.Wait(2);
        // With a file present each bad log wins through the skip with the knight still at (0,0,0);
        // with no file nothing is replayed and the level stays unwon.
        Assert.Equal(skipped, level.Win);
        Assert.Equal(Vector3Int.zero.ToString(), KnightAt(level));
        if (error != null) Assert.Contains("developer skip", errors.ToString());
        if (error != null) Assert.Contains(error, errors.ToString());
    }

    // ------------------------------------------------------------------ 3 automatic test player

    /// <summary>
    /// The level select plays the first open level of the last open world, so world 2 comes before
    /// Level1-3; once all are won it clicks nothing. Each level wins by its replay: a developer skip
    /// ("Cannot replay this log") would show as an error.
    /// </summary>
    [Fact]
    public void TheAutoTestRunsFromTheTitleThroughEveryReachableLevelAtTheTestTimeScale()
    {
        // Set before the Play is built, so the run starts under the automatic player.
        Scenes.RunAutoTest = true;
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var errors = new StringWriter();
        Console.SetOut(errors);
        var play = new Play();
        play.Host.Frames(2);
        Assert.Equal(20f, Time.timeScale);
        play.Host.Wait(60);
        play.Host.Report();
        // Scene entries are read in order from the "[scene] +" lines of the output.
        var entered = Regex.Matches(play.Output.ToString(), @"\[scene\] \+ (Tutorial|Level\d-\d)").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "Tutorial", "Level1-1", "Level1-2", "Level2-1", "Level2-2", "Level2-3", "Level2-4", "Level2-5", "Level1-3" }, entered);
        var a = Scenes.Assets;
        Assert.All(new[] { a.TutorialDone, a.L11, a.L12, a.L13, a.L21, a.L22, a.L23, a.L24, a.L25 }, won => Assert.True(UnlockManager.IsUnlocked(won)));
        Assert.DoesNotContain("[error]", errors.ToString());
        // Replays write no logs; only the AI's level, which has none and plays itself, does.
        Assert.All(Directory.GetFiles(Path.Combine(play.DataFolder, "PlayerActionLogs")), f => Assert.Contains("actionlog Level2-4 solved", f));
    }

    // ------------------------------------------------------------------ 4 developer keys

    /// <summary>G pressed for one frame: the glance lasts less than a typed command's settling, so it is read at once.</summary>
    static HeadTurner.GlanceState PressG(Play play, Level level)
    {
        Input.SetKeyHeld(KeyCode.G, true);
        play.Host.Frame();
        Input.SetKeyHeld(KeyCode.G, false);
        // Read right after that frame, before the glance can move on.
        return level.AllCharacters[0].HeadTurner.CurrentGlanceState;
    }

    [Fact]
    public void DeveloperKeysGlanceCycleTheCameraFinishTheLevelAndUnlockTheLevelSelect()
    {
        Scenes.DeveloperControls = true;
        var play = InTutorial();
        var level = Level.LastInitializedLevel;
        Assert.Equal(HeadTurner.GlanceState.In, PressG(play, level));
        Assert.Contains("[audio] Knight: knight_selected", AudioSource.HostLog);
        // Shift+C moves the orbit radius to about 10, either 9.9 or 10 is accepted, where it stays
        // 5 without developer controls.
        Assert.Matches("camera orbit radius (9.9|10)\n", play.Run("key C shift", "wait 3", "show"));
        Assert.Contains("[level] WIN", play.Run("key U shift"));
        // Shift+U wins the level; back on the map, Ctrl+U opens Level1-2.
        Assert.Contains("[map] Level1-2: open", play.Run("press UISubmit", "key U ctrl"));
    }

    [Fact]
    public void DeveloperKeysDoNothingWithoutDeveloperControls()
    {
        var play = InTutorial();
        var level = Level.LastInitializedLevel;
        // Without the flag the same keys leave the glance, the radius of 5 and the win untouched.
        Assert.NotEqual(HeadTurner.GlanceState.In, PressG(play, level));
        Assert.DoesNotContain("[audio] Knight: knight_selected", AudioSource.HostLog);
        Assert.Contains("camera orbit radius 5", play.Run("key C shift", "wait 3", "show"));
        Assert.DoesNotContain("WIN", play.Run("key U shift"));
        Assert.False(level.Win);
    }
}
