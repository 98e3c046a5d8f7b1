/*
 * Keeps a CameraMatrixProvider's view-projection matrix on the materials of child MeshRenderers
 * that use the chosen Shader. Awake hooks the grid's OnTilesRegenerated event, so regenerated
 * tiles get the cached matrix. It also registers with the provider, which later calls
 * OnMatrixChange to replace the cache and re-apply it. OnDestroy undoes both links.
 */
using UnityEngine;

namespace CalmeTec
{

    [DisallowMultipleComponent]
    [RequireComponent(typeof(AutoTileGrid3Plane))]
    [ExecuteAlways]
    public class AutoTilePlaneCameraMatrixUser : CameraMatrixUser
    {
        private Matrix4x4 CachedCameraVP;
        [SerializeField]
        public Shader Shader;
        [SerializeField]
        public CameraMatrixProvider MatrixProvider;

        public void Awake()
        {
            AutoTileGrid3Plane grid = GetComponent<AutoTileGrid3Plane>();
            // Removing before adding means the handler is never subscribed twice.
            grid.OnTilesRegenerated -= SetMatrixOnMaterials;
            grid.OnTilesRegenerated += SetMatrixOnMaterials;

            if (MatrixProvider != null)
            {
                if (MatrixProvider.CameraMatrixUsers == null) { MatrixProvider.CameraMatrixUsers = new System.Collections.Generic.List<CameraMatrixUser>(); }
                if (!MatrixProvider.CameraMatrixUsers.Contains(this)) { MatrixProvider.CameraMatrixUsers.Add(this); }

                // Applies the provider's current matrix at once instead of waiting for the next
                // bake.
                CachedCameraVP = MatrixProvider.CameraVP;
                SetMatrixOnMaterials();
            }
        }

        public override void OnMatrixChange(CameraMatrixProvider matrixProvider)
        {
            CachedCameraVP = matrixProvider.CameraVP;
            SetMatrixOnMaterials();
        }

        private void SetMatrixOnMaterials()
        {
            // Nothing is set when the name is empty or no Shader is chosen. Unlike the base class,
            // only the whole matrix is written, not the Row vectors.
            if (!string.IsNullOrEmpty(VPMatrixName) && Shader != null)
            {
                MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
                foreach (var meshRenderer in renderers)
                {
                    // In play mode renderer.material gives a per-renderer copy, so the shared
                    // asset stays unchanged. In the editor the shared material is edited directly.
                    Material material = Application.IsPlaying(this) ? meshRenderer.material : meshRenderer.sharedMaterial;
                    if(material != null && material.shader == Shader)
                    {
                        material.SetMatrix(VPMatrixName, CachedCameraVP);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            AutoTileGrid3Plane grid = GetComponent<AutoTileGrid3Plane>();
            grid.OnTilesRegenerated -= SetMatrixOnMaterials;
            // The provider may live on, so it must no longer hold or tell this object.
            if (MatrixProvider != null && MatrixProvider.CameraMatrixUsers != null)
            {
                MatrixProvider.CameraMatrixUsers.Remove(this);
            }
        }
    }
}
