/*
 * Declares rotating an object by a quaternion, reporting the result as a bool.
 */
using UnityEngine;

namespace CalmeTec {

    public interface Grid3ObjectRotator {
        bool Rotate(Quaternion quaternion);
    }

}
