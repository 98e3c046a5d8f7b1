/*
 * Finds which input elements a Rewired player has mapped to a named action on the controller they
 * are currently using, so help UI can show the right keys or buttons. GetControlElementIds chooses
 * that controller: the keyboard after pointer input, otherwise the last active controller, then
 * the first joystick, then the keyboard. It reads that controller's element maps for the action,
 * filters them by axis pole, and wraps each in a ControlElementId holding display text plus either
 * key and modifier data or joystick GUIDs and element id. GetFirstControlElementId returns only
 * the first.
 */
using CalmeTec;
using Rewired;
using System;
using System.Collections.Generic;

namespace CalmeTec
{
    public static class ControlHelpUtil
    {
        /// <summary>
        /// Selects which part of an axis binding counts: any contribution, only positive, or only
        /// negative.
        /// </summary>
        public enum AxisFilter
        {
            DontCare,
            Positive,
            Negative,
        }

        /// <summary>
        /// Immutable description of one bound element. Which fields are filled depends on the
        /// constructor used, and IsKeyboardKey tells the two cases apart.
        /// </summary>
        public class ControlElementId
        {
            public readonly string DisplayName;
            public readonly string DisplayNameOneRow;

            public readonly bool IsKeyboardKey;
            public readonly KeyboardKeyCode KeyCode;
            public readonly ModifierKey ModifierKey1;
            public readonly ModifierKey ModifierKey2;
            public readonly ModifierKey ModifierKey3;

            public readonly Guid HardwareTypeGuid;
            public readonly Guid MappingHardwareTypeGuid;
            public readonly int ElementIdentifier;
            public readonly AxisRange AxisRange;

            public ControlElementId(ActionElementMap aem)
            {
                IsKeyboardKey = true;
                DisplayName = aem.keyboardKeyCode.ToString();

                // The five-character prefix is dropped, so a key code named Alpha1 displays as 1.
                if(DisplayName.StartsWith("Alpha"))
                {
                    DisplayName = DisplayName.Substring(5); // remove Alpha prefix
                }

                // The one-row name is taken before the page keys get a line break, so PageUp stays
                // single-line here while DisplayName becomes two lines.
                DisplayNameOneRow = DisplayName;

                // Lower-casing first means the comparison does not depend on how the enum name is
                // cased.
                if(DisplayName.ToLower() == "pageup")
                {
                    DisplayName = "Page\nUp";
                }
                else if(DisplayName.ToLower() == "pagedown")
                {
                    DisplayName = "Page\nDown";
                }

                KeyCode = aem.keyboardKeyCode;
                ModifierKey1 = aem.modifierKey1;
                ModifierKey2 = aem.modifierKey2;
                ModifierKey3 = aem.modifierKey3;
            }

            public ControlElementId(Joystick joystick, ActionElementMap aem)
            {
                IsKeyboardKey = false;
                DisplayName = aem.elementIdentifierName;
                DisplayNameOneRow = aem.elementIdentifierName;
                HardwareTypeGuid = joystick.hardwareTypeGuid;
                // HardwareTypeGuid comes from the physical joystick, while MappingHardwareTypeGuid
                // comes from the controller map that holds this binding.
                MappingHardwareTypeGuid = aem.controllerMap.hardwareGuid;
                ElementIdentifier = aem.elementIdentifierId;
                AxisRange = aem.axisRange;
            }
        }

        /// <summary>
        /// DontCare accepts every pole; Positive or Negative lets only that pole through.
        /// </summary>
        private static bool AxisMatches(Pole pole, AxisFilter filter)
        {
            if(filter == AxisFilter.DontCare)
            {
                return true;
            }

            if(filter == AxisFilter.Positive)
            {
                return pole == Pole.Positive;
            }
            else
            {
                return pole == Pole.Negative;
            }
        }

        /// <summary>
        /// As an iterator this runs lazily, so the controller is chosen on the first MoveNext
        /// rather than when the method is called.
        /// </summary>
        public static IEnumerable<ControlElementId> GetControlElementIds(Rewired.Player player, string actionName, AxisFilter axisFilter = AxisFilter.DontCare)
        {
            Rewired.Controller activeController = null;
            // Recent mouse or touch input takes precedence over whatever Rewired last saw, so help
            // shows keyboard bindings while the cursor is in use.
            if(CursorManager.LastInputWasPointerInput)
            {
                activeController = player.controllers.Keyboard;
            }
            if(activeController == null)
            {
                activeController = player.controllers.GetLastActiveController();
            }
            // Reached when neither source gave a controller, for example before any input has
            // happened.
            if(activeController == null)
            {
                if(player.controllers.joystickCount > 0)
                {
                    activeController = player.controllers.Joysticks[0];
                }
                else
                {
                    activeController = player.controllers.Keyboard;
                }
            }

            // A null or empty name, or a name Rewired does not know, produces an empty sequence.
            if(!string.IsNullOrEmpty(actionName))
            {
                InputAction action = ReInput.mapping.GetAction(actionName);
                if(action != null)
                {
                    var elementMaps = new List<ActionElementMap>();
                    // The call fills elementMaps and returns how many it added; zero means there
                    // is nothing to yield.
                    if(player.controllers.maps.GetElementMapsWithAction(activeController, action.id, true, elementMaps) > 0)
                    {
                        foreach(var aem in elementMaps)
                        {
                            if(AxisMatches(aem.axisContribution, axisFilter))
                            {
                                // Keyboard maps use the key-code constructor; any other controller
                                // goes through the joystick constructor with the active
                                // controller.
                                if(activeController is Keyboard)
                                {
                                    yield return new ControlElementId(aem);
                                }
                                else
                                {
                                    var joystick = activeController as Joystick;
                                    yield return new ControlElementId(joystick, aem);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static ControlElementId GetFirstControlElementId(Rewired.Player player, string actionName)
        {
            // Disposing the enumerator after one step stops the iterator, so only the first match
            // is built; null is returned when there is none.
            using(System.Collections.Generic.IEnumerator<ControlElementId> enumerator = GetControlElementIds(player, actionName).GetEnumerator())
            {
                if(enumerator.MoveNext())
                {
                    return enumerator.Current;
                }
            }
            return null;
        }
    }
}
