/*
 * Receives a notice when an object becomes selected and when it is deselected.
 */
namespace CalmeTec {
    public interface IUISelectedListener {
        void OnSelected();
        void OnDeselected();
    }
}
