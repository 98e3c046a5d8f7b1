using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS1591

namespace CalmeTec
{
    // Cleans up invalid actions before calling. Useful if you have listeners being destroyed and there are sometimes cases where they
    // haven't removed themselves properly before destruction.
    // The underlying use if the garbage cleanup is a bit performance-y in terms of execution speed, but it works nice for situations
    // where you may need dynamic objects to subscribe to things especially in editor modes.
    public class AutoCleanupUnityAction {
        /// <summary>
        /// Starts a new instance when the left side is null, so += works on an unassigned field.
        /// Nothing removes a handler, and a handler added twice runs twice.
        /// </summary>
        public static AutoCleanupUnityAction operator +(AutoCleanupUnityAction a, Action b) {
            if(a == null)
                a = new AutoCleanupUnityAction();
            a.Actions.Add(b);
            return a;
        }

        public void Invoke() {
            if(this.Actions != null) {
                // i advances only when a handler is kept, because RemoveAt shifts the next handler
                // into slot i. Count is read on every pass, so handlers added during Invoke run in
                // the same pass.
                for(int i = 0; i < this.Actions.Count;) {
                    var owner = this.Actions[i].Target as UnityEngine.Object;
                    var component = owner as UnityEngine.Component;
                    // Only handlers whose Target is a live UnityEngine.Object survive. Static
                    // methods, closures over locals and destroyed owners are all removed here
                    // without running.
                    if(!owner) {
                        this.Actions.RemoveAt(i);
                        continue;
                    }
                    // Inactive owners are skipped but kept, so they run again once reactivated.
                    // Targets that are not components are never skipped.
                    if(this.SkipInactive && component != null && !component.gameObject.activeInHierarchy) {
                        ++i;
                        continue;
                    }
                    this.Actions[i].Invoke();
                    ++i;
                }
            }
        }

        List<Action> Actions = new List<Action>();
        public bool SkipInactive = true;
    }

    // Cleans up invalid actions before calling. Useful if you have listeners being destroyed and there are sometimes cases where they
    // haven't removed themselves properly before destruction.
    // The underlying use if the garbage cleanup is a bit performance-y in terms of execution speed, but it works nice for situations
    // where you may need dynamic objects to subscribe to things especially in editor modes.
    public class AutoCleanupUnityAction<T> {
        public static AutoCleanupUnityAction<T> operator +(AutoCleanupUnityAction<T> a, Action<T> b) {
            if(a == null)
                a = new AutoCleanupUnityAction<T>();
            a.Actions.Add(b);
            return a;
        }

        public void Invoke(T obj) {
            if(this.Actions != null) {
                for(int i = 0; i < this.Actions.Count;) {
                    var owner = this.Actions[i].Target as UnityEngine.Object;
                    var component = owner as UnityEngine.Component;
                    // Same rule as the non-generic version: a handler whose Target is not a live
                    // UnityEngine.Object is removed without running.
                    if(!owner) {
                        this.Actions.RemoveAt(i);
                        continue;
                    }
                    if(this.SkipInactive && component != null && !component.gameObject.activeInHierarchy) {
                        ++i;
                        continue;
                    }
                    this.Actions[i].Invoke(obj);
                    ++i;
                }
            }
        }

        List<Action<T>> Actions = new List<Action<T>>();
        public bool SkipInactive = true;
    }
}
