/// <summary>
/// Computes a sequenceable action from the level states before and after a move.
/// </summary>
public interface AfterMoveReaction {
    CalmeTec.SequenceableAction ComputeAfterMoveAction(LevelState startState, LevelState endState);
}
