/*
 * Plain grid box with a cyan gizmo; it adds nothing else.
 */
using UnityEngine;
using CalmeTec;

public class Wall : Grid3IntBox {
	protected override Color GizmoColor => Color.cyan;
}
