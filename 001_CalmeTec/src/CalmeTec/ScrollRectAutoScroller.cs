/*
 * Slowly scrolls a ScrollRect's content toward the bottom after an initial wait. Scrolling is put
 * off again each time the user drags, scrolls or the content moves under its own velocity, so it
 * resumes only after a quiet period. CanMoveTime is the single deadline that every handler pushes
 * forward.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalmeTec
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectAutoScroller : MonoBehaviour, IBeginDragHandler, IDragHandler, IScrollHandler
    {
        [SerializeField]
        private float WaitAtStart = 2.0f;

        [SerializeField]
        private float ScrollSpeed = 0.2f;

        [SerializeField]
        private float StopAfterDrag = 2.0f;

        /// <summary>
        /// Time.time before which Update leaves the content alone. Each interaction sets it to the
        /// current time plus StopAfterDrag.
        /// </summary>
        private float CanMoveTime = -1.0f;

        private LazyInitComponent<ScrollRect> _ScrollRect;
        private ScrollRect ScrollRect => _ScrollRect.Get(this);

        public void Awake()
        {
            // With the default of 2, the first automatic movement happens two seconds after Awake.
            CanMoveTime = Time.time + WaitAtStart;
        }

        /// <summary>
        /// Call if script is scrolling, to stop auto-scroll for a bit.
        /// </summary>
        public void PauseOnScriptScroll()
        {
            CanMoveTime = Time.time + StopAfterDrag;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            CanMoveTime = Time.time + StopAfterDrag;
        }

        public void OnDrag(PointerEventData eventData)
        {
            CanMoveTime = Time.time + StopAfterDrag;
        }

        public void OnScroll(PointerEventData eventData)
        {
            CanMoveTime = Time.time + StopAfterDrag;
        }

        private void Update()
        {
            // another catch for mouse scrolls or bar drags
            if(Mathf.Abs(ScrollRect.velocity.y) > 0.1f)
            {
                CanMoveTime = Time.time + StopAfterDrag;
            }

            // A normalized position of 0 is the bottom. At the default 0.2 per second, going from
            // the top takes five seconds, and movement stops once 0 is reached.
            if(ScrollRect.verticalNormalizedPosition > 0 && Time.time > CanMoveTime)
            {
                ScrollRect.verticalNormalizedPosition = Mathf.MoveTowards(ScrollRect.verticalNormalizedPosition, 0.0f, ScrollSpeed * Time.deltaTime);
            }
        }
    }
}
