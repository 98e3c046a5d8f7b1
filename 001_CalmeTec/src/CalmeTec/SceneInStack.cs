/*
 * Marks a scene's role in a stack of loaded scenes and reacts when other scenes cover or uncover
 * it. SceneAddedOnTop and ScenesClearedOnTop hide or show one chosen object, then fire the
 * matching callback. PerformingSecondaryLoading reports whether extra loading is still pending.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace CalmeTec
{
    [DisallowMultipleComponent]
    public class SceneInStack : MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private GameObject DisableWhileSceneNotOnTop;

        [SerializeField]
        private SceneTypeType _SceneType = SceneTypeType.Uninitialized;

        [SerializeField]
        private bool _SetActiveOnLoad;

        [SerializeField]
        private bool _HasSecondaryLoading = false;


        public enum SceneTypeType
        {
            Uninitialized,
            Menu,
            Level,
            PersistentManager
        }

        public SceneTypeType SceneType
        {
            get { return _SceneType; }
            protected set { _SceneType = value; }
        }

        public bool SetActiveOnLoad
        {
            get { return _SetActiveOnLoad; }
            protected set { _SetActiveOnLoad = value;  }
        }

        /// <summary>
        /// The setter is public but the getter private, so outside code can only mark loading
        /// finished and reads progress through PerformingSecondaryLoading.
        /// </summary>
        public bool SecondaryLoadingDone { private get; set; }

        public bool PerformingSecondaryLoading
        {
            get
            {
                // False at once for scenes without secondary loading; otherwise true until
                // SecondaryLoadingDone is set.
                return this._HasSecondaryLoading && !SecondaryLoadingDone;
            }
        }

        /// <summary>
        /// Kept out of serialization, so it starts null and listeners are added in code; Invoke
        /// runs only when one exists.
        /// </summary>
        [System.NonSerialized]
        public UnityAction OnSceneAddedOnTop;

        [System.NonSerialized]
        public UnityAction OnScenesClearedOnTop;

        public void SceneAddedOnTop()
        {
            if (DisableWhileSceneNotOnTop != null)
            {
                DisableWhileSceneNotOnTop.SetActive(false);
            }

            OnSceneAddedOnTop?.Invoke();
        }


        public void ScenesClearedOnTop()
        {
            if (DisableWhileSceneNotOnTop != null)
            {
                DisableWhileSceneNotOnTop.SetActive(true);
            }

            OnScenesClearedOnTop?.Invoke();
        }


        /// <summary>
        /// Does nothing here; derived scene components can override it.
        /// </summary>
        public virtual void OnUnloadBegin()
        {

        }
    }
}
