/*
 * Holds a cape tile's turn snapshot on top of the base object state, so a level state can be
 * cloned and reapplied. Apply writes only the cape links, NextCapePiece and Puller, to the live
 * tile. ApplyAndShow also copies the tear flags onto cloth tiles and rebuilds the tile's transform
 * and mesh against the owning LevelState. PostApplyShow marks cloth world coordinates dirty from
 * the pivot. GroundLevelGridPivot, PathFront and PathBack are stored and copied, but these methods
 * never write them back to the tile.
 */
using UnityEngine;

public class CapeTileState : LevelObjectState
{
    public Vector3Int GroundLevelGridPivot;
    public CapeTile NextCapePiece;
    public CapePuller Puller;
    public Vector3Int PathFront;
    public Vector3Int PathBack;
    public bool TornFromFront;
    public bool TornFromBack;
    
    public CapeTileState(LevelObject obj, Vector3Int gridPivot, Vector2Int facingDirection, float slopeInclination, int verticalLayer, Vector3Int groundLevelGridPivot, CapeTile nextCapePiece, CapePuller puller, Vector3Int pathFront, Vector3Int pathBack, bool tornFromFront, bool tornFromBack) : base(obj, gridPivot, facingDirection, slopeInclination, verticalLayer)
    {
        GroundLevelGridPivot = groundLevelGridPivot;
        NextCapePiece = nextCapePiece;
        Puller = puller;
        PathFront = pathFront;
        PathBack = pathBack;
        TornFromFront = tornFromFront;
        TornFromBack = tornFromBack;
    }

    /// <summary>
    /// Copies field by field, so a clone points at the same CapeTile and CapePuller objects as its
    /// source, not at copies of them.
    /// </summary>
    public CapeTileState(CapeTileState state) : base(state)
    {
        GroundLevelGridPivot = state.GroundLevelGridPivot;
        NextCapePiece = state.NextCapePiece;
        Puller = state.Puller;
        PathFront = state.PathFront;
        PathBack = state.PathBack;
        TornFromFront = state.TornFromFront;
        TornFromBack = state.TornFromBack;
    }

    public override LevelObjectState Clone()
    {
        return new CapeTileState(this);
    }

    public override void Apply()
    {
        base.Apply();
        // Assumes Obj is a CapeTile, because the result is used without a null check.
        var capeTile = Obj as CapeTile;
        capeTile.NextCapePiece = NextCapePiece;
        capeTile.Puller = Puller;
    }

    public override void ApplyAndShow()
    {
        base.ApplyAndShow();
        
        // Only ClothCapeTile instances take the tear flags; for other cape tiles the flags stay in
        // the state only.
        var clothCapeTile = Obj as ClothCapeTile;
        if (clothCapeTile != null)
        {
            clothCapeTile.TornFromFront = TornFromFront;
            clothCapeTile.TornFromBack = TornFromBack;
        }
        
        (Obj as CapeTile).UpdateCapeTileTransformAndMesh(LevelState);
    }

    /// <summary>
    /// Does not call the base method, which has an empty body anyway.
    /// </summary>
    public override void PostApplyShow()
    {
        var clothCapeTile = Obj as ClothCapeTile;
        if (clothCapeTile != null)
        {
            clothCapeTile.SetDirtyWorldCoordinatesFrom(GridPivot);
        }
    }
}
