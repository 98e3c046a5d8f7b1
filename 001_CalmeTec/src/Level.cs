/*
 * Runs a turn-based grid puzzle level. At Start it gathers the level objects and characters,
 * commits the first LevelState to the undo history and selects a player-controlled character. Each
 * turn is worked out by EvaluateTurn as a chain of states: player and AI moves, on-move reactions,
 * after-move reactions, cape drops and vertical layer drops. Every stage applies its start state
 * to the scene so that Grid3 queries see current positions, while the resulting actions are queued
 * on track 0 of an ActionSequencer, followed by an undo-history commit and a "turnEnd" sync marker
 * that Undo and ResetToInitial skip to. Player moves, failed moves, undos and resets are recorded
 * to a PlayerActionLog, which is written on a win or on unload, and the auto tester can replay
 * those logs.
 */
using CalmeTec;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

/// <summary>
/// Grid3 is required because the Grid property reads it from this same object, and every movement,
/// support and floor query below goes through it.
/// </summary>
[RequireComponent(typeof(Grid3))]
[DisallowMultipleComponent]
public class Level : AutoTestActor
{
    /// <summary>
    /// May be null: GetLevelMusicId, the undo-reminder delay and the win log message each check it
    /// before use.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private LevelMetadata _Metadata = null;

    [SerializeField]
    private UIFullscreenEaser _OverrideLevelEndUI = null;

    /// <summary>
    /// Index into AllCharacters of SelectedCharacter, or -1 when nothing is selected;
    /// SwitchCharacter(int) does nothing while it is -1, so every path that changes the selection
    /// also updates this index.
    /// </summary>
    private int SelectedCharacterIndex = 0;

    /// <summary>
    /// Goal components under this object, found on first use; ReachedGoal declares a win only when
    /// all of them report reached.
    /// </summary>
    private LazyInitComponentsInChildren<Goal> _Goals = new LazyInitComponentsInChildren<Goal>();

    /// <summary>
    /// A move spans this many grid units horizontally, so a move from x=0 to the right lands at x=2
    /// and passes the midpoint cell at x=1; ReserveLevelVerticalLayers also walks tiles in steps of
    /// this size.
    /// </summary>
    public const int GamePlayStepLength = 2;

    /// <summary>
    /// Created in Awake so that it exists before Start commits the first state; its Latest entry is
    /// CurrentState and its ActionCount feeds MoveCounter.
    /// </summary>
    private HistoryManager StateHistory;

    /// <summary>
    /// Compared with a target state before calling Apply, so that a state that is already applied
    /// is not applied again; GetObjectsSupportedBy reads vertical layers from it.
    /// </summary>
    public LevelState AppliedState;

    /// <summary>
    /// Seconds of waiting queued on track 0 at Start for AI-controlled levels; Update starts the
    /// first AI turn only once track 0 is complete, so this delays the first AI turn.
    /// </summary>
    [SerializeField]
    private float _AIStartDelay = 1;
    [SerializeField]
    [FormerlySerializedAs("AIControlled")]
    private bool _AIControlled = false;
    /// <summary>
    /// Caps the recorded gap between two replayed actions: a gap of 12 seconds in the log is
    /// replayed as a 5-second wait with the default value.
    /// </summary>
    [SerializeField]
    private float MaxWaitBetweenReplayActionsSeconds = 5;

    /// <summary>
    /// Captured at the end of Start's selection loop and reselected by ResetToInitial.
    /// </summary>
    private Character InitialSelectedCharacter = null;
    private Character _SelectedCharacter = null;

    /// <summary>
    /// Added as a component in Start, so IsTurnInProgress, Update and the turn-queuing methods rely
    /// on Start having run.
    /// </summary>
    [NonSerialized]
    public ActionSequencer ActionSequencer;

    [NonSerialized]
    public bool HasSelectedFirstCharacter = false;
    /// <summary>
    /// Created in Start from the initial state and created again after a reset that follows a
    /// replay; nothing is recorded into it while a replay is running.
    /// </summary>
    private PlayerActionLog<LevelActionLogInitialState, LevelLogAction> CurrentRecordingActionLog = null;
    /// <summary>
    /// Non-null while ReplayCoroutine runs. While it is set, recording is suppressed and
    /// ResetToInitial is allowed even after a win.
    /// </summary>
    private Coroutine CurrentlyReplaying = null;
    /// <summary>
    /// When true, ReachedGoal does not run the normal win flow during a replay and instead resets
    /// the level on the next frame.
    /// </summary>
    private bool ResetAfterCurrentReplay = false;

    /// <summary>
    /// When set, CoordinatesHaveSupport reports support for every tile; StartTest logs an error for
    /// levels that have it on.
    /// </summary>
    [SerializeField]
    private bool AllowMovingToEmptyTiles = false;

    /// <summary>
    /// Raised after the initial state is shown, after each ChangeGameplayState and after every
    /// change of SelectedCharacter.
    /// </summary>
    [NonSerialized]
    public UnityAction OnGameplayStateOrSelectedCharacterOrOptionsChanged;

    [SerializeField]
    private bool _FadeOutMusicAfterFinished = true;

    /// <summary>
    /// One-shot flag: CommitToUndoHistory reads it and clears it, so it marks only the next
    /// committed state.
    /// </summary>
    [NonSerialized]
    public bool MarkNextUndoStateAsCheckpoint = false;

    [SerializeField]
    private SceneReference _TransitionToSceneAfterFinished;

    /// <summary>
    /// Makes a run of consecutive undos count once in DistinctUndoCounter; TryQueueTurn clears it
    /// when a new turn is queued.
    /// </summary>
    private bool IsLastOperationUndo = false;

    /// <summary>
    /// The running undo-reminder search, if any; StopUndoRemindCheck stops it before a new search
    /// starts or a turn is queued.
    /// </summary>
    private Coroutine UndoRemindCheckCoroutine = null;

    /// <summary>
    /// Each condition is passed to UnlockManager.Unlock on the first real win, but not when the win
    /// only triggers a reset after a replay.
    /// </summary>
    [SerializeField]
    [ReorderableList]
    private List<UnlockCondition> _UnlockOnAnyGoalReached;

    private LazyInitComponent<Grid3> _Grid = new LazyInitComponent<Grid3>();

    public static Level LastInitializedLevel
    {
        get
        {
            return LevelSceneInStack.LastInitializedLevel;
        }
    }

    public LevelMetadata Metadata
    {
        get
        {
            return _Metadata;
        }
    }

    public UIFullscreenEaser OverrideLevelEndUI => _OverrideLevelEndUI;

    public List<LevelObject> LevelObjects { get; private set; }

    public GameCameraMover CameraMover { get; private set; }

    public List<Character> AllCharacters { get; private set; }

    private IEnumerable<Goal> Goals
    {
        get
        {
            return _Goals.Get(this);
        }
    }

    /// <summary>
    /// Looked up under the main camera on every access; it is null when there is no main camera,
    /// which is why callers use ?. on it.
    /// </summary>
    public ClickReceiver ClickReceiver
    {
        get
        {
            return Camera.main != null ? Camera.main.GetComponentInChildren<ClickReceiver>() : null;
        }
    }

    /// <summary>
    /// Null until Start commits the first state, and also whenever the latest history entry is not
    /// a LevelState.
    /// </summary>
    public LevelState CurrentState
    {
        get
        {
            return StateHistory.Latest as LevelState;
        }
    }

    /// <summary>
    /// Set only by ReachedGoal. While it is true, Undo does nothing and ResetToInitial works only
    /// during a replay.
    /// </summary>
    public bool Win { get; private set; }

    /// <summary>
    /// Track 0 holds a queued turn's actions up to its "turnEnd" marker, so the turn counts as in
    /// progress until that track is complete.
    /// </summary>
    public bool IsTurnInProgress
    {
        get
        {
            return !ActionSequencer.IsTrackComplete(0);
        }
    }

    /// <summary>
    /// Turning AI control off starts player-controller setup (as Awake does for a level without
    /// AI), and turning it on cancels setup and drops the controller.
    /// </summary>
    public bool AIControlled
    {
        get
        {
            return _AIControlled;
        }
        set
        {
            if (value != _AIControlled)
            {
                _AIControlled = value;
                if (!_AIControlled)
                {
                    if (InitPlayerControllerCR == null)
                    {
                        InitPlayerControllerCR = StartCoroutine(InitPlayerControllerWhenRewiredReady());
                    }
                }
                else
                {
                    if (InitPlayerControllerCR != null)
                    {
                        StopCoroutine(InitPlayerControllerCR);
                        InitPlayerControllerCR = null;
                    }
                    // Without a controller, Update stops polling player input.
                    PlayerController = null;
                }
            }
        }
    }

    /// <summary>
    /// Null until Rewired is ready and the coroutine builds it, and null again once AI control is
    /// switched on.
    /// </summary>
    public LevelPlayerController PlayerController { get; private set; }

    public Character SelectedCharacter
    {
        get
        {
            return _SelectedCharacter;
        }
        set
        {
            // Assigning the current value does nothing, so no select or deselect events fire
            // twice.
            if (value != _SelectedCharacter)
            {
                if (_SelectedCharacter != null)
                {
                    _SelectedCharacter.OnCharacterDeselected?.Invoke();
                }
                _SelectedCharacter = value;
                if (_SelectedCharacter != null)
                {
                    _SelectedCharacter.OnCharacterSelected?.Invoke();
                }
                // CurrentState must already exist here, which is why Start selects a character
                // only after committing the initial state.
                CurrentState.Apply();
                OnGameplayStateOrSelectedCharacterOrOptionsChanged?.Invoke();
            }
        }
    }

    public SceneReference TransitionToSceneAfterFinished
    {
        get
        {
            return _TransitionToSceneAfterFinished;
        }
    }

    public bool FadeOutMusicAfterFinished
    {
        get
        {
            return _FadeOutMusicAfterFinished;
        }
    }

    /// <summary>
    /// Counts runs of undos plus every reset: for the sequence undo, undo, move, undo, reset the
    /// count is 3.
    /// </summary>
    public int DistinctUndoCounter { get; private set; }

    /// <summary>
    /// Also assigned inside ComputeMoveAction whenever a player move is evaluated, including by the
    /// undo-reminder search; TryQueuePlayerMove sets it to null when the move is refused.
    /// </summary>
    public CharacterMoveAction LastSuccessfulPlayerMoveAction { get; private set; }

    /// <summary>
    /// Time.time when the level started: the scene stack loads scenes additively, so
    /// Time.timeSinceLevelLoad doesn't restart with a level.
    /// </summary>
    public float StartTime { get; private set; }

    public List<UnlockCondition> UnlockOnAnyGoalReached => _UnlockOnAnyGoalReached;

    public Grid3 Grid
    {
        get
        {
            return _Grid.Get(this);
        }
    }

    /// <summary>
    /// The history is created before anything else, because later steps depend on it.
    /// </summary>
    private void Awake()
    {
        StateHistory = new HistoryManager();
        // Input setup waits for Rewired in a coroutine, so PlayerController stays null for at
        // least this frame.
        if (!AIControlled)
        {
            InitPlayerControllerCR = StartCoroutine(InitPlayerControllerWhenRewiredReady());
        }
        // A level that is not a top-level object logs an error and gets no LevelSceneInStack.
        if (transform.parent != null)
        {
            Debug.LogError("Level should be a top-level object in the scene (otherwise LevelSceneInStack won't work as intended)");
            return;
        }
        // A LevelSceneInStack is added only when no root object of the scene already carries a
        // SceneInStack.
        if (gameObject.scene.GetComponentInRootGameObjects<SceneInStack>() == null)
        {
            gameObject.AddComponent<LevelSceneInStack>().Init(this);
        }
    }

    /// <summary>
    /// Example: with LevelSelectWorldNumber 3 and only "inlevel_1" and "inlevel_2" known to the
    /// music player, it checks inlevel_3, then returns inlevel_2. World numbers of 0 or below start
    /// the search at 1, and null metadata returns "inlevel_1" without asking the music player.
    /// </summary>
    public string GetLevelMusicId()
    {
        if (Metadata != null)
        {
            // try to find music for the current world number, or the world number below down to 1
            for (int i = Mathf.Max(Metadata.LevelSelectWorldNumber, 1); i >= 1; i--)
            {
                string musicId = "inlevel_" + i;
                if (MusicPlayer.FirstInstance.HasMusic(musicId))
                {
                    return musicId;
                }
            }
        }
        return "inlevel_1";
    }

    /// <summary>
    /// Polls once per frame until Rewired is ready, then builds a controller for Rewired player 0
    /// and clears the handle so that the AIControlled setter knows no setup is pending.
    /// </summary>
    private IEnumerator InitPlayerControllerWhenRewiredReady()
    {
        while (!Rewired.ReInput.isReady)
        {
            yield return null;
        }
        var rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
        PlayerController = new LevelPlayerController(rewiredPlayer, this, 0.8f, -0.1f, 3);
        InitPlayerControllerCR = null;
    }

    /// <summary>
    /// Linear mapping where inclination 0.5 gives 0, 1 gives -26.6 and 0 gives 26.6; these three
    /// values are the only slopes GetVerticalMove reports.
    /// </summary>
    public static float SlopeInclinationToAngle(float inclination)
    {
        return -(inclination - 0.5f) * 26.6f * 2;
    }

    /// <summary>
    /// Counts the queued but not yet committed turn as well: with 4 committed actions and a turn
    /// still animating, it shows 5.
    /// </summary>
    public int MoveCounter
    {
        get
        {
            return StateHistory.ActionCount + (IsUncommittedMoveCounted ? 1 : 0);
        }
    }

    /// <summary>
    /// Order matters here: objects, camera and characters are gathered first, then the initial
    /// state is built, shown and committed, and only then is a character selected, because the
    /// SelectedCharacter setter applies CurrentState.
    /// </summary>
    public void Start()
    {
        StartTime = Time.time;
        // Only active LevelObjects, captured once; FindObjectsWithGameplayTag and
        // GetCapedForCapeInTile use this list while playing.
        LevelObjects = new List<LevelObject>(GetComponentsInChildren<LevelObject>(false));
        CameraMover = GetComponentInChildren<GameCameraMover>();
        if (CameraMover == null)
        {
            // A mover is created when the level has none. It drives the main camera's grandparent
            // transform and is moved into the level's scene so that it is unloaded with the level.
            CameraMover = new GameObject("GameCameraMover").AddComponent<GameCameraMover>();
            CameraMover.GameCamera = Camera.main.transform.parent.parent;
            SceneManager.MoveGameObjectToScene(CameraMover.gameObject, gameObject.scene);
        }
        // The camera target starts where the camera already is.
        CameraMover.TargetTransform.position = CameraMover.GameCamera.position;
        // A character is dropped only when its name starts with "Pig" and it has neither player
        // control nor an AIBehaviour. The SortPriority order decides the order in which AI
        // characters move in ComputeMoveAction, and it also decides the indices stored in action
        // logs.
        AllCharacters = GetComponentsInChildren<Character>(false)
            .Where(ch => 
                    ch.PlayerControlEnabled || ch.AIBehaviour != null || !ch.name.StartsWith("Pig")
                ).OrderBy(ch => ch.SortPriority).ToList();

        ActionSequencer = gameObject.AddComponent<ActionSequencer>();

        if (AIControlled)
        {
            // This wait keeps track 0 incomplete until the delay passes, so Update does not start
            // an AI turn before then.
            ActionSequencer.QueueWaitWithDuration(0, _AIStartDelay, false);
        }

        var state = new LevelState(this, CameraMover.TargetTransform);
        state.ApplyAndShow();
        OnGameplayStateOrSelectedCharacterOrOptionsChanged?.Invoke();

        // The initial state is committed as a checkpoint.
        MarkNextUndoStateAsCheckpoint = true;
        CommitToUndoHistory(state);

        // Rebuilt after the initial state has placed every object.
        Grid.OptimizeAccelerationStructures();

        ClickReceiver?.ClearPrimaryPointerOver();

        // select first player controlled character
        SelectedCharacterIndex = -1;
        // Keeps scanning past player-controlled characters that are IsLadylike. For the list [A
        // player and IsLadylike, B AI, C player] it selects A and then C, and each assignment
        // fires the select events. If every candidate is IsLadylike, the last one is kept; with
        // none, the index stays -1 and the selection is unchanged.
        for (int i = 0; i < AllCharacters.Count; ++i)
        {
            if (AllCharacters[i].IsPlayerControlled)
            {
                SelectedCharacterIndex = i;
                SelectedCharacter = AllCharacters[SelectedCharacterIndex];
                if (!SelectedCharacter.IsLadylike)
                {
                    break;
                }
            }
        }
        HasSelectedFirstCharacter = true;

        InitialSelectedCharacter = SelectedCharacter;

        // The log's initial state is what ReplayLog later compares against, to reject logs from
        // another layout.
        CurrentRecordingActionLog = new PlayerActionLog<LevelActionLogInitialState, LevelLogAction>(new LevelActionLogInitialState(this, state));
        UpdateMoveCounter();
    }

    /// <summary>
    /// Lazy iterator. Outside play mode LevelObjects has not been filled by Start, so the children
    /// are gathered fresh instead.
    /// </summary>
    public IEnumerable<LevelObject> FindObjectsWithGameplayTag(GameplayTag tag)
    {
        var objectsList = LevelObjects;
        if(!Application.IsPlaying(this))
        {
            objectsList = GetComponentsInChildren<LevelObject>(false).ToList();
        }
        foreach (var obj in objectsList)
        {
            if (obj.GameplayTags.Contains(tag))
            {
                yield return obj;
            }
        }
    }

    /// <summary>
    /// Updates the move counter display, applies the state unless it is already applied, rebuilds
    /// the grid acceleration structures, notifies listeners and clears pointer hover, because
    /// objects may have moved under the pointer.
    /// </summary>
    public void ChangeGameplayState(LevelState newState)
    {
        UpdateMoveCounter();
        if (AppliedState != newState)
        {
            newState.Apply();
        }
        Grid.OptimizeAccelerationStructures();
        OnGameplayStateOrSelectedCharacterOrOptionsChanged?.Invoke();
        ClickReceiver?.ClearPrimaryPointerOver();
    }

    private void UpdateMoveCounter()
    {
        Singleton<GameManager>.instance.InLevelUI.SetMoveCounter(MoveCounter);
    }

    /// <summary>
    /// Returns false when the file yields no log; otherwise it returns ReplayLog's result.
    /// </summary>
    private bool ReplayLogFromFile(string path, bool resetAfterReplay)
    {
        var log = PlayerActionLog<LevelActionLogInitialState, LevelLogAction>.ReadFromFile(path);
        if (log != null)
        {
            return ReplayLog(log, resetAfterReplay);
        }
        return false;
    }

    /// <summary>
    /// Stopping a running replay also resets the level. The level is then reset again without an
    /// undo entry, so that the comparison and the replay both start from the initial state. Returns
    /// true only once the coroutine has started.
    /// </summary>
    private bool ReplayLog(PlayerActionLog<LevelActionLogInitialState, LevelLogAction> log, bool resetAfterReplay)
    {
        if (!Application.IsPlaying(this))
        {
            Debug.LogError("Need to be in play mode to be able to replay");
            return false;
        }

        if (CurrentlyReplaying != null)
        {
            StopReplay();
        }

        ResetToInitial(false);

        var currentLevelInitialState = new LevelActionLogInitialState(this, CurrentState);
        if(!log.InitialState.Equals(currentLevelInitialState))
        {
            Debug.LogError("Cannot replay this log - the log has been recorded in a different level or a different version of the level.");
            return false;
        }

        if (log.PlayerActions.Count == 0)
        {
            Debug.LogError("Player action log is empty.");
            return false;
        }

        ResetAfterCurrentReplay = resetAfterReplay;
        CurrentlyReplaying = StartCoroutine(ReplayCoroutine(log));
        return true;
    }

    private IEnumerator ReplayCoroutine(PlayerActionLog<LevelActionLogInitialState, LevelLogAction> log)
    {
        // The first wait is zero, because the reference time starts at the first action's own
        // timestamp.
        var lastActionTime = DateTime.FromFileTimeUtc(log.PlayerActions[0].FileTimeUtc);

        // Character indices stored in the log are remapped in place from the log's initial layout
        // to the current one before any action runs.
        var initialStateComparisonData = new LevelActionLogInitialState(this, CurrentState);
        foreach(var action in log.PlayerActions)
        {
            action.ChosenCharacterIndex = initialStateComparisonData.GetCharacterIndex(log.InitialState, action.ChosenCharacterIndex);
        }

        foreach (var action in log.PlayerActions)
        {
            if (action.Type == LevelLogAction.ActionType.FailedMove && Singleton<GameManager>.instance.SkipFailedMovesInReplays)
            {
                // A skipped failed move does not advance lastActionTime, so the next wait measures
                // from the last executed action and is still capped.
                continue;
            }

            var actionTime = DateTime.FromFileTimeUtc(action.FileTimeUtc);
            yield return new WaitForSeconds(Mathf.Min(MaxWaitBetweenReplayActionsSeconds, (float)(actionTime - lastActionTime).TotalSeconds));
            // If an action cannot be executed, the level is marked won through the developer-skip
            // path, which bypasses the goal check, and the replay stops.
            if (!action.Execute(this))
            {
                Debug.LogError("Auto tester had to run developer skip due to mismatching action log on level " + gameObject.scene.name);
                ReachedGoal(null, null, isDeveloperSkip: true);
                break;
            }
            lastActionTime = actionTime;
        }
    }

    /// <summary>
    /// The level is reset before the coroutine is stopped.
    /// </summary>
    private void StopReplay()
    {
        if (CurrentlyReplaying != null)
        {
            ResetToInitial(false);
            StopCoroutine(CurrentlyReplaying);
            CurrentlyReplaying = null;
        }
    }

    /// <summary>
    /// For each auto-tile plane, visits tiles at step-aligned x and z from the rounded-up minimum
    /// to the exclusive maximum, at the plane's minimum y. Tiles whose corner id is "M", the id
    /// TileHasMud treats as mud, get vertical layer -2 reserved. Example: x bounds 3 to 8 visit x =
    /// 4 and 6.
    /// </summary>
    public void ReserveLevelVerticalLayers(VerticalLayerMap verticalLayerMap)
    {
        foreach (var plane in GetComponentsInChildren<AutoTileGrid3Plane>())
        {
            var min = plane.GridBounds.min;
            var max = plane.GridBounds.max;
            min = CeilToGameplayGridCoordinates(min);
            var tileCoordinates = min;
            for (tileCoordinates.x = min.x; tileCoordinates.x < max.x; tileCoordinates.x += GamePlayStepLength)
            {
                for (tileCoordinates.z = min.z; tileCoordinates.z < max.z; tileCoordinates.z += GamePlayStepLength)
                {
                    if (plane.GetTileCornerIdAtGridCoordinates(tileCoordinates) == "M")
                    {
                        verticalLayerMap.ReserveLayer(null, -2, tileCoordinates);
                    }
                }
            }
        }
    }

    private void ResetAnimations()
    {
        foreach (var ch in AllCharacters)
        {
            ch.ResetAnimations();
        }
    }

    /// <summary>
    /// Rounds x and z up to a multiple of the step length. C# remainders keep the sign, so -3
    /// becomes -2 and 3 becomes 4; y is left unchanged.
    /// </summary>
    private Vector3Int CeilToGameplayGridCoordinates(Vector3Int gridCoordinates)
    {
        while (gridCoordinates.x % GamePlayStepLength != 0)
        {
            gridCoordinates.x = gridCoordinates.x + 1;
        }
        while (gridCoordinates.z % GamePlayStepLength != 0)
        {
            gridCoordinates.z = gridCoordinates.z + 1;
        }
        return gridCoordinates;
    }

    /// <summary>
    /// Destination is two units along the direction, raised or lowered by any ramp at the start or
    /// end, as computed by GetVerticalMove.
    /// </summary>
    public Vector3Int GetMoveDestinationCoordinates(Vector3Int startTile, Vector2Int topDownDirection)
    {
        var verticalMove = GetVerticalMove(startTile, topDownDirection, out int _, out var _);
        return startTile + topDownDirection.FromTopDownToWorldSpace() * GamePlayStepLength + Vector3Int.up * verticalMove;
    }

    public Vector3Int GetMoveDestinationCoordinates(Vector3Int startTile, Vector2Int topDownDirection, out float destinationSlope, out Vector3Int moveMiddleCoordinates)
    {
        var verticalMove = GetVerticalMove(startTile, topDownDirection, out var rampFromStart, out destinationSlope);
        // The midpoint is one unit along the direction, shifted only by the ramp the mover starts
        // on.
        moveMiddleCoordinates = startTile + topDownDirection.FromTopDownToWorldSpace() + Vector3Int.up * rampFromStart;
        return startTile + topDownDirection.FromTopDownToWorldSpace() * GamePlayStepLength + Vector3Int.up * verticalMove;
    }

    /// <summary>
    /// Steps repeatedly in one direction while each move is allowed, testing matchFunc at each new
    /// destination and at most maxStepCount times. It returns true with the first match. Otherwise
    /// destinationCoordinates is the last pivot reached, which is the start itself when the first
    /// step is blocked.
    /// </summary>
    public bool FindDestinationMatching(List<GameplayTag> moverTags, Vector3Int startGridPivot, BoundsInt moverRelativeBounds, Vector2Int topDownDirection, Func<Level, Vector3Int, bool> matchFunc, out Vector3Int destinationCoordinates, int maxStepCount = 50)
    {
        var loopCounter = 0;

        destinationCoordinates = GetMoveDestinationCoordinates(startGridPivot, topDownDirection);
        while (CharacterCanMoveToDirection(moverTags, startGridPivot, moverRelativeBounds, destinationCoordinates) && loopCounter < maxStepCount)
        {
            ++loopCounter;
            if (matchFunc(this, destinationCoordinates))
            {
                // match found
                return true;
            }
            startGridPivot = destinationCoordinates;
            destinationCoordinates = GetMoveDestinationCoordinates(startGridPivot, topDownDirection);
        }
        destinationCoordinates = startGridPivot;
        return false;
    }

    public bool CharacterCanMoveToDirection(List<GameplayTag> moverTags, Vector3Int startTile, BoundsInt moverRelativeBounds, Vector3Int destinationCoordinates, Func<Grid3IntBox, bool> ignoreBoxContainingDestination = null)
    {
        // Direction and height change come from the offset between the two tiles. For example, a
        // destination one unit higher gives a slope direction of 1, which is passed to each
        // object's CanMoveOverObject.
        var topDownDirection = (destinationCoordinates - startTile).ToClampedTopDownDirection();
        var slopeDirectionBetweenTiles = destinationCoordinates.y - startTile.y;
        // check for walls
        // query the volume between the tiles for walls, to discover walls that would block
        // diagonal movement
        var queryBox = new BoundsInt((startTile + topDownDirection.FromTopDownToWorldSpace()), Vector3Int.zero);
        queryBox.Encapsulate(destinationCoordinates);
        foreach (var box in this.Grid.GetBoxesIntersectingInclusive(queryBox))
        {
            if (box is Wall)
            {
                // ignore walls that are below us
                if (destinationCoordinates.y < box.GridBounds.yMax)
                {
                    return false;
                }
            }
        }
        // check for other dynamic objects at destination
        var dest = moverRelativeBounds;
        // The mover's relative bounds are placed at the destination, so that large movers test
        // their whole footprint.
        dest.position += destinationCoordinates;
        IEnumerable<Grid3IntBox> boxesAtDestination = this.Grid.GetBoxesIntersectingInclusive(dest);
        // if we're pushing from behind, ignore the box that's at the destination
        if(ignoreBoxContainingDestination != null)
        {
            boxesAtDestination = boxesAtDestination.Where(obj => !ignoreBoxContainingDestination(obj));
        }
        foreach (var obj in boxesAtDestination)
        {
            var levelObj = obj as LevelObject;
            if (levelObj == null)
            {
                continue;
            }
            if(!levelObj.CanMoveOverObject(moverTags, startTile, moverRelativeBounds, topDownDirection, slopeDirectionBetweenTiles))
            {
                return false;
            }
        }
        // The support test reuses the same destination boxes, already filtered by
        // ignoreBoxContainingDestination, so a box being pushed away does not count as support.
        return CoordinatesHaveSupport(destinationCoordinates, boxesAtDestination);
    }

    /// <summary>
    /// Returns the highest top, strictly below the given height, among non-excluded LevelObjects
    /// with SupportsTileAbove, or 0 if there is none. Example: tops at 2 and 4 under y=6 give 4,
    /// and a top at 6 is ignored. excludeBox is called for every box, so callers must pass one.
    /// </summary>
    public int FindSupportBelow(Vector3Int gridCoordinates, Func<Grid3IntBox, bool> excludeBox)
    {
        var queryBox = new BoundsInt();
        // start checking at 0, checking at lower isn't needed because negative coordinates count as empty space
        var minCoordinates = gridCoordinates;
        minCoordinates.y = 0;
        queryBox.SetMinMax(minCoordinates, gridCoordinates);
        var boxesBelowUs = this.Grid.GetBoxesIntersectingInclusive(queryBox).Where((x) => !excludeBox(x));
        var supportLevel = 0;

        // find highest level-object below us, assume that whatever is supported by it will then be supported
        foreach(var box in boxesBelowUs)
        {
            if(box is LevelObject levelObject && levelObject.SupportsTileAbove)
            {
                if(box.GridBounds.yMax < gridCoordinates.y)
                {
                    if(box.GridBounds.yMax > supportLevel)
                    {
                        supportLevel = box.GridBounds.yMax;
                    }
                }
            }
        }
        return supportLevel;
    }

    public bool CoordinatesHaveSupport(Vector3Int tileCoordinates, Func<Grid3IntBox, bool> excludeBox = null)
    {
        var boxesAtTileCoordinates = this.Grid.GetBoxesContainingInclusive(tileCoordinates);
        if(excludeBox != null)
        {
            boxesAtTileCoordinates = boxesAtTileCoordinates.Where((x) => !excludeBox(x));
        }

        return CoordinatesHaveSupport(tileCoordinates, boxesAtTileCoordinates);
    }

    /// <summary>
    /// Ground with an auto-tile plane supports unless the corner id is "", "W" or "B", and Ground
    /// without one always supports. A LevelObject supports when SupportsTileAbove holds and its top
    /// is exactly at the tile's height, or when it carries a Ramp at any height.
    /// AllowMovingToEmptyTiles overrides the result.
    /// </summary>
    private bool CoordinatesHaveSupport(Vector3Int tileCoordinates, IEnumerable<Grid3IntBox> boxesContainingCoordinates)
    {
        var hasSupport = false;
        foreach(var obj in boxesContainingCoordinates)
        {
            if(obj.GetComponent<Ground>())
            {
                var autoTiles = obj.GetComponent<AutoTileGrid3Plane>();
                if (autoTiles != null)
                {
                    var type = autoTiles.GetTileCornerIdAtGridCoordinates(tileCoordinates);
                    if (type != "" && type != "W" && type != "B")
                    {
                        hasSupport = true;
                    }
                }
                else
                {
                    hasSupport = true;
                }
            }
            var levelObj = obj as LevelObject;
            if(levelObj != null)
            {
                if ((!levelObj.SupportsTileAbove || obj.GridBounds.yMax != tileCoordinates.y)
                    && obj.GetComponent<Ramp>() == null)
                {
                    continue;
                }
                hasSupport = true;
            }
        }

        if (AllowMovingToEmptyTiles)
        {
            return true;
        }
        return hasSupport;
    }

    /// <summary>
    /// Flat boxes, with zero width in x or z, have a zero-area intersection with anything, so the
    /// callers below accept them on inclusive contact alone.
    /// </summary>
    private static bool BoxHasZeroXZArea(Grid3IntBox box)
    {
        var size = box.GridBounds.size;
        return size.x == 0 || size.z == 0;
    }

    private static bool XZIntersectionIsZeroSize(BoundsInt boxA, BoundsInt boxB)
    {
        var intersection = boxA.GetIntersection(boxB);
        return intersection.size.x == 0 || intersection.size.z == 0;
    }

    /// <summary>
    /// BoundsInt is a struct, so flattening supportBox to its top face changes only the local copy.
    /// A box counts only if its bottom lies on that face and its x/z overlap has area. A neighbour
    /// spanning x 2..4 next to a support spanning x 0..2 shares only an edge and is left out,
    /// unless either box is flat.
    /// </summary>
    public IEnumerable<Grid3IntBox> GetBoxesOnTopOf(BoundsInt supportBox, Grid3IntBox excludeBox = null)
    {
        supportBox.yMin = supportBox.yMax;
        bool supportBoxHasZeroXZArea = supportBox.size.x == 0 || supportBox.size.z == 0;
        return this.Grid.GetBoxesIntersectingInclusive(supportBox).Where((x) =>
        x != excludeBox
        && x.GridBounds.yMin == supportBox.yMax
        && (supportBoxHasZeroXZArea || BoxHasZeroXZArea(x) || !XZIntersectionIsZeroSize(x.GridBounds, supportBox)));
    }

    /// <summary>
    /// Same overlap rule as GetBoxesOnTopOf, but it keeps boxes whose top touches centerBox's
    /// bottom or whose bottom touches its top.
    /// </summary>
    public IEnumerable<Grid3IntBox> GetBoxesVerticallyAdjacent(BoundsInt centerBox, Grid3IntBox excludeBox = null)
    {
        bool centerBoxHasZeroXZArea = centerBox.size.x == 0 || centerBox.size.z == 0;
        return this.Grid.GetBoxesIntersectingInclusive(centerBox).Where((x) =>
        x != excludeBox
        && (x.GridBounds.yMax == centerBox.yMin || x.GridBounds.yMin == centerBox.yMax)
        && (centerBoxHasZeroXZArea || BoxHasZeroXZArea(x) || !XZIntersectionIsZeroSize(x.GridBounds, centerBox)));
    }

    /// <summary>
    /// Two passes. The first handles a drawbridge, which ends the search with an empty result, and
    /// handles capes that lie directly on the support, possibly setting aboveSupport from a cape
    /// left unsupported. The second pass then adds Characters and RigidCapeTiles, so aboveSupport
    /// is final before they are tested. When the support has no height, anything on a higher
    /// vertical layer is carried; otherwise only boxes on layer aboveSupport are carried, which
    /// stays 0 unless a cape sets it.
    /// </summary>
    public List<LevelObject> GetObjectsSupportedBy(LevelObject support, bool includeAllCapes = false)
    {
        var supportStartLayer = AppliedState.GetStateForObject(support).VerticalLayer;
        var result = new List<LevelObject>();

        // find all boxes having zero x/z area, but intersecting with our support's top area
        var supportBox = support.GridBounds;
        var supportHeight = supportBox.size.y;
        supportBox.yMin = supportBox.yMax;

        var boxesOnTopOfSupport = GetBoxesOnTopOf(supportBox, excludeBox: support);

        var aboveSupport = 0;

        foreach (var box in boxesOnTopOfSupport)
        {
            // if a drawbridge is directly above, then all other boxes are handled by the drawbridge
            if(box as Drawbridge != null)
            {
                result.Clear();
                return result;
            }
            // find all capes that will be displaced - but lets only call ComputeUnsupportedCapeDrop if they're above sink level or second shallow layer
            if (box is ClothCapeTile capeTile && capeTile.ClothCapeVerticalOffset == 0)
            {
                if (includeAllCapes)
                {
                    var capeVerticalLayer = AppliedState.GetStateForObject(capeTile).VerticalLayer;
                    // With includeAllCapes, a cape is added when it sits above a flat support's
                    // layer or lies on layer 0.
                    if ((supportHeight == 0 && capeVerticalLayer > supportStartLayer) || capeVerticalLayer == 0)
                    {
                        result.Add(capeTile);
                    }
                }
                else if(capeTile.Caped != null && capeTile.Caped.GetComponent<DontMoveIfCapeWouldTear>() == null)
                {
                    foreach (var unsupportedCapeTile in capeTile.FindUnsupportedCapeTiles(support))
                    {
                        if(unsupportedCapeTile == capeTile)
                        {
                            // the cape tile is probably on top of a tilework, so falls down to just above it
                            aboveSupport = AppliedState.GetStateForObject(capeTile).VerticalLayer + 1;
                        }
                        else
                        {
                            // Recursion collects what rests on each other unsupported cape tile,
                            // so the objects on a whole dropped cape are gathered.
                            foreach (var obj in this.GetObjectsSupportedBy(unsupportedCapeTile))
                            {
                                result.Add(obj);
                            }
                        }
                    }
                }
            }
        }

        foreach (var box in boxesOnTopOfSupport)
        {
            // if player character or rigid cape tile, then add it for dropping
            if (box is Character || box is RigidCapeTile)
            {
                var levelObj = box as LevelObject;
                var boxStartLayer = AppliedState.GetStateForObject(levelObj).VerticalLayer;
                if ((supportHeight == 0 && boxStartLayer > supportStartLayer) || boxStartLayer == aboveSupport)
                {
                    result.Add(levelObj);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A ramp the mover starts on counts only when its bounds strictly straddle the start height.
    /// It gives +1 when moving in its up direction and -1 against it, and 0 for sideways moves. The
    /// cell at the destination, shifted by that amount, is then probed for a ramp that adds the
    /// same kind of step and sets the slope (1 rising, 0 falling, 0.5 flat). Example: from flat
    /// ground onto a ramp rising in the move direction gives step 1 and slope 1.
    /// </summary>
    public int GetVerticalMove(Vector3Int startTile, Vector2Int topDownDirection, out int rampFromStart, out float destinationSlope)
    {
        var standingOn = this.Grid.GetBoxesContainingInclusive(startTile);

        rampFromStart = 0;
        foreach (var box in standingOn)
        {
            var ramp = box.GetComponent<Ramp>();
            if (ramp != null)
            {
                if (ramp.GridBounds.yMin < startTile.y)
                {
                    if (ramp.GridBounds.yMax > startTile.y)
                    {
                        if (ramp.DirectionUp == topDownDirection)
                        {
                            rampFromStart = 1;
                        }
                        else if (Vector2Int.zero - ramp.DirectionUp == topDownDirection)
                        {
                            rampFromStart = -1;
                        }
                    }
                }
            }
        }
        var step = rampFromStart;
        // now probe below
        var lookBelowCoordinates = startTile + topDownDirection.FromTopDownToWorldSpace() * GamePlayStepLength + Vector3Int.up * rampFromStart;
        var lookBelowBoxes = this.Grid.GetBoxesContainingInclusive(lookBelowCoordinates);
        var rampOnLowerLevel = 0;
        destinationSlope = 0.5f;
        foreach (var box in lookBelowBoxes)
        {
            var ramp = box.GetComponent<Ramp>();
            if (ramp != null)
            {
                if (ramp.DirectionUp == topDownDirection)
                {
                    rampOnLowerLevel = 1;
                    destinationSlope = 1;
                }
                else if (Vector2Int.zero - ramp.DirectionUp == topDownDirection)
                {
                    rampOnLowerLevel = -1;
                    destinationSlope = 0;
                }
            }
        }
        step += rampOnLowerLevel;

        return step;
    }

    /// <summary>
    /// Only the destination tile decides whether the step is dirty.
    /// </summary>
    public bool IsStepDirty(Vector3Int fromTile, Vector3Int destinationCoordinates)
    {
        return IsTileDirty(destinationCoordinates);
    }

    public bool TileHasMud(Vector3Int gridCoords)
    {
        var boxesContainingCoords = this.Grid.GetBoxesContainingInclusive(gridCoords);
        return TileHasMud(gridCoords, boxesContainingCoords);
    }

    /// <summary>
    /// Mud is either an "M" corner on a Ground auto-tile plane or any box carrying a Puddle
    /// component.
    /// </summary>
    private bool TileHasMud(Vector3Int gridCoords, IEnumerable<Grid3IntBox> supportBoxes)
    {
        foreach (var obj in supportBoxes)
        {
            var tilemap = obj.GetComponent<AutoTileGrid3Plane>();
            if (tilemap != null && obj.GetComponent<Ground>() != null)
            {
                if (tilemap.GetTileCornerIdAtGridCoordinates(gridCoords) == "M")
                {
                    return true;
                }
            }
            if(obj.GetComponent<Puddle>())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A tile is dirty when it has mud and no box at the same coordinates has an active
    /// CoversPuddles cover.
    /// </summary>
    private bool IsTileDirty(Vector3Int gridCoords)
    {
        var boxesContainingCoords = this.Grid.GetBoxesContainingInclusive(gridCoords);
        if (!TileHasMud(gridCoords, boxesContainingCoords))
        {
            // no mud to be covered
            return false;
        }

        // mud can be covered by objects
        foreach (var obj in boxesContainingCoords)
        {
            // cover by object
            var coversPuddles = obj.GetComponent<CoversPuddles>();
            if (coversPuddles != null && coversPuddles.CoverActive)
            {
                return false;
            }
        }

        return true;
    }

    public enum SupportTileType
    {
        Empty,
        BlockedByWall,
        Floor,
        Mud,
        Scaffold,
        Drawbridge,
        Ramp,
        KnightsHead
    }

    /// <summary>
    /// Boxes are checked in enumeration order in the first pass. The first ramp found decides the
    /// result at once (Ramp, or Empty when ramps are not allowed), and an obstacle other than a
    /// character or cape whose top is above the tile's height gives BlockedByWall. The second pass
    /// maps Ground corner "M" to Mud and "F" to Floor and skips other corner ids. A supporting
    /// LevelObject whose top is exactly at the tile's height, and which doesn't carry the ignored
    /// tag, maps to Mud, KnightsHead, Drawbridge or Scaffold.
    /// </summary>
    public SupportTileType GetSupportTileType(Vector3Int gridCoords, IEnumerable<Grid3IntBox> boxesContainingCoords, bool allowRamps = true, GameplayTag ignoreGameplayTag = null)
    {
        foreach (var obj in boxesContainingCoords)
        {
            // ramps are only important for stepping
            if (obj.GetComponent<Ramp>() != null)
            {
                if(allowRamps)
                {
                    return SupportTileType.Ramp;
                }
                else
                {
                    return SupportTileType.Empty;
                }
            }
            var levelObj = obj.GetComponent<LevelObject>();
            if (levelObj != null && levelObj.IsObstacle && obj.GetComponent<Character>() == null && obj.GetComponent<CapeTile>() == null)
            {
                if (gridCoords.y < obj.GridBounds.yMax)
                {
                    return SupportTileType.BlockedByWall;
                }
            }
        }

        foreach (var obj in boxesContainingCoords)
        {
            var tilemap = obj.GetComponent<AutoTileGrid3Plane>();
            if (tilemap != null && obj.GetComponent<Ground>() != null)
            {
                var cornerId = tilemap.GetTileCornerIdAtGridCoordinates(gridCoords);
                if (cornerId == "M")
                {
                    return SupportTileType.Mud;
                }
                else if (cornerId == "F")
                {
                    return SupportTileType.Floor;
                }
                continue;
            }
            var levelObj = obj.GetComponent<LevelObject>();
            if (levelObj != null)
            {
                if (levelObj.SupportsTileAbove && obj.GridBounds.yMax == gridCoords.y)
                {
                    if (ignoreGameplayTag == null || !levelObj.GameplayTags.Contains(ignoreGameplayTag))
                    {
                        if (obj.GetComponent<Puddle>())
                        {
                            return SupportTileType.Mud;
                        }
                        else if (obj.GetComponent<Character>())
                        {
                            return SupportTileType.KnightsHead;
                        }
                        else if (obj.GetComponent<Drawbridge>())
                        {
                            return SupportTileType.Drawbridge;
                        }
                        else
                        {
                            return SupportTileType.Scaffold;
                        }
                    }
                }
            }
        }
        return SupportTileType.Empty;
    }

    /// <summary>
    /// Applies levelState if it is not already applied and leaves it applied. hasCape is set by any
    /// ClothCapeTile at the coordinates, and capeCoversMud stays true once any such cape has an
    /// active CoversPuddles.
    /// </summary>
    public SupportTileType GetTileStepSoundParameters(LevelState levelState, Vector3Int gridCoords, out bool hasCape, out bool capeCoversMud)
    {
        if (AppliedState != levelState)
        {
            levelState.Apply();
        }
        hasCape = false;
        capeCoversMud = false;
        var boxesContainingCoords = this.Grid.GetBoxesContainingInclusive(gridCoords);
        foreach (var obj in boxesContainingCoords)
        {
            var capeTile = obj.GetComponent<ClothCapeTile>();
            if (capeTile != null)
            {
                hasCape = true;
                var coversPuddles = capeTile.GetComponent<CoversPuddles>();
                if (!capeCoversMud && coversPuddles)
                {
                    capeCoversMud = coversPuddles.CoverActive;
                }
            }
        }

        return GetSupportTileType(gridCoords, boxesContainingCoords);
    }

    /// <summary>
    /// Returns the first Caped in LevelObjects order whose cape connects to the coordinates, or
    /// null if none does.
    /// </summary>
    public Caped GetCapedForCapeInTile(Vector3Int coords, bool useGroundLevelCapeTileCoords = true)
    {
        foreach (var obj in LevelObjects)
        {
            var caped = obj.GetComponent<Caped>();
            if (caped != null && CapeTile.IsCapeOwnerConnectedToTileCoords(caped, coords, useGroundLevelCapeTileCoords))
            {
                return caped;
            }
        }
        return null;
    }

    public IEnumerable<Grid3IntBox> GetObjectsContainingInclusive(Vector3Int coords, Func<Grid3IntBox, bool> condition, LevelObject excludeObject = null)
    {
        return this.Grid.GetBoxesContainingInclusive(coords).Where((obj) => obj != excludeObject && condition(obj));
    }

    public bool AnyObjectIncludingCoordsMatches(Vector3Int coords, Func<Grid3IntBox, bool> condition, LevelObject excludeObject = null)
    {
        return this.Grid.GetBoxesContainingInclusive(coords).Any((obj) => obj != excludeObject && condition(obj));
    }

    /// <summary>
    /// Losing control first tries the next character in list order. If the selection is still the
    /// same character afterwards, no other player-controlled character was found and the selection
    /// is cleared. Gaining control selects the character only when nothing valid is selected;
    /// otherwise it just resyncs the index.
    /// </summary>
    public void OnCharacterControlChanged(Character ch)
    {
        if (!ch.IsPlayerControlled)
        {
            // if deselected a playable CH, switch to Knight
            if (SelectedCharacter == ch)
            {
                SwitchCharacter(1);
            }
            // if the switching wasn't successful, continue trying to move away until first is reached
            if (SelectedCharacter == ch)
            {
                SelectedCharacter = null;
                SelectedCharacterIndex = -1;
            }
        }
        else
        {
            var newIndex = AllCharacters.IndexOf(SelectedCharacter);
            if (newIndex < 0)
            {
                SelectedCharacter = ch;
                SelectedCharacterIndex = AllCharacters.IndexOf(SelectedCharacter);
            }
            else
            {
                SelectedCharacterIndex = newIndex;
            }
        }
    }

    /// <summary>
    /// Steps by direction, wrapping through ArrayUtil.WrapIndex, until it finds a player-controlled
    /// character or has tried AllCharacters.Count times. In the second case the last character
    /// visited is assigned even though it is not player controlled, which is why
    /// OnCharacterControlChanged checks the result.
    /// </summary>
    public void SwitchCharacter(int direction)
    {
        if (SelectedCharacterIndex == -1)
        {
            return;
        }
        int tries = 0;
        Character ch = null;
        do
        {
            SelectedCharacterIndex += direction;
            ArrayUtil.WrapIndex(ref SelectedCharacterIndex, AllCharacters);
            ch = AllCharacters[SelectedCharacterIndex];
            ++tries;
        } while (!ch.IsPlayerControlled && tries < AllCharacters.Count);

        // switch or deselect
        SelectedCharacter = ch;
    }

    /// <summary>
    /// Returns false only when the character is already selected. A character that is not in
    /// AllCharacters, or null, clears the selection instead.
    /// </summary>
    public bool SwitchCharacter(Character ch)
    {
        if (SelectedCharacter == ch)
        {
            return false;
        }
        var index = AllCharacters.IndexOf(ch);
        if (index < 0)
        {
            SelectedCharacter = null;
            SelectedCharacterIndex = -1;
            return true;
        }
        else
        {
            SelectedCharacter = ch;
            SelectedCharacterIndex = index;
            return true;
        }
    }

    /// <summary>
    /// The index counts player-controlled characters only: with [player, AI, player], index 1 picks
    /// the third entry. Returns false when the index is out of range or the character is already
    /// selected.
    /// </summary>
    public bool PickCharacterByIndex(int index)
    {
        int playerControlledIndex = 0;
        foreach (var ch in AllCharacters)
        {
            if (ch.IsPlayerControlled)
            {
                if (playerControlledIndex == index)
                {
                    return SwitchCharacter(ch);
                }
                else
                {
                    playerControlledIndex++;
                }
            }
        }
        return false;
    }

    public void ReachedGoal(PlayableDirector celebrationDirector, PlayMusicWhenGoalReached music, bool isDeveloperSkip = false)
    {
        // Every goal must report reached unless this is a developer skip.
        if (!isDeveloperSkip)
        {
            foreach (var goal in Goals)
            {
                if (!goal.IsReached())
                {
                    // not a win yet
                    return;
                }
            }
        }
        // Only the first win runs the steps below; later calls do nothing until ResetToInitial
        // clears Win.
        if (!Win)
        {
            Win = true;
            if (music != null)
            {
                MusicPlayer.FirstInstance.Play(music.OnReachedGoalMusic);
            }
            if (!isDeveloperSkip)
            {
                if (CurrentlyReplaying == null)
                {
                    // The solving log is written only for real play, not for replays or developer
                    // skips.
                    CurrentRecordingActionLog.WriteToLogDirectory(gameObject.scene.name + " solved");
                }
            }
            // During a replay that should reset afterwards, unlocks, the GameManager win and the
            // celebration are all skipped.
            if (CurrentlyReplaying != null && ResetAfterCurrentReplay)
            {
                StartCoroutine(ResetAfterReplayOnNextFrame(false));
                return;
            }
            Debug.Log("Goal reached on level " + (Metadata != null ? Metadata.name : gameObject.scene.name));
            if (UnlockOnAnyGoalReached != null)
            {
                foreach (var unlockCondition in UnlockOnAnyGoalReached)
                {
                    UnlockManager.Unlock(unlockCondition);
                }
            }
            Singleton<GameManager>.instance.OnLevelWin();
            StartCoroutine(Celebration(celebrationDirector));
        }
    }

    public IEnumerator ResetAfterReplayOnNextFrame(bool undoable)
    {
        // can't reset in the same frame, since Event System
        // must be enabled to run (unity)
        yield return null;
        ResetToInitial(undoable);
        // Recording starts fresh from the reset state, and clearing CurrentlyReplaying lets normal
        // play record again.
        CurrentRecordingActionLog = new PlayerActionLog<LevelActionLogInitialState, LevelLogAction>(new LevelActionLogInitialState(this, CurrentState));
        CurrentlyReplaying = null;
    }

    /// <summary>
    /// Waits until the director's time reaches its duration, then opens the level-end UI; with no
    /// director the UI opens at once.
    /// </summary>
    public IEnumerator Celebration(PlayableDirector celebrationDirector)
    {
        if (celebrationDirector != null)
        {
            celebrationDirector.Play();
            while (celebrationDirector.time < celebrationDirector.duration)
            {
                yield return null;
            }
        }
        Singleton<GameManager>.instance.InLevelUI?.EnterLevelEndUI();
    }

    /// <summary>
    /// A log is written on unload only for player-controlled, unfinished, non-replay play that
    /// recorded at least one action.
    /// </summary>
    private void OnDestroy()
    {
        if (!AIControlled && !Win)
        {
            if (CurrentlyReplaying == null && CurrentRecordingActionLog != null && CurrentRecordingActionLog.PlayerActions.Count > 0)
            {
                CurrentRecordingActionLog.WriteToLogDirectory(gameObject.scene.name + " unloaded");
            }
        }
    }

    /// <summary>
    /// The pending move is now part of the history, so MoveCounter stops adding its extra one.
    /// </summary>
    public void CommitToUndoHistory(LevelState state)
    {
        var asCheckpoint = MarkNextUndoStateAsCheckpoint;
        MarkNextUndoStateAsCheckpoint = false;
        StateHistory.Commit(state, asCheckpoint);
        IsUncommittedMoveCounted = false;
    }

    /// <summary>
    /// A state already decided as Yes or No shows or hides the hint at once; only Uninitialized
    /// states start a new search.
    /// </summary>
    public void TryRemindAboutUndo(LevelState startState)
    {
        // Any previous search is stopped first, so that at most one runs at a time.
        StopUndoRemindCheck();
        if (startState.UndoRecommended != LevelState.UndoRecommendedType.Uninitialized)
        {
            if (startState.UndoRecommended == LevelState.UndoRecommendedType.Yes)
            {
                Singleton<GameManager>.instance.InLevelUI.ShowUndoNotification();
            }
            else
            {
                Singleton<GameManager>.instance.InLevelUI.HideUndoNotification();
            }
            return;
        }
        UndoRemindCheckCoroutine = StartCoroutine(ShouldRemindAboutUndoCoroutine(startState));
    }

    /// <summary>
    /// Returns false and leaves the list unchanged when an equal gameplay state is already in it,
    /// so the search does not revisit states.
    /// </summary>
    private static bool AddGameplayStateToSet(List<LevelState> levelStates, LevelState newState)
    {
        // O(N^2) where N = size of BFS, but since we keep a low limit for it, this should be fine
        foreach (var other in levelStates)
        {
            if (other.GameplayStateEquals(newState))
            {
                return false;
            }
        }
        levelStates.Add(newState);
        return true;
    }

    private void StopUndoRemindCheck()
    {
        if (UndoRemindCheckCoroutine != null)
        {
            StopCoroutine(UndoRemindCheckCoroutine);
            UndoRemindCheckCoroutine = null;
        }
    }

    /// <summary>
    /// If the state is the latest history entry, earlier entries are also marked, walking back
    /// while each entry's action index is exactly one below the next. Example: action indices 6, 6,
    /// 7 at the end of the history mark the 7 and the later 6, then stop at the earlier 6. Index 0
    /// can be reached.
    /// </summary>
    private void MarkStateAsUndoNotRecommended(LevelState state)
    {
        state.UndoRecommended = LevelState.UndoRecommendedType.No;
        if (StateHistory.Get(StateHistory.Count - 1, out var stateActionIndex) as LevelState == state)
        {
            // mark past states without any moves between them as not-recommended
            for (int prevStateIndex = StateHistory.Count - 1; prevStateIndex > 0;)
            {
                --prevStateIndex;
                var prevState = StateHistory.Get(prevStateIndex, out var actionIndex) as LevelState;
                if (actionIndex != stateActionIndex - 1)
                {
                    break;
                }
                prevState.UndoRecommended = LevelState.UndoRecommendedType.No;
                stateActionIndex = actionIndex;
            }
        }
    }

    /// <summary>
    /// Breadth-first search over single player turns from startState. Reaching a goal, or exceeding
    /// 20 distinct states, marks the state as not recommended and hides the hint. When AI
    /// controlled, it stops and leaves the state Uninitialized. EvaluateTurn applies states into
    /// the scene, so CurrentState is re-applied before each pause and before each early exit.
    /// </summary>
    private IEnumerator ShouldRemindAboutUndoCoroutine(LevelState startState)
    {
        if (startState.GoalReached)
        {
            MarkStateAsUndoNotRecommended(startState);
            Singleton<GameManager>.instance.InLevelUI.HideUndoNotification();
            yield break;
        }
        if (AIControlled)
        {
            yield break;
        }
        var allDirections = new Vector2Int[] { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };
        var possibleStates = new List<LevelState>();
        possibleStates.Add(startState);
        for (int stateIndex = 0; stateIndex < possibleStates.Count; ++stateIndex)
        {
            // evaluate all possible states that can be reached from the current state using a single player turn
            foreach (var character in AllCharacters)
            {
                // try turning in all directions to find possible new states
                if (character.IsPlayerControlled)
                {
                    foreach (var dir in allDirections)
                    {
                        // Only the evaluated state is used here, because actions are not queued.
                        var state = EvaluateTurn(possibleStates[stateIndex], queueActions: false, playerAction: true, character, dir, out var reason, out var _);
                        if (reason == DisallowMoveReason.Allowed)
                        {
                            if (state.GoalReached != null)
                            {
                                CurrentState.Apply();
                                MarkStateAsUndoNotRecommended(startState);
                                Singleton<GameManager>.instance.InLevelUI.HideUndoNotification();
                                yield break;
                            }
                            AddGameplayStateToSet(possibleStates, state);
                            if (possibleStates.Count > 20)
                            {
                                // We are spending too much time doing this search, so interrupt it without recommending undo.
                                CurrentState.Apply();
                                MarkStateAsUndoNotRecommended(startState);
                                Singleton<GameManager>.instance.InLevelUI.HideUndoNotification();
                                yield break;
                            }
                        }
                    }
                    CurrentState.Apply();
                    // A frame passes after each character's four directions, so the search is
                    // spread over frames.
                    yield return null; // let other events process in-between, this is an impossible state check
                }
            }
        }
        // if didn't lead to completion in breadth first search, show
        startState.UndoRecommended = LevelState.UndoRecommendedType.Yes;
        if (Metadata != null && Metadata.LevelSelectWorldNumber > 1)
        {
            // In worlds above the first, the hint appears only after 8 real-time seconds.
            yield return new WaitForSecondsRealtime(8);
        }
        Singleton<GameManager>.instance.InLevelUI.ShowUndoNotification();
    }

    /// <summary>
    /// Any running turn is first skipped to its "turnEnd" marker; if skipping fails, nothing is
    /// undone. Undo is ignored after a win.
    /// </summary>
    public void Undo()
    {
        while (IsTurnInProgress)
        {
            if (!SkipToEndOfTurn())
            {
                Debug.LogWarning("Failed to skip to end of turn - this should not happen!");
                return;
            }
        }
        if (!Win)
        {
            Character lastCharacterPlayerMoved = null;
            if (StateHistory.Latest != null)
            {
                // Read before undoing, because the character stored in the latest state is the one
                // to reselect afterwards.
                lastCharacterPlayerMoved = (StateHistory.Latest as LevelState).LastCharacterPlayerMoved;
            }
            var state = StateHistory.Undo();
            if (state != null)
            {
                if (!IsLastOperationUndo)
                {
                    DistinctUndoCounter++;
                }
                IsLastOperationUndo = true;

                (state as LevelState).ApplyAndShow();
                TryRemindAboutUndo(state as LevelState);
                ResetAnimations();
                ChangeGameplayState(state as LevelState);
                if (lastCharacterPlayerMoved != null)
                {
                    SwitchCharacter(lastCharacterPlayerMoved);
                }
                AudioSourcePlayer.GlobalPlayer?.Play(Singleton<GameManager>.instance.UndoSound, -1);
            }
            // The undo is logged even when there was nothing to undo, except during a replay.
            if (CurrentlyReplaying == null)
            {
                CurrentRecordingActionLog.RecordAction(LevelLogAction.CreateUndo());
            }
        }
    }

    /// <summary>
    /// After a win, resetting is allowed only during a replay. A reset is logged only when the log
    /// already has actions, so a fresh log does not start with one. DistinctUndoCounter rises on
    /// every reset that restores a state.
    /// </summary>
    public void ResetToInitial(bool undoable)
    {
        while (IsTurnInProgress)
        {
            if (!SkipToEndOfTurn())
            {
                Debug.LogWarning("Failed to skip to end of turn - this should not happen!");
                return;
            }
        }
        if (!Win || CurrentlyReplaying != null)
        {
            Win = false;
            if (CurrentlyReplaying == null && CurrentRecordingActionLog != null && CurrentRecordingActionLog.PlayerActions.Count > 0)
            {
                CurrentRecordingActionLog.RecordAction(LevelLogAction.CreateReset());
            }
            Singleton<GameManager>.instance.InLevelUI.HideUndoNotification();
            var state = StateHistory.Reset(true, undoable);
            if (state != null)
            {
                DistinctUndoCounter++;
                StopUndoRemindCheck();
                (state as LevelState).ApplyAndShow();
                ResetAnimations();
                ChangeGameplayState(state as LevelState);
                // The character selected at Start is restored.
                SwitchCharacter(InitialSelectedCharacter);
                AudioSourcePlayer.GlobalPlayer?.Play(Singleton<GameManager>.instance.ResetSound, -1);
            }
        }
    }

    public void RecordSuccessfulMoveAction(Character ch, Vector2Int topDownDirection)
    {
        if (CurrentlyReplaying == null)
        {
            // The character is stored as its AllCharacters index, which ReplayCoroutine later
            // remaps.
            CurrentRecordingActionLog.RecordAction(LevelLogAction.CreateMove(AllCharacters.IndexOf(ch), topDownDirection));
        }
    }

    public void RecordFailedMoveAction(Character ch, Vector2Int topDownDirection)
    {
        if (CurrentlyReplaying == null)
        {
            CurrentRecordingActionLog.RecordAction(LevelLogAction.CreateFailedMove(AllCharacters.IndexOf(ch), topDownDirection));
        }
    }

    /// <summary>
    /// Queues a turn with no player move, so only AI actions and reactions happen.
    /// </summary>
    public void QueuePureAIAction()
    {
        CharacterMoveAction _;
        TryQueueTurn(false, null, Vector2Int.zero, 0, out _);
    }

    public DisallowMoveReason TryQueuePlayerMove(Character playerCharacter, Vector2Int playerTopDownDirection, float progressAtStart)
    {
        var reason = TryQueueTurn(true, playerCharacter, playerTopDownDirection, progressAtStart, out var playerMoveAction);
        LastSuccessfulPlayerMoveAction = playerMoveAction;
        return reason;
    }

    /// <summary>
    /// Requires a committed initial state. The turn is evaluated with its actions queued, and then
    /// the latest committed state is re-applied, because evaluation leaves its final state applied
    /// in the scene. The history commit and the "turnEnd" marker follow the animation on track 0,
    /// so the move is counted as uncommitted until the commit action runs.
    /// </summary>
    public DisallowMoveReason TryQueueTurn(bool playerAction, Character playerCharacter, Vector2Int playerTopDownDirection, float progressAtStart, out CharacterMoveAction playerMoveAction)
    {
        playerMoveAction = null;

        if (StateHistory.Latest == null)
        {
            Debug.LogError("Can not queue turn before initial state has been committed to history");
            return DisallowMoveReason.ErrorUninitialized;
        }
        var state = EvaluateTurn(CurrentState, queueActions: true, playerAction, playerCharacter, playerTopDownDirection, out var disallowMoveReason, out playerMoveAction, progressAtStart);
        CurrentState.Apply();
        if (disallowMoveReason != DisallowMoveReason.Allowed)
        {
            return disallowMoveReason;
        }

        StopUndoRemindCheck();

        ActionSequencer.QueueAction(0, new CommitUndoHistoryAction(this, state));
        // begin ai behaviours by scheduling a "continue move" for the player
        if (PlayerController != null)
        {
            ActionSequencer.QueueAction(0, PlayerController.GetContinueMoveAction());
        }
        ActionSequencer.SyncTrack(0, "turnEnd");

        if (playerAction)
        {
            playerCharacter.MoveArrowOwner?.SetMoveArrowsUnclickable();
            ClickReceiver?.ClearPrimaryPointerOver();
        }

        IsLastOperationUndo = false;
        IsUncommittedMoveCounted = true;
        UpdateMoveCounter();

        return DisallowMoveReason.Allowed;

    }

    /// <summary>
    /// Stage order: moves, after-move reactions, unsupported cape drops, then vertical layer drops.
    /// Each stage starts from the previous stage's state, and each non-empty stage's actions are
    /// queued as a group only when queueActions is true. A refused move returns startState
    /// unchanged and queues nothing.
    /// </summary>
    private LevelState EvaluateTurn(LevelState startState, bool queueActions, bool playerAction, Character playerCharacter, Vector2Int playerTopDownDirection, out DisallowMoveReason disallowMoveReason, out CharacterMoveAction playerMoveAction, float progressAtStart = 0)
    {
        playerMoveAction = null;
        // move all characters, in order given by AllCharacters
        var actions = ComputeMoveAction(startState, playerAction, playerCharacter, playerTopDownDirection, progressAtStart, out var endState, out disallowMoveReason, out playerMoveAction);
        if (disallowMoveReason != DisallowMoveReason.Allowed)
        {
            return startState;
        }

        if (playerAction)
        {
            endState.LastCharacterPlayerMoved = playerCharacter;
        }
        else
        {
            endState.LastCharacterPlayerMoved = null;
        }

        if (queueActions)
        {
            ActionSequencer.QueueAction(0, new SequenceableActionGroup(actions));
        }

        var postMoveActions = ComputeAfterMoveAction(endState, out var postMoveState);
        if (queueActions && postMoveActions != null && postMoveActions.Count > 0)
        {
            ActionSequencer.QueueAction(0, new SequenceableActionGroup(postMoveActions));
        }

        var unsupportedCapeDropActions = ComputeUnsupportedCapeDrop(postMoveState, out var dropState);
        if (queueActions && unsupportedCapeDropActions != null && unsupportedCapeDropActions.Count > 0)
        {
            ActionSequencer.QueueAction(0, new SequenceableActionGroup(unsupportedCapeDropActions));
        }

        var verticalLayerActions = dropState.ComputeVerticalLayerDrop(out var finalState);
        if (queueActions && verticalLayerActions != null && verticalLayerActions.Count > 0)
        {
            ActionSequencer.QueueAction(0, new SequenceableActionGroup(verticalLayerActions));
        }

        return finalState;
    }

    /// <summary>
    /// startState is applied first, so that the grid and CanMove see it. The end state is a copy
    /// with every goal flag cleared.
    /// </summary>
    private List<SequenceableAction> ComputeMoveAction(LevelState startState, bool playerAction, Character playerCharacter, Vector2Int playerTopDownDirection, float progressAtStart, out LevelState endState, out DisallowMoveReason disallowMoveReason, out CharacterMoveAction playerMoveAction)
    {
        playerMoveAction = null;
        startState.Apply();
        endState = new LevelState(startState);
        // A turn starts with no goal reached; the goals mark this turn's in its after-move stage.
        endState.GoalReached = null;
        foreach (var ch in AllCharacters)
        {
            (endState.GetStateForObject(ch) as CharacterState).GoalReached = false;
        }
        // move all characters, in order given by AllCharacters
        var actions = new List<SequenceableAction>();
        if (playerAction)
        {
            var playerStartState = startState.GetStateForObject(playerCharacter) as CharacterState;
            // The player's control flag is read from startState rather than the live character.
            if (!playerStartState.PlayerControlEnabled)
            {
                disallowMoveReason = DisallowMoveReason.ControlDisabled;
                return null;
            }
            var destinationCoordinates = GetMoveDestinationCoordinates(playerStartState.GridPivot, playerTopDownDirection, out var slope, out var moveMidPointCoordinates);
            disallowMoveReason = playerCharacter.CanMove(playerTopDownDirection);
            if (disallowMoveReason != DisallowMoveReason.Allowed)
            {
                return null;
            }

            playerMoveAction = playerCharacter.ComputeMove(startState, endState, playerTopDownDirection, destinationCoordinates, slope, moveMidPointCoordinates, progressAtStart);
            // set before the AI characters below, which follow this turn's player move
            LastSuccessfulPlayerMoveAction = playerMoveAction;
            actions.Add(playerMoveAction);
            endState.Apply();
        }

        foreach (var ch in AllCharacters)
        {
            // skip if it's the player character, since we process that separately
            if (playerAction && ch == playerCharacter)
            {
                continue;
            }
            // Each AI reads its AI state from startState and writes the next AI state into
            // endState.
            var action = ch.TryAIAction((startState.GetStateForObject(ch) as CharacterState).AIState, out (endState.GetStateForObject(ch) as CharacterState).AIState);
            if (action != null)
            {
                if (action is CharacterMoveIntent intent)
                {
                    var startLevelObjectState = startState.GetStateForObject(ch);
                    // AI destinations are computed from the character's pivot in startState.
                    var intentDestinationCoordinates = GetMoveDestinationCoordinates(startLevelObjectState.GridPivot, intent.TopDownDirection, out var intentSlope, out var intentMoveMidPointCoordinates);
                    disallowMoveReason = ch.CanMove(intent.TopDownDirection);
                    if (disallowMoveReason != DisallowMoveReason.Allowed)
                    {
                        // A refused AI intent is skipped, and the turn as a whole is still
                        // allowed.
                        continue;
                    }

                    actions.Add(ch.ComputeMove(startState, endState, intent.TopDownDirection, intentDestinationCoordinates, intentSlope, intentMoveMidPointCoordinates, progressAtStart));
                    endState.IncrementId();
                    // apply new state so that moving next character uses updated positions
                    endState.Apply();
                }
                else
                {
                    actions.Add(action);
                }
            }
        }

        // On-move reactions run in hierarchy order, after all characters have moved.
        var onMoveReactions = GetComponentsInChildren<OnMoveReaction>();
        foreach (var onMoveReaction in onMoveReactions)
        {
            var onMoveAction = onMoveReaction.ComputeOnMoveAction(startState, endState);
            if (onMoveAction != null)
            {
                actions.Add(onMoveAction);
                endState.IncrementId();
                // apply new state so that moving next character uses updated positions
                endState.Apply();
            }
        }

        disallowMoveReason = DisallowMoveReason.Allowed;
        return actions;
    }

    /// <summary>
    /// When no after-move reaction produces an action, it returns null and hands back startState
    /// itself instead of the copy.
    /// </summary>
    private List<SequenceableAction> ComputeAfterMoveAction(LevelState startState, out LevelState endState)
    {
        startState.Apply();
        endState = new LevelState(startState);
        // move all characters, in order given by AllCharacters
        var actions = new List<SequenceableAction>();

        var afterMoveReactions = GetComponentsInChildren<AfterMoveReaction>();
        foreach (var afterMoveReaction in afterMoveReactions)
        {
            var actionOrNull = afterMoveReaction.ComputeAfterMoveAction(startState, endState);
            if (actionOrNull != null)
            {
                actions.Add(actionOrNull);
                endState.IncrementId();
                // apply new state so that moving next character uses updated positions
                endState.Apply();
            }
        }

        if (actions.Count > 0)
        {
            return actions;
        }
        endState = startState;
        return null;
    }

    /// <summary>
    /// Each character with a Cape may drop the cape; it returns null with startState handed back
    /// when none does.
    /// </summary>
    private List<SequenceableAction> ComputeUnsupportedCapeDrop(LevelState startState, out LevelState endState)
    {
        startState.Apply();
        endState = new LevelState(startState);
        // move all characters, in order given by AllCharacters
        var actions = new List<SequenceableAction>();

        foreach (var ch in AllCharacters)
        {
            // in case we're dropping from under a cape, check if the cape should be dropped
            if (ch.Cape != null)
            {
                var dropCapeAction = ch.Cape.ComputeUnsupportedCapeDrop(startState, endState);
                if (dropCapeAction != null)
                {
                    actions.Add(dropCapeAction);
                    endState.IncrementId();
                    // apply new state so that moving next character uses updated positions
                    endState.Apply();
                }
            }
        }

        if (actions.Count > 0)
        {
            return actions;
        }
        endState = startState;
        return null;
    }

    /// <summary>
    /// Returns ActionSequencer's result; Undo and ResetToInitial call it in a loop until the turn
    /// has finished.
    /// </summary>
    public bool SkipToEndOfTurn()
    {
        return ActionSequencer.SkipToNextSyncMarker(0, "turnEnd");
    }

    /// <summary>
    /// Non-null while the controller is waiting for Rewired; the AIControlled setter stops it
    /// through this handle.
    /// </summary>
    private Coroutine InitPlayerControllerCR;

    /// <summary>
    /// Set when a turn is queued and cleared by CommitToUndoHistory; MoveCounter adds one while it
    /// is set.
    /// </summary>
    private bool IsUncommittedMoveCounted = false;

    /// <summary>
    /// Does nothing until a GameManager instance exists. An AI-controlled level queues a new AI
    /// turn whenever track 0 empties, so at most one AI turn is queued at a time.
    /// </summary>
    void Update()
    {
        if (Singleton<GameManager>.instance != null)
        {
            if (!Singleton<GameManager>.instance.InLevelUI.LevelControlsBlocked && PlayerController != null)
            {
                PlayerController.Update();
            }
            if (AIControlled)
            {
                if (ActionSequencer.IsTrackComplete(0))
                {
                    QueuePureAIAction();
                }
            }
        }
    }

    /// <summary>
    /// Looks in the relative "ActionLogs" folder and returns the first matching file, or null if
    /// there is none; Directory.GetFiles throws if that folder does not exist.
    /// </summary>
    static private string FindActionLogPath(string sceneName)
    {
        var logs = Directory.GetFiles("ActionLogs", PlayerActionLog<LevelActionLogInitialState, LevelLogAction>.FileNamePattern(sceneName));
        if (logs.Length > 0)
        {
            return logs[0];
        }
        return null;
    }

    /// <summary>
    /// A level without a saved log is left alone. A log that cannot be replayed forces a
    /// developer-skip win. Replays started here do not reset afterwards, so the normal win flow
    /// runs when they finish.
    /// </summary>
    public override void StartTest()
    {
        if (AllowMovingToEmptyTiles)
        {
            Debug.LogError("Level has AllowMovingToEmptyTiles set " + gameObject.scene.name);
        }
        // find matching saved action log prefixed by scene name
        var logPath = FindActionLogPath(gameObject.scene.name);
        if (logPath != null)
        {
            if (!ReplayLogFromFile(logPath, false))
            {
                Debug.LogError("Auto tester had to run developer skip due to mismatching action log on level " + gameObject.scene.name);
                ReachedGoal(null, null, isDeveloperSkip: true);
            }
        }
    }

    /// <summary>
    /// Per-frame test work is left to the replay coroutine.
    /// </summary>
    public override void UpdateTest()
    {

    }
}
