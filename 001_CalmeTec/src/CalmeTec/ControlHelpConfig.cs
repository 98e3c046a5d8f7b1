/*
 * Shared asset for the control help components. It holds the sprite sets, the square glyph size in
 * UI units, the spacing between glyphs in a row, and the button and slash-image prefabs that
 * ControlHelpButtonSet instantiates.
 */
using UnityEngine;

namespace CalmeTec
{
    [CreateAssetMenu(fileName = "ControlHelpConfig", menuName = "ControlHelpConfig")]
    public class ControlHelpConfig : ScriptableObject
    {
        [SerializeField]
        private ControlHelpSprites _Sprites;

        /// <summary>
        /// Glyph height, and the base that key width multipliers scale.
        /// </summary>
        [SerializeField]
        private float _DisplaySize = 64;

        [SerializeField]
        private float _HorizontalSpacing = 10;

        [SerializeField]
        private ControlHelpButton _ButtonPrefab;

        [SerializeField]
        private UnityEngine.UI.Image _ImagePrefab; 

        public ControlHelpSprites Sprites { get => _Sprites; }

        public float DisplaySize { get => _DisplaySize; }

        public float HorizontalSpacing { get => _HorizontalSpacing; }

        public ControlHelpButton ButtonPrefab { get => _ButtonPrefab; }

        public UnityEngine.UI.Image ImagePrefab { get => _ImagePrefab; }
    }
}
