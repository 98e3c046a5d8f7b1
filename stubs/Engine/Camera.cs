// Stand-in for Unity's UnityEngine.Camera: a perspective projection over Screen, computed from its transform; draws nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled Camera of an active GameObject, preferring one tagged "MainCamera" as Unity does.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        // Host/test view: how many times Render() was called.
        public int HostRenderCount { get; private set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        // Camera space as Unity's: right-handed, looking down -z (the transform's forward is +z); scale is ignored.
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public void Render() => HostRenderCount++;

        // Screen pixels, origin bottom-left; z = distance in front of the camera along its forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector4 view = worldToCameraMatrix * new Vector4(position.x, position.y, position.z, 1f);
            Vector4 clip = projectionMatrix * view;
            float w = Math.Abs(clip.w) < 1e-12f ? 1e-12f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f * pixelWidth, (clip.y / w + 1f) * 0.5f * pixelHeight, -view.z);
        }

        Vector3 Unproject(Matrix4x4 inverseViewProjection, float nx, float ny, float nz)
        {
            Vector4 p = inverseViewProjection * new Vector4(nx, ny, nz, 1f);
            return new Vector3(p.x / p.w, p.y / p.w, p.z / p.w);
        }

        // The ray starts on the near plane and goes through the given screen pixel.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float nx = 2f * position.x / pixelWidth - 1f, ny = 2f * position.y / pixelHeight - 1f;
            Vector3 near = Unproject(inv, nx, ny, -1f), far = Unproject(inv, nx, ny, 1f);
            return new Ray(near, far - near);
        }
    }
}
