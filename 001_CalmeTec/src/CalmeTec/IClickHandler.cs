// Interface for all objects that need to receive pointer events.


namespace CalmeTec {
    /// <summary>
    /// The bool results report whether the handler took the pointer event; the priority orders
    /// handlers.
    /// </summary>
    public interface IClickHandler {
        bool OnPointerDown(Pointer pointer);
        bool UpdatePrimaryPointerOver(Pointer pointer);
        void ClearPrimaryPointerOver();
        int ClickHandlerPriority { get; }
    }
}
