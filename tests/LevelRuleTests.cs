/*
 * Each test opens a named level through a new Play, drives it with typed commands, stick axes or
 * direct calls, and reads the result from the level's current state, the shown text or a step's
 * refusal reason. The helpers all go through Level.LastInitializedLevel, so they act on the level
 * opened last, and they find characters by GameObject name. Positions are compared as (column,
 * row, height) tuples built by At. Refusals are read with CanMove, which gives a verdict for one
 * direction. Stick input is written straight into player 0's axes and set back to zero by each
 * test that holds one.
 */
using System.Linq;
using CalmeTec;
using Example;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 11, jobs 1 and 4-8: moving, walls and support, stacking, mud, capes and drawbridges in the
/// start's levels, played with typed moves; each refused move is checked for its reason.
/// </summary>
public class LevelRuleTests
{
    /// <summary>
    /// Replaced on each Open, so a test that opens a level a second time drives the new one from
    /// then on.
    /// </summary>
    Play Play;
    Level Level => Level.LastInitializedLevel;

    /// <summary>Opens a level as the level select does, from the title.</summary>
    void Open(string level)
    {
        Play = new Play();
        Play.OpenLevel(level);
    }

    Character Ch(string name) => Level.AllCharacters.First(c => c.name == name);

    CharacterState State(string name) => (CharacterState)Level.CurrentState.GetStateForObject(Ch(name));

    /// <summary>Tile column, row and grid height of a character.</summary>
    (int, int, int) At(string name)
    {
        // GridPivot counts half tiles in x and z but whole height units in y, so a pivot of (8, 0,
        // 6) reads as column 4, row 3, height 0.
        var p = State(name).GridPivot;
        return (p.x / 2, p.z / 2, p.y);
    }

    void Select(string name) => Level.SwitchCharacter(Ch(name));

    /// <summary>
    /// The verdict for one step from the character's present tile, as a DisallowMoveReason,
    /// compared with what playing the move does.
    /// </summary>
    DisallowMoveReason Reason(string name, Vector2Int dir) => Ch(name).CanMove(dir);

    static void Axis(string axis, float value) => ReInput.players.GetPlayer(0).HostSetAxis(axis, value);

    /// <summary>
    /// One press: the axis is held for a frame so the press is read, then zeroed for a frame, so
    /// two taps in a row on the same axis, like the two -1 taps below, count as two presses and not
    /// one held stick.
    /// </summary>
    void Tap(string axis, float value)
    {
        Axis(axis, value);
        Play.Host.Frame();
        Axis(axis, 0);
        Play.Host.Frame();
    }

    // ------------------------------------------------------------------ 1 move

    [Fact]
    public void AKeyPressMovesTheKnightOneTileRelativeToTheCamera()
    {
        Open("Level1-1");
        string shown = Play.Run("up");
        Assert.Contains("[level] Knight at (0,1) facing N (selected)", shown);
        Assert.Contains("Moves used: 1", shown);

        // The camera turned to look east: "up" now walks east.
        Camera.main.transform.parent.rotation = Quaternion.Euler(0, 90, 0);
        // With the camera turned, "left" walks north: the knight goes from (0,1) to (0,2).
        Play.Run("left");
        Assert.Equal((0, 2, 0), At("Knight"));
    }

    [Fact]
    public void AStickHeldBetweenTheThresholdsStartsNoMoveButKeepsAHeldOne()
    {
        Open("Level2-2");
        Select("Iron");
        // 0.55 lies between the two thresholds: held for 1.5 s it starts nothing, so Iron stays at
        // its start, (3,2).
        Axis("MoveHorizontal", 0.55f);
        Play.Host.Wait(1.5f);
        Assert.Equal((3, 2, 0), At("Iron"));
        // A full push for one frame starts a move right; easing back to 0.55 keeps it held, so
        // moves repeat until the release, two steps from (3,2) to (5,2).
        Axis("MoveHorizontal", 1);
        Play.Host.Frame();
        Axis("MoveHorizontal", 0.55f);
        Play.Host.Wait(1.5f);
        Axis("MoveHorizontal", 0);
        Play.Host.Settle();
        Assert.Equal((5, 2, 0), At("Iron"));
    }

    [Fact]
    public void PressesDuringAMoveAreQueuedUpToThree()
    {
        Open("Level2-2");
        Select("Iron");
        // The first tap starts a move and the next three are queued: up, right, up, left take Iron
        // from (3,2) to (3,4); the fifth tap, a second left, finds the queue full.
        Tap("MoveVertical", 1);
        Tap("MoveHorizontal", 1);
        Tap("MoveVertical", 1);
        Tap("MoveHorizontal", -1);
        Tap("MoveHorizontal", -1); // a fourth press is dropped
        Play.Host.Settle();
        Assert.Equal((3, 4, 0), At("Iron"));
    }

    [Fact]
    public void APressPastEightyPercentOfAMoveSkipsToTheNextMove()
    {
        Open("Level2-2");
        Select("Iron");
        Tap("MoveVertical", 1);
        Play.Host.Frames(8); // the 0.4 s move is past 80 %
        Assert.True(Level.LastSuccessfulPlayerMoveAction.Progress > 0.8f);
        Tap("MoveHorizontal", 1);
        // The right press takes over at once: the current move already ends at pivot (8,0,6), tile
        // (4,3), one tile right of where the up move ends, (3,3).
        Assert.Equal(new Vector3Int(8, 0, 6), Ch("Iron").Mover.CurrentMoveAction.EndState.GridPivot);
    }

    [Fact]
    public void SkippingToAMarkerPassesAnEarlierOneAndLeavesATrackThatAlreadyReachedIt()
    {
        Play = new Play(start: false);
        // The sequencer runs on a GameObject of its own, with no level opened.
        var sequencer = new GameObject("Sequencer").AddComponent<ActionSequencer>();
        // Two markers on track 0 followed by a wait, so skipping to the second one has to pass the
        // first.
        sequencer.SyncTrack(0, "first");
        sequencer.SyncTrack(0, "second");
        sequencer.QueueWaitWithDuration(0, 5, true);
        Assert.True(sequencer.SkipToNextSyncMarker(0, "second"));
        Assert.False(sequencer.IsTrackComplete(0)); // the wait after the marker is left

        // Tracks 1 and 2 share one marker, and only track 2 gets a wait after it.
        sequencer.SyncTracks(new System.Collections.Generic.List<int> { 1, 2 }, "joined");
        sequencer.QueueWaitWithDuration(2, 5, true);
        Play.Host.Frame(); // track 2 completes the marker and drops its copy; track 1 drops its own next frame
        Assert.True(sequencer.SkipToNextSyncMarker(1, "joined"));
        // Track 2 still holds its wait, so skipping track 1 leaves track 2 unfinished.
        Assert.False(sequencer.IsTrackComplete(2));
    }

    // ------------------------------------------------------------------ 4 walls, support, ramps, doors

    [Fact]
    public void WallsWaterAndTheVoidRefuseASteps()
    {
        Open("Level1-1");
        // The knight starts at (0,0): left of it is the void, and after one step up, right of it
        // is water.
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Knight", Vector2Int.left)); // void
        Play.Run("up");
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Knight", Vector2Int.right)); // water
        // A refused typed move is reported through the refuse_step sound; after one more step up
        // the knight stays on (0,2).
        string shown = Play.Run("up", "right");
        Assert.Contains("[audio] Knight: refuse_step", AudioSource.HostLog); // the wall
        Assert.Equal((0, 2, 0), At("Knight"));
    }

    [Fact]
    public void RampsRaiseAndLowerOnlyInTheirDirectionAndLowWallsDontBlock()
    {
        Open("Level2-1");
        Play.Run("up", "right");
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Knight", Vector2Int.down)); // onto the ramp's side
        Play.Run("up");
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Knight", Vector2Int.right)); // the tall edge wall

        Open("Level2-1");
        Play.Run("right");
        // Reopened from its start state, one step right climbs the ramp to height 1.
        Assert.Equal((2, 0, 1), At("Knight"));
        Play.Run("right"); // over the low edge wall, its top at the destination
        Assert.Equal((3, 0, 2), At("Knight"));
    }

    [Fact]
    public void AOneWayDoorLetsMovesThroughOnlyInItsOpenDirection()
    {
        Open("Level2-1");
        Select("Squire");
        Play.Run("up");
        Assert.Equal((4, 1, 0), At("Squire"));
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Squire", Vector2Int.down));
    }

    // ------------------------------------------------------------------ 5 stacking and falling

    [Fact]
    public void AKnightStandsOnAnotherWhoseHeadGoesDownAndWhoCantMoveThen()
    {
        Open("Level2-1");
        // Three steps right climb onto the squire at (4,0): the knight stands at height 2 with its
        // cape on (3,0), also at height 2.
        string shown = Play.Run("right", "right", "right");
        Assert.Contains("[level] Knight at (4,0, h2) facing E (selected) cape (3,0, h2)", shown);
        Assert.Contains("[level] Squire at (4,0) facing N head down", shown);
        // While it carries the knight the squire's steps are refused with SupportingOtherObject,
        // and playing one only sounds refuse_step.
        Assert.Equal(DisallowMoveReason.SupportingOtherObject, Reason("Squire", Vector2Int.up));
        Select("Squire");
        Play.Run("up");
        Assert.Contains("[audio] Squire: refuse_step", AudioSource.HostLog);
    }

    [Fact]
    public void AKnightLosesBalanceSidewaysWhenItsSupportTriesToMoveAcrossItsFacing()
    {
        Open("Level2-1");
        Play.Run("right", "right", "right");
        var animator = Ch("Knight").GetComponent<Animator>();
        Select("Squire");
        // The knight faces east and the squire tries to go north, across that facing, which sets
        // LoseBalanceSideways on the knight's animator.
        Play.Run("up");
        Assert.Equal("LoseBalanceSideways", animator.HostTriggers.Last());
    }

    [Fact]
    public void ACapeTileLeftWithNothingBelowFallsAndTearsOff()
    {
        Open("Level2-1");
        Play.Run("right", "right", "right", "right");
        // The cape piece is kept before the squire moves, so its height can still be read once the
        // log shows it torn off and fallen to 0.
        var tile = Ch("Knight").Cape.NextCapePiece;
        Select("Squire");
        string shown = Play.Run("up");
        Assert.Contains("[level] Knight at (5,0, h2) facing E cape torn off", shown);
        Assert.Equal(0, Level.CurrentState.GetStateForObject(tile).GridPivot.y);
    }

    // ------------------------------------------------------------------ 6 mud and puddles

    [Fact]
    public void AKnightThatRefusesMudStepsOnItOnlyWhereACapeCoversIt()
    {
        Open("Level2-2");
        // The knight starts at (1,3), with mud to its left and a puddle below.
        Assert.Equal(DisallowMoveReason.NotSteppingOnDirtyTile, Reason("Knight", Vector2Int.left)); // mud
        Assert.Equal(DisallowMoveReason.NotSteppingOnDirtyTile, Reason("Knight", Vector2Int.down)); // puddle
        Play.Run("left");
        Assert.Contains("[audio] Knight: refuse_step", AudioSource.HostLog);
        Select("Squire");
        // Two squire steps up from (0,2) lay its cape over (0,3), the mud tile, so the knight can
        // step onto it there, heard as step_cape_mud.
        Play.Run("up", "up");
        Select("Knight");
        Play.Run("left");
        Assert.Contains("[audio] Knight: step_cape_mud", AudioSource.HostLog);
        Assert.Equal((0, 3, 0), At("Knight"));
    }

    [Fact]
    public void AKnightGivenATagKeepsOffTilesWithIt()
    {
        Open("Level2-2");
        Assert.Equal(DisallowMoveReason.NotSteppingOnTaggedTile, Reason("Knight", Vector2Int.right)); // the flower bed
        Play.Run("right");
        // The refused step leaves the knight on (1,3), beside the flower bed at (2,3).
        Assert.Equal((1, 3, 0), At("Knight"));
        Select("Lord");
        // From (4,1) the lord walks (3,1), (2,1), (2,2) and ends on the bed at (2,3).
        Play.Run("left", "left", "up", "up"); // others walk onto it
        Assert.Equal((2, 3, 0), At("Lord"));
    }

    [Fact]
    public void AKnightWithoutPlayerControlRefusesAPlayerMove()
    {
        Open("Level2-3");
        Assert.Equal(DisallowMoveReason.Allowed, Reason("Hermit", Vector2Int.down)); // the way is free
        // CanMove finds the way free; only the queueing call refuses, for lacking control, so the
        // Hermit stays on (4,3).
        Assert.Equal(DisallowMoveReason.ControlDisabled, Level.TryQueuePlayerMove(Ch("Hermit"), Vector2Int.down, 0));
        Assert.Equal((4, 3, 0), At("Hermit"));
    }

    // ------------------------------------------------------------------ 7 capes

    [Fact]
    public void AClothCapeFollowsTileByTileAndCantBeTurnedBackOver()
    {
        Open("Level2-2");
        Select("Squire");
        Assert.Equal(DisallowMoveReason.CantTurn180WithCape, Reason("Squire", Vector2Int.down));
        // Starting at (0,2), the squire steps up twice to (0,4) and its cape lies on the two tiles
        // it left.
        Assert.Contains("[level] Squire at (0,4) facing N (selected) cape (0,3) (0,2)", Play.Run("up", "up"));
    }

    [Fact]
    public void SomeoneStandingOnACapePinsItsOwnerAndATearerTearsIt()
    {
        Open("Level2-2");
        Select("Squire");
        Play.Run("up", "up");
        Select("Knight");
        Play.Run("left");
        // The knight now stands on the squire's cape at (0,3), which pins the squire.
        Assert.Equal(DisallowMoveReason.CharacterStandingOnCape, Reason("Squire", Vector2Int.right));

        Select("Lord");
        // From (4,1) the lord goes (3,1), (2,1), (2,2), (1,2) and ends at (0,2), the cape's last
        // tile.
        Play.Run("left", "left", "up", "left", "left"); // the lord (a tearer) onto the squire's cape end
        Select("Knight");
        // The knight steps back to (1,3), off the cape, so only the lord holds it; the squire's
        // step east tears the held end away and leaves one piece at (0,4).
        Play.Run("right");
        Select("Squire");
        Assert.Contains("[level] Squire at (1,4) facing E (selected) cape (0,4)", Play.Run("right"));
    }

    [Fact]
    public void AnUntearableCapeRefusesAMoveThatWouldTearIt()
    {
        Open("Level2-2");
        Select("Lord");
        Play.Run("left");
        Assert.Equal(DisallowMoveReason.UntearableCapeWouldTear, Reason("Iron", Vector2Int.up));
    }

    [Fact]
    public void ARigidCapeFollowsAndStandsInTheWayLikeAKnight()
    {
        Open("Level2-2");
        Select("Lord");
        // The lord's rigid cape stays on the tile it left, (4,1).
        Assert.Contains("[level] Lord at (3,1) facing W (selected) cape (4,1)", Play.Run("left"));
        Select("Iron");
        // Iron goes from (3,2) to (4,2); the tile south of it holds the lord's cape piece, which
        // blocks like a character.
        Play.Run("right");
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Iron", Vector2Int.down)); // the page at (4,1)
    }

    // ------------------------------------------------------------------ 8 drawbridges

    [Fact]
    public void ADrawbridgeGoesDownUnderAKnightAndUpWhenLeftOpeningOnlyFromItsSide()
    {
        Open("Level2-1");
        Play.Run("up", "up");
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Knight", Vector2Int.up)); // raised, opens south
        // Going round by the left, the knight steps onto the bridge at (0,3) and it lowers under
        // it.
        string shown = Play.Run("left", "up");
        Assert.Contains("[level] Drawbridge at (0,3) down", shown);
        Assert.Contains("[audio] Drawbridge: bridge_down", AudioSource.HostLog);
        // Stepping off raises that bridge again; coming down from (1,4) onto (1,3) lowers the
        // second bridge.
        shown = Play.Run("up", "right");
        Assert.Contains("[level] Drawbridge at (0,3) up", shown);
        Assert.Contains("[level] Drawbridge at (1,3) down", Play.Run("down"));
    }

    [Fact]
    public void ADrawbridgeRefusesTheTagsItIsSetTo()
    {
        Open("Level2-1");
        Select("Squire");
        Play.Run("up", "up", "right");
        // Up, up, right take the squire to (5,2), where the bridge north of it refuses the step.
        Assert.Equal((5, 2, 0), At("Squire"));
        Assert.Equal(DisallowMoveReason.NotPassable, Reason("Squire", Vector2Int.up));
    }
}
