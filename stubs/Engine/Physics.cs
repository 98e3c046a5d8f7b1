// Stand-in for Unity's physics (Collider types, Rigidbody, Joint, LayerMask, Physics queries): rays are really tested against box colliders; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        // Unity's built-in layers only: Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5; any other name -1.
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(builtIn, layerName);
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Local (unscaled-by-transform) box holding the shape, and the closest point of the shape to a local point.
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);
        internal virtual Vector3 ClosestLocal(Vector3 p) => LocalBox.ClosestPoint(p);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    // Upright (Unity's Y direction) around the object's origin.
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Bounds LocalBox
        {
            get
            {
                Vector3 size = Vector3.one * (2f * radius);
                size.y = Math.Max(height, 2f * radius);
                return new Bounds(Vector3.zero, size);
            }
        }

        internal override Vector3 ClosestLocal(Vector3 p)
        {
            float half = Math.Max(0f, height * 0.5f - radius);
            Vector3 onAxis = Vector3.up * Mathf.Clamp(p.y, -half, half);
            Vector3 d = p - onAxis;
            return d.magnitude <= radius ? p : onAxis + d.normalized * radius;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(Vector3.zero);

        // A force (Unity's default mode) on a mass of 1 over Unity's default fixed step.
        public void AddForce(Vector3 force)
        {
            if (isKinematic) return;
            velocity += force * 0.02f;
        }

        // The push fades linearly to nothing at explosionRadius, as Unity's.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = worldCenterOfMass - from;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 1e-6f ? d / dist : Vector3.up) * (explosionForce * falloff));
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        // Every enabled BoxCollider of an active GameObject in the mask that the ray enters (not one it starts inside), nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (box == null || !box.enabled || !box.gameObject.activeInHierarchy) continue;
                int layer = box.gameObject.layer;
                if (layer < 0 || layer > 31 || ((1 << layer) & layerMask) == 0) continue;
                if (HitBox(ray, box, out RaycastHit hit) && hit.distance <= maxDistance) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Slab test in the collider's local space, so its rotation and scale count; t is the world distance along the unit ray.
        static bool HitBox(Ray ray, BoxCollider box, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 toLocal = box.transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 lo = box.center - box.size * 0.5f, hi = box.center + box.size * 0.5f;
            double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                double t1 = (lo[i] - o[i]) / (double)d[i], t2 = (hi[i] - o[i]) / (double)d[i];
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
                if (t1 > tMin) tMin = t1;
                tMax = Math.Min(tMax, t2);
            }
            if (tMin < 0 || tMin > tMax) return false;
            hit = new RaycastHit { collider = box, distance = (float)tMin };
            return true;
        }

        // The point of the collider, placed at position/rotation (with its transform's scale), nearest to point; the point itself when inside.
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation)
        {
            Vector3 s = collider.transform.lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            local = new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
            return position + rotation * Vector3.Scale(collider.ClosestLocal(local), s);
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? 0f : a / b;

        public static void SyncTransforms() { }
    }
}
