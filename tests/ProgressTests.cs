/*
 * Exercises the scene stack, level progress, save files, achievements and analytics, mixing Play's
 * typed commands with direct calls on the game's singletons. SceneStack calls return false when
 * refused, and tests step time with Host.Wait, Frames, Frame and Settle to catch fades in
 * progress. Saves are checked by reading savedata.txt in the Play's folder and by starting a
 * second Play on it; migration tests build a Play with start: false, seed older keys, then call
 * Host.Start. Achievements and analytics are read from host-side records: HostAchievements,
 * HostStoreCount and HostHits.
 */
using System.IO;
using System.Linq;
using CalmeTec;
using Example;
using Steamworks;
using Strobotnik.GUA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// Reaches LevelSelect through Slot1 and a won tutorial.
    /// </summary>
    static readonly string[] ToLevelSelect = { "click Play", "click Slot1", "click Continue", "up", "up", "press UISubmit" };
    /// <summary>
    /// Opens Level1-1 and plays the moves that win it; callers append a submit or a feedback click
    /// to leave the win screen.
    /// </summary>
    static readonly string[] WinLevel11 = { "click PlayLevel1-1", "up", "up", "up", "right", "right" };

    /// <summary>
    /// Shorthand for Scenes.Assets, which holds the unlock conditions the tests check.
    /// </summary>
    static GameAssets A => Scenes.Assets;

    // ------------------------------------------------------------------ scene stack

    [Fact]
    public void ATransitionFadesOutReplacesTheTopLayerAndFadesIn()
    {
        var play = new Play();
        play.Host.Wait(2);
        // Five frames into the transition the stack reports fading out and the black overlay is
        // already partly opaque, with alpha above 0.1.
        Assert.True(SceneStack.Instance.TransitionToScene(Scenes.SaveSlots));
        play.Host.Frames(5);
        Assert.True(SceneStack.Instance.IsFadingOut);
        Assert.True(SceneStack.Instance.BlackFade.canvasRenderer.GetAlpha() > 0.1f);
        play.Host.Settle();
        play.Host.Wait(2);
        // Once settled and two more seconds pass, TitleScreen is unloaded, SaveSlots loaded and
        // the overlay has faded back under 0.05.
        Assert.False(SceneManager.GetSceneByName("TitleScreen").isLoaded);
        Assert.True(SceneManager.GetSceneByName("SaveSlots").isLoaded);
        Assert.True(SceneStack.Instance.BlackFade.canvasRenderer.GetAlpha() < 0.05f);
    }

    [Fact]
    public void PushesAndPopsKeepTheLayersBelow()
    {
        var play = new Play();
        play.Run("click Options", "click Gameplay");
        Assert.True(SceneManager.GetSceneByName("TitleScreen").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Options").isLoaded);
        play.Run("click BackFromGameplay");
        Assert.False(SceneManager.GetSceneByName("GameplayOptions").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Options").isLoaded);
        play.Run("click Back");
        // With only the base layer left, PopScenesOnTop returns false and the title stays loaded.
        Assert.False(SceneStack.Instance.PopScenesOnTop());
        Assert.True(SceneManager.GetSceneByName("TitleScreen").isLoaded);
    }

    [Fact]
    public void ASceneReplacedBelowAPushedLayerStaysInItsOwnLayer()
    {
        var play = new Play();
        play.Run("click Options");
        // World1Background replaces TitleBackground in the layer under Options; popping Options
        // must leave the replacement loaded with no load pending.
        Assert.True(SceneStack.Instance.ReplaceScene(Scenes.TitleBackground, Scenes.World1Background));
        play.Host.Settle();
        play.Run("click Back");
        Assert.True(SceneManager.GetSceneByName("World1Background").isLoaded);
        Assert.False(SceneStack.Instance.IsAnySceneLoading);
    }

    [Fact]
    public void StackCallsAreRefusedWhileFadingOrLoading()
    {
        var play = new Play();
        var stack = SceneStack.Instance;
        Assert.True(stack.TransitionToScene(Scenes.SaveSlots));
        // While a transition runs, every other stack call is refused, and the refused Credits
        // transition is not carried out after settling.
        Assert.False(stack.TransitionToScene(Scenes.Credits));
        Assert.False(stack.PushSceneOnTop(Scenes.Options));
        Assert.False(stack.PopScenesOnTop());
        play.Host.Settle();
        Assert.False(SceneManager.GetSceneByName("Credits").isLoaded);

        Assert.True(stack.PushSceneOnTop(Scenes.Options));
        Assert.True(stack.IsAnySceneLoading);
        // A second push is refused while the first push is still loading, and a transition to an
        // empty path returns false as well.
        Assert.False(stack.PushSceneOnTop(Scenes.Controls));
        Assert.False(stack.TransitionToScene(""));
    }

    // ------------------------------------------------------------------ level select, launch and leave

    [Fact]
    public void WinningALevelMarksItCompleteAndAnimatesWhatItOpens()
    {
        var play = new Play();
        string map = play.Run(ToLevelSelect);
        // Before any win only Level1-1 is open and the gate shows 0 of 2 goals.
        Assert.Contains("[map] Level1-1: open", map);
        Assert.Contains("[map] Level1-2: locked", map);
        Assert.Contains("[text] GateCount: 0 / 2", map);

        // Winning and submitting returns to LevelSelect, where Level1-1 is complete, Level1-2
        // opens and the gate count rises; the unlock sound is checked in AudioSource.HostLog, not
        // in Run's output.
        string back = play.Run(WinLevel11.Concat(new[] { "press UISubmit" }).ToArray());
        Assert.Contains("[scene] + Level1-1", back);
        Assert.Contains("[level] WIN", back);
        Assert.Contains("[audio] Level1-1: level_unlocked", AudioSource.HostLog);
        Assert.Contains("[map] Level1-1: complete", back);
        Assert.Contains("[map] Level1-2: open", back);
        Assert.Contains("[text] GateCount: 1 / 2", back);
        // The selection is searched for only after LevelSelect is added back, so an earlier focus
        // on the same button does not count.
        Assert.Contains("[selected] PlayLevel1-1", back.Substring(back.IndexOf("[scene] + LevelSelect")));
        Assert.True(UnlockManager.IsUnlocked(A.L11));
    }

    [Fact]
    public void ALockedLevelDoesNotOpenAndBackReturnsToTheTitle()
    {
        var play = new Play();
        play.Run(ToLevelSelect);
        // A locked level's button is not shown, so the host finds nothing to click and LevelSelect
        // stays loaded.
        Assert.Contains("[?] nothing shown is called PlayLevel1-2", play.Run("click PlayLevel1-2"));
        Assert.True(SceneManager.GetSceneByName("LevelSelect").isLoaded);
        Assert.Contains("[scene] + TitleScreen", play.Run("click BackToTitle"));
    }

    [Fact]
    public void ExitFromThePauseMenuReturnsToTheLevelSelectWithoutCompletingTheLevel()
    {
        var play = new Play();
        play.Run(ToLevelSelect);
        play.Run("click PlayLevel1-1", "up", "press Pause", "wait 1");
        // Exiting from the pause menu removes the level and adds LevelSelect, and Level1-1 stays
        // not unlocked.
        string back = play.Run("click ExitToLevelSelect");
        Assert.Contains("[scene] - Level1-1", back);
        Assert.Contains("[scene] + LevelSelect", back);
        Assert.False(UnlockManager.IsUnlocked(A.L11));
    }

    // ------------------------------------------------------------------ unlock progress

    [Fact]
    public void EachConditionKindUnlocksAsItsInputsDo()
    {
        new Play();
        Assert.False(A.L11.IsUnlocked());
        UnlockManager.Unlock(A.L11);
        Assert.True(A.L11.IsUnlocked());
        // A level unlocked directly reads as JustUnlocked.
        Assert.Equal(UnlockCondition.State.JustUnlocked, UnlockManager.GetUnlockConditionState(A.L11));
        Assert.False(A.Gate1Goals.IsUnlocked());
        // Gate1Goals counts met goals: with L11 done it reads "1 / 2", and L13 brings it to 2 of
        // 2, which unlocks it; World1Complete also needs L12, and AllWorldsDone needs World2Done.
        Assert.Equal("1 / 2", A.Gate1Goals.GetText());
        UnlockManager.Unlock(A.L13);
        Assert.True(A.Gate1Goals.IsUnlocked());
        Assert.False(A.World1Complete.IsUnlocked());
        UnlockManager.Unlock(A.L12);
        Assert.True(A.World1Complete.IsUnlocked());
        Assert.False(A.AllWorldsDone.IsUnlocked());
        UnlockManager.Unlock(A.World2Done);
        Assert.True(A.AllWorldsDone.IsUnlocked());
        Assert.Contains(A.AllWorldsDone, A.AllConditions.List);
    }

    [Fact]
    public void ProgressIsSavedScrambledPerSlotAndReadBack()
    {
        var first = new Play();
        first.Run("click Play", "click Slot2", "click Continue", "up", "up", "press UISubmit");
        // Slot2 is saved under a key numbered 1, so slot indexes start at zero, and the unlock
        // names are scrambled: the tutorial asset's name never appears in plain text.
        string file = File.ReadAllText(Path.Combine(first.DataFolder, "savedata.txt"));
        Assert.Contains("scrambledUnlocksComplete1", file);
        Assert.DoesNotContain(A.TutorialDone.name, file);

        new Play(dataFolder: first.DataFolder);
        // Reloading from the same folder makes index 1 current with its unlocks, while slot 0's
        // data stays without them.
        Assert.Equal(1, GameManager.instance.CurrentSaveSlot);
        Assert.True(UnlockManager.IsUnlocked(A.TutorialDone));
        Assert.False(GameManager.instance.LoadSaveSlotData(0).IsUnlocked(A.TutorialDone));
    }

    [Fact]
    public void AnOlderSingleSlotSaveIsCarriedIntoSlotZero()
    {
        var play = new Play(start: false);
        // The older save kept comma-separated unlock names in PlayerPrefs under unlocksComplete;
        // on start they move to the scrambled key for slot 0, the old key is deleted, and Slot1 on
        // screen, which is index 0, shows Level1-1 complete.
        PlayerPrefs.SetString("unlocksComplete", A.TutorialDone.name + "," + A.L11.name);
        PlayerPrefs.Save();
        play.Host.Start();
        Assert.True(UnlockManager.IsUnlocked(A.L11));
        Assert.False(PlayerPrefs.HasKey("unlocksComplete"));
        Assert.Contains("scrambledUnlocksComplete0", File.ReadAllText(Path.Combine(play.DataFolder, "savedata.txt")));
        Assert.Contains("[map] Level1-1: complete", play.Run("click Play", "click Slot1"));
    }

    [Fact]
    public void TheUnnumberedSaveIsCarriedIntoSlotZero()
    {
        var play = new Play(start: false);
        // A scrambled save with no slot number is moved into slot 0, which is then marked with
        // save version 1, and the unnumbered key reads back empty.
        FileBasedPrefs.SetString("scrambledUnlocksComplete", A.TutorialDone.name.Scramble("LOCKPICKLE"));
        FileBasedPrefs.Save();
        play.Host.Start();
        Assert.True(UnlockManager.IsUnlocked(A.TutorialDone));
        Assert.Equal(1, FileBasedPrefs.GetInt("saveVersion0", -1));
        Assert.Equal("", FileBasedPrefs.GetString("scrambledUnlocksComplete", ""));
    }

    // ------------------------------------------------------------------ achievements

    [Fact]
    public void WinningTheFirstLevelSetsItsAchievement()
    {
        var play = new Play();
        play.Run(ToLevelSelect);
        // The achievement is absent before the win and set after it, with at least one stats store
        // sent.
        Assert.False(SteamUserStats.HostAchievements.ContainsKey("ACH_FIRST_STEPS"));
        play.Run(WinLevel11);
        Assert.True(SteamUserStats.HostAchievements["ACH_FIRST_STEPS"]);
        Assert.True(SteamUserStats.HostStoreCount >= 1);
    }

    [Fact]
    public void AnAchievementUnlockedBeforeStatsArriveIsSetOnceTheyDoAndUnlistedOnesAreNotSent()
    {
        var play = new Play(start: false);
        // Unlocked before the host starts, the achievement is held and then set once stats arrive;
        // a name outside the manager's list is not sent even after a frame passes.
        SteamAchievementManager.UnlockAchievement("ACH_WORLD_2");
        play.Host.Start();
        Assert.True(SteamUserStats.HostAchievements["ACH_WORLD_2"]);
        SteamAchievementManager.UnlockAchievement("ACH_NOT_LISTED");
        play.Host.Frame();
        Assert.False(SteamUserStats.HostAchievements.ContainsKey("ACH_NOT_LISTED"));
    }

    // ------------------------------------------------------------------ analytics

    [Fact]
    public void AnalyticsAreOffUnlessEnabled()
    {
        var play = new Play();
        play.Run(ToLevelSelect);
        // With analytics off, a win and a feedback click send no hits.
        play.Run(WinLevel11.Concat(new[] { "click Feedback3" }).ToArray());
        Assert.False(GameManager.instance.AnalyticsEnabled);
        Assert.Empty(GoogleUniversalAnalytics.Instance.HostHits);
    }

    [Fact]
    public void AFinishedLevelSendsOneHitAndAnUnfinishedOneAfterAMinuteItsOwn()
    {
        // AnalyticsEnabled is static, so the finally block turns it off again for later tests.
        Scenes.AnalyticsEnabled = true;
        try
        {
            var play = new Play();
            // Waiting 61 seconds on LevelSelect first tells level time from time since start:
            // metric 4 must fall between 1 and 10, not above 61.
            play.Run(ToLevelSelect.Append("wait 61").ToArray());
            play.Run(WinLevel11.Concat(new[] { "click Feedback3" }).ToArray());
            // One hit for the finished level carries its screen name, the feedback choice 3 in
            // metric 1, and the client id stored in PlayerPrefs.
            var hit = Assert.Single(GoogleUniversalAnalytics.Instance.HostHits);
            Assert.Equal("Level1-1", hit.ScreenName);
            Assert.Equal(3, hit.CustomMetrics[1]);
            Assert.InRange(hit.CustomMetrics[4], 1, 10); // seconds in the level, not since the game started
            Assert.Contains("cid=" + PlayerPrefs.GetString("GoogleUniversalAnalytics_clientID"), hit.Line);

            string[] tenMoves = { "click PlayLevel1-3", "up", "down", "up", "down", "up", "down", "up", "down", "up", "down" };
            play.Run(tenMoves.Concat(new[] { "press Pause", "click ExitToLevelSelect" }).ToArray());
            Assert.Single(GoogleUniversalAnalytics.Instance.HostHits); // under a minute in this level
            // Staying over a minute before exiting sends a second hit for Level1-3, with metric 6
            // set to 1 and metric 7 between 61 and 90 seconds.
            play.Run(tenMoves.Concat(new[] { "wait 61", "press Pause", "wait 1" }).ToArray());
            play.Run("click ExitToLevelSelect");
            Assert.Equal(2, GoogleUniversalAnalytics.Instance.HostHits.Count);
            var unfinished = GoogleUniversalAnalytics.Instance.HostHits[1];
            Assert.Equal("Level1-3", unfinished.ScreenName);
            Assert.Equal(1, unfinished.CustomMetrics[6]);
            Assert.InRange(unfinished.CustomMetrics[7], 61, 90);
        }
        finally
        {
            Scenes.AnalyticsEnabled = false;
        }
    }
}
