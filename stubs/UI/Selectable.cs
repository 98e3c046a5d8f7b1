// Stand-in for Unity's UnityEngine.UI controls (Selectable, Navigation, Button, Slider, Toggle, ScrollRect) (engine not available here).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour
    {
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public bool interactable { get; set; } = true;

        /// <summary>
        /// Checks only this flag; Unity's Selectable also reads false while any enclosing
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;

        // Explicit mode gives the set target; Horizontal/Vertical/Automatic give the nearest usable Selectable that way.
        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, n => n.selectOnLeft, -Vector3.right);
        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, n => n.selectOnRight, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, n => n.selectOnUp, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, n => n.selectOnDown, Vector3.down);

        private Selectable Find(Navigation.Mode axis, System.Func<Navigation, Selectable> explicitTarget, Vector3 localDir)
        {
            Navigation nav = navigation;
            if (nav.mode == Navigation.Mode.Explicit) return explicitTarget(nav);
            if ((nav.mode & axis) == 0) return null;
            return FindSelectable(transform.rotation * localDir);
        }

        // Nearest active interactable Selectable ahead in the world direction dir; off-axis distance counts double.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestCost = float.PositiveInfinity;
            foreach (Selectable s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.IsActive() || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.transform.position - from;
                float along = Vector3.Dot(v, dir);
                if (along <= 0.0001f) continue;
                // Lowest cost wins: 3 ahead and 1 aside costs 5, beating 1 ahead and 3 aside (7);
                // Unity instead takes the highest dot over squared distance.
                float cost = along + 2f * (v - dir * along).magnitude;
                if (cost < bestCost)
                {
                    bestCost = cost;
                    best = s;
                }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        /// <summary>
        /// The pointer button is ignored, so any button presses; Unity's Button reacts to the left
        /// button only.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers leaves the stored value as it is; Unity's
        /// Slider re-clamps it through its setter.
        /// </summary>
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        public virtual float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        /// <summary>
        /// Any pointer button toggles, and no ToggleGroup exists; Unity's Toggle needs the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        // Kept when the content does not overflow the viewport, so a set value reads back.
        private float m_Vertical = 1f;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        /// <summary>
        /// Only stored; nothing here moves content by it, while Unity's ScrollRect applies it as
        /// inertia.
        /// </summary>
        public Vector2 velocity { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;

        // As Unity's, vertically: a position past either end springs back inside (Elastic) or is put back at once
        // (Clamped); its last ten-thousandth is snapped. The spring's speed is its own (normalized range per second).
        private float m_Spring;

        protected virtual void LateUpdate()
        {
            float v = verticalNormalizedPosition, inside = Mathf.Clamp01(v);
            if (movementType == MovementType.Unrestricted || inside == v) { m_Spring = 0f; return; }
            verticalNormalizedPosition = movementType == MovementType.Clamped || Mathf.Abs(inside - v) < 1e-4f ? inside
                : Mathf.SmoothDamp(v, inside, ref m_Spring, elasticity, Mathf.Infinity, Time.unscaledDeltaTime);
        }

        // 1 = content top at the viewport top; 0 = content bottom at the viewport bottom (content.anchoredPosition.y = overflow).
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = Overflow(false);
                return hidden > 0f ? 1f - content.anchoredPosition.y / hidden : m_Vertical;
            }
            set
            {
                m_Vertical = value;
                float hidden = Overflow(false);
                if (hidden > 0f) content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * hidden);
            }
        }

        private float Overflow(bool horizontal)
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            if (content == null || view == null) return 0f;
            return horizontal ? content.rect.width - view.rect.width : content.rect.height - view.rect.height;
        }
    }
}
