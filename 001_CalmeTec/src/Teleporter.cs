/*
 * Teleporter reacts after a move: if a character with one of the listed tags is in its pivot cell,
 * it edits the end state to place that character at the destination. This moves the character's
 * grid pivot, re-stacks its vertical layer on top at the new cell, retargets the camera and
 * switches player control on listed characters. It returns a TeleportAction that later repeats
 * these changes on the scene objects, turns on extra game objects and marks the next undo state as
 * a checkpoint. Only the first matching character is teleported.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using CalmeTec;
using NaughtyAttributes;

[DisallowMultipleComponent]
public class Teleporter : LevelObject, AfterMoveReaction {
	[SerializeField]
	private Grid3Object TeleportDestination;

	[SerializeField]
	private Transform GameCameraTarget;

	[ReorderableList]
	[SerializeField]
	private List<GameplayTag> TeleportCharactersWithTag;
	
	[ReorderableList]
	[SerializeField]
	private List<Character> ActivateCharacters;
	
	[ReorderableList]
	[SerializeField]
	private List<Character> DeactivateCharacters;

	[ReorderableList]
	[SerializeField]
	private List<GameObject> ActivateGameObjects;

	/// <summary>
	/// Replays a teleport that was already computed into the end state. A character gets the
	/// teleport effect both before and after it is moved.
	/// </summary>
	private class TeleportAction : SequenceableAction {
		public bool IsComplete { get; private set; }

		Teleporter Teleporter;
		private LevelObject Teleported;
		private LevelObjectState TeleportedObjectEndState;

		public TeleportAction(Teleporter teleporter, LevelObject teleported, LevelObjectState teleportedObjectEndState) {
			this.Teleporter = teleporter;
			this.Teleported = teleported;
			this.TeleportedObjectEndState = teleportedObjectEndState;
		}

		public bool SkipToEnd() {
			return true;
		}

		public void StartAction(bool calledAtSkip) {
			Character asChar = Teleported as Character;
			if (asChar != null) {
				asChar.PlayTeleportEffect();
			}
			Teleported.Teleport(TeleportedObjectEndState);

			if (asChar != null) {
				asChar.PlayTeleportEffect();
			}
			Teleported.Level.CameraMover.TargetTransform = Teleporter.GameCameraTarget;
			foreach (Character character in Teleporter.ActivateCharacters) {
				character.PlayerControlEnabled = true;
			}
			foreach (Character character in Teleporter.DeactivateCharacters) {
				character.PlayerControlEnabled = false;
			}
			foreach (var obj in Teleporter.ActivateGameObjects) {
				obj.SetActive(true);
			}
			Teleported.Level.MarkNextUndoStateAsCheckpoint = true;
			IsComplete = true;
		}
	}

	//Called at the very begining of a scenes execution
	protected override void Awake() {
		base.Awake();
	}

	/// <summary>
	/// Fails for anything that is not a Character, and for every object when the tag list is empty.
	/// </summary>
	private bool IsCharacterWithTag(Grid3IntBox obj) {
		Character asChar = obj as Character;
		if (asChar == null) {
			return false;
		}
		foreach (var tag in TeleportCharactersWithTag) {
			if (asChar.GameplayTags.Contains(tag)) {
				return true;
			}
		}
		return false;
	}

	private SequenceableAction ComputeTeleportedAction(LevelState endState, LevelObject teleported) {
		//Update camera
		endState.CameraTargetTransform = GameCameraTarget;

		//Update teleport state
		LevelObjectState teleportedState = endState.GetStateForObject(teleported);
		// The layer is freed while the pivot still names the old cell, because FreeLayer looks up
		// the reservation by cell.
		if (teleported.HasVerticalLayer) {
			endState.VerticalLayerMap.FreeLayer(teleported, teleportedState.VerticalLayer, teleportedState.GridPivot);
		}
		teleportedState.GridPivot = Grid.GetIntGridCoordinatesFromWorldPosition(TeleportDestination.transform.position);
		if (teleported.HasVerticalLayer) {
			teleportedState.VerticalLayer = endState.VerticalLayerMap.ReserveTopLayer(teleported, teleportedState.GridPivot);
		}
		teleportedState.SlopeInclination = 0.5f;

		foreach (Character character in ActivateCharacters) {
			(endState.GetStateForObject(character) as CharacterState).PlayerControlEnabled = true;
		}
		foreach (Character character in DeactivateCharacters) {
			(endState.GetStateForObject(character) as CharacterState).PlayerControlEnabled = false;
		}
		return new TeleportAction(this, teleported, teleportedState);
	}

	public SequenceableAction ComputeAfterMoveAction(LevelState startState, LevelState endState) {
		// Only objects that pass IsCharacterWithTag are returned; null tells the caller there is
		// no reaction.
		var objects = Level.GetObjectsContainingInclusive(GridPivot, IsCharacterWithTag);
		if (objects.FirstOrDefault() != null) {
			return ComputeTeleportedAction(endState, objects.First() as LevelObject);
		}
		return null;
	}
}
