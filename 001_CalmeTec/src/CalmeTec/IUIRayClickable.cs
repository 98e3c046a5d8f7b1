/*
 * Declares the click and hover callbacks, plus the click timing flag and priority, that a
 * pointer-clickable object provides.
 */
using UnityEngine;

namespace CalmeTec {

    public interface IUIRayClickable {
        void OnClick(Pointer pointer, object clickMetadata, CameraClickHandler clickHandler);
        void OnPrimaryPointerOver(Pointer pointer);
        void OnPrimaryPointerOut();
        bool ClickOnPointerDown { get; }
        int ClickPriority { get; }
    }
}
