/*
 * The base component for grid level objects. It keeps a live GridPivot, set from the transform in
 * Awake, along with serialized tags and flags for capes and obstacles. It answers movement
 * queries: a direction is turned into a destination by the Level, run through each
 * CharacterMoveRule component in order, and cached per direction under the applied state's
 * StateId, so repeated queries in one state reuse it. It also supplies the default state snapshot,
 * a linear move animation, and the rule for passing over the object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;

[DisallowMultipleComponent]
public class LevelObject : Grid3IntBox, MoveAnimationPerformer
{
    /// <summary>
    /// Declared but not read; GetAndCachePossibleMove caches regardless.
    /// </summary>
    const bool EnableCachedMoves = true;
    
    public static float GetYOffsetFromVerticalLayer(float verticalLayer)
    {
        // Layer 0 gives 0.015 and layer 2 gives 0.115 world units.
        return verticalLayer * 0.05f + 0.015f;
    }
    
    LazyInitComponentInParent<Level> _Level;
    public Level Level => _Level.Get(this);

    [SerializeField, ReorderableList] List<GameplayTag> _GameplayTags;
    
    [SerializeField] bool _TearCapeIfOnTop;
    [SerializeField] bool _StopCapeIfOnTop;
    public static bool WillTearCapeIfOnTop(LevelObject obj) => obj._TearCapeIfOnTop;
    public static bool WillStopCapeIfOnTop(LevelObject obj) => obj._StopCapeIfOnTop;
    /// <summary>
    /// The extra != null uses Unity's overloaded comparison, so a destroyed object counts as false.
    /// </summary>
    public static bool WillTearCapeIfOnTop(Grid3IntBox obj) => obj is LevelObject levelObject && levelObject != null && levelObject._TearCapeIfOnTop;
    public static bool WillStopCapeIfOnTop(Grid3IntBox obj) => obj is LevelObject levelObject && levelObject != null && levelObject._StopCapeIfOnTop;
    
    [SerializeField] bool _SupportsTileAbove = true;

    public List<GameplayTag> GameplayTags => _GameplayTags;
    
    public float DisplaySlopeInclination { get; set; }

    LazyInitComponentList<CharacterMoveRule> _MoveRules;
    IEnumerable<CharacterMoveRule> MoveRules => _MoveRules.Get(this);

    protected virtual void Awake()
    {
        GridPivot = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
    }

    public LevelObjectState GetState(LevelState levelState)
    {
        return levelState.GetStateForObject(this);
    }
    
    public virtual LevelObjectState InitStateFromTransform()
    {
        var gridPivot = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
        var facingDirection = Vector3Int.RoundToInt(transform.rotation * Vector3.forward).ToTopDownSpace();
        // The default snapshot uses slope 0.5 and vertical layer 0.
        return new LevelObjectState(this, gridPivot, facingDirection, 0.5f, 0);
    }
    
    public Vector3Int GridPivot { get; set; }
    /// <summary>
    /// Read from Level.AppliedState, so it can differ from the live GridPivot while a move is being
    /// worked out.
    /// </summary>
    public Vector3Int AppliedGridPivot => Level.AppliedState.GetStateForObject(this).GridPivot;
    public Vector2Int AppliedFacingDirection => Level.AppliedState.GetStateForObject(this).FacingDirection;

    protected bool HasBoxesOnTop => Level.GetBoxesOnTopOf(GridBounds, this).Count() > 0;

    [SerializeField] bool _HasVerticalLayer;
    public bool HasVerticalLayer { get => _HasVerticalLayer; protected set => _HasVerticalLayer = value; }
    [SerializeField] Transform VerticalLayerTransform;
    [SerializeField]
    public int InitialVerticalLayerReserveOrder;
        
    public virtual void PerformMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState, float progress)
    {
        // Facing snaps to the end direction, while position moves linearly: at progress 0.5 the
        // object is halfway between the pivots.
        transform.rotation = Quaternion.LookRotation(endState.FacingDirection.FromTopDownToWorldSpace());

        transform.position = Grid.GetWorldPositionFromGridCoordinates(startState.GridPivot) +
                             Grid.GetWorldVectorFromGridVector(endState.GridPivot - startState.GridPivot) * progress;
    }

    public virtual void StartMoveFailedAnimation(Vector2Int topDownDirection)
    {
    }

    public virtual void OnStartMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState)
    {
    }
    
    public virtual void Teleport(LevelObjectState endState)
    {
        endState.ApplyAndShow();
    }

    public void UpdateVerticalLayerTransformPosition(float verticalLayer)
    {
        if (VerticalLayerTransform != null)
            VerticalLayerTransform.localPosition = Vector3.up * GetYOffsetFromVerticalLayer(verticalLayer);
    }

    public class CachedPossibleMove
    {
        public int GameplayStateId;
        public DisallowMoveReason AllowMoveResult;
        public Vector3Int DestinationCoordinates;
        public Vector3Int MiddleCoordinates;
        public float DestinationSlope;
    }

    /// <summary>
    /// Holds one entry per direction, overwritten when the applied state's StateId changes.
    /// </summary>
    Dictionary<Vector2Int, CachedPossibleMove> CachedMoves = new Dictionary<Vector2Int, CachedPossibleMove>();

    CachedPossibleMove GetAndCachePossibleMove(Vector2Int topDownDirection)
    {
        // A hit needs both the direction and the current applied StateId; any newly applied state
        // makes the old entries stale.
        if (CachedMoves.ContainsKey(topDownDirection) && CachedMoves[topDownDirection].GameplayStateId == Level.AppliedState.StateId)
        {
            return CachedMoves[topDownDirection];
        }
        
        var result = new CachedPossibleMove();
        result.DestinationCoordinates =
            Level.GetMoveDestinationCoordinates(AppliedGridPivot, topDownDirection, out result.DestinationSlope, out result.MiddleCoordinates);
        result.AllowMoveResult = CanMove(result.DestinationCoordinates);
        result.GameplayStateId = Level.AppliedState.StateId;
        CachedMoves[topDownDirection] = result;
        return result;
    }
    
    public DisallowMoveReason CanMove(Vector2Int topDownDirection)
    {
        return GetAndCachePossibleMove(topDownDirection).AllowMoveResult;
    }

    public DisallowMoveReason CanMove(Vector3Int destinationCoordinates)
    {
        // The first rule that does not return Allowed decides, so the order of components matters;
        // with no rules, the move is allowed.
        foreach (var moveRule in MoveRules)
        {
            var moveResult = moveRule.AllowsMove(destinationCoordinates);
            if (moveResult != DisallowMoveReason.Allowed)
                return moveResult;
        }

        return DisallowMoveReason.Allowed;
    }
    
    public bool CanMoveToAnyDirection()
    {
        // Short-circuits in the order up, down, left, right; each direction queried fills its
        // cache entry.
        return CanMove(Vector2Int.up) == DisallowMoveReason.Allowed || CanMove(Vector2Int.down) == DisallowMoveReason.Allowed ||
               CanMove(Vector2Int.left) == DisallowMoveReason.Allowed || CanMove(Vector2Int.right) == DisallowMoveReason.Allowed;
    }

    public Vector3Int GetMoveDestinationCoordinates(Vector2Int topDownDirection)
    {
        return GetAndCachePossibleMove(topDownDirection).DestinationCoordinates;
    }
    
    public Vector3Int GetMoveDestinationCoordinates(Vector2Int topDownDirection, out float destinationSlope, out Vector3Int moveMiddleCoordinates)
    {
        var cachedMove = GetAndCachePossibleMove(topDownDirection);
        destinationSlope = cachedMove.DestinationSlope;
        moveMiddleCoordinates = cachedMove.MiddleCoordinates;
        return cachedMove.DestinationCoordinates;
    }

    public virtual bool CanMoveOverObject(List<GameplayTag> moverTags, Vector3Int fromTile, BoundsInt moverRelativeBounds, Vector2Int topDownDirection, int verticalMove)
    {
        // The mover passes above if it arrives at or over yMax; for bounds y 0 to 1, arriving at y
        // = 0 + 1 = 1 passes.
        if (fromTile.y + verticalMove >= GridBounds.yMax)
            return true;
        
        // The mover passes below if its top is at or under yMin: size 1 arriving at y -1 gives -1
        // + 1 = 0 ≤ 0.
        if (fromTile.y + verticalMove + moverRelativeBounds.size.y <= GridBounds.yMin)
            return true;

        return !IsObstacle;
    }

    public bool IsObstacle => _IsObstacle;
    [SerializeField] bool _IsObstacle;

    public bool SupportsTileAbove => _SupportsTileAbove;

    public int MoveAnimationPerformerPriority => 0;
}
