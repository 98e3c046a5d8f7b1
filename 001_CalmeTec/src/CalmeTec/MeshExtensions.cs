using System;
using System.Linq;
using UnityEngine;

namespace CalmeTec
{
    public static class MeshExtensions
    {
        /// <summary>
        /// Moves every vertex to reposition(vertex) and refits the bounds.
        /// </summary>
        public static void RepositionVertices(this Mesh mesh, Func<Vector3, Vector3> reposition)
        {
            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = reposition(vertices[i]);
            }
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Reorders the vertices by ascending key (equal keys keep their order). Normals, UVs,
        /// colours and tangents move with their vertex, and the triangles are remapped, so the
        /// mesh looks the same.
        /// </summary>
        public static void SortVertices(this Mesh mesh, Func<Vector3, float> key)
        {
            Vector3[] vertices = mesh.vertices;
            int[] order = Enumerable.Range(0, vertices.Length).OrderBy(i => key(vertices[i])).ToArray();

            int[] newIndexOf = new int[order.Length];
            for (int i = 0; i < order.Length; i++)
            {
                newIndexOf[order[i]] = i;
            }

            Vector3[] normals = Reorder(mesh.normals, order);
            Vector2[] uv = Reorder(mesh.uv, order);
            Vector2[] uv2 = Reorder(mesh.uv2, order);
            Color[] colors = Reorder(mesh.colors, order);
            Vector4[] tangents = Reorder(mesh.tangents, order);
            int[] triangles = mesh.triangles;
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = newIndexOf[triangles[i]];
            }

            mesh.vertices = Reorder(vertices, order);
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.colors = colors;
            mesh.tangents = tangents;
            mesh.triangles = triangles;
        }

        /// <summary>
        /// The array in the new order. An array that is not per vertex (usually empty) is kept.
        /// </summary>
        private static T[] Reorder<T>(T[] values, int[] order)
        {
            if (values == null || values.Length != order.Length)
            {
                return values;
            }

            T[] reordered = new T[values.Length];
            for (int i = 0; i < order.Length; i++)
            {
                reordered[i] = values[order[i]];
            }
            return reordered;
        }
    }
}
