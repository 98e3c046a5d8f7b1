using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// A boolean expression in between executing actions. Allows users some customization for allowing some actions to be evaluated.
    /// </summary>
    public abstract class BooleanCondition : MonoBehaviour
    {
        // used for testing purposes
        [SerializeField]
        private bool OverrideForTesting;
        [SerializeField]
        private bool OverrideForTestingValue;

        protected abstract bool EvaluateCondition();

        public static bool Evaluate(BooleanCondition conditionOrNull) 
        {
            // A missing condition counts as true, so an empty optional field allows the action.
            // Unity's null check also makes a destroyed condition count as true.
            if(conditionOrNull == null)
            {
                return true;
            }
            return conditionOrNull.Evaluate();
        }

        private bool Evaluate() 
        {
            // The override replaces EvaluateCondition entirely, so it is not called at all.
            if(OverrideForTesting)
            {
                return this.OverrideForTestingValue;
            }
            else 
            {
                return EvaluateCondition();
            }
        }
    }
}
