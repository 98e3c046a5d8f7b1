// Stand-in for Unity's UnityEngine.Transform and RectTransform (engine not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Transform also has Translate, Rotate, eulerAngles and sibling-order methods; this
    /// class has none of them.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;

        internal void MarkChanged()
        {
            hasChanged = true;
            foreach (var c in children) c.MarkChanged();
        }

        internal virtual void CopyLocalFrom(Transform src)
        {
            localPos = src.localPos;
            localRot = src.localRot;
            localScl = src.localScl;
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; MarkChanged(); } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; MarkChanged(); } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; MarkChanged(); } }

        public Vector3 position
        {
            get { return parentRef == null ? localPos : parentRef.localToWorldMatrix.MultiplyPoint3x4(localPos); }
            set { localPosition = parentRef == null ? value : parentRef.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return parentRef == null ? localRot : parentRef.rotation * localRot; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }
        public Vector3 lossyScale { get { return parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentRef == null ? m : parentRef.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (IsNull(p)) p = null;
            if (p == parentRef) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or of its child."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var go = gameObjectRef;
            var oldScene = go.SceneDataOf();
            if (parentRef != null) parentRef.children.Remove(this); else go.ownScene?.roots.Remove(go);
            parentRef = p;
            if (p != null) { p.children.Add(this); go.ownScene = null; }
            else { go.ownScene = oldScene; oldScene?.roots.Add(go); }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            MarkChanged();
            if (go.destroying && (p == null || !p.gameObjectRef.destroying)) Engine.MarkDestroying(go, false);
            Engine.Refresh(go);
        }

        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here. Unity throws a
        /// UnityException for a child index that is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.children) if (c.gameObjectRef.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
    }

    /// <summary>
    /// Unity's RectTransform also has offsetMin, offsetMax and anchoredPosition3D, which this class
    /// does not have.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal RectTransform() { }

        internal override void CopyLocalFrom(Transform src)
        {
            base.CopyLocalFrom(src);
            if (src is RectTransform r) { aMin = r.aMin; aMax = r.aMax; piv = r.piv; sizeDelta = r.sizeDelta; }
        }

        Vector2 ParentSize()
        {
            var p = parentRef as RectTransform;
            if (p == null) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.width, r.height);
        }
        Vector2 AnchorReference()
        {
            var p = parentRef as RectTransform;
            if (p == null) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.x + r.width * (aMin.x + (aMax.x - aMin.x) * piv.x), r.y + r.height * (aMin.y + (aMax.y - aMin.y) * piv.y));
        }

        public Vector2 anchoredPosition
        {
            get { var a = AnchorReference(); var lp = localPosition; return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { var a = AnchorReference(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
        }
        public Vector2 anchorMin { get { return aMin; } set { var ap = anchoredPosition; aMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return aMax; } set { var ap = anchoredPosition; aMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get { return piv; } set { var ap = anchoredPosition; piv = value; anchoredPosition = ap; } }

        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                float w = sizeDelta.x + ps.x * (aMax.x - aMin.x), h = sizeDelta.y + ps.y * (aMax.y - aMin.y);
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize();
            var sd = sizeDelta;
            if (axis == Axis.Horizontal) sd.x = size - ps.x * (aMax.x - aMin.x);
            else sd.y = size - ps.y * (aMax.y - aMin.y);
            sizeDelta = sd;
        }
    }
}
