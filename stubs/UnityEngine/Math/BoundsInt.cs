// Stand-in for Unity's UnityEngine.BoundsInt (engine not available here).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    // Integer box: position is the corner, max is exclusive for Contains (Unity's semantics).
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        Vector3Int m_Position;
        Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            m_Position = new Vector3Int(xMin, yMin, zMin);
            m_Size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; set => m_Size = value; }

        public int x { get => m_Position.x; set => m_Position.x = value; }
        public int y { get => m_Position.y; set => m_Position.y = value; }
        public int z { get => m_Position.z; set => m_Position.z = value; }

        public Vector3 center => new Vector3(x + m_Size.x / 2f, y + m_Size.y / 2f, z + m_Size.z / 2f);

        public int xMin { get => Math.Min(m_Position.x, m_Position.x + m_Size.x); set { int old = xMax; m_Position.x = value; m_Size.x = old - m_Position.x; } }
        public int yMin { get => Math.Min(m_Position.y, m_Position.y + m_Size.y); set { int old = yMax; m_Position.y = value; m_Size.y = old - m_Position.y; } }
        public int zMin { get => Math.Min(m_Position.z, m_Position.z + m_Size.z); set { int old = zMax; m_Position.z = value; m_Size.z = old - m_Position.z; } }
        public int xMax { get => Math.Max(m_Position.x, m_Position.x + m_Size.x); set => m_Size.x = value - m_Position.x; }
        public int yMax { get => Math.Max(m_Position.y, m_Position.y + m_Size.y); set => m_Size.y = value - m_Position.y; }
        public int zMax { get => Math.Max(m_Position.z, m_Position.z + m_Size.z); set => m_Size.z = value - m_Position.z; }

        public Vector3Int min
        {
            get => new Vector3Int(xMin, yMin, zMin);
            set { xMin = value.x; yMin = value.y; zMin = value.z; }
        }

        public Vector3Int max
        {
            get => new Vector3Int(xMax, yMax, zMax);
            set { xMax = value.x; yMax = value.y; zMax = value.z; }
        }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition)
        {
            m_Size = maxPosition - minPosition;
            m_Position = minPosition;
        }

        public void ClampToBounds(BoundsInt bounds)
        {
            m_Position = Vector3Int.Max(Vector3Int.Min(bounds.max, m_Position), bounds.min);
            m_Size = Vector3Int.Max(Vector3Int.Min(bounds.max - m_Position, m_Size), Vector3Int.zero);
        }

        public bool Contains(Vector3Int p) =>
            p.x >= xMin && p.y >= yMin && p.z >= zMin && p.x < xMax && p.y < yMax && p.z < zMax;

        public IEnumerable<Vector3Int> allPositionsWithin
        {
            get
            {
                Vector3Int lo = min, hi = max;
                for (int k = lo.z; k < hi.z; k++)
                    for (int j = lo.y; j < hi.y; j++)
                        for (int i = lo.x; i < hi.x; i++)
                            yield return new Vector3Int(i, j, k);
            }
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);

        public bool Equals(BoundsInt other) => this == other;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => unchecked(m_Position.GetHashCode() * 397 ^ m_Size.GetHashCode());
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Position: {0}, Size: {1}", m_Position, m_Size);
    }
}
