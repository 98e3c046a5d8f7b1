/*
 * Lets several sources switch off pointer or button input on the Rewired UI input module
 * independently of each other. A source registers mask bits with AddDisableMask and withdraws them
 * with RemoveDisableMask. After each change, UpdateState reads the combined mask and decides
 * whether mouse and touch are allowed and whether the axis and button names stay set. The names
 * are captured in Awake, so masks must not be changed before Awake has run.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;

namespace CalmeTec
{
    [RequireComponent(typeof(RewiredStandaloneInputModule))]
    [DisallowMultipleComponent]
    public class ConfigurableInputModule : MonoBehaviour
    {
        LazyInitComponent<RewiredStandaloneInputModule> _RewiredInputModule;

        /// <summary>
        /// The first instance to wake becomes Instance; later ones leave it unchanged.
        /// </summary>
        public static ConfigurableInputModule Instance;

        public enum MaskBits
        {
            Pointer = 1 << 0,
            Buttons = 1 << 1,
        }

        private string HorizontalAxis;
        private string VerticalAxis;
        private string SubmitButton;
        private string CancelButton;

        /// <summary>
        /// Rebuilt in Awake rather than serialized, so every run starts with no source disabling
        /// anything.
        /// </summary>
        [System.NonSerialized]
        private CombinedMask<Object> InputTypesDisabled;

        private RewiredStandaloneInputModule RewiredInputModule { get => _RewiredInputModule.Get(this); }

        private void Awake()
        {
            InputTypesDisabled = new CombinedMask<Object>();

            if (Instance == null)
            {
                Instance = this;
            }
            // Captured before any mask applies, so UpdateState can restore these names once the
            // Buttons bit is cleared.
            HorizontalAxis = RewiredInputModule.horizontalAxis;
            VerticalAxis = RewiredInputModule.verticalAxis;
            SubmitButton = RewiredInputModule.submitButton;
            CancelButton = RewiredInputModule.cancelButton;
        }

        public void AddDisableMask(Object source, MaskBits bits)
        {
            InputTypesDisabled.AddMask(source, (long)bits);
            // Module settings are reapplied immediately, so a change takes effect on the next
            // input poll.
            UpdateState();
        }

        public void RemoveDisableMask(Object source)
        {
            InputTypesDisabled.RemoveMask(source);
            UpdateState();
        }

        private void UpdateState()
        {
            // Mouse and touch share the single Pointer bit, so they are either both allowed or
            // both blocked.
            bool allowPointerInput = (InputTypesDisabled.Mask & (long)MaskBits.Pointer) == 0;
            RewiredInputModule.allowMouseInput = allowPointerInput;
            RewiredInputModule.allowTouchInput = allowPointerInput;

            // With the Buttons bit clear, the names captured in Awake are put back.
            if ((InputTypesDisabled.Mask & (long)MaskBits.Buttons) == 0)
            {
                RewiredInputModule.horizontalAxis = HorizontalAxis;
                RewiredInputModule.verticalAxis = VerticalAxis;
                RewiredInputModule.submitButton = SubmitButton;
                RewiredInputModule.cancelButton = CancelButton;
            }
            else
            {
                // Blank names leave the module with no axes or buttons to read for navigation,
                // submit and cancel.
                RewiredInputModule.horizontalAxis = "";
                RewiredInputModule.verticalAxis = "";
                RewiredInputModule.submitButton = "";
                RewiredInputModule.cancelButton = "";
            }
        }
    }
}
