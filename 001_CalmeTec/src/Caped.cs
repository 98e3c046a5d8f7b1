/*
 * Gives a Character a chain of cape tiles and passes the Character's movement work on to the front
 * of that chain. Awake spawns one tile per offset and links each tile as the NextCapePiece of the
 * previous puller, so the Character heads a linked chain. Only the front tile gets OnSpawned. Move
 * rules, end-state computation, unsupported-tile drops, animations and failed-move feedback all go
 * through NextCapePiece. A null NextCapePiece means the cape is torn, and the setter switches
 * between the intact and torn visuals. During a move animation it places and turns the Character,
 * and LateUpdate pins the cloth's start bone to the front tile's visible position.
 */
using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Character))]
public class Caped : MonoBehaviour, CharacterMoveListener, CharacterMoveRule, CapePuller, MoveAnimationPerformer, Grid3ObjectMirrorer
{
    /// <summary>
    /// Offsets in the Character's facing frame; x stays x and y becomes world z. Each offset is
    /// relative to the previous piece's spawned position. The count of offsets is the number of
    /// tiles spawned.
    /// </summary>
    [ReorderableList, SerializeField]
    private List<Vector2Int> CapePieceOffsets;

    [SerializeField]
    private GameObject CapePrefab;

    /// <summary>
    /// Each entry replaces CapePrefab at one piece index. SpawnCapePieces compares only the current
    /// entry after sorting, so an out-of-order or duplicate Index stops every later entry from
    /// matching.
    /// </summary>
    [ReorderableList, SerializeField, FormerlySerializedAs("SpecialCapeTiles")]
    private List<SpecialCapeTile> _SpecialCapeTiles;
    
    [SerializeField]
    private float ClothWidthMultiplier = 0.8f;

    /// <summary>
    /// Null means no attached cape, whether torn or never spawned. Assign through NextCapePiece so
    /// the visuals follow.
    /// </summary>
    private CapeTile _NextCapePiece;

    // The cloth cape is above the grid by the Character's CapePieces if Character.Standing, making it extend 2 tiles above the Character.
    // If not 0 (at 0, all the stuff up there should have no effect), the cloth cape is below the rigid cape. CapePieceOffsets should be set accordingly in the scene.
    // Then the bit of cloth left above is 1 - ClothCapeVerticalOffset + CapePieceOffsets.Count.
    [SerializeField]
    private int _ClothCapeVerticalOffset;
    
    /// <summary>
    /// The setter keeps exactly one of these active: intact while a cape piece is attached, torn
    /// while it is null.
    /// </summary>
    [SerializeField]
    private GameObject CapeIntactObject, CapeTornObject;

    [SerializeField]
    private Transform CapeStartBone;

    private LazyInitComponentInChildren<VeilAnimationController> _VeilAnimationController;

    /// <summary>
    /// Zero when the offset list is missing.
    /// </summary>
    public int InitialCapePieceCount => CapePieceOffsets?.Count ?? 0;
    public List<SpecialCapeTile> SpecialCapeTiles => _SpecialCapeTiles;

    private Material CapeMaterial => Character.CharacterMaterials?.CapeMaterial;

    /// <summary>
    /// Falls back to black when the Character has no materials asset.
    /// </summary>
    private Color CapeColor => Character.CharacterMaterials ? Character.CharacterMaterials.CapeColor : Color.black;
    
    public CapeTile NextCapePiece
    {
        get => _NextCapePiece;
        set
        {
            _NextCapePiece = value;
            if (CapeIntactObject != null)
            {
                CapeIntactObject.SetActive(_NextCapePiece != null);
            }

            if (CapeTornObject != null)
            {
                CapeTornObject.SetActive(_NextCapePiece == null);

            }
        }
    }

    public int ClothCapeVerticalOffset => _ClothCapeVerticalOffset;

    /// <summary>
    /// Only drops the Character's link to the chain. The detached tiles are not changed here.
    /// </summary>
    public void TearNextCapePiece()
    {
        NextCapePiece = null;
    }

    private Character Character;

    private GotOffCapeListener[] GotOffCapeListeners;

    public Vector3Int GroundLevelGridCoordinates => GridPivot;

    private VeilAnimationController VeilAnimationController => _VeilAnimationController.Get(this);

    public int MoveAnimationPerformerPriority => 1;

    public Vector3Int GridPivot => Character.GridPivot;

    private void Awake()
    {
        Character = GetComponent<Character>();
        // Cached once, so listener components added after Awake are not notified.
        GotOffCapeListeners = GetComponents<GotOffCapeListener>();

        SpawnCapePieces();
        // Re-assigning runs the setter so the intact and torn objects match the freshly spawned
        // front tile. With no offsets it stays null and the torn object shows.
        NextCapePiece = _NextCapePiece; // set active, passes to child
    }

    public LevelObjectState GetState(LevelState levelState)
    {
        return levelState.GetStateForObject(Character);
    }

    private void SpawnCapePieces()
    {
        // Tiles are parented to the level, not to the Character, so they don't inherit its
        // transform while it animates.
        var levelsTransform = Character.Level.transform;
        // Cursor along the chain: each spawned tile becomes the previous puller's NextCapePiece
        // and then the next puller.
        CapePuller puller = this;
        SpecialCapeTiles.Sort();
        
        var specialTileIndex = 0;
        var nextPosition = transform.position;
        for (var capePieceOffsetIndex = 0; capePieceOffsetIndex < CapePieceOffsets.Count; capePieceOffsetIndex++)
        {
            var capePieceOffset = CapePieceOffsets[capePieceOffsetIndex];
            var prefab = CapePrefab;
            if (specialTileIndex < SpecialCapeTiles.Count && SpecialCapeTiles[specialTileIndex].Index == capePieceOffsetIndex)
            {
                prefab = SpecialCapeTiles[specialTileIndex].CapeTilePrefab;
                specialTileIndex++;
            }

            // Example: with identity rotation and offsets (0,-1), (0,-1), the first tile spawns
            // one unit behind the Character on z and the second one unit behind the first.
            var newCapeTile = Instantiate(prefab, nextPosition + CapeOffsetToWorldSpace(capePieceOffset),
                    Quaternion.identity, levelsTransform)
                .GetComponent<CapeTile>();
            puller.NextCapePiece = newCapeTile;

            puller = newCapeTile;
            nextPosition = newCapeTile.transform.position;
        }

        if (NextCapePiece != null)
        {
            // Only the front tile is initialised here, at index 0, with this component passed as
            // both arguments.
            NextCapePiece.OnSpawned(this, this, 0, Character.CharacterMaterials, Character.InitialVerticalLayerReserveOrder, ClothWidthMultiplier);
            if (VeilAnimationController != null)
            {
                // Wave weight is 0 behind a rigid front tile and 1 otherwise.
                VeilAnimationController.WaveWeightBack = NextCapePiece is RigidCapeTile ? 0 : 1;
            }
        }
    }
    
    public Vector3Int GetIntGridCoordinatesFromWorldPosition()
    {
        return Character.Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
    }

    private Vector3 CapeOffsetToWorldSpace(Vector2Int offset)
    {
        // Rotates by the Character's current rotation, so offsets follow its facing at spawn time.
        return transform.rotation * new Vector3(offset.x, 0, offset.y);
    }

    public bool WillTearIfMoved()
    {
        return NextCapePiece != null && NextCapePiece.WillTearIfMoved();
    }

    private IEnumerable<CapeTile> FindUnsupportedCapeTiles()
    {
        // Yields nothing when the cloth cape is offset upward or there is no cape.
        if (ClothCapeVerticalOffset > 0 || NextCapePiece == null)
        {
            yield break;
        }
        
        foreach (var capePiece in NextCapePiece.FindUnsupportedCapeTiles(null))
        {
            yield return capePiece;
        }
    }

    /// <summary>
    /// Returns null when DontMoveIfCapeWouldTear is present or every tile is supported. Otherwise
    /// it rewrites endState for each unsupported tile and wraps the drop in an action.
    /// </summary>
    public SequenceableAction ComputeUnsupportedCapeDrop(LevelState startState, LevelState endState)
    {
        if (GetComponent<DontMoveIfCapeWouldTear>() != null)
        {
            return null;
        }
        
        var unsupportedCapeTiles = FindUnsupportedCapeTiles().ToList();
        if (unsupportedCapeTiles != null && unsupportedCapeTiles.Count > 0)
        {
            // The last tile found is the one torn from its puller, using that puller's end state.
            var firstUnsupportedTile = unsupportedCapeTiles[unsupportedCapeTiles.Count - 1];
            // The puller is cast to Component to reach its LevelObject, so it must be a Component.
            var unsupportedCapePuller = (((Component)firstUnsupportedTile.Puller).GetComponent<LevelObject>());
            var capePullerEndState = endState.GetStateForObject(unsupportedCapePuller);
            firstUnsupportedTile.ComputeTearFront(capePullerEndState, endState);
            foreach (var tile in unsupportedCapeTiles)
            {
                var state = endState.GetStateForObject(tile);
                // Each tile frees its old vertical layer, drops to the support found below its
                // current pivot while ignoring itself, and reserves the top layer at the new
                // pivot.
                endState.VerticalLayerMap.FreeLayer(tile, state.VerticalLayer, state.GridPivot);
                
                state.GridPivot.y = Character.Level.FindSupportBelow(tile.GridPivot, box => box == tile);
                
                state.VerticalLayer = endState.VerticalLayerMap.ReserveTopLayer(tile, state.GridPivot);
            }
            return new DropCapeTileAction(startState, endState, unsupportedCapeTiles);
        }

        return null;
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        if (NextCapePiece == null)
        {
            return DisallowMoveReason.Allowed;
        }

        // Example: facing (0,1) and moving toward (0,-1) gives the negated direction, so the move
        // is refused before the cape is asked.
        var moveDirection = (destinationCoordinates - Character.AppliedGridPivot).ToClampedTopDownDirection();
        if (Character.AppliedFacingDirection == Vector2Int.zero - moveDirection) // When character is facing the opposite direction.
        {
            return DisallowMoveReason.CantTurn180WithCape;
        }

        // Otherwise the front tile decides, using the Character's applied pivot.
        return NextCapePiece.CapeTileCanMove(Character.AppliedGridPivot);
    }

    public void OnStartMoveAnimation(CharacterState startState, CharacterState endState, LevelState levelStartState,
        LevelState levelEndState)
    {
        // Uses the cape from the start state, because the live NextCapePiece may already reflect
        // the end of the move.
        if (startState.NextCapePiece != null)
        {
            startState.NextCapePiece.OnCapeStartMove(levelStartState, levelEndState, endState);
        }
    }

    public void PlayCapeMoveSound(LevelState levelEndState)
    {
        if (NextCapePiece != null) {
            NextCapePiece.PlayCapeMoveSound(levelEndState);
        }
    }
    
    public void OnFailedMove(Vector2Int topDownDirection, bool continuePreviousMove, DisallowMoveReason disallowReason)
    {
        if (continuePreviousMove) // nothing is supposed to happen, anyway
        {
            return;
        }
        // Only these two reasons give cape feedback. Other reasons leave the cape still.
        if (disallowReason == DisallowMoveReason.CharacterStandingOnCape)
        {
            if (NextCapePiece != null)
            {
                NextCapePiece.TriggerCapePulledUnderAnimationsOnFailedMove();
            }
        }
        else if (disallowReason == DisallowMoveReason.NotPassableForRigidCapeTile)
        {
            if (NextCapePiece != null)
            {
                NextCapePiece.TriggerCapeCantMoveAnimationOnFailedMove();
            }
        }
    }

    public void OnFinishMoveAnimation(LevelState levelEndState)
    {
    }

    public void FinishMoveAnimation(LevelState levelEndState)
    {
        // The Character's entry in the level state must be a CharacterState.
        var stateForThis = levelEndState.GetStateForObject(Character) as CharacterState;

        if (stateForThis.NextCapePiece != null)
        {
            stateForThis.NextCapePiece.OnCapeFinishMoveAnimation(levelEndState);
        }
    }

    public void OnCharacterGotOffCape(MonoBehaviour character)
    {
        foreach (var listener in GotOffCapeListeners)
        {
            listener.OnCharacterGotOffCape(character);
        }
    }

    public void PerformMoveAnimation(
        CharacterState startState, CharacterState endState, LevelState levelStartState, LevelState levelEndState,
        float progress)
    {
        if (endState.NextCapePiece == null) // the rest of the cape might have fallen or something since the cape would tear next move.
        {
            // Without a cape in the end state, the Character's own animation is used.
            Character.PerformMoveAnimation(startState, endState, levelStartState, levelEndState, progress);
            return;
        }

        // Progress is reshaped by the step curve when a MoveConfig exists.
        var adjustedProgress = Character.MoveConfig != null
            ? Character.MoveConfig.StepHorizontalOffset.Evaluate(progress)
            : progress;
        
        transform.rotation = Quaternion.Slerp(
            Quaternion.LookRotation(startState.FacingDirection.FromTopDownToWorldSpace()),
            Quaternion.LookRotation(endState.FacingDirection.FromTopDownToWorldSpace()),
            adjustedProgress);

        // Straight-line offset from the start pivot, scaled by the shaped progress.
        var endToStartOffset = Character.Grid.GetWorldVectorFromGridVector(
            endState.GridPivot - startState.GridPivot) * (adjustedProgress);
        var capePosOffsetMod = endToStartOffset;

        if (endState.NextCapePiece != null)
        {
            endState.NextCapePiece.PerformCapeMoveAnimation(
                levelStartState,
                levelEndState,
                adjustedProgress
            );

            // Push the back of the character forward if possible
            if (endState.NextCapePiece.VisibleFrontPositionControlsAnimation)
            {
                // Lerp with 0.35 keeps 65% of the target, a point 0.45 units ahead of the cape's
                // visible front, and 35% of the plain offset. Example: 1.2 and 0.5 on z give
                // 0.955.
                capePosOffsetMod = Vector3.Lerp(endState.NextCapePiece.VisibleFrontWorldPosition + transform.rotation * Vector3.forward * 0.45f
                                - Character.Grid.GetWorldPositionFromGridCoordinates(startState.GridPivot), endToStartOffset, 0.35f);
                // Height still follows the grid step so the blend doesn't lift or sink the
                // Character.
                capePosOffsetMod.y = endToStartOffset.y;
            }
        }
        
        transform.position = Character.Grid.GetWorldPositionFromGridCoordinates(startState.GridPivot) + capePosOffsetMod;
        
        Character.DisplaySlopeInclination = Mathf.Lerp(startState.SlopeInclination, endState.SlopeInclination, adjustedProgress);
        
        // The vertical layer is interpolated with raw progress, not the shaped curve.
        Character.UpdateVerticalLayerTransformPosition(Mathf.Lerp(startState.VerticalLayer, endState.VerticalLayer, progress));
    }

    public void LateUpdate()
    {
        // Runs after animations each frame, so the bone follows the front tile's final pose.
        if (CapeStartBone != null && NextCapePiece != null)
        {
            var visibleFrontWorldPosition = NextCapePiece.VisibleFrontWorldPosition;
            if (NextCapePiece is RigidCapeTile) // rigid cape above grid
            {
                // Offset from the ground level grid position, aka the hip height of the character, not the animated Character.AppliedGridPivot position which will be lower or higher than ground level grid position depending on the slope.
                visibleFrontWorldPosition += Character.Grid.GetWorldVectorFromGridVector((Vector3Int.up * ClothCapeVerticalOffset));
            }
            CapeStartBone.position = visibleFrontWorldPosition;
            // Inclination 0.5 gives 0°, 1 gives 30° and 0 gives -30° about x.
            CapeStartBone.localRotation = Quaternion.Euler(
                (Character.DisplaySlopeInclination - 0.5f) * 60, 0, 0);
        }
    }
    
    public void StartMoveFailedAnimation(Vector2Int topDownDirection)
    {
    }
    
    public bool Mirror(Vector3 gridAxis)
    {
        // Always refuses mirroring.
        return false;
    }

    public void ComputeMoveEndState(LevelState startState, LevelState endState, CharacterState pullerStartState, CharacterState pullerEndState, Vector3Int endPullerBackCoordinates) // puller is the level parent usually handling the movement though
    {
        // Nothing happens when the puller had no cape at the start of the move.
        if (pullerStartState.NextCapePiece != null)
        {
            pullerStartState.NextCapePiece.ComputeCapeMoveEndState(startState, endState, pullerStartState, pullerEndState, endPullerBackCoordinates);
        }
    }
}
