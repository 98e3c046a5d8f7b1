using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

/// <summary>
/// A ramp is crossed only by a move whose end height is the ramp's middle height, and only in the
/// matching direction.
/// </summary>
public class Ramp : LevelObject {
	// Direction up ramp faces if the rotation/orientation of this object were the rotation (0, 0, 0)
	// (Not the facing direction)
	private Vector2Int _DirectionUp = new Vector2Int(0, -1);
	public Vector2Int DirectionUp { get { return _DirectionUp; } }

	//Called at the very begining of a scenes execution
	protected override void Awake() {
		base.Awake();

		Vector3 transformedDirection = _DirectionUp.FromTopDownToWorldSpace();
		transformedDirection = transform.rotation * transformedDirection;
		_DirectionUp = Vector3Int.RoundToInt(transformedDirection).ToTopDownSpace();
	}

	public override bool CanMoveOverObject(List<GameplayTag> moverTags, Vector3Int fromTile, BoundsInt moverRelativeBounds, Vector2Int topDownDirection, int verticalMove) {
		// Uses integer division. For example, min y 0 and size 3 give a middle of 1.
		int middle = GridBounds.min.y + GridBounds.size.y / 2;
		if (fromTile.y + verticalMove != middle) {
			return false;
		}
		// A mover starting below the middle height must be going up the ramp; one starting above
		// must be going the opposite way.
		if (fromTile.y < middle && topDownDirection != DirectionUp) {
			return false;
		}
		if (fromTile.y > middle && topDownDirection != Vector2Int.zero - DirectionUp) {
			return false;
		}
		return true;
	}
}
