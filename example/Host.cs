/*
 * Runs the game headless from typed commands and prints what changed. Execute turns each command
 * into Rewired axis or button values, EventSystem pointer events or held keys, and steps the
 * engine through Frame. Settle then runs frames until the game is idle, and Report prints only
 * lines that differ from what was printed before. Remembered output is kept per kind (texts,
 * control values, printed lines, whole map and level blocks, camera lines), so a line shows once
 * and shows again only after it changes or reappears. The constructor's handlers log scene loads
 * and reset the quiet-frame count that Settle waits on, and Start loads the title scene before any
 * command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CalmeTec;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Unity's part at run time: steps the frame loop, turns typed commands into what a player's
    /// devices would do, and writes what the screen would show.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Each Frame call advances game time by this amount, i.e. 30 frames per second.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        readonly TextWriter Out;
        /// <summary>
        /// Texts the UI host reported as changed since the last Report; the map is cleared at the
        /// end of Report.
        /// </summary>
        readonly Dictionary<Component, string> ChangedTexts = new Dictionary<Component, string>();
        /// <summary>
        /// The last printed text of each text component that is currently shown.
        /// </summary>
        readonly Dictionary<Component, string> ShownTexts = new Dictionary<Component, string>();
        readonly List<string> Events = new List<string>();
        GameObject LastSelected;
        bool SelectionChanged;
        string LastLevelReport = "", LastMapReport = "";
        /// <summary>
        /// Counts frames since anything loaded, unloaded, changed text or changed selection. Frame
        /// adds one, and the event handlers and a busy IsIdle set it back to 0.
        /// </summary>
        int QuietFrames;
        /// <summary>
        /// The controller the current command claims to come from; Execute sets it on every
        /// command.
        /// </summary>
        ControllerType Device;
        readonly MusicReport Music = new MusicReport();
        readonly LookReport Look = new LookReport();

        public Host(TextWriter output)
        {
            Out = output;
            UIHostEvents.TextChanged += (c, t) => { ChangedTexts[c] = t; QuietFrames = 0; };
            UIHostEvents.SelectionChanged += go => { LastSelected = go; SelectionChanged = true; QuietFrames = 0; };
            SceneManager.sceneLoaded += (s, m) => { Events.Add("[scene] + " + s.name); QuietFrames = 0; };
            SceneManager.sceneUnloaded += s => { Events.Add("[scene] - " + s.name); QuietFrames = 0; };
        }

        public bool Quit => EngineHost.QuitRequested;
        /// <summary>
        /// Player 0 is the only player the commands drive.
        /// </summary>
        Player Player => ReInput.players.GetPlayer(0);

        /// <summary>Loads the title scene and runs until it has settled.</summary>
        public void Start()
        {
            SceneManager.LoadScene(Scenes.NameOf(Scenes.TitleScreen));
            Settle();
            Report();
        }

        public void Frame()
        {
            // Each frame advances the engine, lets the music report write, then counts as quiet
            // unless an event handler resets the count.
            EngineHost.Step(FrameTime);
            Music.Frame(Out);
            QuietFrames++;
        }

        public void Frames(int n)
        {
            // Stops early once the game asks to quit.
            for (int i = 0; i < n && !Quit; i++) Frame();
        }

        /// <summary>
        /// The frame count is rounded up, so a part frame counts as a whole one; 1 s is about 30
        /// frames.
        /// </summary>
        public void Wait(float seconds) => Frames(Mathf.CeilToInt(seconds / FrameTime));

        /// <summary>Runs frames until nothing loads, fades, moves or changes for half a second (at most 30 s).</summary>
        public void Settle()
        {
            // The cap of 900 frames at 1/30 s is the 30 s limit, and 15 quiet frames make half a
            // second. At least four frames run (i >= 3). For example, a scene loaded during frame
            // 10 resets the count, so the loop ends around frame 24 if nothing else happens.
            QuietFrames = 0;
            for (int i = 0; i < 900 && !Quit; i++)
            {
                Frame();
                if (i >= 3 && QuietFrames >= 15 && IsIdle()) break;
                // A busy game zeroes the count, so the half second is measured from the moment the
                // game last became idle.
                if (!IsIdle()) QuietFrames = 0;
            }
        }

        bool IsIdle()
        {
            // The game is busy while the scene stack loads or fades out, while a player-driven
            // turn runs (AI-controlled levels don't hold it up), while the in-level menu
            // transitions, or while any level select's unlock sequence has not finished track 0.
            var stack = SceneStack.Instance;
            if (stack != null && stack.IsLoadingOrFadingOut) return false;
            var level = Level.LastInitializedLevel;
            if (level != null && level.ActionSequencer != null && level.IsTurnInProgress && !level.AIControlled) return false;
            if (GameManager.instance != null && GameManager.instance.InLevelUI != null && GameManager.instance.InLevelUI.MenuTransitionInProgress) return false;
            foreach (var select in Object.FindObjectsOfType<LevelSelect>())
            {
                if (select.UnlockActionSequencer != null && !select.UnlockActionSequencer.IsTrackComplete(0)) return false;
            }
            return true;
        }

        // ------------------------------------------------------------------ commands

        /// <summary>Runs one typed command; false when the program should end.</summary>
        public bool Execute(string line)
        {
            // Words are split on spaces and tabs. Blank lines and lines starting with # are
            // skipped without an echo.
            var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            Out.WriteLine("> " + line.Trim());
            // "pad <command>": the same input from the gamepad; it and the keyboard become Rewired's last active controller.
            Device = parts[0].ToLowerInvariant() == "pad" ? ControllerType.Joystick : ControllerType.Keyboard;
            // Once "pad" is removed, a bare "pad" leaves one empty word, which falls through to
            // the help text.
            if (Device == ControllerType.Joystick) parts = parts.Skip(1).DefaultIfEmpty("").ToArray();
            // The rest of the line after the command, joined with single spaces so that names
            // containing spaces work; null when there is nothing after the command.
            string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : null;
            switch (parts[0].ToLowerInvariant())
            {
                case "up": Stick("MoveVertical", "UIVertical", 1); break;
                case "down": Stick("MoveVertical", "UIVertical", -1); break;
                case "left": Stick("MoveHorizontal", "UIHorizontal", -1); break;
                case "right": Stick("MoveHorizontal", "UIHorizontal", 1); break;
                case "press": Press(parts.Length > 1 ? parts[1] : "UISubmit"); break;
                // By default the axis value is 1, held for 0.1 s.
                case "axis": Axis(parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 1, parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 0.1f); break;
                case "click": Click(arg); break;
                case "set": SetValue(parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : ""); break;
                case "mouse": MouseClick(arg); break;
                case "key": Key(parts.Skip(1).ToArray()); break;
                // wait prints without settling, so the state after exactly that time is reported.
                // show prints without stepping, and quit and exit end the run.
                case "wait": Wait(float.Parse(arg ?? "1", CultureInfo.InvariantCulture)); Report(); return !Quit;
                case "show": Show(); return true;
                case "quit": case "exit": return false;
                default: Out.WriteLine("[?] commands: up down left right, press <action>, pad <up|down|left|right|press ...>, axis <action> <value> [seconds], click <name>, set <name> <value>, mouse <object>, key <KeyCode> [modifiers], wait <s>, show, quit"); return true;
            }
            // Every input command is followed by running until idle and printing the changes.
            Settle();
            Report();
            return !Quit;
        }

        void Stick(string levelAxis, string uiAxis, float value)
        {
            // Both the level axis and the UI axis get the value, so the same command moves a
            // knight in a level and the selection in a menu. The axes are held for two frames and
            // then zeroed.
            Player.HostLastActiveController = Device;
            Player.HostSetAxis(levelAxis, value);
            Player.HostSetAxis(uiAxis, value);
            Frames(2);
            Player.HostSetAxis(levelAxis, 0);
            Player.HostSetAxis(uiAxis, 0);
        }

        void Press(string action)
        {
            if (ReInput.mapping.GetAction(action) == null) Out.WriteLine("[?] no action " + action);
            Player.HostLastActiveController = Device;
            // The button is held down for exactly one frame, then released.
            Player.HostSetButton(action, true);
            Frame();
            Player.HostSetButton(action, false);
        }

        /// <summary>An axis action (e.g. the camera stick) held at a value for a while, then let go.</summary>
        void Axis(string action, float value, float seconds)
        {
            if (ReInput.mapping.GetAction(action) == null) Out.WriteLine("[?] no action " + action);
            // The value stays set across all the frames Wait runs.
            Player.HostSetAxis(action, value);
            Wait(seconds);
            Player.HostSetAxis(action, 0);
        }

        static GameObject FindShown(string name)
        {
            // An empty name gives null, so callers print their not-found line. For "A/B/C", the
            // part before the last slash is found recursively, and C is looked up as its direct
            // child with transform.Find.
            if (string.IsNullOrEmpty(name)) return null;
            // "Parent/Child": a child of a named object (e.g. one knight's move target "Knight/move1-0").
            if (name.Contains("/")) return FindShown(name.Substring(0, name.LastIndexOf('/')))?.transform.Find(name.Substring(name.LastIndexOf('/') + 1))?.gameObject;
            // Among active objects with exactly this name, an on-screen Selectable wins, then any
            // Selectable, then any match. So a visible button named "Play" beats a plain object
            // with the same name.
            var all = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy && g.name == name).ToList();
            return all.FirstOrDefault(g => g.GetComponent<Selectable>() != null && IsOnScreen(g.transform)) ?? all.FirstOrDefault(g => g.GetComponent<Selectable>() != null) ?? all.FirstOrDefault();
        }

        /// <summary>The EventSystem's path for a mouse click: enter (hover), then click.</summary>
        void Click(string name)
        {
            var go = FindShown(name);
            if (go == null) { Out.WriteLine("[?] nothing shown is called " + name); return; }
            var es = EventSystem.current;
            // One event object serves both calls, as a left-button click.
            var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
        }

        void SetValue(string name, string value)
        {
            var go = FindShown(name);
            if (go == null) { Out.WriteLine("[?] nothing shown is called " + name); return; }
            // A toggle treats "on", "true" or "1" as on and anything else as off. Slider values
            // are parsed in invariant culture, so "0.5", not "0,5".
            if (go.GetComponent<Slider>() is Slider s) s.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = value == "on" || value == "true" || value == "1";
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = int.Parse(value);
            else Out.WriteLine("[?] " + name + " is not a slider, toggle or dropdown");
        }

        /// <summary>The mouse moved over an object as the camera sees it, pressed and released.</summary>
        void MouseClick(string name)
        {
            var go = FindShown(name);
            var cam = Camera.main;
            if (go == null || cam == null) { Out.WriteLine("[?] can't see " + name); return; }
            // The object's pivot is projected to a screen point by the main camera.
            Input.mousePosition = cam.WorldToScreenPoint(go.transform.position);
            // Over a UI object the EventSystem's raycast would find it, and the release clicks it.
            bool ui = go.transform is RectTransform;
            if (ui) EventSystem.current?.HostSetPointerOver(go);
            Frames(2);
            // The button goes down after two frames of hovering and stays down for two frames
            // before release. For UI objects the click then goes through Click, which looks the
            // name up again.
            Input.SetMouseButtonHeld(0, true);
            Frames(2);
            Input.SetMouseButtonHeld(0, false);
            if (ui) Click(name);
        }

        void Key(string[] keys)
        {
            var codes = new List<KeyCode>();
            foreach (var k in keys)
            {
                // ctrl, shift and alt stand for the left-hand keys. Other names are parsed as a
                // KeyCode ignoring case, for example "return" or "F1", and unknown names are
                // reported and skipped.
                var n = k.ToLowerInvariant() switch { "ctrl" => "LeftControl", "shift" => "LeftShift", "alt" => "LeftAlt", _ => k };
                if (Enum.TryParse(n, true, out KeyCode code)) codes.Add(code);
                else Out.WriteLine("[?] no key " + k);
            }
            // Modifiers first, the key last: held together for a frame.
            codes.Reverse();
            // The help writes the key first and the modifiers after it, so "key Z ctrl" becomes
            // [Z, LeftControl] and is reversed to LeftControl, then Z. All keys are held for two
            // frames and released together.
            foreach (var c in codes) Input.SetKeyHeld(c, true);
            Frames(2);
            foreach (var c in codes) Input.SetKeyHeld(c, false);
        }

        // ------------------------------------------------------------------ output

        static bool IsOnScreen(Transform t)
        {
            // Walks from the object up to the root. Any RectTransform anchored wholly beyond an
            // edge of its parent, such as anchorMin.x of 1 for a panel parked to the right, makes
            // the object count as off-screen. Sizes and offsets are not checked.
            for (; t != null; t = t.parent)
            {
                if (t is RectTransform rt)
                {
                    if (rt.anchorMin.x >= 1 || rt.anchorMax.x <= 0 || rt.anchorMin.y >= 1 || rt.anchorMax.y <= 0) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inactive objects, disabled behaviours and off-screen objects count as hidden; components
        /// that are not Behaviours only need to be active.
        /// </summary>
        static bool IsShown(Component c) => c != null && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && IsOnScreen(c.transform);

        /// <summary>
        /// Handles both TextMeshPro text and legacy UI text; any other component reads as empty.
        /// </summary>
        static string TextOf(Component c) => c is TMP_Text t ? t.text : c is Text u ? u.text : "";

        /// <summary>
        /// Texts named Label, Key or Caption are reported under their parent's name, for example a
        /// button "Options" with a child "Label".
        /// </summary>
        static string Label(Component c) => c.transform.parent != null && (c.name == "Label" || c.name == "Key" || c.name == "Caption") ? c.transform.parent.name : c.name;

        /// <summary>Writes what changed on screen since the last report.</summary>
        public void Report()
        {
            // Scene load and unload lines come first, in the order they happened.
            foreach (var e in Events) Out.WriteLine(e);
            Events.Clear();

            var texts = Object.FindObjectsOfType<TMP_Text>().Cast<Component>().Concat(Object.FindObjectsOfType<Text>()).ToList();
            // Texts inside control-help prompt sets are left out here, because InputAndFocusReport
            // prints each set as one prompt line.
            texts.RemoveAll(c => c.GetComponentInParent<ControlHelpButtonSet>() != null);
            foreach (var c in texts)
            {
                // A text counts only when it is shown and not blank. Once hidden it is forgotten,
                // so it prints again when it reappears, even with the same words.
                bool shown = IsShown(c) && !string.IsNullOrWhiteSpace(TextOf(c));
                ShownTexts.TryGetValue(c, out var before);
                if (shown && (before != TextOf(c) || ChangedTexts.ContainsKey(c) && before == null))
                {
                    if (before != TextOf(c)) Out.WriteLine($"[text] {Label(c)}: {TextOf(c)}");
                    ShownTexts[c] = TextOf(c);
                }
                else if (!shown) ShownTexts.Remove(c);
            }
            var found = new HashSet<Component>(texts);
            // Drops entries for destroyed components or ones no longer found; Unity's == null is
            // true for destroyed objects.
            foreach (var gone in ShownTexts.Keys.Where(k => k == null || !found.Contains(k)).ToList()) ShownTexts.Remove(gone);
            ChangedTexts.Clear();

            // Each slider, toggle and dropdown prints only when its value differs from the last
            // one printed.
            foreach (var s in Object.FindObjectsOfType<Slider>().Where(IsShown)) Value(s, s.value.ToString("0.00", CultureInfo.InvariantCulture));
            foreach (var t in Object.FindObjectsOfType<Toggle>().Where(IsShown)) Value(t, t.isOn ? "on" : "off");
            foreach (var d in Object.FindObjectsOfType<TMP_Dropdown>().Where(IsShown)) Value(d, d.captionText != null ? d.captionText.text : d.value.ToString());

            // The selection prints only after the UI host reported a change, and it names what the
            // EventSystem has selected now.
            if (SelectionChanged)
            {
                SelectionChanged = false;
                var sel = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                if (sel != null) Out.WriteLine("[selected] " + sel.name);
            }

            InputAndFocusReport();

            var map = MapReport();
            // Map and level reports are compared as whole blocks: any change reprints every line
            // of the block. An empty block is not printed, but it is still stored.
            if (map != LastMapReport && map != "") Out.Write(map);
            LastMapReport = map;
            var level = LevelReport();
            if (level != LastLevelReport && level != "") Out.Write(level);
            LastLevelReport = level;
            Look.Report(Out);
            ReportCameraAndTimeline();
            Out.Flush();
        }

        HashSet<string> LastCameraAndTimeline = new HashSet<string>();

        /// <summary>The camera's and timelines' lines that changed since the last report.</summary>
        void ReportCameraAndTimeline()
        {
            var lines = CameraAndTimelineView.Lines();
            foreach (var l in lines.Where(l => !LastCameraAndTimeline.Contains(l))) Out.WriteLine(l);
            // Lines that vanished are not printed. A line shows again only after some report where
            // it was absent.
            LastCameraAndTimeline = new HashSet<string>(lines);
        }

        readonly Dictionary<Component, string> Values = new Dictionary<Component, string>();

        void Value(Component c, string v)
        {
            // Entries are never removed, so a control that hides and comes back with the same
            // value is not printed again.
            if (Values.TryGetValue(c, out var before) && before == v) return;
            Values[c] = v;
            Out.WriteLine($"[value] {c.name} = {v}");
        }

        /// <summary>
        /// Seeded with the startup state, so the cursor and UI-input lines print only once they
        /// differ from it.
        /// </summary>
        readonly Dictionary<object, string> Printed = new Dictionary<object, string> { ["cursor"] = "[cursor] shown", ["ui input"] = "[ui input] pointer on, buttons on" };

        void PrintChanged(object key, string line)
        {
            if (Printed.TryGetValue(key, out var before) && before == line) return;
            Printed[key] = line;
            Out.WriteLine(line);
        }

        /// <summary>
        /// The cursor, the input the UI module takes, control-help prompt sets (sprite names, quoted
        /// key labels), scroll positions and selection colours, each printed when it changes.
        /// </summary>
        void InputAndFocusReport()
        {
            PrintChanged("cursor", "[cursor] " + (Cursor.visible ? "shown" : "hidden"));
            if (EventSystem.current?.GetComponent<RewiredStandaloneInputModule>() is RewiredStandaloneInputModule m)
            {
                PrintChanged("ui input", $"[ui input] pointer {(m.allowMouseInput ? "on" : "off")}, buttons {(m.submitButton != "" ? "on" : "off")}");
            }
            foreach (var set in Object.FindObjectsOfType<ControlHelpButtonSet>().Where(IsShown)) PrintChanged(set, "[prompt] " + Prompt(set));
            // Hidden prompt sets are forgotten, so they print again when shown.
            foreach (var gone in Printed.Keys.OfType<ControlHelpButtonSet>().Where(k => !IsShown(k)).ToList()) Printed.Remove(gone);
            // Unity's vertical position is 1 at the top, so 0 % means the top and 100 % the
            // bottom.
            foreach (var s in Object.FindObjectsOfType<ScrollRect>().Where(IsShown)) PrintChanged(s, $"[scroll] {s.name}: {(1 - s.verticalNormalizedPosition) * 100:0} %");
            foreach (var c in Object.FindObjectsOfType<UISelectableColors>().Where(IsShown))
            {
                var col = c.GetComponent<Graphic>().color;
                // Each channel is rounded to 0–255 and written in hex; for example r 1, g 0, b 0
                // prints #FF0000.
                PrintChanged(c, $"[colour] {c.name}: #{Mathf.RoundToInt(col.r * 255):X2}{Mathf.RoundToInt(col.g * 255):X2}{Mathf.RoundToInt(col.b * 255):X2}");
            }
        }

        /// <summary>A prompt set's buttons as shown: each one's sprite name and quoted label.</summary>
        static string Prompt(ControlHelpButtonSet set) => set.name + ": " + string.Join(", ", set.GetComponentsInChildren<ControlHelpButton>().Select(b => string.Join(" ",
            new[] { b.GetComponent<Image>() is Image i && i.enabled && i.sprite != null ? i.sprite.name : null,
                    b.GetComponentInChildren<TMP_Text>() is TMP_Text t && t.enabled ? "\"" + t.text + "\"" : null }.Where(x => x != null))));

        /// <summary>Prints the whole current screen.</summary>
        public void Show()
        {
            // Prints a full dump that neither uses nor updates the remembered state, so the next
            // Report still prints only the changes since the previous Report.
            var sb = new StringBuilder();
            sb.AppendLine("[show] scenes: " + string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)));
            foreach (var c in Object.FindObjectsOfType<TMP_Text>().Cast<Component>().Concat(Object.FindObjectsOfType<Text>()))
            {
                if (IsShown(c) && !string.IsNullOrWhiteSpace(TextOf(c)) && c.GetComponentInParent<ControlHelpButtonSet>() == null) sb.AppendLine($"[show] {Label(c)}: {TextOf(c)}");
            }
            foreach (var set in Object.FindObjectsOfType<ControlHelpButtonSet>().Where(IsShown)) sb.AppendLine("[show] prompt " + Prompt(set));
            foreach (var s in Object.FindObjectsOfType<Slider>().Where(IsShown)) sb.AppendLine($"[show] {s.name} = {s.value:0.00}");
            foreach (var t in Object.FindObjectsOfType<Toggle>().Where(IsShown)) sb.AppendLine($"[show] {t.name} = {(t.isOn ? "on" : "off")}");
            foreach (var s in Object.FindObjectsOfType<ScrollRect>().Where(IsShown)) sb.AppendLine($"[show] {s.name} scrolled {(1 - s.verticalNormalizedPosition) * 100:0} %");
            var sel = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (sel != null) sb.AppendLine("[show] selected: " + sel.name);
            // The orbit radius is printed with at most one decimal.
            foreach (var c in Object.FindObjectsOfType<CameraController>()) sb.AppendLine($"[show] camera orbit radius {c.Position.Radius:0.#}");
            Out.Write(sb.ToString());
            Out.Write(MapReport());
            Out.Write(LevelReport());
            Out.Flush();
        }

        static string MapReport()
        {
            var sb = new StringBuilder();
            foreach (var node in Object.FindObjectsOfType<LevelSelectNode>())
            {
                // Inactive nodes and the NextWorldConnection node are skipped, and a node whose
                // Visual child is off reads as hidden. Complete takes precedence over locked,
                // otherwise the node is open, and a GateCount text is added in brackets, as in
                // "locked (2)".
                if (!node.gameObject.activeInHierarchy || node.name == "NextWorldConnection") continue;
                var visual = node.transform.Find("Visual");
                if (visual != null && !visual.gameObject.activeInHierarchy) { sb.AppendLine($"[map] {node.name}: hidden"); continue; }
                bool locked = visual != null && visual.Find("Locked") is Transform l && l.gameObject.activeInHierarchy;
                bool done = visual != null && visual.Find("Complete") is Transform d && d.gameObject.activeInHierarchy;
                var count = node.transform.Find("GateCount")?.GetComponent<TMP_Text>()?.text;
                sb.AppendLine($"[map] {node.name}: {(done ? "complete" : locked ? "locked" : "open")}{(count != null ? " (" + count + ")" : "")}{MapDecorAndPaths(node)}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// A node's kind when it isn't normal with the decorations it switched on, and each dotted
        /// path drawn to it with its number of dots.
        /// </summary>
        static string MapDecorAndPaths(LevelSelectNode node)
        {
            var sb = new StringBuilder();
            if (node.GetComponent<LevelSelectButtonVisual>() is LevelSelectButtonVisual v && v.Type != LevelSelectButtonVisual.LevelType.Normal)
            {
                // Kit.Get reads the three decoration list fields by name. Only active decorations
                // are named, or "no decoration" if none are active.
                var decor = new[] { "ActivateForMetalCapeLevel", "ActivateForExtraLevel", "ActivateForGameEnd" }.SelectMany(f => (List<GameObject>)Kit.Get(v, f));
                sb.Append($", {v.Type} ({string.Join(", ", decor.Where(d => d.activeInHierarchy).Select(d => d.name).DefaultIfEmpty("no decoration"))})");
            }
            foreach (var path in node.GetComponentsInChildren<DottedPath>())
            {
                // Counts only the active dots among the path's direct children.
                sb.Append($", path ({path.transform.Cast<Transform>().Count(d => d.gameObject.activeInHierarchy)} dots)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unit steps become compass letters; any other vector prints as is.
        /// </summary>
        static string Dir(Vector2Int d) => d == Vector2Int.up ? "N" : d == Vector2Int.down ? "S" : d == Vector2Int.right ? "E" : d == Vector2Int.left ? "W" : d.ToString();

        /// <summary>
        /// Grid x and z are halved and shown with at most one decimal, and a nonzero y is added as
        /// a height. For example, (3, 0, 4) prints (1.5,2) and (3, 1, 4) prints (1.5,2, h1).
        /// </summary>
        static string At(Vector3Int p) => $"({p.x / 2f:0.#},{p.z / 2f:0.#}{(p.y != 0 ? ", h" + p.y : "")})";

        static string LevelReport()
        {
            var level = Level.LastInitializedLevel;
            // Returns empty until a level has set up its state and characters, so nothing is
            // printed before then.
            if (level == null || level.CurrentState == null || level.AllCharacters == null) return "";
            var sb = new StringBuilder();
            // Uses the applied state when one is set, otherwise the current state.
            var state = level.AppliedState ?? level.CurrentState;
            foreach (var ch in level.AllCharacters)
            {
                var s = state.GetStateForObject(ch) as CharacterState;
                if (s == null) continue;
                sb.Append($"[level] {ch.name} at {At(s.GridPivot)} facing {Dir(s.FacingDirection)}");
                if (level.SelectedCharacter == ch) sb.Append(" (selected)");
                // AI-driven characters show [AI], and others without player control show [not
                // controlled].
                if (!s.PlayerControlEnabled || ch.AIBehaviour != null) sb.Append(ch.AIBehaviour != null ? " [AI]" : " [not controlled]");
                if (s.HeadDown) sb.Append(" head down");
                if (ch.Cape != null)
                {
                    var tiles = new List<string>();
                    // Walks the cape chain from the character, at most 20 pieces. A piece without
                    // state prints ?, and a cape with no pieces reads as torn off.
                    for (var t = ch.Cape.NextCapePiece; t != null && tiles.Count < 20; t = t.NextCapePiece)
                    {
                        var ts = state.GetStateForObject(t);
                        tiles.Add(ts != null ? At(ts.GridPivot) : "?");
                    }
                    sb.Append(tiles.Count > 0 ? " cape " + string.Join(" ", tiles) : " cape torn off");
                }
                sb.AppendLine();
            }
            foreach (var bridge in level.LevelObjects.OfType<Drawbridge>())
            {
                sb.AppendLine($"[level] {bridge.name} at {At(bridge.GridPivot)} {(bridge.Down ? "down" : "up")}");
            }
            foreach (var goal in level.LevelObjects.OfType<Goal>())
            {
                // Goals appear only once they are reached.
                if (goal.IsReached()) sb.AppendLine($"[level] {goal.name} at {At(goal.GridPivot)} reached");
            }
            // The selected knight's move arrows (those shown, and those the mouse can click) and the seasonal decor.
            foreach (var arrows in Object.FindObjectsOfType<SelectedMovementDirectionIndicators>())
            {
                // Only the indicator set that belongs to the selected character is reported.
                if (level.SelectedCharacter == null || arrows.GetComponent<SelectedIndicator>().Character != level.SelectedCharacter) continue;
                // Arrow names lose their "Indicator" text, so a child named "UpIndicator" prints
                // as "Up".
                var shown = arrows.GetComponentsInChildren<Transform>().Where(t => t.name.EndsWith("Indicator")).Select(t => t.name.Replace("Indicator", ""));
                // A move target counts as clickable while its collider is enabled.
                var clickable = level.SelectedCharacter.GetComponentsInChildren<UIRayClickableMoveCharacter>().Where(m => m.GetComponent<Collider>().enabled).Select(m => m.name);
                sb.AppendLine($"[level] arrows around {level.SelectedCharacter.name}: {string.Join(" ", shown)}; clickable: {string.Join(" ", clickable)}");
            }
            if (level.CameraMover?.TargetTransform != null) sb.AppendLine("[level] camera goes to " + level.CameraMover.TargetTransform.name);
            var seasonal = level.GetComponentsInChildren<SeasonalObject>(true);
            // The search includes inactive objects, so seasonal objects that are active themselves
            // are listed even under inactive parents.
            if (seasonal.Length > 0) sb.AppendLine("[level] seasonal shown: " + string.Join(" ", seasonal.Where(o => o.gameObject.activeSelf).Select(o => o.name)));
            if (level.Win) sb.AppendLine("[level] WIN");
            return sb.ToString();
        }
    }
}
