/*
 * Render-texture filters. Each one finds a shader by name, builds a throwaway material carrying
 * the filter's settings and blits through it. When a shader is missing, an error is logged and
 * destination is left untouched. BlurredSilhouetteRenderer chains DepthLessThan with one of the
 * other two.
 */
using UnityEngine;

namespace CalmeTec
{
    public static class RenderTextureProcessingUtil
    {
        /// <summary>
        /// Pass 0 writes source into a temporary texture of the source's size, and pass 1 writes
        /// that into destination. The shader therefore needs at least two passes.
        /// </summary>
        private static void RunTwoPassFilter(RenderTexture source, RenderTexture destination, Material twoPassMaterial)
        {
            RenderTexture workingArea = RenderTexture.GetTemporary(source.width, source.height);

            Graphics.Blit(source, workingArea, twoPassMaterial, 0);
            Graphics.Blit(workingArea, destination, twoPassMaterial, 1);

            RenderTexture.ReleaseTemporary(workingArea);
        }
        public static void GaussianBlur(RenderTexture source, RenderTexture destination, float stdDev)
        {
            Shader blurShader = Shader.Find("CalmeTec/GaussianBlur");
            if (blurShader == null)
            {
                Debug.LogError("Blur shader not found");
                return;
            }

            // A new material is created on every call, and destroyed after use.
            Material blurMaterial = new Material(blurShader);
            blurMaterial.SetFloat("_StandardDeviation", stdDev);
            // The kernel spans three standard deviations measured in pixels of source width. For
            // example, stdDev 0.01 on a 512-wide texture gives 0.01 × 3 × 512 = 15.36, rounded up
            // to 16.
            blurMaterial.SetInt("_KernelSize", Mathf.CeilToInt(stdDev * 3 * source.width));

            RunTwoPassFilter(source, destination, blurMaterial);
            // DestroyImmediate works in edit mode too, where the class is also used.
            Object.DestroyImmediate(blurMaterial);
        }

        public static void AlphaToDistanceField(RenderTexture source, RenderTexture destination, int kernelSize)
        {
            Shader shader = Shader.Find("CalmeTec/AlphaToDistanceField");
            if (shader == null)
            {
                Debug.LogError("Alpha to distance field shader not found");
                return;
            }

            Material material = new Material(shader);
            material.SetInt("_KernelSize", kernelSize);

            // A single blit with pass 0, unlike the two-pass blur.
            Graphics.Blit(source, destination, material, 0);
            Object.DestroyImmediate(material);
        }

        public static void DepthLessThan(RenderTexture depthTexture, RenderTexture destination, float comparisonValue)
        {
            Shader shader = Shader.Find("CalmeTec/DepthLessThan");
            if (shader == null)
            {
                Debug.LogError("Depth less than shader not found");
                return;
            }

            Material material = new Material(shader);
            // The material releases nothing itself, so each exit after creation must destroy it,
            // as the next lines do.
            material.SetFloat("_ComparisonValue", comparisonValue);

            Graphics.Blit(depthTexture, destination, material);
            Object.DestroyImmediate(material);
        }
    }
}
