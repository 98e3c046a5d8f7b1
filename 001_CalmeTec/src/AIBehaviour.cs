using UnityEngine;
using CalmeTec;

/// <summary>
/// A character can either be a player character or have AI, but not both. The Player Character
/// uses the CharacterManager class interface, AI uses this.
/// </summary>
public class AIBehaviour : ScriptableObject
{
    protected virtual AIRuntimeState InitRuntimeState()
    {
        return null;
    }

    protected virtual SequenceableAction TryStatelessAIAction(CharacterMover controller, Level level,
        LevelState startState, Vector3Int tileCoordinates, Vector2Int facingDirection)
    {
        return null;
    }

    /// <summary>
    /// Stateless behaviours ignore runtimeState and always output a null newRuntimeState; stateful
    /// ones override this method instead.
    /// </summary>
    public virtual SequenceableAction TryAIAction(CharacterMover controller, Level level, LevelState startState, 
        Vector3Int tileCoordinates, Vector2Int facingDirection, AIRuntimeState runtimeState, out AIRuntimeState newRuntimeState)
    {
        newRuntimeState = null;
        return TryStatelessAIAction(controller, level, startState, tileCoordinates, facingDirection);
    }
    /// <summary>
    /// Attaches the owning behaviour to the new state; returns null for behaviours that keep no
    /// runtime state.
    /// </summary>
    public static AIRuntimeState CreateRuntimeState(AIBehaviour behaviour)
    {
        var state = behaviour.InitRuntimeState();
        if (state != null)
        {
            state.Behaviour = behaviour;
        }
        return state;
    }
}

public abstract class AIRuntimeState
{
    public AIBehaviour Behaviour;
    public abstract AIRuntimeState Copy();
    public abstract void SetFrom(AIRuntimeState state);
}
