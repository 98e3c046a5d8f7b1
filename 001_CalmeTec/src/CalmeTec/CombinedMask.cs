using System.Collections.Generic;

namespace CalmeTec
{
    /// <summary>
    /// Each source holds its own bits, and Mask is the union of the bits of every source.
    /// </summary>
    public class CombinedMask<T>
    {
        private readonly Dictionary<T, long> MasksBySource = new Dictionary<T, long>();

        public long Mask { get; private set; }

        /// <summary>
        /// Adds the bits to those the source already holds.
        /// </summary>
        public void AddMask(T source, long bits)
        {
            MasksBySource.TryGetValue(source, out long current);
            MasksBySource[source] = current | bits;
            UpdateMask();
        }

        /// <summary>
        /// Drops every bit the source holds. A source holding none is ignored.
        /// </summary>
        public void RemoveMask(T source)
        {
            if (MasksBySource.Remove(source))
            {
                UpdateMask();
            }
        }

        private void UpdateMask()
        {
            long mask = 0;
            foreach (long bits in MasksBySource.Values)
            {
                mask |= bits;
            }
            Mask = mask;
        }
    }
}
