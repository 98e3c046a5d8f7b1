/*
 * The base snapshot of one object: pivot, facing, slope and vertical layer. Apply updates only the
 * object's logical grid pivot and bounds. ApplyAndShow also sets the transform, slope display and
 * vertical-layer offset. Subclasses extend Clone, Apply and ApplyAndShow and call the base
 * versions.
 */
using CalmeTec;
using UnityEngine;

public class LevelObjectState
{
    LevelObject _Obj;
    public LevelObject Obj => _Obj;
    
    public Vector3Int GridPivot;
    public Vector2Int FacingDirection;
    public float SlopeInclination;
    public int VerticalLayer;
    /// <summary>
    /// The back-reference subclasses use when rebuilding against their level, as
    /// CapeTileState.ApplyAndShow does.
    /// </summary>
    public LevelState LevelState;

    public LevelObjectState(LevelObject obj, Vector3Int gridPivot, Vector2Int facingDirection, float slopeInclination, int verticalLayer)
    {
        _Obj = obj;
        GridPivot = gridPivot;
        FacingDirection = facingDirection;
        SlopeInclination = slopeInclination;
        VerticalLayer = verticalLayer;
    }

    /// <summary>
    /// Copies the object reference and values; LevelState is not copied here.
    /// </summary>
    public LevelObjectState(LevelObjectState state)
    {
        _Obj = state.Obj;
        GridPivot = state.GridPivot;
        FacingDirection = state.FacingDirection;
        SlopeInclination = state.SlopeInclination;
        VerticalLayer = state.VerticalLayer;
    }

    public virtual LevelObjectState Clone()
    {
        return new LevelObjectState(this);
    }

    public virtual void Apply()
    {
        Obj.GridPivot = GridPivot;
        // Bounds are rebuilt from the pivot with the facing turned into world space, so a rotated
        // object occupies rotated cells.
        Obj.SetGridBoundsFromPivot(GridPivot, FacingDirection.FromTopDownToWorldSpace(), Vector3Int.up, 1);
    }
    
    public virtual void ApplyAndShow()
    {
        // The logical state is applied first, and the visuals then follow the same pivot.
        Apply();
        Obj.DisplaySlopeInclination = SlopeInclination;
        Obj.transform.rotation = Quaternion.LookRotation(FacingDirection.FromTopDownToWorldSpace(), Vector3.up);
        Obj.transform.position = Obj.Grid.GetWorldPositionFromGridCoordinates(GridPivot);
        Obj.UpdateVerticalLayerTransformPosition(VerticalLayer);
    }

    public virtual void PostApplyShow()
    {
    }
}
