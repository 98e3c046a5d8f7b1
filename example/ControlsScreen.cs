using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// The Controls screen's list: one selectable row per action with its control-help prompt, in a
    /// scroll view that brings a row into sight when it is selected. Single prompts show their first
    /// binding as text; prompt sets show every binding with the prompt art (key caps, one sprite per
    /// gamepad element: blank placeholders named for them). Two rows share a slot: picking a knight
    /// by number (keyboard only) and the camera (gamepad only).
    /// </summary>
    public static class ControlHelp
    {
        const float RowHeight = 50;

        public static void Build(Transform parent)
        {
            var config = Config();
            var list = Obj("ControlsList", parent, ui: true).At(0, 120);
            var viewport = Obj("Viewport", list.transform, ui: true);
            viewport.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 4 * RowHeight);
            var content = Obj("Content", viewport.transform, ui: true).GetComponent<RectTransform>();
            // Stretched over the viewport and pivoted at its top, two rows taller than it.
            content.anchorMin = Vector2.zero;
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1);
            content.sizeDelta = new Vector2(0, 2 * RowHeight);
            var scroll = list.Add<ScrollRect>();
            scroll.viewport = viewport.GetComponent<RectTransform>();
            scroll.content = content;
            // Saved unticked: the rows call it when selected, so the mouse wheel can still scroll away.
            var reveal = list.Add<ScrollRectEnsureVisible>();
            reveal.enabled = false;

            Prompt(Row(content, 0, "Move", reveal), "MoveVertical");
            PromptSet(Row(content, 1, "Undo", reveal), "Undo", config, 2, "Undo");
            Prompt(Row(content, 2, "Reset", reveal), "ResetLevel");
            Prompt(Row(content, 3, "Next knight", reveal), "NextCharacter");
            var pick = Row(content, 4, "Pick knight", reveal);
            PromptSet(pick, "PickCharacter", config, 5, "PickCharacter1", "PickCharacter2", "PickCharacter3", "PickCharacter4", "PickCharacter5");
            var camera = Row(content, 4, "Camera", reveal);
            PromptSet(camera, "Camera", config, 2, "CameraHorizontal", "CameraVertical");
            Prompt(Row(content, 5, "Pause", reveal), "Pause");

            list.Add<ControlHelpForController>("ActionName", "Undo", "ForKeyboard", true, "ObjectsToSetActive", new List<GameObject> { pick });
            list.Add<ControlHelpForController>("ActionName", "Undo", "HardwareTypeGuid", InputData.GamepadGuid.ToString(), "ObjectsToSetActive", new List<GameObject> { camera });
        }

        /// <summary>A row: highlighted and heard when selected, and scrolled into sight a frame later.</summary>
        static GameObject Row(RectTransform content, int slot, string label, ScrollRectEnsureVisible reveal)
        {
            var row = Obj("Row" + label.Replace(" ", ""), content, ui: true).At(0, -RowHeight / 2 - slot * RowHeight);
            row.GetComponent<RectTransform>().sizeDelta = new Vector2(400, RowHeight);
            var background = row.Add<Image>();
            row.Add<Selectable>();
            row.Add<UISelectable>("SoundOnSelected", Scenes.Assets.UISelectSound);
            row.Add<UISelectableColors>("Graphic", background, "SelectedColor", new Color(1f, 0.8f, 0.2f, 1f));
            var onSelect = row.Add<ActionOnSelect>();
            ((UnityEvent)Get(onSelect, "Action")).AddListener(reveal.ScrollToRevealSelected);
            Text("Label", row.transform, label);
            return row;
        }

        static void Prompt(GameObject row, string action)
        {
            var prompt = Obj(action + "Prompt", row.transform, ui: true).At(150, 0);
            var text = Text("Key", prompt.transform, "");
            prompt.Add<ControlHelpButton>("ActionName", action, "Text", text, "PlayerIndex", 0);
        }

        static void PromptSet(GameObject row, string name, ControlHelpConfig config, int max, params string[] actions)
        {
            Obj(name + "Prompt", row.transform, ui: true).At(150, 0)
                .Add<ControlHelpButtonSet>("ActionNames", actions.ToList(), "Config", config, "MaxButtonsToShow", max);
        }

        /// <summary>The prompts' config asset: a key cap for keys, the gamepad's element sprites, and the button prefab.</summary>
        static ControlHelpConfig Config()
        {
            var prefab = EngineHost.CreatePrefab("KeyPrompt");
            prefab.AddComponent<RectTransform>();
            var image = prefab.Add<Image>();
            var text = Text("Key", prefab.transform, "");
            var button = prefab.Add<ControlHelpButton>("Image", image, "Text", text);

            var elements = new[] { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "A", "B", "Y", "Left Shoulder", "Right Shoulder", "Start" };
            var padSprites = elements.Select(e => Set(Set(new ControlHelpJoystickSprites.SpriteWithKey(), "_Key", e), "_Sprite", Sprite("pad_" + e.Replace(" ", "")))).ToList();
            var pad = Asset<ControlHelpJoystickSprites>("GamepadSprites", "_Sprites", padSprites);
            var keys = Asset<ControlHelpKeyboardSprites>("KeyboardSprites", "_KeyBGSprite", Sprite("key_cap"));
            var sprites = Asset<ControlHelpSprites>("ControlHelpSprites", "_JoystickSprites", new List<ControlHelpJoystickSprites> { pad }, "_KeyboardSprites", keys);
            return Asset<ControlHelpConfig>("ControlHelpConfig", "_Sprites", sprites, "_ButtonPrefab", button);
        }

        static Sprite Sprite(string name) => new Sprite { name = name };
    }
}
