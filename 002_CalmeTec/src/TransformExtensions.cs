using UnityEngine;
using UnityEngine.SceneManagement;

namespace CalmeTec
{
    /// <summary>
    /// Extension methods for transforms.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Swaps two transforms while maintaining local rotation and position.
        /// </summary>
        /// <param name="valueA">First value to swap.</param>
        /// <param name="valueB">Second value to swap.</param>
        public static void Swap(this Transform valueA, Transform valueB)
        {
            // Cache for position, rotation and scale.
            Vector3 position = valueA.position;
            // Position and rotation are swapped in world space but scale in local space. Under
            // differently scaled parents, the world sizes therefore change.
            Quaternion rotation = valueA.rotation;
            Vector3 scale = valueA.localScale;
            
            // Cache for parent.
            Transform parent = valueA.parent;

            // Set the first one's parent to the second one's parent, 
            // then the position, rotation and scale to the second one's.
            valueA.parent = valueB.parent;
            // Reparenting through the parent property keeps the world pose, and this line then
            // overwrites it with the other object's pose.
            valueA.SetPositionAndRotation(valueB.position, valueB.rotation);
            valueA.localScale = valueB.localScale;

            // Do the same thing for the second.
            valueB.parent = parent;
            // Uses the values cached before valueA moved, so the order of these two blocks
            // matters.
            valueB.SetPositionAndRotation(position, rotation);
            valueB.localScale = scale;
        }

        /// <summary>
        /// Creates an empty child for a transform.
        /// </summary>
        /// <param name="parent">Transform that will be the parent of this child.</param>
        /// <param name="name">Name of the child.</param>
        /// <returns>The created child gameobject.</returns>
        public static GameObject CreateEmptyChild(this Transform parent, string name = "New GameObject")
        {
            // Create a new gameobject with the name param.
            GameObject go = new GameObject();
            // A new GameObject is placed in the active scene, which may not be the parent's scene.
            go.name = name;
            
            // We must move the object to the same scene as the parent.
            if (go.scene != parent.gameObject.scene)
            {
                // Accessing the parent's scene throws when parent is null.
                SceneManager.MoveGameObjectToScene(go, parent.gameObject.scene);
            }

            // Set the object as the child of the parent and reset its local position, rotation and scale.
            go.transform.SetParent(parent, false);
            // The child ends up exactly at the parent's origin, with identity rotation and unit
            // local scale.
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            return go;
        }


    }
}
