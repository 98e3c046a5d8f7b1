/*
 * Describes an object that tears a next cape piece and exposes its grid coordinates, pivot and
 * state within a level.
 */
using UnityEngine;

public interface CapePuller {
    Vector3Int GetIntGridCoordinatesFromWorldPosition();
    CapeTile NextCapePiece { get; set; }
    void TearNextCapePiece();
    LevelObjectState GetState(LevelState levelState);
    Vector3Int GridPivot { get; }
    Vector3Int GroundLevelGridCoordinates { get; }
    int ClothCapeVerticalOffset { get; }
}
