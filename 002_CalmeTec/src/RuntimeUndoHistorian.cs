using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
	/// when undoing changes via an Animatable UI component, we don't want to replay those
	/// changes themselves, we just need to set that state of the component and animate the UI
	internal interface UndoAnimatable
	{
		/// returns true if change is to be animated internally, false if regular undo applies
		bool AnimateUndo(UndoHistorian.HistoryStateAccess previousState);
	}

	public struct OrthogonalTransitionStep
	{
		public Vector3 dimension;
		public Vector3 start;
		/// <summary>
		/// t is expected to run from 0 at the start to 1 at the full dimension.
		/// </summary>
		public float t;	// the scale factor to use if you're interpolating this transition
	}
}
