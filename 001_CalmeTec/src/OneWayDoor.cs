using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

/// <summary>
/// Blocks only a move that would cross the door's middle line, unless the move goes in the open
/// direction.
/// </summary>
public class OneWayDoor : LevelObject {
	// Direction facing if the rotation/orientation of this object were the rotation (0, 0, 0)
	// (Not the facing direction)
	private Vector2Int _OpenDirection = new Vector2Int(0, -1);
	public Vector2Int OpenDirection { get { return _OpenDirection; } }

	//Called at the very begining of a scenes execution
	protected override void Awake() {
		base.Awake();

		// Rotates the default open direction by the placed rotation, rounded to a whole grid step.
		Vector3 transformedDirection = _OpenDirection.FromTopDownToWorldSpace();
		transformedDirection = transform.rotation * transformedDirection;
		_OpenDirection = Vector3Int.RoundToInt(transformedDirection).ToTopDownSpace();
	}

	public override bool CanMoveOverObject(List<GameplayTag> moverTags, Vector3Int fromTile, BoundsInt moverRelativeBounds, Vector2Int topDownDirection, int verticalMove) {
		if (topDownDirection == OpenDirection) {
			return true;
		} else if (((fromTile.ToTopDownSpace() + topDownDirection * 1 - GridBounds.min.ToTopDownSpace()) * 2) == GridBounds.size.ToTopDownSpace()) {
			return false;
		} else {
			return true;
		}
	}
}
