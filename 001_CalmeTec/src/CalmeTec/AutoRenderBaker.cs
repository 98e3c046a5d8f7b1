/*
 * Registers each enabled instance in a shared static list and asks the IBakeableRenderer on the
 * same object to bake. A bake happens in the first LateUpdate after Start when BakeOnStart is set,
 * in Update whenever the transform has changed and BakeOnTransformChange is set, or for every
 * registered instance through BakeAllActiveBakers. Objects with no IBakeableRenderer are skipped
 * by the null-conditional calls.
 */
using System.Collections.Generic;

using UnityEngine;
namespace CalmeTec
{
    [ExecuteAlways]
    public class AutoRenderBaker : MonoBehaviour
    {
        [SerializeField] private bool BakeOnStart = true;
        [SerializeField] private bool BakeOnTransformChange = true;

        private bool BakeQueued;

        public static List<AutoRenderBaker> ActiveBakers { get; private set; }

        private void OnEnable()
        {
            if(ActiveBakers == null)
            {
                ActiveBakers = new List<AutoRenderBaker>();
            }
            ActiveBakers.Add(this);
        }
        private void OnDisable()
        {
            if (ActiveBakers == null)
            {
                ActiveBakers = new List<AutoRenderBaker>();
            }
            ActiveBakers.Remove(this);
        }

        void Start()
        {
            if (BakeOnStart)
            {
                // Only queued here, so the bake runs in LateUpdate after every Update of the
                // frame.
                BakeQueued = true;
            }
        }

        private void Update()
        {
            if (BakeOnTransformChange && transform.hasChanged)
            {
                GetComponent<IBakeableRenderer>()?.BakeRendering();
                // Unity does not clear this flag by itself, so clearing it makes one transform
                // change cause one bake rather than a bake every frame.
                transform.hasChanged = false;
            }
        }

        private void LateUpdate()
        {
            if(BakeQueued)
            {
                GetComponent<IBakeableRenderer>()?.BakeRendering();
                BakeQueued = false;
            }
        }

        public static void BakeAllActiveBakers()
        {
            if (ActiveBakers == null)
            {
                return;
            }

            foreach (var baker in ActiveBakers)
            {
                baker.GetComponent<IBakeableRenderer>()?.BakeRendering();
            }
        }
    }
}
