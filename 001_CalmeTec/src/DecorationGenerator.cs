/*
 * Holds inspector-edited, reorderable lists of inner-corner, outer-corner and scatter decoration
 * configs, plus a private Circle type for overlap tests in a top-down 2D plane.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class DecorationGenerator : MonoBehaviour
{
    [ReorderableList]
    [SerializeField] List<CornerDecorationConfig> InnerCornerDecorationConfigs;
    [ReorderableList]
    [SerializeField] List<CornerDecorationConfig> OuterCornerDecorationConfigs;
    [ReorderableList]
    [SerializeField] List<DecorationConfig> ScatterDecorationConfigs;

    struct Circle
    {
        Vector2 TopDownPos;
        float Radius;

        public Circle(Vector2 topDownPos, float radius)
        {
            TopDownPos = topDownPos;
            Radius = radius;
        }

        /// <summary>
        /// The comparison is strict, so circles of radius 1 whose centers are exactly 2 apart count
        /// as not intersecting.
        /// </summary>
        public bool Intersects(Circle other)
        {
            return Vector2.Distance(TopDownPos, other.TopDownPos) < (Radius + other.Radius);
        }
    }
}
