/*
 * Holds an editor-authored set of control-help icons: joystick sprite sets per hardware type, one
 * keyboard set and a slash sprite. GetJoystickSprite picks a joystick icon by hardware GUID and
 * key name, and a set without a GUID serves as the fallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    [CreateAssetMenu(fileName = "ControlHelpSprites", menuName = "ControlHelpSprites")]
    public class ControlHelpSprites : ScriptableObject
    {
        [SerializeField]
        [NaughtyAttributes.ReorderableList]
        private List<ControlHelpJoystickSprites> _JoystickSprites;

        [SerializeField]
        private ControlHelpKeyboardSprites _KeyboardSprites;

        [SerializeField]
        private Sprite _SlashSprite;

        public ControlHelpKeyboardSprites KeyboardSprites => _KeyboardSprites;

        public Sprite SlashSprite => _SlashSprite;

        public Sprite GetJoystickSprite(Guid hardwareTypeGuid, string key)
        {
            // fallback for unspecified set
            ControlHelpJoystickSprites fallback = null;
            // The first set whose parsed GUID equals the requested one wins. A set without a GUID
            // that is seen before a match is kept as the fallback, and if there are several, the
            // last one seen is used.
            foreach(ControlHelpJoystickSprites joystickSprites in _JoystickSprites)
            {
                if(!joystickSprites.GuidSet)
                {
                    fallback = joystickSprites;
                    continue;
                }

                if(joystickSprites.ParsedHardwareTypeGuid == hardwareTypeGuid)
                {
                    return joystickSprites.GetSprite(key);
                }
            }

            return fallback.GetSprite(key);
        }
    }
}
