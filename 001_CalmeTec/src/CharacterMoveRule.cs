/// <summary>
/// One rule consulted when deciding whether a character may move to a cell.
/// </summary>
public interface CharacterMoveRule {
    /// <summary> Returns a reason other than Allowed if this rule disallows the destination coordinates as a move destination. </summary>
    DisallowMoveReason AllowsMove(UnityEngine.Vector3Int destinationCoordinates);
}

/// <summary>
/// Allowed is 0, so a default-initialized value means the move is allowed. Keep the numbers fixed
/// if values are stored or compared as ints.
/// </summary>
public enum DisallowMoveReason {
    Allowed = 0,
    NotPassable = 1,
    NotPassableForRigidCapeTile = 2,
    NotSteppingOnDirtyTile = 3,
    NotSteppingOnTaggedTile = 4,
    SupportingOtherObject = 5,
    CharacterStandingOnCape = 6,
    UntearableCapeWouldTear = 7,
    CantTurn180WithCape = 8,
    CantTearUnsupportedCape = 9,
    CantGoUnderneathAnotherCape = 10,
    ControlDisabled = 11,
    ErrorUninitialized = 12,
}
