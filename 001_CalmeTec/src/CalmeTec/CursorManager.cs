/*
 * Tracks whether the latest input came from a pointer or from buttons, and shows or hides the
 * system cursor to match. The first instance to awaken is the one the static methods act on. Its
 * Update marks pointer use when the pointer moves past a threshold or a non-touch press happens,
 * and marks button use when the Rewired player presses any button. Hiding the cursor also adds a
 * pointer disable mask to the configured input module, and showing it removes that mask.
 * ControlHelpUtil reads the static LastInputWasPointerInput to decide which controller's bindings
 * to show.
 */
using System.Collections;
using UnityEngine;

namespace CalmeTec
{
    [DisallowMultipleComponent]
    public class CursorManager : MonoBehaviour
    {
        // static interface, since this is meant to be a global shared behavior

        public static bool LastInputWasPointerInput
        {
            get;
            private set;
        }

        /// <summary>
        /// Assigned only when empty, so the static methods change only this instance's cursor, even
        /// when another instance's Update calls them.
        /// </summary>
        private static CursorManager FirstInstance;

        public static bool CursorEnabled
        {
            // by default with no instance, just say it's visible
            get => (FirstInstance == null) || FirstInstance.CursorEnabledInternal;
        }

        [SerializeField]
        private bool AutoMarkPointerInputUsed = true;

        [SerializeField]
        private bool AutoMarkNonPointerInputUsedOnButtonDown = true;

        [SerializeField]
        private ConfigurableInputModule InputModule;

        [SerializeField]
        private float PointerMoveThreshold = 1.5f;

        private Vector2 LastPrimaryPointerPosition = Vector2.zero;

        private bool _CursorEnabledInternal = true;

        private LazyInitRewiredPlayer _RewiredPlayer;

        private Rewired.Player RewiredPlayer => _RewiredPlayer.Get(0);

        private Pointer PrimaryPointer;

        private void Awake()
        {
            if(FirstInstance == null)
            {
                FirstInstance = this;
            }

            PrimaryPointer = new Pointer();
        }

        private bool CursorEnabledInternal
        {
            get => _CursorEnabledInternal;
            set
            {
                // Returning early keeps Cursor.visible and the input mask from being reapplied
                // every frame when Update marks input repeatedly.
                if(_CursorEnabledInternal == value)
                {
                    // no change
                    return;
                }

                _CursorEnabledInternal = value;
                Cursor.visible = _CursorEnabledInternal;

                if(InputModule != null)
                {
                    if(_CursorEnabledInternal)
                    {
                        InputModule.RemoveDisableMask(this);
                    }
                    else
                    {
                        // The component itself is the mask key, so RemoveDisableMask(this) removes
                        // exactly this mask.
                        InputModule.AddDisableMask(this, ConfigurableInputModule.MaskBits.Pointer);
                    }
                }
            }
        }

        private void Update()
        {
            if(AutoMarkPointerInputUsed)
            {
                // With the default threshold of 1.5, a move of 2 units counts. The stored position
                // only updates when a move counts, so slow drift builds up until it passes the
                // threshold.
                if(Vector2.Distance(PrimaryPointer.position, LastPrimaryPointerPosition) > PointerMoveThreshold)
                {
                    MarkPointerInputUsed();
                    LastPrimaryPointerPosition = PrimaryPointer.position;
                }

                Pointer pointerDown = Pointer.CreateOnPointerDown();
                // Touch presses are ignored. The mark for a press is deferred one frame by a
                // coroutine, which MarkNonPointerInputUsed(true) cancels through
                // StopAllCoroutines.
                if(pointerDown != null && !pointerDown.isTouch)
                {
                    StartCoroutine(MarkPointerInputUsedOnNextFrame());
                }
            }

            // RewiredPlayer stays null until Rewired is ready.
            if(AutoMarkNonPointerInputUsedOnButtonDown && RewiredPlayer != null)
            {
                if(RewiredPlayer.GetAnyButtonDown() || RewiredPlayer.GetAnyNegativeButtonDown())
                {
                    // Passing false only clears the pointer flag and leaves the cursor visible;
                    // hiding it takes an explicit MarkNonPointerInputUsed(true).
                    MarkNonPointerInputUsed(false);
                }
            }
        }

        private IEnumerator MarkPointerInputUsedOnNextFrame()
        {
            yield return null;
            MarkPointerInputUsed();
        }

        public static void MarkPointerInputUsed()
        {
            if(FirstInstance != null)
            {
                FirstInstance.CursorEnabledInternal = true;
            }

            LastInputWasPointerInput = true;
        }

        public static void MarkNonPointerInputUsed(bool hidePointer)
        {
            if(hidePointer)
            {
                if(FirstInstance != null)
                {
                    FirstInstance.CursorEnabledInternal = false;
                    // cancel any queued pointer input marking, such as from mouse moves last frame
                    FirstInstance.StopAllCoroutines();
                }
            }

            LastInputWasPointerInput = false;
        }
    }
}
