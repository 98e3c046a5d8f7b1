using UnityEngine;
using CalmeTec;

public class Puddle : LevelObject {
	//Called at the very begining of a scenes execution
	protected override void Awake() {
		base.Awake();
		// Puddles take no vertical layer, so nothing stacks on them or drops onto them.
		HasVerticalLayer = false;
	}
}
