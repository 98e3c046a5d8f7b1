/*
 * Move rule that asks the level whether the step from this object's applied grid pivot to the
 * destination is dirty, and blocks such steps.
 */
using CalmeTec;
using UnityEngine;

[RequireComponent(typeof(LevelObject))]
public class DontStepOnMud : MonoBehaviour, CharacterMoveRule
{
    private LevelObject LevelObject;

    private void Awake()
    {
        LevelObject = GetComponent<LevelObject>();
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        if (LevelObject.Level.IsStepDirty(LevelObject.AppliedGridPivot, destinationCoordinates))
        {
            return DisallowMoveReason.NotSteppingOnDirtyTile;
        }

        return DisallowMoveReason.Allowed;
    }
    
    
}
