/*
 * Base class for scene test drivers. StartTestWhenReady waits until SceneStack is neither loading
 * nor fading out, then waits a real-time delay before calling StartTest. Subclasses supply
 * StartTest and a per-frame UpdateTest.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace CalmeTec
{
    public abstract class AutoTestActor : MonoBehaviour
    {
        [FormerlySerializedAs("_StartDelay")]
        [SerializeField]
        private float _AutoTestStartDelay = 0.5f;

        public abstract void StartTest();

        public abstract void UpdateTest();

        public void StartTestWhenReady()
        {
            StartCoroutine(StartWhenReadyCoroutine());
        }

        private IEnumerator StartWhenReadyCoroutine()
        {
            // A missing SceneStack counts as ready, so the delay begins at once.
            while (SceneStack.Instance != null && SceneStack.Instance.IsLoadingOrFadingOut)
            {
                yield return null;
            }

            // Real time is used, so the delay still runs out when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(_AutoTestStartDelay);
            StartTest();
        }
    }
}
