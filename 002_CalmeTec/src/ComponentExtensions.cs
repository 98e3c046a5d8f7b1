using UnityEngine;

namespace CalmeTec
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// Gets a component in its parent.
        /// </summary>
        /// <typeparam name="T">Type of component to look for.</typeparam>
        /// <param name="includeInactive">Whether to include inactive objects in the check.</param>
        /// <returns>The component in a parent.</returns>
        public static T GetComponentInParent<T>(this Component value, bool includeInactive) where T : Component
        {
            // Fall back to the original method if we're not including inactive objects.
            if (!includeInactive)
            {
                // Without includeInactive this defers to Unity's own overload.
                return value.GetComponentInParent<T>();
            }

            // Do the loop manually if we are.
            while (value != null)
            {
                // The walk starts at value itself, so a match on the same object wins over one on
                // a parent.
                T component = value.GetComponent<T>();

                if (component != null)
                {
                    return component;
                }
                // The loop ends after the root, whose parent is null, and then returns null.
                value = value.transform.parent;
            }

            return default;
        }
    }
}
