/*
 * Each CapeTile is one link in a cape chain: it points forward to its Puller and back to
 * NextCapePiece. Spawning, move planning, animation, sound and can-move checks walk the chain
 * through NextCapePiece, while FindUnsupportedCapeTiles runs from the tail back up through Puller.
 * A move first edits only LevelState objects in ComputeCapeMoveEndState, then OnCapeStartMove
 * moves the transform and appends the new path segment. PerformCapeMoveAnimation then slides
 * PathBackT and PathFrontT across the two segments, and OnCapeFinishMoveAnimation applies the end
 * state. The visible shape is a local-space Path3 built by GetRelativeTilePath, running from the
 * back seam through the tile's feet to the front seam.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using CalmeTec;

/// <summary>
/// Represents a single segment of Cape behind a character.
/// </summary>
public class CapeTile : LevelObject, CapePuller
{
	/// <summary>
	/// The object that's responsible for pulling this piece of cape.
	/// </summary>
	public CapePuller Puller;

	/// <summary>
	/// Set in UpdateCapeMaterials before the material and color setters run, because both setters
	/// read KnightCapeMaterialName from it; GetRelativeTilePath also reads SmoothCapeVerticalLayers
	/// from it.
	/// </summary>
	CharacterMaterials CharacterMaterials;

	/// <summary>
	/// When set, a tile whose back and front offsets are not opposite in top-down space (a turn)
	/// always gets the three-segment smoothed path, with its middle sagged outward.
	/// </summary>
	[SerializeField]
	bool ExtraBendOnTurnTiles;

	Material _CapeMaterial;


	public CapeTile NextCapePiece { get; set; }


	/// <summary>
	/// The character that this cape trails, so we can interact with the owner.
	/// </summary>
	public Caped Caped { get; private set; }

	/// <summary>
	/// A tile with no puller, such as one torn from the front, reports 0; otherwise the value comes
	/// from the puller, which for a CapeTile puller is in turn asked of its own puller.
	/// </summary>
	public int ClothCapeVerticalOffset
	{
		get
		{
			if (Puller == null)
			{
				return 0;
			}

			return Puller.ClothCapeVerticalOffset;
		}
	}

	/// <summary>
	/// For the base tile, ground level and grid pivot are the same cell; subclasses may override
	/// this to keep them apart.
	/// </summary>
	public virtual Vector3Int GroundLevelGridCoordinates
	{
		get { return GridPivot; }
	}


	protected int IndexInCape { get; private set; }


	#region Animation
	public Material CapeMaterial
	{
		get
		{
			return _CapeMaterial;
		}

		// A null value skips the renderer swap but is still stored and still raises
		// OnCapeMaterialChanged; inactive child renderers are included in the swap.
		set
		{
			if (value != null)
			{
				foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
				{
					renderer.SubstituteMaterial(CharacterMaterials.KnightCapeMaterialName, value);
				}
			}

			_CapeMaterial = value;
			OnCapeMaterialChanged();
		}
	}

	public Color CapeColor
	{
		get
		{
			return _CapeColor;
		}

		// Recolors _BaseColor both under the current cape material's name and under
		// KnightCapeMaterialName, covering renderers whether or not the swap in CapeMaterial
		// matched them.
		set
		{
			foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
			{
				if (_CapeMaterial != null)
				{
					renderer.SubstituteMaterialColor(_CapeMaterial.name, value, "_BaseColor");
				}
				renderer.SubstituteMaterialColor(CharacterMaterials.KnightCapeMaterialName, value, "_BaseColor");
			}

			_CapeColor = value;
			OnCapeMaterialChanged();
		}
	}

	/// <summary>
	/// Parameters along Path for the visible back and front; at rest they are 0 and 1 over the
	/// single segment, and during a move they slide across the old and new segments.
	/// </summary>
	protected float PathBackT { get; private set; }
	protected float PathFrontT { get; private set; }

	/// <summary>
	/// Passed to Path.GetPosition; it is true only at the outermost level, which lets t = 0.5 fall
	/// on the seam between the old and new segments during a move.
	/// </summary>
	protected static bool IgnoreTopSegmentLength(int recursionDepth)
	{
		return recursionDepth == 0;
	}

	public virtual bool VisibleFrontPositionControlsAnimation { get { return false; } }

	public Vector3 VisibleFrontWorldPosition { get; private set; }
	#endregion


	protected override void Awake()
	{
		base.Awake();
	}

	#region Initialization
	public Vector3Int GetIntGridCoordinatesFromWorldPosition()
	{
		return Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
	}

	/// <summary>
	/// Offsets are grid differences with x and z halved by integer division and y kept whole, so
	/// they point at the seam between cells; for example, a difference of (2,0,0) gives (1,0,0).
	/// Without a next piece, the back is the mirror of the front. Puller must be set.
	/// </summary>
	protected void InitPathBackAndFront(out Vector3Int pathFront, out Vector3Int pathBack)
	{
		pathFront = Puller.GetIntGridCoordinatesFromWorldPosition()
			- Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
		pathFront = new Vector3Int(pathFront.x / 2, pathFront.y, pathFront.z / 2);

		pathBack = Vector3Int.zero - pathFront;
		if (NextCapePiece != null)
		{
			pathBack = NextCapePiece.Grid.GetIntGridCoordinatesFromWorldPosition(NextCapePiece.transform.position)
				- Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
			pathBack = new Vector3Int(pathBack.x / 2, pathBack.y, pathBack.z / 2);
		}
	}

	/// <summary>
	/// The initial ground pivot equals the placed grid pivot, and facing comes from the clamped
	/// top-down direction of the front offset.
	/// </summary>
	public override LevelObjectState InitStateFromTransform()
	{
		Vector3Int pathFront, pathBack;
		InitPathBackAndFront(out pathFront, out pathBack);
		Vector3Int gridPivot = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
		Vector2Int facingDirection = pathFront.ToClampedTopDownDirection();

		return new CapeTileState(this, gridPivot, facingDirection, 0.5f, 0, gridPivot, NextCapePiece, Puller,
			pathFront, pathBack, false, false);
	}

	/// <summary>
	/// Should be called after the character is ready and in final position.
	/// This lets us iterate the cape.
	/// </summary>
	public virtual void OnSpawned(Caped caped, CapePuller capePuller, int indexInCape, CharacterMaterials materials,
		int verticalLayerReserveOrder, float clothWidthMultiplier)
	{
		// Runs head to tail: each tile passes itself as the next tile's puller with indexInCape +
		// 1, and shares the same materials, reserve order and owner.
		Caped = caped;
		Puller = capePuller;
		IndexInCape = indexInCape;
		InitialVerticalLayerReserveOrder = verticalLayerReserveOrder;
		UpdateCapeMaterials(materials);

		if (NextCapePiece != null)
		{
			NextCapePiece.OnSpawned(caped, this, indexInCape + 1, materials, verticalLayerReserveOrder, clothWidthMultiplier);
		}
	}

	/// <summary>
	/// Back and front offsets are scaled to world units and lifted to the seam height between this
	/// tile's layer and the neighbour's, while the middle point sits at this tile's own layer. If
	/// all three layers match and no turn smoothing applies, the single curve is returned
	/// unchanged.
	/// </summary>
	protected Path3 GetRelativeTilePath(Grid3 grid, Vector3Int backOffset, Vector3Int frontOffset, int verticalLayer,
		int pullerVerticalLayer, int nextPieceVerticalLayer)
	{
		Vector3 backLocalOffset = backOffset;
		backLocalOffset.Scale(grid.TileSize);
		backLocalOffset += GetYOffsetFromVerticalLayer(GetSeamVerticalLayer(verticalLayer, nextPieceVerticalLayer)) * Vector3.up;

		Vector3 frontLocalOffset = frontOffset;
		frontLocalOffset.Scale(grid.TileSize);
		frontLocalOffset += GetYOffsetFromVerticalLayer(GetSeamVerticalLayer(verticalLayer, pullerVerticalLayer)) * Vector3.up;

		float verticalBackYOffset = GetYOffsetFromVerticalLayer(verticalLayer);
		Vector3 localFeetPosition = Vector3.zero + verticalBackYOffset * Vector3.up;
		Path3 path = new Path3(backLocalOffset, localFeetPosition, frontLocalOffset);
		bool extraSmooth = ExtraBendOnTurnTiles && backOffset.ToTopDownSpace() != Vector2Int.zero - frontOffset.ToTopDownSpace();
		if (verticalLayer == pullerVerticalLayer && verticalLayer == nextPieceVerticalLayer && !extraSmooth)
		{
			return path;
		}

		// s is the fraction of the curve given to each end piece; it is 0.15 with smoothed layers
		// or on layer -1, otherwise 0.1.
		float smoothVariable = CharacterMaterials.SmoothCapeVerticalLayers || verticalLayer == -1 ? 0.15f : 0.1f;
		Path3 backToMiddlePath, middleToFront;
		path.Split(smoothVariable, out backToMiddlePath, out middleToFront);

		Path3 middlePath, frontToMiddlePath;
		// The remainder covers 1 - s of the curve, so splitting it at 1 - s/(1 - s) leaves an end
		// piece of s. With s = 0.1 the split is at about 0.889 of 0.9, giving pieces of 0.1, 0.8
		// and 0.1.
		middleToFront.Split(1 - smoothVariable / (1 - smoothVariable), out middlePath, out frontToMiddlePath);

		// The inner ends of the end pieces keep only 1 - 2s of the vertical step, for example 0.8
		// of a tile's height when s = 0.1, and then gain the layer offset below.
		float backPathYOffset = backOffset.y * grid.TileSize.y * (1 - smoothVariable * 2);
		float frontPathYOffset = frontOffset.y * grid.TileSize.y * (1 - smoothVariable * 2);

		if (CharacterMaterials.SmoothCapeVerticalLayers)
		{
			// Blends the layer heights 70/30 toward this tile's own layer, so the inner ends stay
			// closer to the middle's height than the seams do.
			backPathYOffset += GetYOffsetFromVerticalLayer(verticalLayer * 0.7f + nextPieceVerticalLayer * 0.3f);
			frontPathYOffset += GetYOffsetFromVerticalLayer(verticalLayer * 0.7f + pullerVerticalLayer * 0.3f);
		}
		else
		{
			backPathYOffset += verticalBackYOffset;
			frontPathYOffset += verticalBackYOffset;
		}

		// Flattens the end pieces so that their inner ends sit at the computed heights, leaving
		// the middle piece to carry the height change.
		backToMiddlePath.EndPoint = new Vector3(backToMiddlePath.EndPoint.x, backPathYOffset, backToMiddlePath.EndPoint.z);
		frontToMiddlePath.StartPoint = new Vector3(frontToMiddlePath.StartPoint.x, frontPathYOffset,
			frontToMiddlePath.StartPoint.z);

		// Give them some horizontal curvature to smooth out turning.
		Vector3 newControlPointBack = backLocalOffset * (1 - smoothVariable);
		newControlPointBack.y = (backPathYOffset + backLocalOffset.y) * 0.5f;
		backToMiddlePath.ControlPoint0 = newControlPointBack;
		Vector3 newControlPointFront = frontLocalOffset * (1 - smoothVariable);
		newControlPointFront.y = (frontPathYOffset + frontLocalOffset.y) * 0.5f;
		frontToMiddlePath.ControlPoint0 = newControlPointFront;

		List<Path3> childSegments = new List<Path3>();
		childSegments.Add(backToMiddlePath);

		// Make it sag when changing horizontal direction.
		Vector3 newMiddleControlPoint = middlePath.ControlPoint0;
		if (extraSmooth)
		{
			// Pushes the middle control point against the sum of the back and front top-down
			// directions, scaled by 0.2, so a turn bows away from the corner.
			newMiddleControlPoint += -(backLocalOffset.ToTopDownSpace() + frontLocalOffset.ToTopDownSpace())
				.FromTopDownToWorldSpace() * 0.2f;
		}

		childSegments.Add(new Path3(backToMiddlePath.EndPoint, newMiddleControlPoint, frontToMiddlePath.StartPoint));
		childSegments.Add(frontToMiddlePath);

		// The result is a compound path of three child segments: back end piece, middle and front
		// end piece.
		return new Path3(childSegments);
	}

	/// <summary>
	/// The base tile only passes the value down the chain; subclasses may override this.
	/// </summary>
	internal virtual void AnimateDisappearance(float disappearance)
	{
		if (NextCapePiece != null)
		{
			NextCapePiece.AnimateDisappearance(disappearance);
		}
	}

	/// <summary>
	/// A weighted average that leans 0.6 toward the higher layer, or 0.7 when either layer is -1,
	/// capped back to 0.6 when the layers are more than one apart. For example, 0 and 1 give 0.6,
	/// -1 and 0 give -0.3, and -1 and 2 give 0.8.
	/// </summary>
	static float GetSeamVerticalLayer(int verticalLayer, int nextPieceVerticalLayer)
	{
		float higherLayerWeight = 0.6f;
		if (verticalLayer == -1 || nextPieceVerticalLayer == -1)
		{
			higherLayerWeight = 0.7f;
		}

		// We have to move it a little further, so it doesn't stick two levels into the ideally higher layer.
		if (Mathf.Abs(verticalLayer - nextPieceVerticalLayer) > 1)
		{
			higherLayerWeight = Mathf.Min(higherLayerWeight, 0.6f);
		}

		return Mathf.Min(verticalLayer, nextPieceVerticalLayer) * (1 - higherLayerWeight) + Mathf.Max(verticalLayer, nextPieceVerticalLayer) * higherLayerWeight;
	}
	#endregion


	#region Recording and editing
	/// <summary>
	/// This is sort of a kitchen sink method for updating the tile path (really functioning mostly
	/// as a setter), and also is sometimes overridden in subclasses to implement an update to state
	/// with access to the other tile that might control it (like a non-stationary tile being controlled
	/// by its neighbor.)
	/// </summary>
	protected virtual void UpdateVisiblePathFromState(CapeTileState state, LevelState levelState)
	{
		// The tail has no next piece, so it instead samples the top static layer one move behind
		// it along PathBack.
		int nextPieceVerticalLayer = 0;
		if (state.NextCapePiece != null)
		{
			nextPieceVerticalLayer = levelState.GetStateForObject(state.NextCapePiece).VerticalLayer;
		}
		else
		{
			Vector3Int nextPieceCoords = Level.GetMoveDestinationCoordinates(state.GridPivot,
				state.PathBack.ToClampedTopDownDirection());
			nextPieceVerticalLayer = levelState.VerticalLayerMap.GetNewTopLayerIgnoreDynamic(nextPieceCoords);
		}

		// A torn tile has no puller and uses its own layer for the front seam.
		Path3 rawPath = GetRelativeTilePath(Grid, state.PathBack, state.PathFront, state.VerticalLayer,
			state.Puller != null ? state.Puller.GetState(levelState).VerticalLayer : state.VerticalLayer,
			nextPieceVerticalLayer);
		// Discards any two-segment path left from a move and resets to the single rest curve over
		// 0..1.
		Path.EditableChildSegments.Clear();
		Path.EditableChildSegments.Add(rawPath);

		PathBackT = 0;
		PathFrontT = 1;
		UpdateVisibleFrontWorldPosition(state);
	}

	/// <summary>
	/// Black in the incoming materials means the color is left as it is.
	/// </summary>
	public virtual void UpdateCapeMaterials(CharacterMaterials materials)
	{
		CharacterMaterials = materials;
		CapeMaterial = materials.CapeMaterial;
		if (materials.CapeColor != Color.black)
		{
			CapeColor = materials.CapeColor;
		}
	}

	protected virtual void OnCapeMaterialChanged()
	{ }
	#endregion


	#region Cape movement
	public virtual void TearNextCapePiece()
	{
		NextCapePiece = null;
	}

	/// <summary>
	/// Edits only end states: this tile loses its puller, and the puller's end state loses its next
	/// piece. pullerEndState is expected to be either a CharacterState or a CapeTileState, and only
	/// a cape-tile puller is marked torn from the back.
	/// </summary>
	public void ComputeTearFront(LevelObjectState pullerEndState, LevelState endState)
	{
		CapeTileState tileEndState = endState.GetStateForObject(this) as CapeTileState;
		tileEndState.TornFromFront = true;
		tileEndState.Puller = null;

		CharacterState pullerCharacterEndState = pullerEndState as CharacterState;
		if (pullerCharacterEndState != null)
		{
			pullerCharacterEndState.NextCapePiece = null;
		}
		else
		{
			CapeTileState pullerCapeEndState = pullerEndState as CapeTileState;
			pullerCapeEndState.NextCapePiece = null;
			pullerCapeEndState.TornFromBack = true;
		}
	}

	/// <summary>
	/// Each tile steps into its puller's start cell. For example, a tile at (0,0,0) with a
	/// PathFront of (1,0,0), pulled from (2,0,0), ends at (2,0,0) with a PathBack of (-1,0,0). The
	/// seam at (1,0,0) then becomes the next tile's front target.
	/// </summary>
	public virtual void ComputeCapeMoveEndState(LevelState startState, LevelState endState,
		LevelObjectState pullerStartState, LevelObjectState pullerEndState, Vector3Int endPullerBackGroundCoordinates)
	{
		// This tile moves to where its puller started.
		CapeTileState pullerStartCapeState = pullerStartState as CapeTileState;
		CapeTileState startStateTile = startState.GetStateForObject(this) as CapeTileState;
		CapeTileState endStateTile = endState.GetStateForObject(this) as CapeTileState;

		endStateTile.GroundLevelGridPivot = pullerStartCapeState != null ?
			pullerStartCapeState.GroundLevelGridPivot : pullerStartState.GridPivot;
		endStateTile.GridPivot = endStateTile.GroundLevelGridPivot;

		// Cloth tiles lift their grid pivot by the cape's vertical offset while the ground pivot
		// stays on the ground.
		if (this is ClothCapeTile)
		{
			endStateTile.GridPivot += Vector3Int.up * ClothCapeVerticalOffset;
		}
		endStateTile.FacingDirection = pullerStartState.FacingDirection;
		endStateTile.SlopeInclination = pullerStartState.SlopeInclination;
		endStateTile.VerticalLayer = pullerStartState.VerticalLayer;

		endStateTile.PathFront = endPullerBackGroundCoordinates - endStateTile.GroundLevelGridPivot;
		endStateTile.PathBack = startStateTile.GroundLevelGridPivot + startStateTile.PathFront - endStateTile.GroundLevelGridPivot;

		// Update the layers so the surrounding layers realize we're there.
		endState.VerticalLayerMap.FreeLayer(this, startStateTile.VerticalLayer, startStateTile.GridPivot);
		// Frees the old cell before reserving the new one in endState's layer map, so later tiles
		// in this same pass see the updated layers.
		endState.VerticalLayerMap.ReserveLayer(this, endStateTile.VerticalLayer, endStateTile.GridPivot);

		if (startStateTile.NextCapePiece != null)
		{
			startStateTile.NextCapePiece.ComputeCapeMoveEndState(startState, endState, startStateTile, endStateTile,
				endStateTile.GroundLevelGridPivot + endStateTile.PathBack);
		}
	}

	/// <summary>
	/// Detaches the scene links on both sides; Puller must still be set when this is called.
	/// </summary>
	public virtual void PlayTearFrontEffect(CapeTileState startState)
	{
		Puller.TearNextCapePiece();
		Puller = null;
	}

	/// <summary>
	/// Recurses to the tail first, then moves this tile. The next piece's end layer is this tile's
	/// start layer, because ComputeCapeMoveEndState gives each tile its puller's start layer.
	/// </summary>
	public virtual void OnCapeStartMove(LevelState levelStartState, LevelState levelEndState, LevelObjectState pullerEndState)
	{
		CapeTileState startState = levelStartState.GetStateForObject(this) as CapeTileState;
		CapeTileState endState = levelEndState.GetStateForObject(this) as CapeTileState;

		if (startState.NextCapePiece != null)
		{
			startState.NextCapePiece.OnCapeStartMove(levelStartState, levelEndState, endState);
		}

		GridPivot = endState.GridPivot;
		transform.position = Grid.GetWorldPositionFromGridCoordinates(endState.GridPivot);

		// The pivot moves, so we shift the old path to keep it where it was in the world.
		Vector3 endPosWorldSpace = startState.GridPivot - endState.GridPivot;
		endPosWorldSpace.Scale(Grid.TileSize);
		Path.EditableChildSegments[0].Translate(endPosWorldSpace);

		Path3 newPath = GetRelativeTilePath(Grid, endState.PathBack, endState.PathFront, endState.VerticalLayer,
			pullerEndState.VerticalLayer, startState.VerticalLayer);
		// Path now holds two top-level segments, the old one and the new one, which the T values
		// below rely on.
		Path.EditableChildSegments.Add(newPath);

		// Halfway through, the back will be at the front. This kind of assumes
		// it takes the same number of ticks for every object to get there, but that's what we're doing
		// so we're fine.
		PathBackT = 0;
		PathFrontT = 0.5f;
	}

	public virtual void PlayCapeMoveSound(LevelState levelEndState)
	{
		if (NextCapePiece != null)
		{
			NextCapePiece.PlayCapeMoveSound(levelEndState);
		}
	}

	/// <summary>
	/// The world position of the pivot plus the path point at PathFrontT.
	/// </summary>
	protected void UpdateVisibleFrontWorldPosition(LevelObjectState objState)
	{
		VisibleFrontWorldPosition = Grid.GetWorldPositionFromGridCoordinates(objState.GridPivot)
			+ Path.GetPosition(PathFrontT, IgnoreTopSegmentLength);
	}

	public virtual void PerformCapeMoveAnimation(LevelState levelStartState, LevelState levelEndState,
		float horizontalProgress)
	{
		CapeTileState endState = levelEndState.GetStateForObject(this) as CapeTileState;
		if (endState.NextCapePiece != null)
		{
			endState.NextCapePiece.PerformCapeMoveAnimation(levelStartState, levelEndState, horizontalProgress);
		}

		// Progress 0 to 1 moves the back from 0 to 0.5 and the front from 0.5 to 1; at progress
		// 0.5 they sit at 0.25 and 0.75.
		PathBackT = horizontalProgress * 0.5f;
		PathFrontT = PathBackT + 0.5f;
		UpdateVisibleFrontWorldPosition(levelEndState.GetStateForObject(this));
	}

	public virtual void OnCapeFinishMoveAnimation(LevelState levelEndState)
	{
		CapeTileState endState = levelEndState.GetStateForObject(this) as CapeTileState;
		// Applies head first, unlike OnCapeStartMove, which reaches the tail before moving.
		endState.ApplyAndShow();

		if (endState.NextCapePiece != null)
		{
			endState.NextCapePiece.OnCapeFinishMoveAnimation(levelEndState);
		}
	}
	#endregion


	#region Cape updates
	/// <summary>
	/// When undoing, we need to update the transforms to where they were before. We move the character back, but for
	/// the ones that are behind only the torn ones will be able to move forward.
	/// This lets us update them using the new state information.
	/// </summary>
	public void UpdateCapeAndNeighborTransformAndMesh(LevelState levelState)
	{
		// Refreshes only this tile, its immediate next piece and a cape-tile puller; it does not
		// walk the whole chain.
		UpdateCapeTileTransformAndMesh(levelState);
		if (NextCapePiece != null)
		{
			NextCapePiece.UpdateCapeTileTransformAndMesh(levelState);
		}

		CapeTile capeOwnerAsTile = Puller as CapeTile;
		if (capeOwnerAsTile != null)
		{
			capeOwnerAsTile.UpdateCapeTileTransformAndMesh(levelState);
		}
	}

	public virtual void UpdateCapeTileTransformAndMesh(LevelState levelState)
	{
		CapeTileState state = levelState.GetStateForObject(this) as CapeTileState;
		transform.position = Grid.GetWorldPositionFromGridCoordinates(state.GridPivot);

		// Rebuilding from state also resets the T values, so any move animation in progress is
		// dropped.
		UpdateVisiblePathFromState(state, levelState);
	}
	#endregion


	#region Movement rules
	protected virtual bool WillThisTileTearIfMoved()
	{
		return false;
	}

	/// <summary>
	/// An object stops the cape only if it qualifies when on top and its bottom sits at this tile's
	/// applied pivot height.
	/// </summary>
	bool WillStopCape(Grid3IntBox obj)
	{
		if (!WillStopCapeIfOnTop(obj))
		{
			return false;
		}

		return obj.GridBounds.yMin == AppliedGridPivot.y;
	}

	/// <summary>
	/// The checks run in order: a character standing on the tile blocks the move; a tearing tile is
	/// allowed only if support exists beyond itself and characters; then the tile's own CanMove;
	/// then the next piece, whose destination is this tile's current ground cell.
	/// </summary>
	public DisallowMoveReason CapeTileCanMove(Vector3Int groundLevelDestinationCoordinates)
	{
		LevelObjectState currentState = Level.AppliedState.GetStateForObject(this);
		// Players can't move while standing on capes.
		if (Level.AnyObjectIncludingCoordsMatches(currentState.GridPivot, WillStopCape, this))
		{
			return DisallowMoveReason.CharacterStandingOnCape;
		}

		if (WillThisTileTearIfMoved())
		{
			if (!Level.CoordinatesHaveSupport(currentState.GridPivot, box => (box == this) || (box as Character) != null))
			{
				return DisallowMoveReason.CantTearUnsupportedCape;
			}
			return DisallowMoveReason.Allowed;
		}

		DisallowMoveReason canMove = CanMove(groundLevelDestinationCoordinates);
		if (canMove != DisallowMoveReason.Allowed)
		{
			return canMove;
		}

		if (NextCapePiece != null)
		{
			return NextCapePiece.CapeTileCanMove(GroundLevelGridCoordinates);
		}

		return DisallowMoveReason.Allowed;
	}
	#endregion


	#region Unity inspector methods
	/// <summary>
	/// Stops the whole walk at the first character standing on a tile, animating it toward the
	/// puller; Puller must be set for that case.
	/// </summary>
	public void TriggerCapePulledUnderAnimationsOnFailedMove()
	{
		foreach (Grid3IntBox obj in Level.GetObjectsContainingInclusive(GridPivot, WillStopCape, this))
		{
			Character characterObj = obj as Character;
			if (characterObj != null)
			{
				// Trigger the animation with the cape direction.
				characterObj.TriggerCapePulledUnderAnimation(Puller.GroundLevelGridCoordinates - GroundLevelGridCoordinates);
				return;
			}
		}

		if (NextCapePiece != null)
		{
			NextCapePiece.TriggerCapePulledUnderAnimationsOnFailedMove();
		}
	}

	/// <summary>
	/// This is for when nothing happens. It's not a super big deal in cape land -- the character will
	/// just bang into a wall, but it should look slightly different. Things like walls will trigger this,
	/// as well as other capes.
	/// </summary>
	public virtual void TriggerCapeCantMoveAnimationOnFailedMove()
	{
		if (NextCapePiece != null)
		{
			NextCapePiece.TriggerCapeCantMoveAnimationOnFailedMove();
		}
	}

	/// <summary>
	/// True if this tile or any tile behind it would tear.
	/// </summary>
	public bool WillTearIfMoved()
	{
		if (WillThisTileTearIfMoved())
		{
			return true;
		}

		return NextCapePiece != null && NextCapePiece.WillTearIfMoved();
	}
	#endregion


	#region Checking connectivity
	public static bool IsCapeOwnerConnectedToTileCoords(CapePuller owner, Vector3Int coords, bool useGroundLevelCoordinates)
	{
		return owner.NextCapePiece != null && owner.NextCapePiece.IsConnectedToTileCoords(coords, useGroundLevelCoordinates);
	}

	public bool IsConnectedToTileCoords(Vector3Int coords, bool useGroundLevelCoordinates)
	{
		if (useGroundLevelCoordinates ? GroundLevelGridCoordinates == coords : GridPivot == coords)
		{
			return true;
		}

		return NextCapePiece != null && NextCapePiece.IsConnectedToTileCoords(coords, useGroundLevelCoordinates);
	}

	/// <summary>
	/// A non-tile box is cast to Component, and the check is whether its Caped's cape chain
	/// contains this tile.
	/// </summary>
	public bool IsConnectedToObject(Grid3IntBox obj)
	{
		CapeTile objAsTile = obj as CapeTile;
		if (objAsTile != null)
		{
			return IsConnectedToCapeTile(objAsTile);
		}

		Caped objAsCaped = ((Component)obj).GetComponent<Caped>();
		return objAsCaped != null && objAsCaped.NextCapePiece != null && objAsCaped.NextCapePiece.IsConnectedToCapeTile(this);
	}

	/// <summary>
	/// They can be connected in either direction. A tile can prevent a tile before it it from tearing,
	/// or a tile from preventing tiles behind it.
	/// </summary>
	public bool IsConnectedToCapeTile(CapeTile tile)
	{
		if (IsConnectedToTileOneWay(tile))
		{
			return true;
		}

		return tile.IsConnectedToTileOneWay(this);
	}

	/// <summary>
	/// True when the tile is this one or lies somewhere behind it in the chain.
	/// </summary>
	private bool IsConnectedToTileOneWay(CapeTile tile)
	{
		if (tile == this)
		{
			return true;
		}

		return NextCapePiece != null && NextCapePiece.IsConnectedToTileOneWay(tile);
	}

	/// <summary>
	/// Lazily yields from the tail toward the head through Puller. It stops at the first supported
	/// tile, or when a puller is not a CapeTile such as the character. A tile's own box and
	/// ignoreSupportBox never count as support.
	/// </summary>
	public IEnumerable<CapeTile> FindUnsupportedCapeTiles(Grid3IntBox ignoreSupportBox = null)
	{
		CapeTile startLoop = this;
		while (startLoop != null && startLoop.NextCapePiece != null)
		{
			startLoop = startLoop.NextCapePiece;
		}

		while (startLoop != null && !Level.CoordinatesHaveSupport(startLoop.GridPivot,
			box => box == startLoop || (ignoreSupportBox != null && box == ignoreSupportBox)))
		{
			yield return startLoop;

			// Go up the puller chain, not the cape chain!
			startLoop = startLoop.Puller as CapeTile;
		}
	}
	#endregion


	Color _CapeColor = Color.black;
	/// <summary>
	/// Holds one child segment at rest and two during a move animation.
	/// </summary>
	protected Path3 Path = new Path3();
}
