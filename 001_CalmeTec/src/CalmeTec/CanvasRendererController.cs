/*
 * Optionally sets the alpha of the sibling Graphic's CanvasRenderer on Awake, so a UI element can
 * start faded; for example, 0 makes it invisible until something raises it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    [RequireComponent(typeof(Graphic))]
    [DisallowMultipleComponent]
    public class CanvasRendererController : MonoBehaviour
    {
        LazyInitComponent<Graphic> _Graphic;

        [SerializeField]
        private bool SetAlphaOnAwake;
        [SerializeField]
        private float AlphaOnAwake;

        private Graphic Graphic { get => _Graphic.Get(this); }

        private void Awake()
        {
            // When the flag is off the renderer keeps its current alpha and AlphaOnAwake is
            // ignored.
            if (SetAlphaOnAwake)
            {
                Graphic.canvasRenderer.SetAlpha(AlphaOnAwake);
            }
        }
    }
}
