/*
 * Keeps whether the bridge is down. Apply sets the live flag; ApplyAndShow also snaps the shown
 * angle, so a restored bridge does not animate its swing.
 */
using UnityEngine;

public class DrawbridgeState : LevelObjectState
{
    public bool Down;

    public DrawbridgeState(LevelObject obj, Vector3Int gridPivot, Vector2Int facingDirection, float slopeInclination, int verticalLayer, bool down) : base(obj, gridPivot, facingDirection, slopeInclination, verticalLayer)
    {
        Down = down;
    }

    public DrawbridgeState(DrawbridgeState state) : base(state)
    {
        Down = state.Down;
    }

    public override LevelObjectState Clone()
    {
        return new DrawbridgeState(this);
    }

    public override void Apply()
    {
        base.Apply();
        (Obj as Drawbridge).Down = Down;
    }

    public override void ApplyAndShow()
    {
        // Down is written before SetShownAngleFromDown, because the target angle is read from
        // Drawbridge.Down.
        base.Apply();
        (Obj as Drawbridge).Down = Down;
        (Obj as Drawbridge).SetShownAngleFromDown();
    }
}
