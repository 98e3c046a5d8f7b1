/*
 * Default receiver of a provider's view-projection matrix. It writes the matrix to this object's
 * MeshRenderer material under VPMatrixName and, when the shader declares the Row properties, also
 * as four row vectors.
 */
using UnityEngine;

namespace CalmeTec
{
    public class CameraMatrixUser : MonoBehaviour
    {
        [SerializeField]
        public string VPMatrixName = "_CameraVP";
        public virtual void OnMatrixChange(CameraMatrixProvider matrixProvider)
        {
            if (!string.IsNullOrEmpty(VPMatrixName))
            {
                Matrix4x4 matrix = matrixProvider.CameraVP;

                MeshRenderer renderer = GetComponent<MeshRenderer>();
                if (renderer == null) { return; }
                // In play mode this edits a per-renderer copy, and in the editor the shared
                // material.
                Material material = Application.IsPlaying(this) ? renderer.material : renderer.sharedMaterial;

                // With the default name these are _CameraVPRow0 to _CameraVPRow3, and only Row0 is
                // checked before all four are set.
                if (material.HasProperty(VPMatrixName + "Row0"))
                {
                    material.SetVector(VPMatrixName + "Row0", matrix.GetRow(0));
                    material.SetVector(VPMatrixName + "Row1", matrix.GetRow(1));
                    material.SetVector(VPMatrixName + "Row2", matrix.GetRow(2));
                    material.SetVector(VPMatrixName + "Row3", matrix.GetRow(3));
                }

                material.SetMatrix(VPMatrixName, matrix);
            }
        }
    }
}
