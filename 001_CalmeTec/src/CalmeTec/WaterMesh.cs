/*
 * Replaces the attached MeshFilter's mesh in Awake with a triangulated plane of XQuads by YQuads
 * quads from MeshGenerator, passing 10.0f as the third argument.
 */
using UnityEngine;

namespace CalmeTec {
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class WaterMesh : MonoBehaviour {
        [SerializeField] private int XQuads = 50;
        [SerializeField] private int YQuads = 50;

        private void Awake() {
            GetComponent<MeshFilter>().mesh = MeshGenerator.TriangulatedPlane(XQuads, YQuads, 10.0f);
        }
    }
}
