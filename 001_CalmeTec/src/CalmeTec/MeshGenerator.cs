using UnityEngine;

namespace CalmeTec
{
    public static class MeshGenerator
    {
        /// <summary>
        /// A flat size x size plane in the XZ plane, centred on the origin and facing up, made of
        /// xQuads by yQuads quads of two triangles each. UVs run from 0 to 1 across it.
        /// </summary>
        public static Mesh TriangulatedPlane(int xQuads, int yQuads, float size)
        {
            xQuads = Mathf.Max(xQuads, 1);
            yQuads = Mathf.Max(yQuads, 1);
            int rowLength = xQuads + 1;

            Vector3[] vertices = new Vector3[rowLength * (yQuads + 1)];
            Vector3[] normals = new Vector3[vertices.Length];
            Vector2[] uv = new Vector2[vertices.Length];
            for (int y = 0; y <= yQuads; y++)
            {
                for (int x = 0; x <= xQuads; x++)
                {
                    int i = y * rowLength + x;
                    Vector2 t = new Vector2((float)x / xQuads, (float)y / yQuads);
                    vertices[i] = new Vector3((t.x - 0.5f) * size, 0f, (t.y - 0.5f) * size);
                    normals[i] = Vector3.up;
                    uv[i] = t;
                }
            }

            int[] triangles = new int[xQuads * yQuads * 6];
            int n = 0;
            for (int y = 0; y < yQuads; y++)
            {
                for (int x = 0; x < xQuads; x++)
                {
                    int corner = y * rowLength + x;
                    // Clockwise seen from above, so the plane faces +y.
                    triangles[n++] = corner;
                    triangles[n++] = corner + rowLength;
                    triangles[n++] = corner + rowLength + 1;
                    triangles[n++] = corner;
                    triangles[n++] = corner + rowLength + 1;
                    triangles[n++] = corner + 1;
                }
            }

            Mesh mesh = new Mesh();
            mesh.name = "TriangulatedPlane";
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
