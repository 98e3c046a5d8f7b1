/// <summary>
/// Animates a character move between two states at a given progress, ordered by priority, and
/// starts failed-move animations.
/// </summary>
public interface MoveAnimationPerformer {
    int MoveAnimationPerformerPriority { get; }
    void PerformMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState, float progress);
    void StartMoveFailedAnimation(UnityEngine.Vector2Int topDownDirection);
}
