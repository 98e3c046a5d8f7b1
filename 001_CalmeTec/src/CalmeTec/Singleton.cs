using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Base of a MonoBehaviour that exists once. The instance is not created here: it is the first
    /// live object that calls EnforceSingletonInScene, and it reads null until then.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _Instance;

        /// <summary>
        /// Null until the instance has woken, and again once it has been destroyed.
        /// </summary>
        public static T instance => _Instance != null ? _Instance : null;

        /// <summary>
        /// Called first in Awake. The first live object becomes the instance and true is returned.
        /// A later one logs, destroys its GameObject and returns false, so its Awake stops there.
        /// </summary>
        protected bool EnforceSingletonInScene(string name)
        {
            if (_Instance != null && !ReferenceEquals(_Instance, this))
            {
                Debug.LogWarning("A second " + name + " was found in scene " + gameObject.scene.name + " and is destroyed.", this);
                Destroy(gameObject);
                return false;
            }

            _Instance = this as T;
            return true;
        }
    }
}
