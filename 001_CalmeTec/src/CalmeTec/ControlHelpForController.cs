/*
 * Turns a list of GameObjects on or off each frame, depending on whether the first control bound
 * to an action matches this component's target. The target is the keyboard, or a joystick,
 * optionally limited to one hardware type given by GUID.
 */
using NaughtyAttributes;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace CalmeTec
{
    public class ControlHelpForController : MonoBehaviour
    {
        [SerializeField]
        public int PlayerIndex;

        [SerializeField]
        public string ActionName;

        [SerializeField]
        private bool ForKeyboard = false;

        [ShowIf("NotForKeyboard")]
        [SerializeField]
        private string HardwareTypeGuid;

        /// <summary>
        /// Set only when Awake parsed a GUID; while it is false, any joystick matches.
        /// </summary>
        private bool GuidSet;
        private Guid ParsedHardwareTypeGuid;

        [SerializeField, ReorderableList]
        private List<GameObject> ObjectsToSetActive;

        private bool NotForKeyboard()
        {
            return !ForKeyboard;
        }

        private void Awake()
        {
            if (!ForKeyboard && !string.IsNullOrEmpty(HardwareTypeGuid))
            {
                // Guid.Parse throws FormatException on malformed text.
                ParsedHardwareTypeGuid = Guid.Parse(HardwareTypeGuid);
                GuidSet = true;
            }
        }

        private void Update()
        {
            if (!ReInput.isReady)
            {
                return;
            }

            var elementId = ControlHelpUtil.GetFirstControlElementId(ReInput.players.GetPlayer(PlayerIndex), ActionName);

            bool isMatch = false;
            // An unbound action counts as keyboard, so keyboard-targeted objects stay active when
            // nothing is mapped.
            if (elementId == null || elementId.IsKeyboardKey)
            {
                isMatch = ForKeyboard;
            }
            else
            {
                isMatch = !ForKeyboard && (!GuidSet || elementId.MappingHardwareTypeGuid == ParsedHardwareTypeGuid);
            }

            // Objects are written every frame, so a change made to them from elsewhere is
            // overridden.
            foreach (var obj in ObjectsToSetActive)
            {
                obj.SetActive(isMatch);
            }
        }
    }
}
