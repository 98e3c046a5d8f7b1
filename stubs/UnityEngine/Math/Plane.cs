// Stand-in for Unity's UnityEngine.Plane (engine not available here).
using System.Globalization;

namespace UnityEngine
{
    // Points p on the plane satisfy Dot(normal, p) + distance == 0.
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1})", m_Normal.ToString("F1"), m_Distance.ToString("F1", CultureInfo.InvariantCulture));
    }
}
