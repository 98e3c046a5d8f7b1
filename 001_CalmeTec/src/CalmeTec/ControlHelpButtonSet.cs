/*
 * Lays out a horizontal row of control glyphs for a list of Rewired actions. Each frame, Update
 * gathers the element ids for every action through the axis filter. It reuses or creates
 * ControlHelpButton children for at most MaxButtonsToShow of them, adding a slash image before
 * each new button after the first. Leftover entries are destroyed, and everything is then placed
 * left, centred or right of the local origin using each entry's width and the config's spacing.
 * VisibleElements keeps the buttons and slashes in display order from one frame to the next.
 */
using NaughtyAttributes;
using Rewired;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static CalmeTec.ControlHelpUtil;

namespace CalmeTec
{
    public class ControlHelpButtonSet : MonoBehaviour
    {
        public enum HorizontalAlignType
        {
            Left = 0,
            Center,
            Right,
        }

        /// <summary>
        /// A row entry is either a button or a slash image. Button is null for slashes, and each
        /// property reads from whichever of the two is set.
        /// </summary>
        private class VisibleElement
        {
            public ControlHelpButton Button;
            public UnityEngine.UI.Image Image;

            public float Width
            {
                get
                {
                    return Button != null ? Button.Width : Image.rectTransform.rect.width;
                }
            }

            public GameObject gameObject
            {
                get
                {
                    return Button != null ? Button.gameObject : Image.gameObject;
                }
            }

            public Transform transform
            {
                get
                {
                    return Button != null ? Button.transform : Image.transform;
                }
            }
        }
        [SerializeField]
        public int PlayerIndex;
        [SerializeField, ReorderableList]
        public List<string> ActionNames;
        [System.NonSerialized]
        public bool AutoUpdate = true;
        [SerializeField]
        private ControlHelpUtil.AxisFilter AxisFilter;
        [SerializeField]
        private HorizontalAlignType HorizontalAlign = HorizontalAlignType.Center;

        [SerializeField]
        public ControlHelpConfig Config;
        [SerializeField]
        private int MaxButtonsToShow = 2;
        /// <summary>
        /// When the list is not empty, only element ids at these positions in the gathered list are
        /// shown; the others are skipped before they count toward MaxButtonsToShow.
        /// </summary>
        [SerializeField, ReorderableList]
        private List<int> ShowOnlySpecificIndexes;

        private List<VisibleElement> VisibleElements = new List<VisibleElement>();
        private void Update()
        {
            if (!ReInput.isReady)
            {
                return;
            }

            if (Config == null || Config.ButtonPrefab == null)
            {
                return;
            }

            Player player = ReInput.players.GetPlayer(PlayerIndex);

            List<ControlHelpUtil.ControlElementId> controlElementIds = new List<ControlHelpUtil.ControlElementId>();
            foreach (var name in ActionNames)
            {
                controlElementIds.AddRange(ControlHelpUtil.GetControlElementIds(player, name, AxisFilter));
            }
            
            int controlElementIdsIndex = 0;
            int visibleElementIndex = 0;
            // Starts at minus one spacing so spacing is counted only between entries; for example,
            // two 64-wide buttons with spacing 10 give −10 + 74 + 74 = 138.
            float totalWidth = -Config.HorizontalSpacing;
            int buttonsCurrentlyShown = 0;

            // First, update all of our existing buttons
            for (controlElementIdsIndex = 0; controlElementIdsIndex < controlElementIds.Count; controlElementIdsIndex++)
            {
                if (ShowOnlySpecificIndexes.Count > 0 && !ShowOnlySpecificIndexes.Contains(controlElementIdsIndex))
                {
                    continue;
                }

                // Slashes kept from earlier frames are stepped over, with their widths added, to
                // reach the next reusable button.
                while (visibleElementIndex < VisibleElements.Count
                    && VisibleElements[visibleElementIndex].Button == null)
                {
                    totalWidth += VisibleElements[visibleElementIndex].Width + Config.HorizontalSpacing;
                    visibleElementIndex++;
                }

                // Next, create buttons if necessary
                bool createNewButton = visibleElementIndex >= VisibleElements.Count;
                if (createNewButton)
                {
                    // A slash is created only together with a new button that is not the first one
                    // shown this frame, and only when the image prefab and slash sprite exist.
                    if (buttonsCurrentlyShown > 0 && Config.ImagePrefab != null && Config.Sprites != null && Config.Sprites.SlashSprite != null)
                    {
                        VisibleElement slashElement = new VisibleElement();
                        slashElement.Image = Instantiate(Config.ImagePrefab, transform);
                        slashElement.Image.sprite = Config.Sprites.SlashSprite;
                        // The width keeps the sprite's aspect ratio at the display height; for
                        // example, a 32 × 64 sprite at size 64 becomes 32 wide.
                        slashElement.Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, slashElement.Image.preferredWidth / slashElement.Image.preferredHeight * Config.DisplaySize);

                        slashElement.Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Config.DisplaySize);
                        VisibleElements.Add(slashElement);
                        totalWidth += VisibleElements[visibleElementIndex].Width + Config.HorizontalSpacing;
                        visibleElementIndex++;
                    }

                    var newButton = Instantiate(Config.ButtonPrefab, transform);
                    newButton.Config = Config;
                    // The set drives this button itself through UpdateDisplay, so the button's own
                    // per-frame polling is turned off.
                    newButton.AutoUpdate = false;
                    VisibleElement element = new VisibleElement();
                    element.Button = newButton;
                    VisibleElements.Add(element);
                }

                // UpdateDisplay runs before the width is read, so the total uses the width of the
                // new glyph.
                VisibleElements[visibleElementIndex].Button.UpdateDisplay(controlElementIds[controlElementIdsIndex]);
                totalWidth += VisibleElements[visibleElementIndex].Width + Config.HorizontalSpacing;
                visibleElementIndex++;
                buttonsCurrentlyShown++;
                // With the default of 2, a third binding is never shown.
                if (buttonsCurrentlyShown >= MaxButtonsToShow)
                {
                    break;
                }
            }

            // RemoveAt at the same index shifts later entries down, so the loop ends once the list
            // holds only the entries used this frame, slashes included.
            while (visibleElementIndex < VisibleElements.Count)
            {
                // Now clean out any buttons we didn't use
                Destroy(VisibleElements[visibleElementIndex].gameObject);
                VisibleElements.RemoveAt(visibleElementIndex);
            }

            float currLeft = 0;
            if (HorizontalAlign == HorizontalAlignType.Center)
            {
                // Centre puts the row's midpoint at x = 0, Right ends the row at 0, and Left
                // starts it at 0.
                currLeft = -totalWidth * 0.5f;
            }
            else if (HorizontalAlign == HorizontalAlignType.Right)
            {
                currLeft = -totalWidth;
            }

            foreach (var visibleElement in VisibleElements)
            {
                // Positions are entry centres: move in half a width, then step half a width plus
                // spacing to the next entry. The centred 138-wide row above starts at −69 and puts
                // its buttons at −37 and 37.
                currLeft += visibleElement.Width * 0.5f;
                Vector3 pos = visibleElement.transform.localPosition;
                pos.x = currLeft;
                visibleElement.transform.localPosition = pos;
                currLeft += visibleElement.Width * 0.5f + Config.HorizontalSpacing;
            }
        }
    }
}
