/*
 * Sequenceable action that moves an object's transform to its vertical layer in the end state and,
 * for cape tiles, refreshes the cape and its neighbours. It completes at once on start and always
 * allows skipping.
 */
using CalmeTec;

public class LowerLayerAction : SequenceableAction {
	public bool IsComplete { get; private set; }

	private LevelObject Obj;
	private LevelState StartState;
	private LevelState EndState;

	public LowerLayerAction(LevelObject obj, LevelState startState, LevelState endState) {
		Obj = obj;
		StartState = startState;
		EndState = endState;
	}

	public bool SkipToEnd() {
		return true;
	}
	public void StartAction(bool calledAtSkip) {
		Obj.UpdateVerticalLayerTransformPosition(EndState.GetStateForObject(Obj).VerticalLayer);
		CapeTile capeTile = Obj as CapeTile;
		if (capeTile != null) {
			capeTile.UpdateCapeAndNeighborTransformAndMesh(EndState);
		}
		IsComplete = true;
	}
}
