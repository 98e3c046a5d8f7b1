/*
 * Asset that maps key strings to sprites for one joystick hardware type. That type's GUID is
 * parsed lazily, the first time GuidSet or ParsedHardwareTypeGuid is read.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    [CreateAssetMenu(fileName = "JoystickSprites", menuName = "ControlHelpJoystickSprites")]
    public class ControlHelpJoystickSprites : ScriptableObject
    {
        [System.Serializable]
        public class SpriteWithKey
        {
            [SerializeField]
            private string _Key;
            [SerializeField]
            private Sprite _Sprite;

            public string Key { get => _Key; }
            public Sprite Sprite { get => _Sprite; }
        }

        [SerializeField]
        private string HardwareTypeGuid;

        /// <summary>
        /// Private and unserialized, so each loaded asset parses its GUID once, on first access.
        /// </summary>
        private bool Initialized;
        private bool _GuidSet;
        public bool GuidSet { get { InitIfNeeded(); return _GuidSet; } }

        private Guid _ParsedHardwareTypeGuid;
        public Guid ParsedHardwareTypeGuid { get { InitIfNeeded(); return _ParsedHardwareTypeGuid; } }

        [SerializeField, ReorderableList]
        private List<SpriteWithKey> _Sprites;

        private void InitIfNeeded()
        {
            if (Initialized)
                return;

            // Without a GUID string, GuidSet stays false and the parsed value stays the default
            // Guid.
            if (!string.IsNullOrEmpty(HardwareTypeGuid))
            {
                // Guid.Parse throws FormatException on malformed text.
                _ParsedHardwareTypeGuid = Guid.Parse(HardwareTypeGuid);
                _GuidSet = true;
            }
            Initialized = true;
        }

        public Sprite GetSprite(string key)
        {
            // Both sides are lowercased, so "Button A" matches "button a". The first match in list
            // order wins, and no match returns null.
            var spriteWithKey = _Sprites.Find(s => s.Key.ToLower() == key.ToLower());
            if (spriteWithKey != null)
                return spriteWithKey.Sprite;
            return null;
        }
    }
}
