/*
 * VerticalLayerMap records, for each grid cell, which object holds which stacking layer.
 * LevelState is a snapshot of the movable and layered objects of a level together with such a map.
 * The first constructor captures object states from their transforms and stacks layered objects in
 * InitialVerticalLayerReserveOrder, then applies the state. The copy constructor deep-copies the
 * object states and the map, so a move can be worked out on a copy. ComputeVerticalLayerDrop uses
 * such a copy to let objects sink into gaps below them, and it returns one LowerLayerAction per
 * drop.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

public class VerticalLayerMap {
	private class LayerReservation {
		public LevelObject Obj;
		public int VerticalLayer;
	}

	/// <summary>
	/// Each cell's list is kept sorted by ascending VerticalLayer, because ReserveLayer re-sorts it
	/// after each add and FreeLayer only removes entries. GetFreeLayerBelowLayer relies on that
	/// order.
	/// </summary>
	private Dictionary<Vector3Int, List<LayerReservation>> LayerReservations = new Dictionary<Vector3Int, List<LayerReservation>>();

	public VerticalLayerMap() {

	}

	/// <summary>
	/// The reservation records are new, but they point to the same LevelObject instances, so
	/// freeing or reserving on the copy leaves the original map unchanged.
	/// </summary>
	public VerticalLayerMap Clone() {
		VerticalLayerMap clonedMap = new VerticalLayerMap();
		foreach (KeyValuePair<Vector3Int, List<LayerReservation>> kvPair in LayerReservations) {
			List<LayerReservation> clonedValue = new List<LayerReservation>();
			foreach (LayerReservation reservation in kvPair.Value) {
				clonedValue.Add(new LayerReservation {
					Obj = reservation.Obj,
					VerticalLayer = reservation.VerticalLayer
				});
			}
			clonedMap.LayerReservations.Add(kvPair.Key, clonedValue);
		}
		return clonedMap;
	}

	public void ReserveLayer(LevelObject obj, int verticalLayer, Vector3Int coords) {
		if (!LayerReservations.ContainsKey(coords)) {
			LayerReservations.Add(coords, new List<LayerReservation>());
		}
		LayerReservations[coords].Add(new LayerReservation { Obj = obj, VerticalLayer = verticalLayer });
		// OrderBy is a stable sort, so reservations on an equal layer keep the order in which they
		// were added.
		LayerReservations[coords] = LayerReservations[coords].OrderBy(reservation => reservation.VerticalLayer).ToList();
	}

	/// <summary>
	/// Returns one above the highest reserved layer, or 0 for a cell with no reservations. Gaps are
	/// not reused: with layers 0, 1 and 3 it returns 4.
	/// </summary>
	public int GetNewTopLayer(Vector3Int coords) {
		int newLayer = 0;
		if (LayerReservations.ContainsKey(coords)) {
			List<LayerReservation> reservations = LayerReservations[coords];
			if (reservations.Count > 0) {
				newLayer = reservations[0].VerticalLayer + 1;
			}
			for (int i = 0; i < reservations.Count; i++) {
				newLayer = Mathf.Max(newLayer, reservations[i].VerticalLayer + 1);
			}
		}
		return newLayer;
	}

	/// <summary>
	/// Walks upward from the lowest reservation and stops at the first CapeTile or Character, so
	/// the result is one above the highest layer under the lowest such object. For static 0,
	/// Character 1, static 2 it returns 1; if the lowest entry is dynamic it returns 0.
	/// </summary>
	public int GetNewTopLayerIgnoreDynamic(Vector3Int coords) {
		int newLayer = 0;
		if (LayerReservations.ContainsKey(coords)) {
			List<LayerReservation> reservations = LayerReservations[coords];
			if (reservations.Count > 0 && reservations[0].Obj as CapeTile == null && reservations[0].Obj as Character == null) {
				newLayer = reservations[0].VerticalLayer + 1;
			}
			for (int i = 0; i < reservations.Count; i++) {
				if (reservations[i].Obj as CapeTile != null || reservations[i].Obj as Character != null) {
					break;
				}
				newLayer = Mathf.Max(newLayer, reservations[i].VerticalLayer + 1);
			}
		}
		return newLayer;
	}

	public int ReserveTopLayer(LevelObject obj, Vector3Int coords) {
		int newLayer = GetNewTopLayer(coords);
		ReserveLayer(obj, newLayer, coords);
		return newLayer;
	}

	/// <summary>
	/// Removes only the first entry matching both the object and the layer, and does nothing when
	/// none match. A cell that was never reserved makes the dictionary indexer throw
	/// KeyNotFoundException.
	/// </summary>
	public void FreeLayer(LevelObject obj, int verticalLayer, Vector3Int coords) {
		List<LayerReservation> reservations = LayerReservations[coords];
		for (int i = 0; i < reservations.Count; i++) {
			if (reservations[i].VerticalLayer == verticalLayer && reservations[i].Obj == obj) {
				reservations.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Returns the layer right above the reservation just below obj when a gap lies between them.
	/// With entries at 0 and 3 (obj at 3), prev is 0 and 0 &lt; 2, so it returns 1. If obj is not
	/// found, or is already directly above its neighbour, the layer is unchanged.
	/// </summary>
	public int GetFreeLayerBelowLayer(LevelObject obj, int verticalLayer, Vector3Int coords) {
		List<LayerReservation> reservations = LayerReservations[coords];
		int i = 0;
		int prevReservedLayer = -1;
		for (; i < reservations.Count; i++) {
			if (reservations[i].VerticalLayer == verticalLayer && reservations[i].Obj == obj) {
				if (prevReservedLayer < verticalLayer - 1) {
					return prevReservedLayer + 1;
				} else {
					return verticalLayer;
				}
			}
			prevReservedLayer = reservations[i].VerticalLayer;
		}
		return verticalLayer;
	}
}

public class LevelState : HistoryManager.IState {
	public enum UndoRecommendedType { Uninitialized, Yes, No };

	/// <summary>
	/// Shared by every LevelState; each constructor and IncrementId bump it, so ids rise in order
	/// of creation.
	/// </summary>
	private static int StateIdCounter = 0;

	public int StateId { get; private set; }

	public VerticalLayerMap VerticalLayerMap { get; private set; }
	
	private Level Level;

	/// <summary>
	/// GameplayStateEquals compares these by index, so copies must keep the same order, which the
	/// copy constructor does.
	/// </summary>
	private List<LevelObjectState> ObjectStates = new List<LevelObjectState>();

	/// <summary>
	/// A deferred LINQ query, so it is re-sorted on each enumeration; copies share the same query.
	/// </summary>
	private IEnumerable<LevelObject> VerticalLayerObjects;

	public Transform CameraTargetTransform;
	public Goal GoalReached;
	public Character LastCharacterPlayerMoved;
	public UndoRecommendedType UndoRecommended;

	public LevelState(Level level, Transform cameraTargetTransform) {
		StateIdCounter++;
		StateId = StateIdCounter;

		this.Level = level;
		this.CameraTargetTransform = cameraTargetTransform;
		this.GoalReached = null;
		List<LevelObject> workingLevelObjectsVerticalLayerOrder = new List<LevelObject>();
		foreach (var obj in level.LevelObjects) {
			//Trigger zones aren't moved, no point in having state
			if(obj.GetComponent<Character>() != null || obj.GetComponent<Drawbridge>() != null
				|| obj.GetComponent<CapeTile>() != null || obj.HasVerticalLayer) {
				workingLevelObjectsVerticalLayerOrder.Add(obj);
			}
		}

		foreach (var obj in workingLevelObjectsVerticalLayerOrder) {
			var state = obj.InitStateFromTransform();
			state.LevelState = this;
			ObjectStates.Add(state);
		}

		VerticalLayerMap = new VerticalLayerMap();
		// Level reservations are made before any object, so the objects are stacked above whatever
		// the level has reserved in their cells.
		Level.ReserveLevelVerticalLayers(VerticalLayerMap);

		VerticalLayerObjects = workingLevelObjectsVerticalLayerOrder
			.Where(obj => obj.HasVerticalLayer)
			.OrderBy(obj => obj.InitialVerticalLayerReserveOrder);

		//Reserve vertical layers in physical level transform order
		foreach (var obj in VerticalLayerObjects) {
			var state = GetStateForObject(obj);
			// Two layered objects in an otherwise empty cell get layers 0 and 1, in reserve order.
			state.VerticalLayer = VerticalLayerMap.ReserveTopLayer(obj, state.GridPivot);
		}

		// Apply sets Level.AppliedState to this state before the drawbridges are asked which
		// objects they support.
		Apply();

		foreach (var obj in workingLevelObjectsVerticalLayerOrder) {
			var drawbridge = obj as Drawbridge;
			if (drawbridge != null) {
				var drawbridgeState = GetStateForObject(drawbridge) as DrawbridgeState;
				drawbridgeState.Down = Level.GetObjectsSupportedBy(drawbridge).Count > 0;
			}
		}

		UndoRecommended = UndoRecommendedType.No;
	}

	/// <summary>
	/// UndoRecommended starts as Uninitialized here, unlike the No set by the first constructor.
	/// </summary>
	public LevelState(LevelState state) {
		StateIdCounter++;
		StateId = StateIdCounter;
		
		this.Level = state.Level;
		this.CameraTargetTransform = state.CameraTargetTransform;
		this.GoalReached = state.GoalReached;
		this.VerticalLayerObjects = state.VerticalLayerObjects;

		foreach (var objState in state.ObjectStates) {
			LevelObjectState clonedState = objState.Clone();
			clonedState.LevelState = this;
			ObjectStates.Add(clonedState);
		}
		this.VerticalLayerMap = state.VerticalLayerMap.Clone();
		UndoRecommended = UndoRecommendedType.Uninitialized;
		LastCharacterPlayerMoved = state.LastCharacterPlayerMoved;
	}

	/// <summary>
	/// Only grid pivots and cape tile pullers are compared, so states that differ only in vertical
	/// layers or other fields count as equal. other must list the same objects in the same order.
	/// </summary>
	public bool GameplayStateEquals(LevelState other) {
		for (int i = 0; i < ObjectStates.Count; i++) {
			if (ObjectStates[i].GridPivot != other.ObjectStates[i].GridPivot) {
				return false;
			}
			if (ObjectStates[i] as CapeTileState != null && (ObjectStates[i] as CapeTileState).Puller !=
				(other.ObjectStates[i] as CapeTileState).Puller) {
				return false;
			}
		}
		return true;
	}

	public void IncrementId() {
		StateIdCounter++;
		StateId = StateIdCounter;
	}

	public void Apply() {
		foreach (var objState in ObjectStates) {
			objState.Apply();
		}
		Level.AppliedState = this;
	}

	/// <summary>
	/// PostApplyShow runs only after every object has applied its state and AppliedState points
	/// here, so each object sees the whole new state.
	/// </summary>
	public void ApplyAndShow() {
		foreach (var objState in ObjectStates) {
			objState.ApplyAndShow();
		}
		Level.AppliedState = this;
		foreach (var objState in ObjectStates) {
			objState.PostApplyShow();
		}
		Level.CameraMover.TargetTransform = CameraTargetTransform;
	}

	/// <summary>
	/// Rebuilds the map from the layers already stored in each state instead of stacking the
	/// objects anew as the first constructor does.
	/// </summary>
	private void RegenerateVerticalLayerReservations() {
		VerticalLayerMap = new VerticalLayerMap();
		Level.ReserveLevelVerticalLayers(VerticalLayerMap);
		//Reserve vertical layers in physical level order
		foreach (var obj in VerticalLayerObjects) {
			var state = GetStateForObject(obj);
			VerticalLayerMap.ReserveLayer(obj, state.VerticalLayer, state.GridPivot);
		}
	}

	/// <summary>
	/// Passes repeat until one lowers nothing, so a gap opened by one drop can let another object
	/// fall in a later pass. Layers only decrease and never go below 0, so the loop ends. If
	/// nothing falls, endState becomes this and the copy is discarded, although it still used up a
	/// state id.
	/// </summary>
	public List<SequenceableAction> ComputeVerticalLayerDrop(out LevelState endState) {
		endState = new LevelState(this);
		bool fell = false;
		List<SequenceableAction> dropList = new List<SequenceableAction>();
		do {
			fell = false;
			foreach (var obj in VerticalLayerObjects) {
				var objEndState = endState.GetStateForObject(obj);
				int freeLayer = endState.VerticalLayerMap.GetFreeLayerBelowLayer(obj, objEndState.VerticalLayer, objEndState.GridPivot);
				if (freeLayer < objEndState.VerticalLayer) {
					// The old entry is freed before the new one is reserved, so the cell list
					// stays sorted and holds the object only once.
					endState.VerticalLayerMap.FreeLayer(obj, objEndState.VerticalLayer, objEndState.GridPivot);
					objEndState.VerticalLayer = freeLayer;
					endState.VerticalLayerMap.ReserveLayer(obj, objEndState.VerticalLayer, objEndState.GridPivot);
					fell = true;
					dropList.Add(new LowerLayerAction(obj, this, endState));
				}
			}
		} while (fell);
		if (dropList.Count == 0) {
			endState = this;
		}
		return dropList;
	}

	/// <summary>
	/// Linear search; returns null for objects that were left out when the state was built.
	/// </summary>
	public LevelObjectState GetStateForObject(LevelObject obj) {
		foreach (var objState in ObjectStates) {
			if (objState.Obj == obj) {
				return objState;
			}
		}
		return null;
	}
}
