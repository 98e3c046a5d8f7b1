/*
 * Makes a UI Image pulse. The Image grows from zero to scaleMultiplier times its starting scale
 * while its alpha fades from 1 to 0 over animationDuration. It then stays invisible for
 * waitBetweenAnimations before the cycle restarts. Start records the starting scale, and Update
 * drives the timer t.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    /// <summary>
    /// Helper script to attach to a UI Image to make it perpetually 'pulse'
    /// </summary>
    public class BlipHilightAnimator : MonoBehaviour
    {
        public float animationDuration = 2f;
        public float scaleMultiplier = 1f;
        public float waitBetweenAnimations = 1f;
        private RectTransform rectTransform;
        private Image image;
        private Vector3 originalScale;
        private float t;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            image = GetComponent<Image>();
        }

        void Start()
        {
            originalScale = rectTransform.localScale;
        }

        void Update()
        {
            t += Time.deltaTime;
            if(t > animationDuration + waitBetweenAnimations)
            {
                t = 0f;
            }
            var updatedColor = image.color;
            // With animationDuration 2 and t 0.5, new_t is 0.25, so the scale is a quarter of the
            // original and alpha is 0.75. During the wait, scale keeps its last value and alpha is
            // 0.
            float new_t = t / animationDuration;
            if(new_t < 1f) {
                rectTransform.localScale = originalScale * new_t * scaleMultiplier;
                updatedColor.a = 1f - new_t;                
            }
            else {
                updatedColor.a = 0f;
            }
            image.color = updatedColor;
        }
    }
}
