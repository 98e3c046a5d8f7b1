using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// An integer box on the Grid3 above it. Local coordinates run along the object's own axes in
    /// grid units, with (0,0,0) at the box's local min corner. GridBounds comes from the transform
    /// for boxes that stay put, or from gameplay state through SetGridBoundsFromPivot.
    /// </summary>
    public class Grid3IntBox : Grid3Object
    {
        [SerializeField]
        private Vector3Int _LocalCoordinatesSize = Vector3Int.zero;

        /// <summary>
        /// Per local axis, where the transform's pivot sits: 1 at the box's min corner, -1 at its
        /// max corner and 0 at its centre.
        /// </summary>
        [SerializeField]
        private Vector3Int _GridBoxAlignment = Vector3Int.one;

        private BoundsInt _GridBounds;
        private bool HasGridBounds;

        public Vector3Int GridBoxAlignment => _GridBoxAlignment;

        /// <summary>
        /// Size in local grid units. Setting it keeps the transform, so the box grows or shrinks
        /// away from the pivot, and GridBounds follows at once.
        /// </summary>
        public Vector3Int LocalCoordinatesSize
        {
            get => _LocalCoordinatesSize;
            set
            {
                _LocalCoordinatesSize = value;
                UpdateGridBoundsFromTransform();
            }
        }

        /// <summary>
        /// Read live by the grid's queries. Computed from the transform on first use if nothing set
        /// it yet.
        /// </summary>
        public BoundsInt GridBounds
        {
            get
            {
                if (!HasGridBounds)
                {
                    UpdateGridBoundsFromTransform();
                }
                return _GridBounds;
            }
        }

        protected virtual Color GizmoColor => Color.white;

        protected virtual void OnEnable()
        {
            UpdateGridBoundsFromTransform();
            Grid?.Register(this);
        }

        protected virtual void OnDisable()
        {
            Grid?.Unregister(this);
        }

        public void UpdateGridBoundsFromTransform()
        {
            if (Grid == null)
            {
                return;
            }
            GetAxesFromTransform(out var right, out var up, out var forward);
            _GridBounds = GetGridBounds(GetPivotGridCoordinates(), right, up, forward, _LocalCoordinatesSize);
            HasGridBounds = true;
        }

        /// <summary>
        /// The box this object would have with its pivot at the given grid point, facing forward
        /// with the given up. The transform is not read.
        /// </summary>
        public BoundsInt GetGridBoundsFromPivot(Vector3Int pivot, Vector3Int forward, Vector3Int up)
        {
            return GetGridBounds(pivot, Vector3.Cross(up, forward), up, forward, _LocalCoordinatesSize);
        }

        /// <summary>
        /// Sets GridBounds from gameplay state, with the size multiplied by scale. The transform
        /// is left alone.
        /// </summary>
        public void SetGridBoundsFromPivot(Vector3Int pivot, Vector3Int forward, Vector3Int up, int scale)
        {
            _GridBounds = GetGridBounds(pivot, Vector3.Cross(up, forward), up, forward, _LocalCoordinatesSize * scale);
            HasGridBounds = true;
        }

        /// <summary>
        /// Changes the alignment and moves the transform so that GridBounds stays where it is.
        /// </summary>
        public void SetAlignmentAndTransformKeepingGridBox(Vector3Int alignment)
        {
            if (Grid != null)
            {
                GetAxesFromTransform(out var right, out var up, out var forward);
                var shift = GetPivotLocal(_LocalCoordinatesSize, alignment) - GetPivotLocal(_LocalCoordinatesSize, _GridBoxAlignment);
                transform.position = Grid.GetWorldPositionFromGridCoordinates(GetPivotGridCoordinates() + LocalToGridVector(shift, right, up, forward));
            }
            _GridBoxAlignment = alignment;
            UpdateGridBoundsFromTransform();
        }

        /// <summary>
        /// Tiles of a plane sit at cell centres, at local x + 0.5 and z + 0.5.
        /// </summary>
        public Vector3 GetWorldPositionFromLocalCoordinates(Vector3 localCoordinates)
        {
            GetAxesFromTransform(out var right, out var up, out var forward);
            var gridCoordinates = GetPivotGridCoordinates() + LocalToGridVector(localCoordinates - GetPivotLocal(_LocalCoordinatesSize, _GridBoxAlignment), right, up, forward);
            return Grid.GetWorldPositionFromGridCoordinates(gridCoordinates);
        }

        public Vector3Int GetIntLocalCoordinatesFromWorldPosition(Vector3 worldPosition)
        {
            return GetIntLocalCoordinates(Grid.GetUnroundedGridCoordinatesFromWorldPosition(worldPosition));
        }

        public Vector3Int GetIntLocalCoordinatesFromGridCoordinates(Vector3Int gridCoordinates)
        {
            return GetIntLocalCoordinates(gridCoordinates);
        }

        Vector3Int GetIntLocalCoordinates(Vector3 gridCoordinates)
        {
            GetAxesFromTransform(out var right, out var up, out var forward);
            var offset = gridCoordinates - GetPivotGridCoordinates();
            var local = new Vector3(Vector3.Dot(offset, right), Vector3.Dot(offset, up), Vector3.Dot(offset, forward));
            return Vector3Int.RoundToInt(local + GetPivotLocal(_LocalCoordinatesSize, _GridBoxAlignment));
        }

        /// <summary>
        /// Where the pivot sits in local coordinates: 0 for alignment 1, the size for -1 and half
        /// the size for 0, so an odd-sized centred box has its pivot on a half unit.
        /// </summary>
        static Vector3 GetPivotLocal(Vector3Int size, Vector3Int alignment)
        {
            return new Vector3(
                size.x * (1 - alignment.x) * 0.5f,
                size.y * (1 - alignment.y) * 0.5f,
                size.z * (1 - alignment.z) * 0.5f);
        }

        Vector3 GetPivotGridCoordinates()
        {
            return Grid.GetUnroundedGridCoordinatesFromWorldPosition(transform.position);
        }

        /// <summary>
        /// The object's axes in grid space, snapped to whole grid axes (quarter turns).
        /// </summary>
        void GetAxesFromTransform(out Vector3 right, out Vector3 up, out Vector3 forward)
        {
            var toGrid = Quaternion.Inverse(Grid.transform.rotation) * transform.rotation;
            forward = SnapToAxis(toGrid * Vector3.forward);
            up = SnapToAxis(toGrid * Vector3.up);
            right = Vector3.Cross(up, forward);
        }

        static Vector3 SnapToAxis(Vector3 v)
        {
            float ax = Mathf.Abs(v.x), ay = Mathf.Abs(v.y), az = Mathf.Abs(v.z);
            if (ax >= ay && ax >= az)
                return new Vector3(Mathf.Sign(v.x), 0, 0);
            if (ay >= az)
                return new Vector3(0, Mathf.Sign(v.y), 0);
            return new Vector3(0, 0, Mathf.Sign(v.z));
        }

        static Vector3 LocalToGridVector(Vector3 local, Vector3 right, Vector3 up, Vector3 forward)
        {
            return right * local.x + up * local.y + forward * local.z;
        }

        BoundsInt GetGridBounds(Vector3 pivot, Vector3 right, Vector3 up, Vector3 forward, Vector3Int size)
        {
            var pivotLocal = GetPivotLocal(size, _GridBoxAlignment);
            var corner0 = Vector3Int.RoundToInt(pivot + LocalToGridVector(Vector3.zero - pivotLocal, right, up, forward));
            var corner1 = Vector3Int.RoundToInt(pivot + LocalToGridVector((Vector3)size - pivotLocal, right, up, forward));
            var min = Vector3Int.Min(corner0, corner1);
            return new BoundsInt(min, Vector3Int.Max(corner0, corner1) - min);
        }

        protected virtual void OnDrawGizmos()
        {
            if (Grid == null)
            {
                return;
            }
            var bounds = GridBounds;
            Vector3Int min = bounds.min;
            Vector3Int max = bounds.max;
            Gizmos.color = GizmoColor;
            for (int i = 0; i < 4; i++)
            {
                // Each pass draws one edge along x, one along y and one along z, 12 in all.
                var xEdgeStart = new Vector3(min.x, (i & 1) == 0 ? min.y : max.y, (i & 2) == 0 ? min.z : max.z);
                var yEdgeStart = new Vector3((i & 1) == 0 ? min.x : max.x, min.y, (i & 2) == 0 ? min.z : max.z);
                var zEdgeStart = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, min.z);
                Gizmos.DrawLine(Grid.GetWorldPositionFromGridCoordinates(xEdgeStart), Grid.GetWorldPositionFromGridCoordinates(xEdgeStart + Vector3.right * (max.x - min.x)));
                Gizmos.DrawLine(Grid.GetWorldPositionFromGridCoordinates(yEdgeStart), Grid.GetWorldPositionFromGridCoordinates(yEdgeStart + Vector3.up * (max.y - min.y)));
                Gizmos.DrawLine(Grid.GetWorldPositionFromGridCoordinates(zEdgeStart), Grid.GetWorldPositionFromGridCoordinates(zEdgeStart + Vector3.forward * (max.z - min.z)));
            }
        }
    }
}
