/*
 * Renders the attached camera into a temporary texture and reduces it to a mask of pixels whose
 * depth is below a threshold. It then softens that mask into TargetTexture, either by a Gaussian
 * blur or by a distance field. It stores the camera's view-projection matrix as CameraVP and,
 * after a bake that did not throw, passes it to each registered CameraMatrixUser through
 * OnMatrixChange.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CalmeTec
{
    [RequireComponent(typeof(Camera))]
    public class BlurredSilhouetteRenderer : CameraMatrixProvider, IBakeableRenderer
    {
        [SerializeField]
        private RenderTexture TargetTexture;
        [SerializeField]
        private Vector2Int Resolution = new Vector2Int(512, 512);

        public override System.Collections.Generic.List<CameraMatrixUser> CameraMatrixUsers { get => _CameraMatrixUsers; set => _CameraMatrixUsers = value;}
        public override Matrix4x4 CameraVP { get; protected set; }

        [SerializeField]
        private float DepthLessThanThreshold = 10f;

        public enum BlurMethodType { GaussianBlur, AlphaToDistanceField};
        [SerializeField]
        private BlurMethodType BlurMethod = BlurMethodType.AlphaToDistanceField;
        [SerializeField]
        private float BlurStdDev = 0.01f;

        [SerializeField]
        private int DistanceFieldKernelSize = 10;

        [SerializeField]
        private List<CameraMatrixUser> _CameraMatrixUsers;

        public void BakeRendering()
        {
            Camera cam = GetComponent<Camera>();
            // Both textures come from Unity's temporary pool and are released on the success path
            // and in the catch block. The working area copies the first texture's size.
            RenderTexture temporary = RenderTexture.GetTemporary(Resolution.x, Resolution.y, 24, RenderTextureFormat.ARGB32);
            RenderTexture outputWorkingArea = RenderTexture.GetTemporary(temporary.width, temporary.height);


            try
            {
                cam.targetTexture = temporary;
                cam.Render();

                // Taken while the camera still targets the texture. Passing true asks for the
                // projection used when rendering into a texture, which can differ in Y direction
                // on some graphics APIs.
                CameraVP = GL.GetGPUProjectionMatrix(cam.projectionMatrix, true) * cam.worldToCameraMatrix;
                // Detached so the camera stops drawing into a texture that is released below.
                cam.targetTexture = null;

                RenderTextureProcessingUtil.DepthLessThan(temporary, outputWorkingArea, DepthLessThanThreshold);
                if (BlurMethod == BlurMethodType.GaussianBlur)
                {
                    RenderTextureProcessingUtil.GaussianBlur(outputWorkingArea, TargetTexture, BlurStdDev);
                }
                else
                {
                    RenderTextureProcessingUtil.AlphaToDistanceField(outputWorkingArea, TargetTexture, DistanceFieldKernelSize);
                }

                RenderTexture.ReleaseTemporary(outputWorkingArea);
                RenderTexture.ReleaseTemporary(temporary);
            }
            catch
            {
                // The camera must not keep the released texture, and the caller learns of the failure.
                cam.targetTexture = null;
                RenderTexture.ReleaseTemporary(outputWorkingArea);
                RenderTexture.ReleaseTemporary(temporary);
                throw;
            }

            // Reached only when nothing threw, so users never receive a matrix from a failed bake.
            if (CameraMatrixUsers != null)
            {
                foreach (CameraMatrixUser user in CameraMatrixUsers)
                {
                    // Missing or destroyed entries in the serialized list are skipped.
                    if (user != null)
                    {
                        user.OnMatrixChange(this);
                    }
                }
            }
        }


    }
}
