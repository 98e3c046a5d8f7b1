/*
 * Shows the first control bound to a Rewired action as a glyph. A keyboard key gets a sliced key
 * background with its name scaled to fit inside. A joystick element gets a sprite looked up in the
 * config. Anything else falls back to plain text. Width holds the horizontal size from the last
 * layout, which ControlHelpButtonSet reads when it places buttons. With AutoUpdate on, Update
 * polls the binding every frame. A button set turns AutoUpdate off and calls UpdateDisplay itself.
 */
using NaughtyAttributes;
using Rewired;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    public class ControlHelpButton : MonoBehaviour
    {
        public float Width { get; private set; }

        /// <summary>
        /// Not serialized, so every instance starts polling; ControlHelpButtonSet clears it on the
        /// buttons it creates.
        /// </summary>
        [NonSerialized]
        public bool AutoUpdate = true;

        [SerializeField]
        public int PlayerIndex;

        [SerializeField]
        public string ActionName;

        [SerializeField]
        private Image Image;

        [SerializeField]
        private TMP_Text Text;

        [SerializeField]
        public ControlHelpConfig Config;

        private void DisplayAsText(ControlHelpUtil.ControlElementId elementId)
        {
            if (Image != null)
            {
                Image.sprite = null;
                Image.enabled = false;
            }
            // A null element id means the action has no binding, which is shown as the word
            // Unmapped.
            string txt = elementId != null ? elementId.DisplayNameOneRow : "Unmapped";
            if (Text != null)
            {
                Text.enabled = true;
                Text.SetText(txt);
                // The label is sized to its preferred width, and scale resets to 1 because an
                // earlier keyboard layout may have shrunk it.
                Vector2 size = Text.GetPreferredValues();
                Text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                Text.rectTransform.localScale = Vector3.one;
                // Width is updated only when a text component exists; otherwise it keeps its
                // previous value.
                Width = size.x;
            }
        }

        private void SetKeyBGSpriteToImage(KeyboardKeyCode key)
        {
            Image.enabled = true;
            Image.sprite = Config.Sprites.KeyboardSprites.KeyBGSprite;
            Image.type = Image.Type.Sliced;
            // The key's width scales the display size while its height stays square; for example,
            // Space at size 64 is 4 × 64 = 256 wide and 64 high.
            Width = ControlHelpKeyboardSprites.GetKeyWidthMultiplier(key) * Config.DisplaySize;
            Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Width);
            Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Config.DisplaySize);
        }

        private void SetJoystickSpriteToImage(Sprite sprite)
        {
            Image.enabled = true;
            Image.sprite = sprite;
            // Joystick glyphs are drawn unsliced at one display size in both directions.
            Image.type = Image.Type.Simple;
            Width = Config.DisplaySize;
            Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Width);
            Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Config.DisplaySize);
        }

        public void UpdateDisplay(ControlHelpUtil.ControlElementId elementId)
        {
            // Falls back to text when the config, sprite set, image or element id is missing, or
            // when a keyboard key has no keyboard sprites.
            if (Config == null || Config.Sprites == null || elementId == null || Image == null
                || (elementId.IsKeyboardKey && Config.Sprites.KeyboardSprites == null))
            {
                DisplayAsText(elementId);
                return;
            }

            if (elementId.IsKeyboardKey)
            {
                SetKeyBGSpriteToImage(elementId.KeyCode);

                if (Text != null)
                {
                    float widthMultiplier = ControlHelpKeyboardSprites.GetKeyWidthMultiplier(elementId.KeyCode);
                    Text.SetText(elementId.DisplayName);
                    Vector2 size = Text.GetPreferredValues();
                    Text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                    // Fits the label inside the key with a 0.45 display-size margin, never
                    // enlarging it. For example, a plain key (multiplier 1) at size 64 with a
                    // 50-wide label gives min(1, 0.55 × 64 / 50) = 0.704.
                    float targetScale = Mathf.Min(1, (widthMultiplier - 0.45f) * Config.DisplaySize / size.x);
                    Text.rectTransform.localScale = Vector3.one * targetScale;
                    Text.enabled = true;
                }
            }
            else
            {
                // The sprite is found by the element's hardware type and display name; when none
                // matches, the button shows text instead.
                Sprite sprite = Config.Sprites.GetJoystickSprite(elementId.HardwareTypeGuid, elementId.DisplayName);
                if (sprite != null)
                {
                    SetJoystickSpriteToImage(sprite);
                    if (Text != null)
                    {
                        Text.enabled = false;
                    }
                }
                else
                {
                    DisplayAsText(elementId);
                }
            }
        }

        private void Update()
        {
            if (!AutoUpdate)
            {
                return;
            }

            // Rewired players cannot be fetched before ReInput is ready, so the display keeps its
            // last state until then.
            if (!ReInput.isReady)
            {
                return;
            }

            var elementId = ControlHelpUtil.GetFirstControlElementId(ReInput.players.GetPlayer(PlayerIndex), ActionName);

            UpdateDisplay(elementId);
        }
    }
}
