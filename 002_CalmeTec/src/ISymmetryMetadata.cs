/*
 * Read-only contract giving a pivot, a symmetry axis and a straight-angle symmetry.
 */
using UnityEngine;

namespace CalmeTec
{
	public interface ISymmetryMetadata
	{
		Vector3 pivot { get; }
		Vector3 symmetryAxis { get; }
		Symmetry.StraightAngleSymmetry symmetry { get; }
	}
}
