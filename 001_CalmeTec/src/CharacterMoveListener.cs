/// <summary>
/// Receives callbacks when a character's move animation starts and finishes, and when a move fails
/// along with its reason.
/// </summary>
public interface CharacterMoveListener {
    void OnStartMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState);
    void OnFinishMoveAnimation(LevelState levelEndState);
    void OnFailedMove(UnityEngine.Vector2Int topDownDirection, bool continuePreviousMove, DisallowMoveReason disallowReason);
}
