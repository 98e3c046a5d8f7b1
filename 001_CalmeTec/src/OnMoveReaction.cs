/// <summary>
/// Computes a sequenceable action from the level states before and after a move.
/// </summary>
public interface OnMoveReaction {
    CalmeTec.SequenceableAction ComputeOnMoveAction(LevelState startState, LevelState endState);
}
