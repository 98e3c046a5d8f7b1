using UnityEngine;
using CalmeTec;

public class CharacterMoveAction : SequenceableAction, SequenceItem
{
    private CharacterMover Controller;

    public float Progress; // set initial value in constructor. This value is not necessarily 0 at the start of the move
    // 0 is the start state, 1 is the end state

    public Vector3Int MoveMiddleCoordinates { get; private set; }
    /// <summary>
    /// Start and end states are interpolated between by Progress.
    /// </summary>
    public CharacterState StartState { get; private set; }
    public CharacterState EndState { get; private set; }
    public LevelState LevelStartState { get; private set; }
    public LevelState LevelEndState { get; private set; }
    /// <summary>
    /// When set, this character gets its head-lowering animation as soon as the move starts.
    /// </summary>
    public Character CharacterBelowAtEnd { get; private set; }
    public Character Character { get { return Controller.Character; } }

    // A move action can be continued from where it's last timestep ended. Start can be called several times for the same move.
    bool Started;

    public CharacterMoveAction(CharacterMover controller, CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState, Vector3Int moveMiddleCoordinates, Character characterBelowAtEnd, float progressAtStart)
    {
        Controller = controller;

        StartState = startState;
        EndState = endState;
        LevelStartState = levelStartState;
        LevelEndState = levelEndState;
        MoveMiddleCoordinates = moveMiddleCoordinates;
        CharacterBelowAtEnd = characterBelowAtEnd;
        Progress = progressAtStart;
    }

    /// <summary>
    /// Complete once started and the mover has moved on to another action or none, which also
    /// happens after SkipToEnd.
    /// </summary>
    public bool IsComplete
    {
        get { return Started && Controller.CurrentMoveAction != this; }
    }
    /// <summary>
    /// Can be called again for the same move; the mover resumes from the current Progress.
    /// </summary>
    public void StartAction(bool calledAtSkip)
    {
        Controller.StartMove(this);
        Started = true;
    }

    /// <summary>
    /// Assumes the mover's current action is this one, since FinishMove applies the current
    /// action's end state.
    /// </summary>
    public bool SkipToEnd()
    {
        Controller.FinishMove();
        return true;
    }
}
