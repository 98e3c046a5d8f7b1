/*
 * Each frame keeps the EventSystem's selected element inside the ScrollRect's viewport by clamping
 * the content's anchored y position. It acts only when the selection is a direct child of the
 * content.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalmeTec
{
    /// <summary>
    /// Based on https://forum.unity.com/threads/scrollrect-item-into-view.268826/
    /// </summary>
    [RequireComponent(typeof(ScrollRect), typeof(RectTransform))]
    public class ScrollRectEnsureVisible : MonoBehaviour
    {
        private LazyInitComponent<ScrollRect> _ScrollRect;
        private ScrollRect ScrollRect => _ScrollRect.Get(this);

        Vector2 AnchoredPosition;

        void OnEnable()
        {
            // Only a starting value; each ScrollToRevealSelected pass reads it again from the
            // content.
            AnchoredPosition = ScrollRect.content.anchoredPosition;
        }

        void Update()
        {
            ScrollToRevealSelected();
        }

        // add to buttons that need it, especially for nav from keyboard/gamepad
        public void ScrollToRevealSelected()
        {
            if(EventSystem.current == null || ScrollRect.content == null || ScrollRect.viewport == null)
            {
                return;
            }

            GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
            if(currentSelected == null)
            {
                return;
            }

            // Deeper descendants are skipped, since their localPosition is not measured in the
            // content's space.
            if(currentSelected.transform.parent != ScrollRect.content.transform)
            {
                return;
            }

            RectTransform currentSelectedRectTransform = (RectTransform)currentSelected.transform;

            AnchoredPosition = ScrollRect.content.anchoredPosition;

            // don't quite clamp this edge so center of element is onscreen
            float halfElementHeight = currentSelectedRectTransform.rect.height / 2;
            // Example: element localPosition.y -300, height 40, viewport height 200. The range is
            // 300-200+20=120 to 300-20=280, so an anchored y of 0 becomes 120 and 400 becomes 280.
            // Values already in range are left alone, so no scrolling happens.
            AnchoredPosition.y = Mathf.Clamp(AnchoredPosition.y, -currentSelectedRectTransform.localPosition.y - ScrollRect.viewport.rect.height + halfElementHeight, -currentSelectedRectTransform.localPosition.y - halfElementHeight);

            ScrollRect.content.anchoredPosition = AnchoredPosition;
        }
    }
}
