namespace Rewired.Integration.UnityUI {
    /// <summary>
    /// The PointerEvent type / source.
    /// </summary>
    public enum PointerEventType {
        /// <summary>
        /// Numbers are explicit, so the mapping from int stays fixed if members are reordered.
        /// </summary>
        Mouse = 0,
        Touch = 1
    }
}
