/*
 * Serializable record of one player action in a level's action log, built through the four factory
 * methods and replayed by Execute. Execute drives the Level directly and returns false to tell the
 * replay controller to stop.
 */
using UnityEngine;

[System.Serializable]
public class LevelLogAction : CalmeTec.LogActionBase
{
    public enum ActionType
    {
        Undo,
        Move,
        Reset,
        FailedMove
    }
    [SerializeField]
    public ActionType Type;
    [SerializeField]
    public int ChosenCharacterIndex;
    [SerializeField]
    public Vector2Int Direction;

    public static LevelLogAction CreateUndo()
    {
        return new LevelLogAction { Type = ActionType.Undo };
    }

    public static LevelLogAction CreateReset()
    {
        return new LevelLogAction { Type = ActionType.Reset };
    }

    public static LevelLogAction CreateMove(int chosenCharacterIndex, Vector2Int direction)
    {
        return new LevelLogAction
        {
            Type = ActionType.Move,
            ChosenCharacterIndex = chosenCharacterIndex,
            Direction = direction
        };
    }

    public static LevelLogAction CreateFailedMove(int chosenCharacterIndex, Vector2Int direction)
    {
        return new LevelLogAction
        {
            Type = ActionType.FailedMove,
            ChosenCharacterIndex = chosenCharacterIndex,
            Direction = direction
        };
    }

    /// <summary>
    /// Executes this action. Returns whether or not playback should be continued
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public bool Execute(Level level)
    {
        // Undo, Reset and unhandled types always let playback continue; only the two move types
        // can stop it.
        switch (Type)
        {
            case ActionType.Undo:
                level.Undo();
                break;
            case ActionType.Reset:
                level.ResetToInitial(true);
                break;
            case ActionType.Move:
                // Finishes any turn still in progress, so the move is tried against a settled
                // CurrentState.
                while (level.IsTurnInProgress)
                {
                    level.SkipToEndOfTurn();
                }
                // A recorded move that fails now means the replay has diverged from the log.
                if (!level.AllCharacters[ChosenCharacterIndex].Mover.TryPlayerMove
                        (level, level.CurrentState, Direction))
                {
                    Debug.LogError("Move from action log did not succeed in " + level.gameObject.scene.name);
                    // returning false here will signal the replay controller to cancel playback.
                    return false;
                }
                break;
            case ActionType.FailedMove:
                while (level.IsTurnInProgress)
                {
                    level.SkipToEndOfTurn();
                }
                // Execute the failed move as a successful move, then undo it.
                if (level.AllCharacters[ChosenCharacterIndex].Mover.TryPlayerMove
                        (level, level.CurrentState, Direction))
                {
                    Debug.LogWarning("Failed move from action log succeeded in " + level.gameObject.scene.name);
                    // Rolls back the unexpected move so the level is not left one step ahead when
                    // playback stops.
                    level.Undo();
                    // stop playback if the move that was logged as failed didn't fail.
                    return false;
                }
                // A failed attempt is the expected outcome here, so playback goes on.
                break;

            default:
                // Unknown types are logged but still return true, so playback continues past them.
                Debug.LogError("Executing log action hasn't been implemented!");
                break;
        }
        return true;
    }
}
