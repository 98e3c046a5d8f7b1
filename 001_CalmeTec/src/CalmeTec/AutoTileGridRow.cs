using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// One row of corner ids of an AutoTileGrid3Plane, indexed by local x. The ids live in a
    /// serialized list, since the engine does not serialize nested lists directly.
    /// </summary>
    [Serializable]
    public class Row : IEnumerable<string>
    {
        [SerializeField]
        private List<string> _CornerIds = new List<string>();

        public int Count => _CornerIds.Count;

        public string this[int index]
        {
            get => _CornerIds[index];
            set => _CornerIds[index] = value;
        }

        public void Add(string cornerId) => _CornerIds.Add(cornerId);

        public void Insert(int index, string cornerId) => _CornerIds.Insert(index, cornerId);

        public void RemoveRange(int index, int count) => _CornerIds.RemoveRange(index, count);

        public IEnumerator<string> GetEnumerator() => _CornerIds.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The flood fill's test: an empty corner or one that already holds the given tile id.
    /// </summary>
    public class MatchEmptyOrTile
    {
        private readonly string TileId;

        public MatchEmptyOrTile(string tileId)
        {
            TileId = tileId;
        }

        public bool Matches(string cornerId)
        {
            return cornerId == "" || cornerId == TileId;
        }
    }
}
