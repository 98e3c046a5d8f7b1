// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Image, Text) and Canvas, CanvasRenderer, RectTransformUtility (engine not available here).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;
        public float GetAlpha() => m_Alpha;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float planeDistance { get; set; } = 100f;
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
    }

    public sealed class RectTransformUtility
    {
        // No projection here: the screen point is taken into the rect's local space as a world point.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private CanvasRenderer m_CanvasRenderer;
        private Material m_Material;
        private Material m_DefaultMaterial;
        private bool m_Fading;
        private float m_FadeFrom, m_FadeTo, m_FadeDuration, m_FadeElapsed;
        private bool m_FadeIgnoreTimeScale;

        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                if (m_DefaultMaterial == null) m_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return m_DefaultMaterial;
            }
            set => m_Material = value;
        }

        // Fades canvasRenderer's alpha from its current value to alpha over duration (real time when ignoreTimeScale).
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_Fading = false;
            if (duration <= 0f || !IsActive())
            {
                canvasRenderer.SetAlpha(alpha);
                return;
            }
            m_FadeFrom = canvasRenderer.GetAlpha();
            m_FadeTo = alpha;
            m_FadeDuration = duration;
            m_FadeElapsed = 0f;
            m_FadeIgnoreTimeScale = ignoreTimeScale;
            m_Fading = true;
        }

        private void Update()
        {
            if (!m_Fading) return;
            m_FadeElapsed += m_FadeIgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = Mathf.Clamp01(m_FadeElapsed / m_FadeDuration);
            canvasRenderer.SetAlpha(Mathf.Lerp(m_FadeFrom, m_FadeTo, t));
            if (t >= 1f) m_Fading = false;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }

        /// <summary>
        /// Uses the whole texture's pixel size; Unity's Image takes the sprite's rect size divided
        /// by pixelsPerUnit, so a sprite cut from a larger texture measures differently.
        /// </summary>
        public virtual float preferredWidth => sprite != null && sprite.texture != null ? sprite.texture.width : 0f;
        public virtual float preferredHeight => sprite != null && sprite.texture != null ? sprite.texture.height : 0f;
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => UIHostEvents.SetText(this, ref m_Text, value);
        }
    }
}
