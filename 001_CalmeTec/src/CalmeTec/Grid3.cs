using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// A 3D integer grid on the level's root object. Grid coordinates are scaled by TileSize and
    /// placed by this object's transform. The boxes that register with it can be asked what stands
    /// where; each query reads the boxes' bounds as they are at that moment.
    /// </summary>
    [DisallowMultipleComponent]
    public class Grid3 : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _TileSize = Vector3.one;

        private readonly List<Grid3IntBox> Boxes = new List<Grid3IntBox>();

        /// <summary>
        /// World size of one grid unit on each axis. A gameplay tile is Level.GamePlayStepLength
        /// grid units wide.
        /// </summary>
        public Vector3 TileSize => _TileSize;

        /// <summary>
        /// Registering twice keeps one entry, so query results never repeat a box. Results follow
        /// registration order.
        /// </summary>
        public void Register(Grid3IntBox box)
        {
            if (box != null && !Boxes.Contains(box))
            {
                Boxes.Add(box);
            }
        }

        public void Unregister(Grid3IntBox box)
        {
            Boxes.Remove(box);
        }

        /// <summary>
        /// A speed hint called after a state change. The queries scan the registered boxes
        /// directly, so this only drops destroyed entries and never changes an answer.
        /// </summary>
        public void OptimizeAccelerationStructures()
        {
            Boxes.RemoveAll(box => box == null);
        }

        /// <summary>
        /// Every enabled box whose bounds hold the point, faces included: min &lt;= p &lt;= max on
        /// each axis. A zero-height ground plane at y thus holds the points at height y.
        /// </summary>
        public IEnumerable<Grid3IntBox> GetBoxesContainingInclusive(Vector3Int gridCoordinates)
        {
            return GetBoxesIntersectingInclusive(new BoundsInt(gridCoordinates, Vector3Int.zero));
        }

        /// <summary>
        /// Every enabled box that meets the query box, touching faces, edges and corners included.
        /// Zero-size boxes and queries count as their single point, line or plane. Returns a new
        /// list on each call.
        /// </summary>
        public IEnumerable<Grid3IntBox> GetBoxesIntersectingInclusive(BoundsInt box)
        {
            var result = new List<Grid3IntBox>();
            Vector3Int queryMin = box.min;
            Vector3Int queryMax = box.max;
            foreach (var candidate in Boxes)
            {
                if (candidate == null || !candidate.enabled || !candidate.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var bounds = candidate.GridBounds;
                Vector3Int min = bounds.min;
                Vector3Int max = bounds.max;
                if (min.x <= queryMax.x && queryMin.x <= max.x
                    && min.y <= queryMax.y && queryMin.y <= max.y
                    && min.z <= queryMax.z && queryMin.z <= max.z)
                {
                    result.Add(candidate);
                }
            }
            return result;
        }

        public Vector3 GetWorldPositionFromGridCoordinates(Vector3 gridCoordinates)
        {
            return transform.position + GetWorldVectorFromGridVector(gridCoordinates);
        }

        public Vector3 GetWorldVectorFromGridVector(Vector3 gridVector)
        {
            return transform.rotation * new Vector3(gridVector.x * _TileSize.x, gridVector.y * _TileSize.y, gridVector.z * _TileSize.z);
        }

        /// <summary>
        /// The exact inverse of GetWorldPositionFromGridCoordinates, without rounding.
        /// </summary>
        public Vector3 GetUnroundedGridCoordinatesFromWorldPosition(Vector3 worldPosition)
        {
            var local = Quaternion.Inverse(transform.rotation) * (worldPosition - transform.position);
            return new Vector3(local.x / _TileSize.x, local.y / _TileSize.y, local.z / _TileSize.z);
        }

        /// <summary>
        /// Rounded to the nearest grid point, so snapping through it lands on the grid.
        /// </summary>
        public Vector3 GetGridCoordinatesFromWorldPosition(Vector3 worldPosition)
        {
            return GetIntGridCoordinatesFromWorldPosition(worldPosition);
        }

        public Vector3Int GetIntGridCoordinatesFromWorldPosition(Vector3 worldPosition)
        {
            return Vector3Int.RoundToInt(GetUnroundedGridCoordinatesFromWorldPosition(worldPosition));
        }

        /// <summary>
        /// Reflects the position across the grid plane through the grid origin whose normal is
        /// gridAxis. For example, with axis (1,0,0) grid x 3 becomes -3.
        /// </summary>
        public Vector3 GetMirroredWorldPosition(Vector3 worldPosition, Vector3 gridAxis)
        {
            var coordinates = GetUnroundedGridCoordinatesFromWorldPosition(worldPosition);
            var normal = gridAxis.normalized;
            var mirrored = coordinates - normal * (2f * Vector3.Dot(coordinates, normal));
            return GetWorldPositionFromGridCoordinates(mirrored);
        }
    }
}
