/*
 * Move rule that blocks a move when any object covering the destination coordinates is a level
 * object carrying one of the configured forbidden gameplay tags.
 */
using System;
using System.Collections.Generic;
using CalmeTec;
using UnityEngine;

[RequireComponent(typeof(LevelObject))]
public class DontMoveOnTileWithGameplayTag : MonoBehaviour, CharacterMoveRule
{
    [SerializeField] private List<GameplayTag> _ForbiddenTags;
    
    private LevelObject LevelObject;

    private void Awake()
    {
        LevelObject = GetComponent<LevelObject>();
    }

    private bool IsObjectWithForbiddenTag(Grid3IntBox obj)
    {
        // Boxes that are not level objects carry no tags, so they never block.
        if (!(obj is LevelObject objAsLevelObject))
        {
            return false;
        }
        foreach (var objTag in objAsLevelObject.GameplayTags)
        {
            // The first matching tag is enough to block the move.
            if (_ForbiddenTags.Contains(objTag))
            {
                return true;
            }
        }

        return false;
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        if (LevelObject.Level.AnyObjectIncludingCoordsMatches(destinationCoordinates, IsObjectWithForbiddenTag))
        {
            return DisallowMoveReason.NotSteppingOnTaggedTile;
        }

        return DisallowMoveReason.Allowed;
    }
}
