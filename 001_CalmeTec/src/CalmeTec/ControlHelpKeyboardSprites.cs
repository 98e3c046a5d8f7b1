/*
 * Keyboard glyph asset holding the sliced key background, plus static width multipliers for wide
 * keys looked up by key name or by Rewired KeyboardKeyCode. A multiplier times the display size
 * gives the key's drawn width.
 */
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace CalmeTec
{
    [CreateAssetMenu(fileName = "KeyboardSprites", menuName = "ControlHelpKeyboardSprites")]
    public class ControlHelpKeyboardSprites : ScriptableObject
    {
        [Tooltip("This should be a sliced sprite.")]
        [SerializeField]
        private Sprite _KeyBGSprite;

        public Sprite KeyBGSprite { get => _KeyBGSprite; }

        /// <summary>
        /// Names are matched case-insensitively; for example, "LeftShift" gives 1.5, "SPACE" gives
        /// 4, and unknown names give 1.
        /// </summary>
        public static float GetKeyWidthMultiplier(string key)
        {
            // This should be a sum of all the widths of the colored keys and gap widths in the sprite.
            switch (key.ToLower())
            {
                // Widths sit on a 128-unit grid, so each ratio is the key's width measured in
                // standard keys.
                case "space":
                    return 512.0f / 128.0f;
                case "backspace":
                case "capslock":
                case "rightshift":
                    return 256.0f / 128.0f;
                case "tab":
                case "leftshift":
                case "shift":
                case "ctrl":
                case "control":
                case "leftctrl":
                case "rightctrl":
                case "leftcontrol":
                case "rightcontrol":
                case "alt":
                case "leftalt":
                case "rightalt":
                case "altgr":
                    return 192.0f / 128.0f;
                default:
                    return 128.0f / 128.0f;
            }
        }

        /// <summary>
        /// ControlHelpButton uses this overload; codes not listed here, RightControl among them,
        /// fall to the default of 1.
        /// </summary>
        public static float GetKeyWidthMultiplier(KeyboardKeyCode keyCode)
        {
            // This should be a sum of all the widths of the colored keys and gap widths in the sprite.
            switch (keyCode)
            {
                case KeyboardKeyCode.Space:
                    return 512.0f / 128.0f;
                case KeyboardKeyCode.Backspace:
                case KeyboardKeyCode.CapsLock:
                case KeyboardKeyCode.RightShift:
                    return 256.0f / 128.0f;
                case KeyboardKeyCode.Tab:
                case KeyboardKeyCode.LeftShift:
                case KeyboardKeyCode.LeftControl:
                case KeyboardKeyCode.RightAlt:
                case KeyboardKeyCode.LeftAlt:
                case KeyboardKeyCode.AltGr:
                    return 192.0f / 128.0f;
                default:
                    return 128.0f / 128.0f;
            }
        }
    }
}
