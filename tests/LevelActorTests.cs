/*
 * Plays the start's levels through typed input and checks them two ways: the text Play.Run
 * returns, and state read straight from the level. Open builds a fresh Play and opens a level as
 * the level select does, so it must come before the other helpers are used. Level is the most
 * recently initialised level, and Ch finds one of its characters by name. At turns that
 * character's grid pivot in the current state into the tile coordinates the output prints.
 */
using System.Linq;
using CalmeTec;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 11, jobs 2, 3 and 9-14: selecting, mouse movement, teleporters, goals and the win, AI,
/// undo/reset/undo hint/move counter, the pause menu and seasonal objects, in the start's levels
/// "Far away" (2-3), "Clockwork" (2-4, AI only) and "Dead end" (2-5), played with typed input.
/// </summary>
public class LevelActorTests
{
    /// <summary>
    /// Null until Open, or the test itself, assigns a new Play.
    /// </summary>
    Play Play;
    Level Level => Level.LastInitializedLevel;

    /// <summary>Opens a level from the title, as the level select's transition does.</summary>
    string Open(string level)
    {
        Play = new Play();
        return Play.OpenLevel(level);
    }

    /// <summary>
    /// First throws if no character has the name, so a misspelt name fails the test at once.
    /// </summary>
    Character Ch(string name) => Level.AllCharacters.First(c => c.name == name);

    (int, int) At(string name)
    {
        // The pivot counts two per tile, so halving x and z gives the tile: a pivot of (4, 0, 2)
        // is tile (2, 1).
        var p = Level.CurrentState.GetStateForObject(Ch(name)).GridPivot;
        return (p.x / 2, p.z / 2);
    }

    // ------------------------------------------------------------------ 2 select

    [Fact]
    public void NextPreviousAndPickSwitchAmongPlayerKnightsOnlyAndClickingSelects()
    {
        var shown = Open("Level2-3");
        // Arrows show only the directions open to the selected knight: Right and Up for the Knight
        // at (0,0).
        Assert.Contains("[level] arrows around Knight: Right Up", shown);
        Assert.Contains("Squire at (2,0) facing N (selected)", Play.Run("press NextCharacter"));
        Assert.Contains("Knight at (0,0) facing N (selected)", Play.Run("press NextCharacter")); // the Hermit is skipped
        Assert.Contains("Squire at (2,0) facing N (selected)", Play.Run("press PreviousCharacter"));
        Assert.Contains("Knight at (0,0) facing N (selected)", Play.Run("press PickCharacter1"));
        Assert.False(Level.PickCharacterByIndex(2)); // only two take orders
        // The failed pick leaves the Knight selected.
        Assert.Equal(Ch("Knight"), Level.SelectedCharacter);
        var clicked = Play.Run("mouse Squire");
        Assert.Contains("[audio] Squire: knight_selected", AudioSource.HostLog);
        Assert.Contains("[level] arrows around Squire: Left Up", clicked);
        // Clicking the Hermit, who takes no orders, keeps the Squire selected.
        Play.Run("mouse Hermit");
        Assert.Equal(Ch("Squire"), Level.SelectedCharacter);
    }

    // ------------------------------------------------------------------ 3 mouse movement

    [Fact]
    public void ClickingAnAllowedArrowMovesTheSelectedKnightAndBlockedOnesAreNotClickable()
    {
        Open("Level2-3");
        Play.Run("mouse Squire");
        Assert.Contains("clickable: move0-1 move-1-0", Play.Output.ToString());
        Play.Run("mouse Squire/move1-0"); // water to the east: no arrow to click
        Assert.Equal((2, 0), At("Squire"));
        // The clicked arrow moves the Squire from (2,0) to (2,1) and counts as one move.
        var moved = Play.Run("mouse Squire/move0-1");
        Assert.Contains("Squire at (2,1) facing N (selected)", moved);
        Assert.Contains("Moves used: 1", moved);
    }

    [Fact]
    public void WithMouseMovementOffTheArrowsAreNotClickable()
    {
        Open("Level2-3");
        // The setting is switched off after the level opened; both clicks then leave the Squire on
        // its start tile.
        GameManager.instance.MouseMovementEnabled = false;
        Play.Run("mouse Squire", "mouse Squire/move0-1");
        Assert.Equal((2, 0), At("Squire"));
    }

    // ------------------------------------------------------------------ 9 teleporters

    [Fact]
    public void ATeleporterMovesItsTaggedKnightHandsOverControlPointsTheCameraAndIsACheckpoint()
    {
        Open("Level2-3");
        // Two steps up take the Squire onto the teleporter, which lands it on (4,0) and moves the
        // camera.
        var shown = Play.Run("press NextCharacter", "up", "up");
        Assert.Contains("Squire at (4,0) facing N (selected)", shown);
        // The newline right after facing S makes the match fail if the line went on with
        // (selected), so at this point the Hermit is not the selected one.
        Assert.Contains("Hermit at (4,3) facing S\n", shown.Replace("\r", ""));
        Assert.Contains("[level] camera goes to TeleportCameraTarget", shown);
        Assert.Contains("Hermit at (4,3) facing S (selected)", Play.Run("press NextCharacter"));
        Play.Run("down", "press ResetLevel"); // back to the checkpoint, not the start
        Assert.Equal((4, 0), At("Squire"));
        Assert.Equal((4, 3), At("Hermit"));
    }

    [Fact]
    public void TheTeleporterIgnoresKnightsWithoutItsTag()
    {
        Open("Level2-3");
        // The Knight ends where its four steps take it, (2,2), and show still lists a character as
        // not controlled, so control was not handed over.
        Play.Run("up", "up", "right", "right");
        Assert.Equal((2, 2), At("Knight"));
        Assert.Contains("[not controlled]", Play.Run("show"));
    }

    // ------------------------------------------------------------------ 10 goals and the win

    [Fact]
    public void WhenEveryGoalHoldsAKnightTheLevelIsWonWithMusicUnlockSaveCelebrationAndEndScreen()
    {
        Play = new Play();
        // Progress is set up by hand: a save slot is picked, four assets are unlocked and the
        // level select is opened directly. Settle lets that transition finish before the clicks.
        Play.Run("click Play", "click Slot1");
        foreach (var c in new[] { Scenes.Assets.TutorialDone, Scenes.Assets.L11, Scenes.Assets.L12, Scenes.Assets.L21 }) UnlockManager.Unlock(c);
        SceneStack.Instance.TransitionToScene(Scenes.LevelSelect);
        Play.Host.Settle();
        Play.Run("click World2Button", "click PlayLevel2-3");
        var oneGoal = Play.Run("up", "up", "up");
        Assert.Contains("Goal at (0,3) reached", oneGoal);
        Assert.DoesNotContain("WIN", oneGoal);
        var won = Play.Run("press NextCharacter", "up", "up", "up");
        Assert.Contains("[audio] MusicPlayer: goal_fanfare", AudioSource.HostLog);
        Assert.Contains("[text] Cheer: Hooray! Both goals held!", won);
        // The two seconds let the end screen appear with its three-star feedback.
        won += Play.Run("wait 2");
        Assert.Contains("[text] Feedback3: ***", won);
        Assert.Contains("[level] WIN", won);
        Assert.True(UnlockManager.IsUnlocked(Scenes.Assets.L23));
        // At least one file under the data folder has content, so the progress was written out.
        Assert.Contains(System.IO.Directory.EnumerateFiles(Play.DataFolder, "*", System.IO.SearchOption.AllDirectories), f => System.IO.File.ReadAllText(f).Length > 0);
        Assert.Contains("Level2-3: complete", Play.Run("click Feedback3"));
    }

    [Fact]
    public void AGoalSteppedOffIsNoLongerReachedWhenTheEndSignalSendsTheKnightsAway()
    {
        Open("Level2-3");
        Play.Run("press NextCharacter", "up", "up", "press NextCharacter", "down", "down", "up"); // the Hermit on the island goal and off
        var shown = Play.Run("press NextCharacter", "up", "up", "up", "press NextCharacter", "up", "wait 0.8");
        Assert.Contains("[level] Squire gone", shown);
        Assert.DoesNotContain("Hermit gone", shown); // he is turned into a pig later instead
    }

    // ------------------------------------------------------------------ 11 AI

    [Fact]
    public void AnAIOnlyLevelPlaysItselfToTheWinEachKnightByItsOwnRule()
    {
        // Five one-second waits give the AI time to play the level through to the win with no
        // player input.
        var shown = Open("Level2-4") + Play.Run("wait 1", "wait 1", "wait 1", "wait 1", "wait 1");
        Assert.Contains("[level] WIN", shown);
        Assert.Equal((2, 3), At("Walker"));  // up, waits, glance, trigger, forward, turn right, forward, turn left
        Assert.Equal((4, 3), At("Marcher")); // forward until blocked, then stays
        Assert.Matches(@"Pacer at \(6,\d\) facing S \[AI\]", shown);  // back the other way at the end
        Assert.Matches(@"Turner at \(8,\d\) facing S \[AI\]", shown); // a U-turn when ahead and right are blocked
        Assert.Contains("[text] BellSign: Ding! The bell rings.", shown); // the trigger move, handled once
        // The Walker's trigger flag is cleared again once the trigger move has been handled.
        Assert.False(Ch("Walker").TriggerSet);
    }

    [Fact]
    public void AnInstantMoveAtTheEndOfANonLoopingMoveListStillRuns()
    {
        Open("Level2-4");
        // Cast to IList so the test can reorder the moves without naming their element type.
        var moves = (System.Collections.IList)Kit.Get(Ch("Walker").AIBehaviour, "Moves");
        var ringBell = moves[3];
        moves.RemoveAt(3);
        moves[moves.Count - 1] = ringBell; // last, after the final step, and taking no turn of its own
        // With a zero duration the bell move takes no time, yet the bell must still ring within
        // the five waits.
        Kit.Set(ringBell, "_Duration", 0);
        Assert.Contains("[text] BellSign: Ding! The bell rings.", Play.Run("wait 1", "wait 1", "wait 1", "wait 1", "wait 1"));
    }

    [Fact]
    public void AnEndScreenWithoutAButtonPlaysTheLevelEndSoundAndLeavesByItself()
    {
        // Five seconds bring the end screen, which has no button, along with its text and the
        // level_end sound.
        var shown = Open("Level2-4") + Play.Run("wait 5");
        Assert.Contains("[text] ClockworkEndText: The clockwork winds down.", shown);
        Assert.Contains("[audio] GameManager: level_end", AudioSource.HostLog);
        // Three more seconds and the level's scene is unloaded without any click.
        shown = Play.Run("wait 3");
        Assert.Contains("[scene] - Level2-4", shown);
    }

    [Fact]
    public void AMirrorKnightFollowsThePlayersMoveTheOtherWayInTheSameTurn()
    {
        Open("Level2-5");
        // Echo moves the other way in the same turn: up takes it to (2,1), down back to (2,2), and
        // right to (1,2).
        Play.Run("up");
        Assert.Equal((2, 1), At("Echo"));
        Play.Run("down");
        Assert.Equal((2, 2), At("Echo"));
        Play.Run("right");
        Assert.Equal((1, 2), At("Echo"));
    }

    [Fact]
    public void ToggleableAIRunsTheSentryAndStopsItGivingControlBack()
    {
        Open("Level2-5");
        Play.Run("click RunAI");
        Assert.True(Level.AIControlled);
        Assert.NotEqual((3, 0), At("Sentry"));
        Play.Run("click StopAI");
        var stopped = At("Sentry");
        // After StopAI the Sentry stays put through two seconds and a move, and the up goes to the
        // player's Knight, from (0,0) to (0,1).
        Play.Run("wait 2", "up");
        Assert.Equal(stopped, At("Sentry"));
        Assert.Equal((0, 1), At("Knight"));
    }

    // ------------------------------------------------------------------ 12 undo, reset, hint, counter

    [Fact]
    public void UndoResetAndTheirUndoAndTheMoveCounter()
    {
        Open("Level2-3");
        // Two ups give 2, and Undo brings it back to 1. ResetLevel counts as a move of its own, so
        // the count is 2 with the Knight at (0,0). Undoing the reset restores (0,1) with 1.
        Assert.Contains("Moves used: 2", Play.Run("up", "up"));
        Assert.Contains("Moves used: 1", Play.Run("press Undo"));
        Assert.Contains("[audio] GameManager: undo", AudioSource.HostLog);
        Assert.Contains("Moves used: 2", Play.Run("press ResetLevel")); // the reset takes the next count
        Assert.Equal((0, 0), At("Knight"));
        Assert.Contains("Moves used: 1", Play.Run("press Undo"));
        Assert.Equal((0, 1), At("Knight"));
    }

    [Fact]
    public void HoldingUndoRepeats()
    {
        Open("Level2-3");
        // Four moves, then Undo held for 1.2 s; the repeats undo all four, so the Knight is at
        // (0,0) once the button is released and the game settles.
        Play.Run("up", "up", "up", "right");
        var player = Rewired.ReInput.players.GetPlayer(0);
        player.HostSetButton("Undo", true);
        Play.Host.Wait(1.2f);
        player.HostSetButton("Undo", false);
        Play.Host.Settle();
        Assert.Equal((0, 0), At("Knight"));
    }

    [Fact]
    public void TheUndoHintShowsOnlyWhenNoGoalCanBeReached()
    {
        Open("Level2-5");
        // Up then down leaves a goal reachable, so nine seconds pass with no hint. After right no
        // goal can be reached, and the hint shows.
        Assert.DoesNotContain("Stuck?", Play.Run("up", "down", "wait 9"));
        var stuck = Play.Run("right", "wait 9");
        Assert.Contains("[text] UndoHintText: Stuck? Press Undo to take back moves.", stuck);
        Play.Run("press Undo");
        Assert.Equal((0, 0), At("Knight"));
    }

    // ------------------------------------------------------------------ 13 pause

    [Fact]
    public void PauseOpensBlocksLevelInputOpensOptionsAndExitsToTheLevelSelect()
    {
        Open("Level2-3");
        Assert.Contains("[text] PauseTitle: Paused", Play.Run("press Pause"));
        // With the pause menu open, the level does not take the up, so the Knight stays at (0,0).
        Play.Run("up");
        Assert.Equal((0, 0), At("Knight"));
        Assert.Contains("[scene] + Options", Play.Run("click PauseOptions"));
        // Back closes Options and returns focus to the pause menu, where down selects
        // PauseControls.
        Assert.Contains("[selected] PauseControls", Play.Run("press Back", "down"));
        Assert.Contains("[scene] + Controls", Play.Run("click PauseControls"));
        // Back closes Controls, then a second Pause press closes the pause menu.
        Play.Run("click Back", "press Pause");
        Assert.False(GameManager.instance.InLevelUI.PauseMenuActive);
        Play.Run("press Pause");
        Assert.Contains("[scene] + LevelSelect", Play.Run("click ExitToLevelSelect"));
    }

    [Fact]
    public void ClearPlayerDataFromThePauseMenuForgetsTheUnlocks()
    {
        Open("Level2-3");
        UnlockManager.Unlock(Scenes.Assets.L11);
        Play.Run("click ClearPlayerData"); // closed menu: ignored
        Assert.True(UnlockManager.IsUnlocked(Scenes.Assets.L11));
        Play.Run("press Pause", "click ClearPlayerData");
        Assert.False(UnlockManager.IsUnlocked(Scenes.Assets.L11));
    }

    // ------------------------------------------------------------------ 14 seasonal objects

    [Fact]
    public void OnlyTheLevelsSeasonAndTimeOfDayDecorIsShown()
    {
        var shown = Open("Level2-3");
        // The newline after Lantern makes sure no other seasonal object is listed after it.
        Assert.Contains("[level] seasonal shown: Snowman Lantern\n", shown.Replace("\r", ""));
        // Inactive children are searched too, so the Parasol is found, and it must be switched
        // off.
        Assert.False(Level.GetComponentsInChildren<SeasonalObject>(true).First(o => o.name == "Parasol").gameObject.activeSelf);
    }
}
