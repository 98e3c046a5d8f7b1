/*
 * Declares mirroring an object across a grid axis, reporting the result as a bool.
 */
using UnityEngine;

namespace CalmeTec {

    public interface Grid3ObjectMirrorer {
        bool Mirror(Vector3 gridAxis);
    }

}
