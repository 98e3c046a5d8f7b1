using UnityEngine;
using UnityEngine.EventSystems;

namespace CalmeTec
{
    /// <summary>
    /// A mouse button or a touch finger, read from the legacy Input. new Pointer() is the primary
    /// pointer (the first touch, else the mouse and its left button); the factory methods give a
    /// pointer for the button or finger that went down or up this frame.
    /// </summary>
    public class Pointer
    {
        private const int MouseButtonCount = 3;

        private readonly bool IsPrimary;
        private readonly bool IsTouchPointer;
        private readonly int MouseButton;
        private readonly int FingerId;
        private Vector3 LastPosition;

        /// <summary>
        /// The primary pointer. It follows the first touch while there is one, else the mouse.
        /// </summary>
        public Pointer()
        {
            IsPrimary = true;
            LastPosition = Input.mousePosition;
        }

        private Pointer(bool isTouch, int mouseButton, int fingerId, Vector3 position)
        {
            IsTouchPointer = isTouch;
            MouseButton = mouseButton;
            FingerId = fingerId;
            LastPosition = position;
        }

        public bool isTouch => IsPrimary ? Input.touchCount > 0 : IsTouchPointer;

        /// <summary>
        /// Screen pixels, read live. A finger that has lifted keeps its last known position.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (IsPrimary)
                {
                    LastPosition = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
                }
                else if (IsTouchPointer)
                {
                    if (TryGetTouch(FingerId, out Touch touch))
                    {
                        LastPosition = touch.position;
                    }
                }
                else
                {
                    LastPosition = Input.mousePosition;
                }
                return LastPosition;
            }
        }

        /// <summary>
        /// True while the same button or finger is still held.
        /// </summary>
        public bool IsDown()
        {
            if (IsPrimary)
            {
                return Input.touchCount > 0 || Input.GetMouseButton(0);
            }
            if (IsTouchPointer)
            {
                return TryGetTouch(FingerId, out Touch touch) && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            }
            return Input.GetMouseButton(MouseButton);
        }

        /// <summary>
        /// Whether the pointer is over an object of the EventSystem's UI, as the EventSystem tells
        /// (a touch by its finger id).
        /// </summary>
        public bool IsOverEventSystemGameObject()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }
            if (!isTouch)
            {
                return eventSystem.IsPointerOverGameObject();
            }
            return eventSystem.IsPointerOverGameObject(IsPrimary ? Input.GetTouch(0).fingerId : FingerId);
        }

        public Ray GetRay(Camera camera)
        {
            return camera.ScreenPointToRay(position);
        }

        /// <summary>
        /// The button or finger that went down this frame, or null if none did.
        /// </summary>
        public static Pointer CreateOnPointerDown()
        {
            for (int button = 0; button < MouseButtonCount; button++)
            {
                if (Input.GetMouseButtonDown(button))
                {
                    return new Pointer(false, button, -1, Input.mousePosition);
                }
            }
            return CreateForTouchInPhase(TouchPhase.Began, TouchPhase.Began);
        }

        /// <summary>
        /// The button or finger that went up this frame, or null if none did.
        /// </summary>
        public static Pointer CreateOnPointerUp()
        {
            for (int button = 0; button < MouseButtonCount; button++)
            {
                if (Input.GetMouseButtonUp(button))
                {
                    return new Pointer(false, button, -1, Input.mousePosition);
                }
            }
            return CreateForTouchInPhase(TouchPhase.Ended, TouchPhase.Canceled);
        }

        private static Pointer CreateForTouchInPhase(TouchPhase phase, TouchPhase otherPhase)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == phase || touch.phase == otherPhase)
                {
                    return new Pointer(true, -1, touch.fingerId, touch.position);
                }
            }
            return null;
        }

        private static bool TryGetTouch(int fingerId, out Touch touch)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                touch = Input.GetTouch(i);
                if (touch.fingerId == fingerId)
                {
                    return true;
                }
            }
            touch = default;
            return false;
        }
    }
}
