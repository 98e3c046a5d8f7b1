namespace CalmeTec
{
    public static class Symmetry
    {
        /// <summary>
        /// The kind of symmetry an ISymmetryMetadata describes.
        /// </summary>
        public enum StraightAngleSymmetry
        {
        }
    }
}
