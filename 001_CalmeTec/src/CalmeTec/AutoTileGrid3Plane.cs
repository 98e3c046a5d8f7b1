/*
 * Keeps a grid of string corner ids on a plane box and turns it into tile prefabs. Each cell whose
 * four corners all hold ids is matched by its clockwise id key against prefab caches built from
 * the configs, and the matching prefab is placed at the cell centre with the cached rotation. The
 * corner grid is stored as rows indexed [z][x], with one more entry than the box size on each
 * axis. It is edited through point, area, pattern, flood fill and edge decoration calls, and it is
 * grown, shrunk, mirrored or rotated together with the box. After the box size changes,
 * ResizeTileCornerIdRowsIfNeeded must run so the rows match the new corner count, and edit methods
 * such as SetTileCornerId and Floodfill call it before touching the rows. RegenerateTiles destroys
 * the children and rebuilds them with Unity's generator seeded from RandomSeed, so the same ids
 * and seed give the same variants and rotations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CalmeTec
{
    /// <summary>
    /// With ExecuteAlways, Start and the enable callbacks also run in edit mode, so tiles are
    /// regenerated in the editor too; OnEnable and OnDisable below keep the base calls to play
    /// mode.
    /// </summary>
    [ExecuteAlways]
    public sealed class AutoTileGrid3Plane : Grid3IntBox, Grid3ObjectMirrorer, Grid3ObjectRotator
    {
        
        [SerializeField]
        AutoTilePlanePrefabConfig _Config;
        AutoTilePlanePrefabConfig Config
        {
            get => _Config;
            set
            {
                _Config = value;
            }
        }

        /// <summary>
        /// Supplies the separator RegenerateTiles uses to join corner ids. _Config wins over the
        /// list, and a null result makes RegenerateTiles place no tiles at all.
        /// </summary>
        public AutoTilePlanePrefabConfig FirstConfig {
            get {
                if (_Config != null)
                    return _Config;
                if (_Configs != null && _Configs.Count > 0)
                    return _Configs[0];
                return null;
            }
        }
        
        [SerializeField]
        List<AutoTilePlanePrefabConfig> _Configs;

        /// <summary>
        /// Seeds Unity's shared random generator at the start of every RegenerateTiles, so variant
        /// and rotation picks repeat for the same ids and seed.
        /// </summary>
        [SerializeField]
        int RandomSeed = 1337;
        
        public Plane WorldPlane
        {
            get
            {
                // Round-trips the position through grid coordinates so the plane passes through a
                // grid point rather than the raw transform position; the normal is the transform's
                // up axis.
                var pos = Grid.GetWorldPositionFromGridCoordinates(Grid.GetGridCoordinatesFromWorldPosition(transform.position));
                return new Plane(transform.TransformVector(Vector3.up), pos);
            }
        }

        /// <summary>
        /// Null means not built yet; Caches builds it on first access from _Config followed by each
        /// _Configs entry, and RefreshCache sets it back to null to force a rebuild.
        /// </summary>
        List<AutoTilePlanePrefabCache> _Caches;
        List<AutoTilePlanePrefabCache> Caches
        {
            get
            {
                if (_Caches == null)
                {
                    _Caches = new List<AutoTilePlanePrefabCache>();
                    if (_Config != null)
                    {
                        _Caches.Add(new AutoTilePlanePrefabCache(_Config));
                    }
                    if (_Configs != null)
                    {
                        foreach (var config in _Configs)
                        {
                            _Caches.Add(new AutoTilePlanePrefabCache(config));
                        }
                    }
                }
                return _Caches;
            }
        }

        void RefreshCache()
        {
            _Caches = null;
        }

        /// <summary>
        /// Null or already present configs are rejected, so a config never gets two caches. When
        /// caches are already built, the new one is appended instead of rebuilding, keeping the
        /// order _Config first, then the list.
        /// </summary>
        public bool AddConfig(AutoTilePlanePrefabConfig config)
        {
            if (HasConfig(config))
                return false;

            if (_Configs == null)
                _Configs = new List<AutoTilePlanePrefabConfig>();
            _Configs.Add(config);
            if (_Caches != null)
                _Caches.Add(new AutoTilePlanePrefabCache(config));

            return true;
        }

        public bool HasConfig(AutoTilePlanePrefabConfig config) {
            if (config == null)
                return false;
            if (_Config == config)
                return true;
            if (_Configs == null)
                return false;
            return _Configs.Contains(config);
        }

        #region 2.5D Point API
        
        /// <summary>
        /// Corner coordinates are local x and z with y fixed at zero, so corner (2,3) maps to local
        /// (2,0,3).
        /// </summary>
        public Vector3 GetWorldPositionFromCornerCoordinates(Vector2Int cornerCoords)
        {
            Vector3Int localCoords = new Vector3Int(cornerCoords.x, 0, cornerCoords.y);
            return GetWorldPositionFromLocalCoordinates(localCoords);
        }

        public Vector2Int GetCornerCoordinatesFromWorldPosition(Vector3 worldPosition)
        {
            Vector3Int localCoords = GetIntLocalCoordinatesFromWorldPosition(worldPosition);
            return new Vector2Int(localCoords.x, localCoords.z);
        }

        /// <summary>
        /// Corners outnumber cells by one on each axis: a box of 3 by 2 cells has 4 by 3 corners,
        /// with valid indexes 0..3 and 0..2.
        /// </summary>
        public Vector2Int GetCornerCount()
        {
            return new Vector2Int(LocalCoordinatesSize.x + 1, LocalCoordinatesSize.z + 1);
        }

        /// <summary>
        /// Clamps each axis to the valid corner range; with the 4 by 3 corners above, (5,-1)
        /// becomes (3,0).
        /// </summary>
        public void ClampCoords(ref Vector2Int coords)
        {
            coords.Clamp(Vector2Int.zero, GetCornerCount() - Vector2Int.one);
        }

        public void ClampCoords(ref Vector2 coords)
        {
            coords.Clamp(Vector2.zero, GetCornerCount() - Vector2.one);
        }

        /// <summary>
        /// Inclusive rectangle test: the rectangle overlaps the corner grid unless it lies wholly
        /// below zero or wholly at or beyond the corner count on some axis.
        /// </summary>
        bool CoordsRectIntersectsInclusive(Vector2Int minCoords, Vector2Int maxCoords)
        {
            if (maxCoords.x < 0 || maxCoords.y < 0)
                return false;
            
            Vector2Int cornerCount = GetCornerCount();
            return minCoords.x < cornerCount.x && minCoords.y < cornerCount.y;
        }

        public bool AreCoordsInside(Vector2Int coords)
        {
            Vector2Int cornerCount = GetCornerCount();
            return coords.x >= 0 &&
                   coords.y >= 0 &&
                   coords.x < cornerCount.x &&
                   coords.y < cornerCount.y;
        }

        void ResizeTileCornerIdRowsIfNeeded()
        {
            ResizeTileCornerIdRowsIfNeeded(Vector2Int.zero);
        }
        
        /// <summary>
        /// A positive expandOnMinSide inserts that many empty rows or columns at index 0, shifting
        /// existing ids along; a negative one removes entries from the start, capped at the current
        /// length. Example: rows 3 wide, a box now 3 cells wide and expandOnMinSide.x = 1 gives one
        /// empty entry in front, making 4 = 3 + 1 with no padding.
        /// </summary>
        void ResizeTileCornerIdRowsIfNeeded(Vector2Int expandOnMinSide)
        {
            if (TileCornerIdRows == null)
                TileCornerIdRows = new List<Row>();
            
            var rowsCount = LocalCoordinatesSize.z + 1;
            var rowWidth = LocalCoordinatesSize.x + 1;

            if (expandOnMinSide.y < 0)
                TileCornerIdRows.RemoveRange(0, Mathf.Min(-expandOnMinSide.y, TileCornerIdRows.Count));
            for (int i = 0; i < expandOnMinSide.y; i++)
                TileCornerIdRows.Insert(0, new Row());
                
            // Padding and cutting at the end run after the min-side shift, so the far end of each
            // axis absorbs any difference left between the shifted rows and size + 1.
            while (TileCornerIdRows.Count < rowsCount)
                TileCornerIdRows.Add(new Row());
            if (TileCornerIdRows.Count > rowsCount)
                TileCornerIdRows.RemoveRange(rowsCount, TileCornerIdRows.Count - rowsCount);

            foreach (Row row in TileCornerIdRows)
            {
                if (expandOnMinSide.x < 0)
                    row.RemoveRange(0, Mathf.Min(-expandOnMinSide.x, row.Count));
                for (int i = 0; i < expandOnMinSide.x; i++)
                    row.Insert(0, "");
                
                while (row.Count < rowWidth)
                    row.Add("");
                if (row.Count > rowWidth)
                    row.RemoveRange(rowWidth, row.Count - rowWidth);
            }
        }
        
        /// <summary>
        /// Both offsets start at minus the full size, the most a side can shrink. Each non-empty
        /// corner raises them to minus its distance from that side, so the box shrinks to the
        /// bounding rectangle of non-empty corners. Example: 4 by 3 cells (5 by 4 corners) with ids
        /// only at (1,2) and (3,1) gives min side (-1,-1) and max side (-1,-1), leaving 2 by 1
        /// cells over corners x 1..3, z 1..2.
        /// </summary>
        public void TrimEmptyTiles(out Vector2Int expandOnMinSide)
        {
            ResizeTileCornerIdRowsIfNeeded();

            expandOnMinSide = Vector2Int.zero - LocalCoordinatesSize.ToTopDownSpace();
            Vector2Int expandOnMaxSide = Vector2Int.zero - LocalCoordinatesSize.ToTopDownSpace();

            for (var z = 0; z < TileCornerIdRows.Count; z++)
            {
                var row = TileCornerIdRows[z];
                for (var x = 0; x < row.Count; x++)
                {
                    var id = row[x];
                    if (id != "")
                    {
                        expandOnMinSide.x = Mathf.Max(expandOnMinSide.x, -x);
                        expandOnMinSide.y = Mathf.Max(expandOnMinSide.y, -z);
                        expandOnMaxSide.x = Mathf.Max(expandOnMaxSide.x, x - row.Count + 1);
                        expandOnMaxSide.y = Mathf.Max(expandOnMaxSide.y, z - TileCornerIdRows.Count + 1);
                    }
                }
            }

            // With no ids at all the min side keeps its start value; zeroing the max side makes
            // the whole collapse to size zero happen in Resize's min-side step.
            if (expandOnMinSide == Vector2Int.zero - LocalCoordinatesSize.ToTopDownSpace())
                expandOnMaxSide = Vector2Int.zero;
                
            Resize(expandOnMinSide, expandOnMaxSide);
        }
        
        
        /// <summary>
        /// Positive values grow a side by that many cells, negative values shrink it, and each axis
        /// size is clamped at zero. The max side is resized under Vector3Int.one, the min-corner
        /// alignment, and the min side under the opposite alignment. Only then are the rows shifted
        /// by expandOnMinSide, and the caller's alignment is restored last.
        /// </summary>
        public void Resize(Vector2Int expandOnMinSide, Vector2Int expandOnMaxSide)
        {
            // Realign so that growing/shrinking implosion/explosion makes most sense.
            UpdateGridBoundsFromTransform();
            var prevAlignment = GridBoxAlignment;
            SetAlignmentAndTransformKeepingGridBox(Vector3Int.one);
            
            Vector2Int resizeSize = LocalCoordinatesSize.ToTopDownSpace() + expandOnMaxSide;
            resizeSize = Vector2Int.Max(resizeSize, Vector2Int.zero);
            LocalCoordinatesSize = resizeSize.FromTopDownToWorldSpace();
            
            SetAlignmentAndTransformKeepingGridBox(Vector3Int.zero - Vector3Int.one);

            resizeSize = LocalCoordinatesSize.ToTopDownSpace() + expandOnMinSide;
            resizeSize = Vector2Int.Max(resizeSize, Vector2Int.zero);
            LocalCoordinatesSize = resizeSize.FromTopDownToWorldSpace();
            
            // Trim rows back down.
            ResizeTileCornerIdRowsIfNeeded(expandOnMinSide);

            SetAlignmentAndTransformKeepingGridBox(prevAlignment);
        }
        
        /// <summary>
        /// Turns a rectangular pattern a quarter turn: new row x is old column x read from the last
        /// row up, so [[a,b],[c,d]] becomes [[c,a],[d,b]]. Width comes from pattern[0], so the
        /// pattern must be non-empty and rectangular.
        /// </summary>
        public static List<List<string>> RotatePattern(List<List<string>> pattern)
        {
            List<List<string>> result = new List<List<string>>();
            for (int x = 0; x < pattern[0].Count; x++)
            {
                List<string> newRow = new List<string>();
                for (int y = 0; y < pattern.Count; y++)
                {
                    newRow.Add(pattern[pattern.Count - y - 1][x]);
                }
                result.Add(newRow);
            }
            return result;
        }
        
        /// <summary>
        /// Scans row by row and returns the first match; (0,0) is returned both for a match there
        /// and for no match.
        /// </summary>
        public static Vector2Int GetPositionInPattern(List<List<string>> pattern, string id)
        {
            for (int y = 0; y < pattern.Count; y++)
            {
                for (int x = 0; x < pattern[y].Count; x++)
                {
                    if (pattern[y][x] == id)
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }
            return Vector2Int.zero;
        }

        /// <summary>
        /// Lazily slides the pattern over every offset where it fits completely, comparing pattern
        /// row z with grid row z0 + z; "*" accepts any id. The yielded value is the grid corner
        /// under pattern[0][0]. Because it is lazy, edits made to the grid during enumeration are
        /// seen.
        /// </summary>
        public IEnumerable<Vector2Int> FindCornerCoordinatesMatchingPattern(List<List<string>> pattern)
        {
            for (int z0 = 0; z0 <= TileCornerIdRows.Count - pattern.Count; z0++)
            {
                Row row = TileCornerIdRows[z0];
                for (int x0 = 0; x0 <= row.Count - pattern[0].Count; x0++)
                {
                    // The [0][0] test rejects most offsets before the full comparison.
                    if ((pattern[0][0] == "*" || row[x0] == pattern[0][0]))
                    {
                        bool matching = true; // AND all.
                        for (int z = 0; z < pattern.Count; z++)
                        {
                            for (int x = 0; x < pattern[z].Count; x++)
                            {
                                if (TileCornerIdRows[z0 + z][x0 + x] != pattern[z][x] && pattern[z][x] != "*")
                                {
                                    matching = false;
                                    // Break only leaves the column loop; later rows are still
                                    // compared, but matching stays false.
                                    break;
                                }
                            }   
                        }
                        if (matching)
                        {
                            yield return new Vector2Int(x0, z0);
                        }
                    }
                }
            }
        }
        
        public string GetTileCornerIdAtGridCoordinates(Vector3Int gridCoords)
        {
            var localCoords = GetIntLocalCoordinatesFromGridCoordinates(gridCoords);
            return GetTileCornerId(localCoords.ToTopDownSpace());
        }

        /// <summary>
        /// Coordinates outside the rows on either axis give an empty id instead of throwing.
        /// </summary>
        public string GetTileCornerId(Vector2Int coords)
        {
            if (coords.y < 0 || coords.y >= TileCornerIdRows.Count)
                return "";
            Row row = TileCornerIdRows[coords.y];
            if (coords.x < 0 || coords.x >= row.Count)
                return "";
            return row[coords.x];
        }

        /// <summary>
        /// Rows are resized first so a box that just changed size can be written at once;
        /// out-of-range writes are silently ignored.
        /// </summary>
        public void SetTileCornerId(Vector2Int coords, string cornerId)
        {
            ResizeTileCornerIdRowsIfNeeded();
            if (coords.y < 0 || coords.y >= TileCornerIdRows.Count)
                return;
            if (coords.x < 0 || coords.x >= TileCornerIdRows[coords.y].Count)
                return;
            SetTileCornerIdUnsafe(coords, cornerId);
        }

        /// <summary>
        /// No bounds check; callers must pass coordinates already inside the rows.
        /// </summary>
        void SetTileCornerIdUnsafe(Vector2Int coords, string cornerId)
        {
            TileCornerIdRows[coords.y][coords.x] = cornerId;
        }

        /// <summary>
        /// Inclusive on both ends, corners in any order, each clamped to the grid. Example on 4 by
        /// 3 corners: (5,-1) and (1,2) give min (1,0) and max (3,2), filling x 1..3 and z 0..2.
        /// </summary>
        public void SetAreaCornerIds(Vector2Int corner0, Vector2Int corner1, string cornerId)
        {
            var minCoords = Vector2Int.Min(corner0, corner1);
            var maxCoords = Vector2Int.Max(corner0, corner1);
            ClampCoords(ref minCoords);
            ClampCoords(ref maxCoords);

            ResizeTileCornerIdRowsIfNeeded();

            for (int z = minCoords.y; z <= maxCoords.y; z++)
            {
                for (int x = minCoords.x; x <= maxCoords.x; x++)
                {
                    TileCornerIdRows[z][x] = cornerId;
                }
            }
        }

        /// <summary>
        /// cornerIds[0][0] lands on the clamped min corner, and cornerIds needs at least as many
        /// rows and columns as the clamped area.
        /// </summary>
        public void SetAreaCornerIds(Vector2Int corner0, Vector2Int corner1, List<List<string>> cornerIds)
        {
            var minCoords = Vector2Int.Min(corner0, corner1);
            var maxCoords = Vector2Int.Max(corner0, corner1);
            ClampCoords(ref minCoords);
            ClampCoords(ref maxCoords);
            
            ResizeTileCornerIdRowsIfNeeded();

            int iZ = 0;
            for (int z = minCoords.y; z <= maxCoords.y; z++) {
                int iX = 0;
                for (int x = minCoords.x; x <= maxCoords.x; x++) {
                    TileCornerIdRows[z][x] = cornerIds[iZ][iX];
                    iX++;
                }
                iZ++;
            }
        }

        /// <summary>
        /// No clamping: the result is always (max - min + 1) rows by columns, with empty ids for
        /// corners outside the grid. Example: (-1,0) to (1,0) gives one row of three whose first
        /// entry is empty.
        /// </summary>
        public List<List<string>> GetAreaCornerIds(Vector2Int corner0, Vector2Int corner1)
        {
            var minCoords = Vector2Int.Min(corner0, corner1);
            var maxCoords = Vector2Int.Max(corner0, corner1);
            
            var loopCoords = new Vector2Int(minCoords.x, minCoords.y);
            List<List<string>> returnRows = new List<List<string>>();
            for (loopCoords.y = minCoords.y; loopCoords.y <= maxCoords.y; loopCoords.y++)
            {
                List<string> returnColumns = new List<string>();
                for (loopCoords.x = minCoords.x; loopCoords.x <= maxCoords.x; loopCoords.x++)
                {
                    if (!AreCoordsInside(loopCoords))
                    {
                        returnColumns.Add("");
                    }
                    else
                    {
                        returnColumns.Add(TileCornerIdRows[loopCoords.y][loopCoords.x]);
                    }
                }
                returnRows.Add(returnColumns);
            }
            return returnRows;
        }

        public void Fill(string cornerId)
        {
            // (size.x, size.z) is the last corner index, so every corner is set.
            SetAreaCornerIds(Vector2Int.zero, new Vector2Int(LocalCoordinatesSize.x, LocalCoordinatesSize.z), cornerId);
        }
        
        /// <summary>
        /// Edge neighbours that a flood fill spreads through; Mirror also treats them as the
        /// plane's candidate axes.
        /// </summary>
        static readonly List<Vector2Int> CardinalDirections = new List<Vector2Int>
        {
            Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down
        };
        /// <summary>
        /// Diagonal neighbours, used by DecorateEdgesWithTile as extra edge checks after the
        /// cardinal spread.
        /// </summary>
        static readonly List<Vector2Int> InterCardinalDirections = new List<Vector2Int>
        {
            Vector2Int.left + Vector2Int.up, Vector2Int.right + Vector2Int.up,
            Vector2Int.left + Vector2Int.down, Vector2Int.right + Vector2Int.down
        };
        /// <summary>
        /// Breadth-first fill from startCoords over corners that matchFunc accepts. Each corner
        /// gets the marker "__fillTemp" when queued, so it is queued once; matchFunc must reject
        /// that marker, or visited corners would be queued again. startCoords is written without a
        /// bounds check, so when it matches it must lie inside the grid.
        /// </summary>
        public void Floodfill(
            Vector2Int startCoords, Func<string, bool> matchFunc, string fillCornerId, List<Vector2Int> fillNeighborDirections,
            string fillEdgeCornerId = null, List<Vector2Int> edgeCheckDirections = null)
        {
            Queue<Vector2Int> queue = new Queue<Vector2Int>();
            ResizeTileCornerIdRowsIfNeeded();
            if (matchFunc(GetTileCornerId(startCoords)))
            {
                queue.Enqueue(startCoords);
                SetTileCornerIdUnsafe(startCoords, "__fillTemp");
            }

            List<Vector2Int> toFill = new List<Vector2Int>();
            List<Vector2Int> toEdgeFill = new List<Vector2Int>();

            if (fillEdgeCornerId == null)
                fillEdgeCornerId = fillCornerId;
            while (queue.Count > 0)
            {
                var coords = queue.Dequeue();
                // A neighbour counts as filled if it matches now, is already marked, or lies
                // outside the grid, so corners on the grid border are not edges just for touching
                // it.
                int fillNeighborCount = 0;
                foreach (var dir in fillNeighborDirections)
                {
                    var nextCoords = coords + dir;
                    if (AreCoordsInside(nextCoords))
                    {
                        var nextId = GetTileCornerId(nextCoords);
                        if (matchFunc(nextId))
                        {
                            SetTileCornerIdUnsafe(nextCoords, "__fillTemp");
                            queue.Enqueue(nextCoords);
                            fillNeighborCount++;
                        }
                        else if (nextId == "__fillTemp")
                        {
                            fillNeighborCount++;
                        }
                    }
                    else
                    {
                        // Out of bounds count as fill straight away.
                        fillNeighborCount++;
                    }
                }
                // Only a corner whose spread neighbours and, when given, edge-check neighbours all
                // count as filled gets fillCornerId; every other reached corner gets
                // fillEdgeCornerId. Example: with cardinal spread and diagonal checks, a corner
                // whose diagonal neighbour holds an unmatched id becomes an edge corner.
                if (fillNeighborCount == fillNeighborDirections.Count)
                {
                    if (edgeCheckDirections != null)
                    {
                        foreach (var dir in edgeCheckDirections)
                        {
                            var nextCoords = coords + dir;
                            if (AreCoordsInside(nextCoords))
                            {
                                var nextId = GetTileCornerId(nextCoords);
                                if (matchFunc(nextId) || nextId == "__fillTemp")
                                {
                                    fillNeighborCount++;
                                }
                            }
                            else
                            {
                                // Out of bounds count as fill straight away.
                                fillNeighborCount++;
                            }
                        }
                        if (fillNeighborCount == fillNeighborDirections.Count + edgeCheckDirections.Count)
                        {
                            toFill.Add(coords);
                        }
                        else
                        {
                            toEdgeFill.Add(coords);
                        }
                    }
                    else
                    {
                        // Normal
                        toFill.Add(coords);
                    }
                }
                else
                {
                    // Wasn't enough neighbors, add partial corner.
                    toEdgeFill.Add(coords);
                }
            }
            
            // Ids are written only after the traversal, so every neighbour check above saw markers
            // rather than final fill ids.
            foreach (var coords in toFill)
                SetTileCornerIdUnsafe(coords, fillCornerId);
            foreach (var coords in toEdgeFill)
                SetTileCornerIdUnsafe(coords, fillEdgeCornerId);
        }
        
        /// <summary>
        /// A side whose outer row or column holds only edgeCornerId or empty ids stays as is; any
        /// other side grows by one corner, giving the content a margin. So corner (0,0) is either
        /// in an added empty row or column or on a border holding only those ids. The fill from
        /// there empties reached corners whose eight neighbours all pass the matcher and sets the
        /// rest to edgeCornerId. expandOnMinSide reports 0 or 1 added per axis.
        /// </summary>
        public void DecorateEdgesWithTile(string edgeCornerId, out Vector2Int expandOnMinSide)
        {
            // Trim inner-map edges.
            ResizeTileCornerIdRowsIfNeeded();

            bool trimLeft = true;
            bool trimRight = true;
            bool trimTop = true;
            bool trimBottom = true;
            if (TileCornerIdRows.Count > 0)
            {
                foreach (var id in TileCornerIdRows[0])
                {
                    if (id != edgeCornerId && id != "")
                        trimTop = false;
                }
                foreach (var id in TileCornerIdRows[TileCornerIdRows.Count - 1])
                {
                    if (id != edgeCornerId && id != "")
                        trimBottom = false;
                }
            }
            foreach (var row in TileCornerIdRows)
            {
                if (row.Count > 0)
                {
                    if (row[0] != edgeCornerId && row[0] != "")
                        trimLeft = false;
                    if (row[row.Count - 1] != edgeCornerId && row[row.Count - 1] != "")
                        trimRight = false;
                }
            }
            
            expandOnMinSide = Vector2Int.one;
            Vector2Int expandOnMaxSide = Vector2Int.one;
            if (trimLeft)
                expandOnMinSide.x = 0;
            if (trimRight)
                expandOnMaxSide.x = 0;
            if (trimTop)
                expandOnMinSide.y = 0;
            if (trimBottom)
                expandOnMaxSide.y = 0;

            Resize(expandOnMinSide, expandOnMaxSide);
            
            MatchEmptyOrTile matcher = new MatchEmptyOrTile(edgeCornerId);
            Floodfill(Vector2Int.zero, matcher.Matches, "", CardinalDirections, edgeCornerId, InterCardinalDirections);
        }
        
        /// <summary>
        /// Raised at the end of every RegenerateTiles; NonSerialized, so subscriptions are not
        /// saved with the object.
        /// </summary>
        [NonSerialized]
        public UnityAction OnTilesRegenerated;
        
        /// <summary>
        /// Indexed [z][x] and saved with the object; its shape can lag behind the box size until
        /// ResizeTileCornerIdRowsIfNeeded runs.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        List<Row> TileCornerIdRows;

        void Start()
        {
            RegenerateTiles();
        }

        /// <summary>
        /// Child 0 is destroyed each time because DestroyImmediate removes it at once and the rest
        /// shift down; the count is read first. Every child goes, not only generated tiles.
        /// </summary>
        void DestroyAllChildrenImmediate()
        {
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                DestroyImmediate(transform.GetChild(0).gameObject);
            }
        }

        /// <summary>
        /// For cell (x,z) the corners are read clockwise from (x,z+1): (x,z+1), (x+1,z+1), (x+1,z),
        /// (x,z); cell (2,1) reads (2,2), (3,2), (3,1), (2,1). Cells with any empty corner get no
        /// tile. Each cache with a match adds its own prefab, so several configs can stack tiles on
        /// one cell.
        /// </summary>
        public void RegenerateTiles()
        {
            // Resets the shared generator, so later random draws anywhere continue from this seed.
            UnityEngine.Random.InitState(RandomSeed);
            DestroyAllChildrenImmediate();
            int w = LocalCoordinatesSize.x;
            int h = LocalCoordinatesSize.z;
            for (Vector2Int readCoords = Vector2Int.zero; readCoords.y < h; readCoords.y++)
            {
                for (readCoords.x = 0; readCoords.x < w; readCoords.x++)
                {
                    var cornerIds = new[]
                    {
                        GetTileCornerId(readCoords + Vector2Int.up),
                        GetTileCornerId(readCoords + Vector2Int.up + Vector2Int.right),
                        GetTileCornerId(readCoords + Vector2Int.right),
                        GetTileCornerId(readCoords)
                    };
                    bool allValid = true;
                    foreach (var id in cornerIds)
                    {
                        if (id == "")
                            allValid = false;
                    }

                    if (allValid && FirstConfig != null)
                    {
                        var concat = string.Join(FirstConfig.CornerIdSeparator, cornerIds);
                        
                        foreach (var cache in Caches)
                        {
                            var prefab = cache.GetPrefab(concat, out var localRotation);
                            if (prefab == null)
                                continue;
                        
                            var obj = Instantiate(prefab, transform, false);
                            // Local y is zero and x and z are offset by half a cell to reach the
                            // cell centre; rotation is set locally, so it is relative to the grid
                            // transform.
                            var localCoords = new Vector3(readCoords.x + 0.5f, 0, readCoords.y + 0.5f);
                            obj.transform.position = GetWorldPositionFromLocalCoordinates(localCoords);
                            obj.transform.localRotation = localRotation;
                        }
                    }
                }
            }
            OnTilesRegenerated?.Invoke();
        }
        
        protected override void OnEnable()
        {
            if (Application.IsPlaying(this))
            {
                // Override & check so it does not do this stuff accidentally in edit mode!
                base.OnEnable();
            }
        }
        
        /// <summary>
        /// Keeps the base disable paired with the play-mode-only base enable.
        /// </summary>
        protected override void OnDisable()
        {
            if (Application.IsPlaying(this))
            {
                base.OnDisable();
            }
        }

        #endregion

        /// <summary>
        /// Picks whichever of the plane's in-plane axes, turned by the transform rotation, lies
        /// closest to the world mirror axis. If none is within about 45 degrees, the axis points
        /// out of the plane and false is returned with nothing changed. The small slack still
        /// accepts an in-plane axis exactly between two directions.
        /// </summary>
        public bool Mirror(Vector3 gridAxis)
        {
            var worldAxis = Grid.GetWorldVectorFromGridVector(gridAxis);
            Vector3 otherAxis = Vector3.right;
            float leastAngle = Vector3.Angle(transform.rotation * otherAxis, worldAxis);
            foreach (var dir in CardinalDirections)
            {
                var dir3 = dir.FromTopDownToWorldSpace();
                var angle = Vector3.Angle(transform.rotation * dir3, worldAxis);
                if (angle < leastAngle)
                {
                    otherAxis = dir3;
                    leastAngle = angle;
                }
            }
            if (leastAngle > 45.01f)
                return false;

            var curAlignment = GridBoxAlignment;
            // The position is mirrored under alignment zero, then the previous alignment is
            // restored.
            SetAlignmentAndTransformKeepingGridBox(Vector3Int.zero);
            transform.position = Grid.GetMirroredWorldPosition(transform.position, gridAxis);
            SetAlignmentAndTransformKeepingGridBox(curAlignment);
            
            ResizeTileCornerIdRowsIfNeeded();
            // Mostly local x reverses each row, otherwise the row order is reversed; the middle
            // entry stays for odd counts, so ["a","b","c"] becomes ["c","b","a"]. The ids
            // themselves are unchanged, and regeneration reads them in their new places.
            if (Mathf.Abs(otherAxis.x) > Mathf.Abs(otherAxis.z)) 
            {
                // Mirror individual rows.
                foreach (var row in TileCornerIdRows)
                {
                    for (int i = 0; i < row.Count / 2; i++)
                    {
                        string prevVal = row[row.Count - 1 - i];
                        row[row.Count - 1 - i] = row[i];
                        row[i] = prevVal;
                    }
                }
            }
            else
            {
                // Mirror rows.
                for (int i = 0; i < TileCornerIdRows.Count / 2; i++)
                {
                    var prevVal = TileCornerIdRows[TileCornerIdRows.Count - 1 - i];
                    TileCornerIdRows[TileCornerIdRows.Count - 1 - i] = TileCornerIdRows[i];
                    TileCornerIdRows[i] = prevVal;
                }
            }
            
            RegenerateTiles();
            
            return true;
        }

        /// <summary>
        /// Builds the rotated grid in a temporary grid with the same parent, alignment and local
        /// pose. Each corner's world position is rotated by quaternion about the world origin, and
        /// its id is written at the corner where it lands. Always returns true.
        /// </summary>
        public bool Rotate(Quaternion quaternion)
        {
            var prevGridAlignment = GridBoxAlignment;
            var other = new GameObject().AddComponent<AutoTileGrid3Plane>();
            
            other.transform.parent = transform.parent;
            other.SetAlignmentAndTransformKeepingGridBox(GridBoxAlignment);
            other.transform.localPosition = transform.localPosition;
            other.transform.localRotation = transform.localRotation;
            SetAlignmentAndTransformKeepingGridBox(Vector3Int.one);
            
            // toCoords walks this grid's corners row by row while this grid uses min-corner
            // alignment.
            var toCoords = Vector3Int.zero;
            foreach (var row in TileCornerIdRows)
            {
                toCoords.x = 0;
                foreach (var cornerId in row)
                {
                    var worldPos = GetWorldPositionFromLocalCoordinates(toCoords);
                    worldPos = quaternion * worldPos;

                    var coords = other.GetIntLocalCoordinatesFromWorldPosition(worldPos).ToTopDownSpace();
                    // A corner landing below the min corner grows that side by the shortfall,
                    // shifting ids already written, and the coordinate is shifted by the same
                    // amount. Example: landing at (-2,1) in a 3 by 3 grid grows min x by 2, giving
                    // (0,1). Index equal to the size is still inside, since there are size + 1
                    // corners.
                    var isBeyondBottomLeft = Vector2Int.Max(Vector2Int.zero - coords, Vector2Int.zero);
                    var isBeyondTopRight = Vector2Int.Max(coords - other.LocalCoordinatesSize.ToTopDownSpace(), Vector2Int.zero);
                    other.Resize(isBeyondBottomLeft, isBeyondTopRight);
                    coords += isBeyondBottomLeft;
                    
                    other.SetTileCornerId(coords, cornerId);
                    toCoords.x++;
                }
                toCoords.z++;
            }

            // Both boxes take the min corner alignment before the position is copied, so it means
            // the same corner on each.
            other.SetAlignmentAndTransformKeepingGridBox(Vector3Int.one);
            // Takes over the temporary grid's row list, size and position; that object is
            // destroyed next, leaving the list owned by this grid.
            TileCornerIdRows = other.TileCornerIdRows;
            LocalCoordinatesSize = other.LocalCoordinatesSize;
            transform.localPosition = other.transform.localPosition;

            SetAlignmentAndTransformKeepingGridBox(prevGridAlignment);
            DestroyImmediate(other.gameObject);
            
            RegenerateTiles();
            return true;
        }
    }

    /// <summary>
    /// One cache candidate: a prefab and the local rotation to give it when placed.
    /// </summary>
    class PrefabWithRotation
    {
        public GameObject prefab;
        public Quaternion localRotation;
    }

    /// <summary>
    /// Maps a joined clockwise corner-id key to every prefab and rotation candidate for it;
    /// GetPrefab picks one at random.
    /// </summary>
    public class AutoTilePlanePrefabCache
    {
        private Dictionary<string, List<PrefabWithRotation>> Cache;
        
        /// <summary>
        /// Tiles without a prefab are skipped. With rotations enabled for the tile or the whole
        /// config, four entries are added: the id array rotated one place per step, each paired
        /// with 90 times the step in degrees about up. Otherwise there is one unrotated entry. A
        /// prefab with four equal ids files all four rotations under one key, so the rotation is
        /// picked at random.
        /// </summary>
        public AutoTilePlanePrefabCache(AutoTilePlanePrefabConfig config)
        {
            Cache = new Dictionary<string, List<PrefabWithRotation>>();
            
            var separator = new String[] { config.CornerIdSeparator };
            foreach (var planeConfig in config.Tiles)
            {
                if (!planeConfig.IsValid)
                    continue;

                int numRotsToGenerate = config.GenerateRotationsForAll || planeConfig.GenerateRotations ? 3 : 0;

                var cornerIds = planeConfig.CornerIdsClockwise(config).Split(separator, StringSplitOptions.None);
                for (int i = 0; i <= numRotsToGenerate; i++)
                {
                    var plan = new PrefabWithRotation();
                    plan.prefab = planeConfig.Prefab;
                    plan.localRotation = Quaternion.AngleAxis(90 * i, Vector3.up);

                    var concat = String.Join(config.CornerIdSeparator, cornerIds);
                    // Prefabs whose names share the key but differ after the randomization
                    // separator land in the same list and become random variants.
                    if (!Cache.ContainsKey(concat))
                        Cache[concat] = new List<PrefabWithRotation>();
                    Cache[concat].Add(plan);
                    ArrayUtil.RotateArrayForward(ref cornerIds);
                }
            }
        }
        
        /// <summary>
        /// An unknown key gives null and identity, which RegenerateTiles skips.
        /// </summary>
        public GameObject GetPrefab(string cornerIdsClockwise, out Quaternion rotation)
        {
            if (!Cache.ContainsKey(cornerIdsClockwise))
            {
                rotation = Quaternion.identity;
                return null;
            }

            var rots = Cache[cornerIdsClockwise];
            // Unity's float Random.Range can return its maximum, so the floor can equal Count; the
            // clamp maps that draw to the last entry.
            int rotIndex = Mathf.Clamp(Mathf.FloorToInt(UnityEngine.Random.Range(0f, rots.Count)), 0, rots.Count - 1);
            var plan = rots[rotIndex];
            rotation = plan.localRotation;
            return plan.prefab;
        }
    }

    [Serializable]
    public class PlaneTileConfig
    {
        [SerializeField]
        GameObject _Prefab;
        public GameObject Prefab => _Prefab;

        [SerializeField]
        bool _GenerateRotations;
        public bool GenerateRotations => _GenerateRotations;

        /// <summary>
        /// The key is the prefab name up to the first RandomizationIdSeparator, or the whole name,
        /// so names that differ only after that separator give the same key; a missing prefab gives
        /// an empty key.
        /// </summary>
        public string CornerIdsClockwise(AutoTilePlanePrefabConfig config)
        {
            if (_Prefab == null)
                return "";
            var separatorIndex = _Prefab.name.IndexOf(config.RandomizationIdSeparator);
            if (separatorIndex >= 0)
                return _Prefab.name.Substring(0, separatorIndex);
            return _Prefab.name;
        }

        public bool IsValid => Prefab != null;
    }

    /// <summary>
    /// Serializable pairing of a key code with a corner id; the private serialized fields back
    /// read-only properties.
    /// </summary>
    [Serializable]
    public class KeyToCornerId
    {
        public KeyToCornerId(KeyCode key, string id)
        {
            _Key = key;
            _CornerId = id;
        }
        
        [SerializeField]
        KeyCode _Key;
        public KeyCode KeyCode => _Key;
        
        [SerializeField]
        string _CornerId;
        public string CornerId => _CornerId;
    }
}
