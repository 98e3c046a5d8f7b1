/*
 * Move rule that forbids moving while any level object rests on this one. When a move fails for
 * that reason, each supported Character plays a reaction in the attempted direction. The level
 * object is fetched lazily on first use, and the start and finish animation callbacks do nothing.
 */
using CalmeTec;
using UnityEngine;

public class DontMoveIfSupportsObject : MonoBehaviour, CharacterMoveRule, CharacterMoveListener
{
    private LazyInitComponent<LevelObject> _LevelObject;
    private LevelObject LevelObject
    {
        get { return _LevelObject.Get(this); }
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        // An empty supported list means nothing rests on this object, so the destination plays no
        // part.
        if (LevelObject.Level.GetObjectsSupportedBy(LevelObject).Count == 0)
        {
            return DisallowMoveReason.Allowed;
        }

        return DisallowMoveReason.SupportingOtherObject;
    }
    
    public void OnStartMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState)
    {
        
    }

    public void OnFinishMoveAnimation(LevelState levelEndState)
    {
        
    }

    public void OnFailedMove(Vector2Int topDownDirection, bool continuePreviousMove, DisallowMoveReason disallowReason)
    {
        if (disallowReason == DisallowMoveReason.SupportingOtherObject)
        {
            foreach (var levelObj in LevelObject.Level.GetObjectsSupportedBy(LevelObject))
            {
                if (levelObj is Character character)
                {
                    character.TriggerCharacterSupportingTriedToMoveAnimation(topDownDirection);
                }
            }
        }
    }
}
