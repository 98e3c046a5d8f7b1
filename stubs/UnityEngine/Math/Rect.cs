// Stand-in for Unity's UnityEngine.Rect (engine not available here).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float m_XMin;
        float m_YMin;
        float m_Width;
        float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        /// <summary>
        /// All four are read-only here, unlike Unity's Rect, whose setters change the rect in
        /// place.
        /// </summary>
        public float x { get => m_XMin; }
        public float y { get => m_YMin; }
        public float width { get => m_Width; }
        public float height { get => m_Height; }

        public float xMin { get => m_XMin; }
        public float yMin { get => m_YMin; }
        public float xMax { get => m_Width + m_XMin; }
        public float yMax { get => m_Height + m_YMin; }

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;


        public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => unchecked(((x.GetHashCode() * 397 ^ width.GetHashCode()) * 397 ^ y.GetHashCode()) * 397 ^ height.GetHashCode());
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
