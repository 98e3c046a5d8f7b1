using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Lazy attachment of GetComponent<T>
    /// </summary>
    public struct LazyInitComponent<T> 
    {
        private T Value;
        public T Get(Component comp) { 
            // A lookup that finds nothing leaves Value null, so the lookup repeats on every call
            // until a result is found.
            if(Value == null) {
                Value = comp.GetComponent<T>();
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of GetComponentInChildren<T>
    /// </summary>
    public struct LazyInitComponentInChildren<T> 
    {
        private T Value;
        public T Get(Component comp) { 
            if(Value == null) {
                Value = comp.GetComponentInChildren<T>();
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of GetComponentInParent<T>
    /// </summary>
    public struct LazyInitComponentInParent<T> 
    {
        private T Value;
        public T Get(Component comp) { 
            if(Value == null) {
                Value = comp.GetComponentInParent<T>();
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of GetComponentInParent<T> with includeInactive as true
    /// </summary>
    public struct LazyInitComponentInParentIncludeInactive<T> where T : Component
    {
        private T Value;
        public T Get(Component comp) { 
            if(Value == null) {
                Value = comp.GetComponentInParent<T>(true);
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of GetComponents<T>
    /// </summary>
    public struct LazyInitComponentList<T> 
    {
        private List<T> Value;
        public IEnumerable<T> Get(Component comp) { 
            if(Value == null) {
                // ToList takes a snapshot. Components added later are not seen, and an empty list
                // is cached because it is not null.
                Value = comp.GetComponents<T>().ToList();
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of GetComponentsInChildren<T>
    /// </summary>
    public struct LazyInitComponentsInChildren<T> 
    {
        private IEnumerable<T> Value;
        public IEnumerable<T> Get(Component comp) { 
            if(Value == null) {
                // An empty array is not null, so a lookup that finds nothing is cached and never
                // repeated.
                Value = comp.GetComponentsInChildren<T>();
            }
            return Value;
        }
    }

    /// <summary>
    /// Lazy attachment of anything you need it to be (provides for cached conditional init, eg different delegate based on a serializable enum type)
    /// </summary>
    public struct LazyInitReference<T>
    {
        private T Value;
        public T Get(System.Func<T> Initializer) {
            if(Value == null) {
                // The initializer runs on each call until it returns a non-null value.
                Value = Initializer();
            }
            return Value;
        }
    }
}
