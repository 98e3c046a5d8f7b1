/*
 * Each setter first asks HasParameter, which scans the animator's declared parameters for an exact
 * name match, and calls the matching Animator setter only on success.
 */
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Animator calls that act only when the controller declares a parameter of that name, so
    /// characters whose controllers lack a parameter skip it silently.
    /// </summary>
    public static class AnimatorExtensions
    {
        public static bool HasParameter(this Animator animator, string name)
        {
            // A null animator or an empty name yields false, so the setters, which reach this
            // check even when called on a null animator, do nothing.
            if (animator == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Reads the full parameter list on every call, so each setter call repeats this linear
            // search.
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                // Comparison is exact and case-sensitive; parameter type is not checked.
                if (parameter.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public static void SetTriggerIfExists(this Animator animator, string name)
        {
            if (animator.HasParameter(name))
            {
                animator.SetTrigger(name);
            }
        }

        public static void SetFloatIfExists(this Animator animator, string name, float value)
        {
            if (animator.HasParameter(name))
            {
                animator.SetFloat(name, value);
            }
        }

        public static void SetIntegerIfExists(this Animator animator, string name, int value)
        {
            if (animator.HasParameter(name))
            {
                animator.SetInteger(name, value);
            }
        }
    }
}
