/*
 * Moves this object's local position to a target's local position one axis at a time: y first,
 * then z, then x. Each leg takes half a second with SmoothStep easing. StartTransition records the
 * target and picks the first axis. Update advances the current leg, snaps onto its end, and picks
 * the next axis still differing by more than 0.001. When no axis differs, the target is cleared,
 * which IsComplete reports, and the object is destroyed if that was requested.
 */
using UnityEngine;

// Use to smoothly transition an object to a new transform, so long as that transition only differs at most by one dimension (assuming all ancestors share the same local basis)
// Use the separate OrthogonalTransition component because custom scripts on the object may require position to be performantly accessible at all times
namespace CalmeTec 
{
    public class OrthogonalTransition : MonoBehaviour 
    {
        private bool destroyAfterTransition = false;
        public Transform transitionTarget { get; private set; } = null;

        private OrthogonalTransitionStep transitionStep;

        public void StartTransition(Transform target, bool destroyAfter = false)
        {
            this.transitionTarget = target;
            destroyAfterTransition = destroyAfter;
            
            // If no axis differs by more than 0.001, the transition finishes at once, including
            // the optional destroy.
            if(!ChooseTransitionStep()) 
            {
                FinishTransition();
            }
        }

        public bool IsComplete() 
        {
            return this.transitionTarget == null;
        }

        private bool ChooseTransitionStep() 
        {
            // Each leg starts from the current position with t reset. The chosen axis is stored as
            // a unit vector that the remaining offset is projected onto.
            transitionStep.t = 0f;
            transitionStep.start = transform.localPosition;

            if(Mathf.Abs(transform.localPosition.y - transitionTarget.localPosition.y) > 0.001f)
            {
                transitionStep.dimension = Vector3.up;
                return true;
            }
            else if(Mathf.Abs(transform.localPosition.z - transitionTarget.localPosition.z) > 0.001f)
            {
                transitionStep.dimension = Vector3.forward;
                return true;
            }
            else if(Mathf.Abs(transform.localPosition.x - transitionTarget.localPosition.x) > 0.001f)
            {
                transitionStep.dimension = Vector3.right;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void FinishTransition()
        {
            transitionTarget = null;
            if(destroyAfterTransition)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            if(transitionTarget)
            {
                // Dividing by 0.5 makes t reach 1 after half a second of frame time.
                transitionStep.t += Time.deltaTime / 0.5f;
                // The offset is recomputed from the target's current position every frame.
                // Projecting it onto the leg's axis drops the differences on the other axes.
                Vector3 direction = Vector3.Project(transitionTarget.transform.localPosition - transitionStep.start, transitionStep.dimension);
                if(transitionStep.t >= 1f)
                {
                    transitionStep.t = 1f;
                    // Snapping to the exact projected end keeps the position from overshooting.
                    // Because y is checked first again, a target that moved on y sends the next
                    // leg back to y.
                    transform.localPosition = transitionStep.start + direction;
                    if(!ChooseTransitionStep()) 
                    {
                        FinishTransition();
                    }
                }
                else
                {
                    transform.localPosition = transitionStep.start + (Mathf.SmoothStep(0f, 1f, transitionStep.t) * direction);
                }
            }
        }
    }
}
