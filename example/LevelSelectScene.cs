/*
 * Builds the level-select menu: a canvas root with two world pages of map nodes, linked into an
 * unlock graph by `UnlockedBy`. `Node` places a node on a column/row grid and builds its locked,
 * unlocked and complete visuals. `LevelNode` adds the play button, texts and scene path on top of
 * that. After all nodes exist, one loop gives each of them the shared connection prefab and a
 * button visual. Then the world infos, world buttons, back button, window and `LevelSelect`
 * component are wired up.
 */
using System.Collections.Generic;
using CalmeTec;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Two worlds of level nodes. World 1: three levels and a gate that opens at two of them;
        /// world 2 (behind the gate): three levels and an and-node that completes the world once
        /// all three are won; a last and-node marks the game complete.
        /// </summary>
        static void BuildLevelSelect()
        {
            // `a` is a short alias for `Assets`.
            var a = Assets;
            var scene = SceneRoot("LevelSelectScene", SceneInStack.SceneTypeType.Menu, setActive: true);
            var root = Obj("LevelSelect", ui: true);
            root.Add<Canvas>();
            var cover = Fader("BackgroundCover", root.transform);

            var w1 = Page(root.transform, "World1");
            var w2 = Page(root.transform, "World2");
            var l11 = LevelNode(w1, "Level1-1", 1, 1, "First steps", a.L11, 0);
            // Level1-2 and Level1-3 both unlock from Level1-1; the column number sets their x
            // position.
            var l12 = LevelNode(w1, "Level1-2", 1, 2, "Up and through", a.L12, 1, l11);
            var l13 = LevelNode(w1, "Level1-3", 1, 3, "Clean boots", a.L13, 2, l11);
            // The gate sits in column 3, row 0, which gives x = -300 + 3 × 150 = 150 and y = 100.
            // It is unlocked by no node.
            var gate = Node<LevelSelectGate>(w1, "Gate1", 3, 0, a.Gate1Open);
            // The gate's only unlock condition is this extra goals condition.
            Set(gate, "_AdditionalUnlockConditions", new UnlockConditionBase[] { a.Gate1Goals });
            Set(gate, "ConditionsCompletedText", Text("GateCount", gate.transform, "", -30));
            var gateButton = Obj("Gate1Button", gate.transform.Find("Visual"), ui: true);
            gateButton.Add<Button>();
            gateButton.Add<UISelectable>();

            // World 2's first level opens from the gate.
            var l21 = LevelNode(w2, "Level2-1", 2, 1, "Drawbridges", a.L21, 0, gate);
            var l22 = LevelNode(w2, "Level2-2", 2, 2, "Capes", a.L22, 1, l21);
            var l23 = LevelNode(w2, "Level2-3", 2, 3, "Far away", a.L23, 2, l21);
            // Columns 5 and 6 put these at x 450 and 600. They are not part of the World2Done
            // condition.
            LevelNode(w2, "Level2-4", 2, 4, "Clockwork", a.L24, 5, l21);
            LevelNode(w2, "Level2-5", 2, 5, "Dead end", a.L25, 6, l21);
            // Completes once Level2-1, Level2-2 and Level2-3 are won.
            var and = Node<LevelSelectAndNode>(w2, "World2Done", 3, 0, a.World2Done, l21, l22, l23);
            var end = Node<LevelSelectAndNode>(w2, "GameEnd", 4, 0, a.GameComplete);
            // The game-end node has no unlocking nodes, only the all-worlds condition.
            Set(end, "_AdditionalUnlockConditions", new UnlockConditionBase[] { a.AllWorldsDone });

            // Every node holds the map's path prefab and a button visual; Level2-2 is the metal-cape kind.
            var connection = ConnectionPrefab();
            // Including inactive objects and every `LevelSelectNode` subtype means the gate and
            // the and-nodes are covered too. That is why this loop must run after every node is
            // built.
            foreach (var node in root.GetComponentsInChildren<LevelSelectNode>(true))
            {
                Set(node, "ConnectionPrefab", connection);
                // Only Level2-2 gets the metal-cape kind.
                ButtonVisual(node, node == l22 ? LevelSelectButtonVisual.LevelType.SpecialMetalCape : LevelSelectButtonVisual.LevelType.Normal);
            }

            // The world bar sits at y -300, with its two buttons at x -100 and 100.
            var bar = Obj("WorldButtons", root.transform, ui: true).At(0, -300);
            var b1 = WorldButton(bar.transform, "World1Button", -100);
            var b2 = WorldButton(bar.transform, "World2Button", 100);
            World(w1, "The Meadow", l11, b1, World1Background);
            World(w2, "The Moat", l21, b2, World2Background);

            var back = Button("BackToTitle", root.transform, -350, null, "Back");
            var window = Window(root, l11.GetComponentInChildren<Button>(true).gameObject, scene);
            // The worlds are listed in page order, World 1 first.
            var select = root.Add<LevelSelect>("TitleScreen", TitleScreen, "_Worlds", new[] { w1.GetComponentInChildren<LevelSelectWorld>(true), w2.GetComponentInChildren<LevelSelectWorld>(true) },
                "BackgroundBlackCover", cover);
            back.onClick.AddListener(select.ExitToTitle);
            root.Add<LevelSelectAutoTestActor>();
        }

        static Transform Page(Transform parent, string name)
        {
            return Obj(name, parent, ui: true).transform;
        }

        static void World(Transform page, string name, LevelSelectLevel first, LevelSelectWorldButton button, string background)
        {
            // The world's info panel sits at y 300 on its page.
            var info = Obj("WorldInfo", page, ui: true).At(0, 300);
            var nameText = Text("WorldName", info.transform, "", 0);
            var numberText = Text("WorldNumber", info.transform, "", 30);
            info.Add<LevelSelectWorld>("_FirstLevel", first, "_WorldName", name, "_ButtonBackgroundColor", Color.green,
                "WorldNameObject", nameText, "WorldNumberObject", numberText, "SelectWorldButton", button, "_BackgroundScene", background);
        }

        /// <summary>A map node with its visuals: a lock while locked, a mark once complete.</summary>
        static T Node<T>(Transform page, string name, int column, int row, UnlockCondition onComplete, params UnlockGraphNode[] unlockedBy) where T : LevelSelectNode
        {
            // A node in column 2, row 1 lands at (0, 0); row 0 is always at y 100.
            var go = Obj(name, page, ui: true).At(-300 + column * 150, 100 - row * 100);
            var visual = Obj("Visual", go.transform, ui: true);
            var thumb = Image("Thumbnail", visual.transform);
            var open = Obj("Unlocked", visual.transform, ui: true);
            var locked = Obj("Locked", visual.transform, ui: true);
            Image("LockIcon", locked.transform);
            // The complete mark starts inactive.
            var complete = Image("Complete", visual.transform, active: false);
            var node = go.Add<T>("UnlockedBy", unlockedBy, "_UnlockOnComplete", onComplete,
                "BackgroundColoredImages", new[] { thumb }, "ActiveWhenUnlocked", open, "ActiveWhenLocked", locked,
                "GoalsCompleteGraphic", complete,
                "VisualParent", visual, "Thumbnail", thumb, "UnlockSound", Assets.NodeUnlockSound,
                "AudioPlayer", go.Add<AudioSourcePlayer>(), "LockedThumbnailColor", Color.gray);
            return node;
        }

        static LevelSelectLevel LevelNode(Transform page, string scene, int world, int number, string title, UnlockCondition onComplete, int column, params UnlockGraphNode[] unlockedBy)
        {
            // Level nodes always use row 0.
            var node = Node<LevelSelectLevel>(page, scene, column, 0, onComplete, unlockedBy);
            // The play button goes under Visual/Unlocked, the object the node shows only while
            // unlocked.
            var open = node.transform.Find("Visual/Unlocked");
            var button = Button("Play" + scene, open, 0, node.LoadScene, scene);
            var number_ = Text("Number", node.transform, "", 40);
            var nameBg = Obj("NameBackground", node.transform, ui: true).At(0, -40);
            var name = Text("Name", nameBg.transform, "");
            var container = nameBg.Add<UITextContainer>("Text", name, "BGRectTransform", nameBg.GetComponent<RectTransform>());
            Set(node, "_Scene", Levels.PathOf(scene));
            Set(node, "LevelNumberText", number_);
            Set(node, "_LevelNumber", number);
            Set(node, "LevelNameText", container);
            // Builds the displayed level number, for example "2-3" for world 2, level 3.
            Set(node, "LevelNumberTextString", world + "-" + number);
            Set(node, "LevelNameTextString", title);
            return node;
        }

        static LevelSelectWorldButton WorldButton(Transform bar, string name, float x)
        {
            var b = Button(name, bar, 0, null, "", x);
            // Both state objects start inactive.
            var unlocked = Obj("Unlocked", b.transform, ui: true, active: false);
            var complete = Obj("Complete", b.transform, ui: true, active: false);
            b.gameObject.Add<AudioSourcePlayer>();
            return b.gameObject.Add<LevelSelectWorldButton>("BackgroundColoredImages", new[] { b.GetComponent<Image>() },
                "Text", b.GetComponentInChildren<TMPro.TMP_Text>(true), "Button", b, "ActiveWhenUnlocked", unlocked,
                "ActiveWhenComplete", complete, "UnlockSound", Assets.WorldUnlockSound, "CompleteSound", Assets.WorldCompleteSound);
        }
    }
}
