/*
 * Looks up the silhouette Shader Graph shader by name on every access; Shader.Find returns null
 * when no such shader is available.
 */
using UnityEngine;

namespace CalmeTec
{
    public static class ShaderLib
    {
        public static Shader Silhouette { get { return Shader.Find($"Shader Graphs/CalmeTec Silhouette"); } }
    }
}
