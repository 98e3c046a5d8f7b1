using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalmeTec;
using CalmeTec.Timeline;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using static Example.Kit;

namespace Example
{
    public static partial class Levels
    {
        /// <summary>The level camera's orbit eases back to a cardinal view once its input stops.</summary>
        static void CameraParts(Transform root)
        {
            root.Find("CameraRig/Main Camera").gameObject.Add<CardinalRefocuser>();
        }

        /// <summary>
        /// "Far away"'s view parts: the lantern light's halo turned to the camera, a screen label over
        /// the waiting hermit, the knights' sparkle for leaving and the hermit's tag for the end signal.
        /// </summary>
        static void FarAwayViewParts(Builder b)
        {
            var root = b.RootTransform;
            var light = Obj("LanternLight", root.Find("Lantern")).At(0, 1, 0);
            light.Add<Light>();
            var halo = Obj("Halo", light.transform);
            halo.Add<MeshRenderer>().material = GameAssets.Mat("LanternHalo");
            halo.Add<CameraFacingBillboard>();
            halo.Add<LightHaloBillboard>();

            var labels = Obj("Labels", root, ui: true);
            labels.Add<Canvas>();
            Text("HermitLabel", labels.transform, "Awaiting orders").gameObject.Add<WorldPositionedCanvasRect>(
                "FollowTransform", root.Find("Hermit"), "Camera", root.Find("CameraRig/Main Camera").GetComponent<Camera>());

            b.TeleportEffect(root.Find("Knight").GetComponent<Character>());
            b.TeleportEffect(root.Find("Hermit").GetComponent<Character>());
            var react = root.Find("Celebration").GetComponent<ReactToEndSignal>();
            Set(root.Find("Hermit").GetComponent<Character>(), "_GameplayTags", new[] { Scenes.Assets.Knight, (GameplayTag)Get(react, "TurnIntoPigsTag") });
        }

        public sealed partial class Builder
        {
            /// <summary>
            /// The rest of the celebration timeline: a time-skip track jumping over the lead-in to
            /// the "Banner" marker, a conditional-activation track showing the banner from there to
            /// the end, both while no in-level menu is open (the level UI's menu-closed condition,
            /// from the managers' scene, set on the director by its exposed name), and a signal
            /// track whose end signals send the knights on the goals away and turn the tagged ones
            /// into pigs. The fireworks canvas is drawn by the main camera.
            /// </summary>
            void CelebrationTracks(TimelineAsset timeline, PlayableDirector director)
            {
                Root.Find("Fireworks").gameObject.Add<UseMainCameraForCanvas>("PlaneDistance", 2f);
                var menuClosed = new ExposedReference<BooleanCondition> { exposedName = "MenuClosed" };
                director.SetReferenceValue(menuClosed.exposedName, GameManager.instance.InLevelUI.GetComponent<LevelUIMenuClosedCondition>());

                var skips = timeline.CreateTrack<TimeSkipTrack>("Skips");
                skips.AddClip(new TimelineClip { asset = Asset<TimeSkipAsset>("SkipLeadIn", "_Action", TimeSkipAsset.TimeSkipActionType.SkipToMarker, "_MarkerName", "Banner", "Condition", menuClosed), start = 0.3, duration = 0.1 });
                skips.AddClip(new TimelineClip { asset = Asset<TimeSkipAsset>("BannerMarker", "_Action", TimeSkipAsset.TimeSkipActionType.Marker, "_MarkerName", "Banner"), start = 0.8, duration = 0.1 });

                var banner = Obj("Banner", Root, ui: true, active: false);
                banner.Add<Canvas>();
                Text("Motto", banner.transform, "Far apart, won together!", -60);
                var shown = timeline.CreateTrack<ConditionalActivationTrack>("Banner");
                Set(shown, "_Condition", menuClosed);
                shown.AddClip(new TimelineClip { asset = ScriptableObject.CreateInstance<ConditionalActivationAsset>(), start = 0.8, duration = 0.7 });
                director.SetGenericBinding(shown, banner);

                var react = director.gameObject.Add<ReactToEndSignal>("TurnIntoPigsTag", Asset<GameplayTag>("TurnsIntoPig"), "PigPrefab", EngineHost.CreatePrefab("Pig"));
                var receiver = director.gameObject.Add<SignalReceiver>();
                var signals = timeline.CreateTrack<SignalTrack>("EndSignals");
                director.SetGenericBinding(signals, receiver);
                foreach (var (name, reaction) in new (string, UnityAction)[] { ("KnightsLeave", react.TeleportCharacters), ("Enchantment", react.TurnTaggedCharactersToPigs) })
                {
                    var signal = Asset<SignalAsset>(name);
                    signals.CreateMarker<SignalEmitter>(1.5).asset = signal;
                    var e = new UnityEvent();
                    e.AddListener(reaction);
                    receiver.AddReaction(signal, e);
                }
            }
        }
    }

    /// <summary>
    /// What the level's camera and timelines show: the orbit camera's place and orbit, the
    /// billboards and canvases turned to or drawn by it, the directors playing, and the characters
    /// the end signals sent away or replaced.
    /// </summary>
    public static class CameraAndTimelineView
    {
        static string F(float v) => (Mathf.Round(v * 10) / 10 + 0f).ToString("0.#", CultureInfo.InvariantCulture); // no "-0"
        static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

        public static List<string> Lines()
        {
            var lines = new List<string>();
            foreach (var c in Object.FindObjectsOfType<CameraController>())
            {
                var p = c.Position;
                var focus = c.Focus != null ? $", looking at {c.Focus.name} {V(c.Focus.transform.position)}" : "";
                lines.Add($"[camera] {c.name} at {V(c.transform.position)}: orbit {F(Mathf.Repeat(Mathf.Round(p.Angle), 360))}°, radius {F(p.Radius)}, height {F(p.HeightOffset)}{focus}");
            }
            foreach (var b in Object.FindObjectsOfType<CameraFacingBillboard>().Where(b => b.enabled && b.gameObject.activeInHierarchy))
            {
                lines.Add($"[camera] {b.name} of {b.transform.parent.name} at {V(b.transform.position)} facing {V(b.transform.forward)}");
            }
            foreach (var r in Object.FindObjectsOfType<WorldPositionedCanvasRect>().Where(r => r.enabled && r.gameObject.activeInHierarchy))
            {
                var a = r.RectTransform.anchoredPosition;
                lines.Add($"[camera] {r.name} on screen at ({Mathf.Round(a.x)}, {Mathf.Round(a.y)})");
            }
            foreach (var u in Object.FindObjectsOfType<UseMainCameraForCanvas>())
            {
                var canvas = u.GetComponent<Canvas>();
                if (canvas.worldCamera != null) lines.Add($"[camera] {u.name} canvas drawn by {canvas.worldCamera.name} at {F(canvas.planeDistance)}");
            }
            foreach (var d in Object.FindObjectsOfType<PlayableDirector>().Where(d => d.state == PlayState.Playing || d.time > 0))
            {
                lines.Add($"[timeline] {d.name} {(d.state == PlayState.Playing ? "playing at" : "played to")} {d.time.ToString("0.0", CultureInfo.InvariantCulture)} of {d.duration.ToString("0.0", CultureInfo.InvariantCulture)} s");
            }
            var level = Level.LastInitializedLevel;
            if (level != null && level.AllCharacters != null)
            {
                foreach (var ch in level.AllCharacters.Where(ch => ch != null && !ch.gameObject.activeSelf)) lines.Add($"[level] {ch.name} gone");
                foreach (var t in level.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Pig(")))
                {
                    lines.Add($"[level] pig at {V(t.position)}");
                }
            }
            return lines;
        }
    }
}
