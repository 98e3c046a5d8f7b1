/*
 * Evaluates a BooleanCondition every frame. While it holds, this component's chosen mask bits are
 * registered on the shared ConfigurableInputModule; they are removed when the condition stops
 * holding or the component is disabled.
 */
using UnityEngine;

namespace CalmeTec
{
    public class DisableUIInputOnCondition : MonoBehaviour
    {
        [SerializeField]
        [EnumFlags]
        private ConfigurableInputModule.MaskBits Disable;

        [SerializeField]
        private BooleanCondition Condition;

        private bool _ConditionFulfilled;

        private bool ConditionFulfilled
        {
            get => _ConditionFulfilled;
            set
            {
                // Only changes reach the input module, so the mask is added once per period the
                // condition holds, not every frame.
                if(value == _ConditionFulfilled)
                {
                    // no change
                    return;
                }

                _ConditionFulfilled = value;
                if(ConfigurableInputModule.Instance != null)
                {
                    if(_ConditionFulfilled)
                    {
                        ConfigurableInputModule.Instance.AddDisableMask(this, Disable);
                    }
                    else
                    {
                        ConfigurableInputModule.Instance.RemoveDisableMask(this);
                    }
                }
            }
        }

        private void Update()
        {
            ConditionFulfilled = BooleanCondition.Evaluate(Condition);
        }

        private void OnDisable()
        {
            // Forcing false here removes the mask, so a disabled component leaves no input
            // blocked.
            ConditionFulfilled = false;
        }
    }
}
