/*
 * Declares one call for objects whose rendering can be baked.
 */
using UnityEngine;

namespace CalmeTec {

    public interface IBakeableRenderer {
        void BakeRendering();
    }

}
