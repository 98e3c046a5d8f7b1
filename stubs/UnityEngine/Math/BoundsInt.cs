// Stand-in for Unity's UnityEngine.BoundsInt (engine not available here).
using System;
using System.Globalization;

namespace UnityEngine
{
    // Integer box: position is the corner, max is exclusive for Contains (Unity's semantics).
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        Vector3Int m_Position;
        Vector3Int m_Size;

        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; }

        public int xMin { get => Math.Min(m_Position.x, m_Position.x + m_Size.x); }
        /// <summary>
        /// Only yMin can be set here. In Unity's BoundsInt, xMin, zMin, the max values, min, max
        /// and size can be set as well.
        /// </summary>
        public int yMin { get => Math.Min(m_Position.y, m_Position.y + m_Size.y); set { int old = yMax; m_Position.y = value; m_Size.y = old - m_Position.y; } }
        public int zMin { get => Math.Min(m_Position.z, m_Position.z + m_Size.z); }
        public int xMax { get => Math.Max(m_Position.x, m_Position.x + m_Size.x); }
        public int yMax { get => Math.Max(m_Position.y, m_Position.y + m_Size.y); }
        public int zMax { get => Math.Max(m_Position.z, m_Position.z + m_Size.z); }

        public Vector3Int min
        {
            get => new Vector3Int(xMin, yMin, zMin);
        }

        public Vector3Int max
        {
            get => new Vector3Int(xMax, yMax, zMax);
        }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition)
        {
            m_Size = maxPosition - minPosition;
            m_Position = minPosition;
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);

        public bool Equals(BoundsInt other) => this == other;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => unchecked(m_Position.GetHashCode() * 397 ^ m_Size.GetHashCode());
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Position: {0}, Size: {1}", m_Position, m_Size);
    }
}
