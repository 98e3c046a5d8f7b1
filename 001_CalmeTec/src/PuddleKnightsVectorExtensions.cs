/*
 * Turns a 3D integer vector into top-down 2D space and clamps each axis to -1..1, so (4, -2)
 * becomes (1, -1).
 */
using UnityEngine;
using CalmeTec;

public static class PuddleKnightsVectorExtensions
{
    public static Vector2Int ToClampedTopDownDirection(this Vector3Int vector3)
    {
        var direction = vector3.ToTopDownSpace();
        direction.Clamp(Vector2Int.zero - Vector2Int.one, Vector2Int.one);
        return direction;
    }
}
