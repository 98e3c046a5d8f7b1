using System.Collections.Generic;
using CalmeTec;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using static Example.Kit;
using Move = FollowMoveListBehaviour.AIMove.MoveType;

namespace Example
{
    public static partial class Levels
    {
        public sealed partial class Builder
        {
            /// <summary>
            /// What makes a knight selectable and steerable by mouse: the selection marker (a prefab
            /// with its four move arrows) and a "Handle" collider on the UI layer that a click hits.
            /// The level camera gets the click receiver that casts the rays.
            /// </summary>
            public Character Selectable(Character ch)
            {
                var prefab = EngineHost.CreatePrefab("SelectedIndicator");
                var foot = Obj("AtFoot", prefab.transform);
                var ring = Obj("Ring", foot.transform).Add<MeshRenderer>();
                ring.material = GameAssets.Mat("SelectionRing");
                var arrow = Obj("MoveRightIndicator", foot.transform);
                Obj("Arrow", arrow.transform).Add<MeshRenderer>().material = GameAssets.Mat("MoveArrow");
                var minHeight = Obj("MinHeight", prefab.transform).At(0, 0.05f, 0);
                var animator = prefab.Add<Animator>();
                animator.AddParameter("Selected", AnimatorControllerParameterType.Float);
                prefab.Add<SelectedIndicator>("Animator", animator, "_AtFootOffset", foot.transform, "AlphaRenderer", ring, "ActiveWhenSelected", ring.gameObject);
                prefab.Add<SelectedMovementDirectionIndicators>("MoveRightIndicator", arrow.transform, "MinHeightObject", minHeight.transform);
                Set(ch, "SelectedIndicatorPrefab", prefab.GetComponent<SelectedIndicator>());

                var handle = Obj("Handle", ch.transform).At(0, 0.5f, 0);
                handle.layer = LayerMask.NameToLayer("UI");
                handle.Add<BoxCollider>().size = new Vector3(0.8f, 1f, 0.8f);

                var cam = Root.Find("CameraRig/Main Camera");
                if (cam.GetComponent<ClickReceiver>() == null)
                {
                    cam.gameObject.Add<CameraClickHandler>("Cam", cam.GetComponent<Camera>());
                    cam.gameObject.Add<ClickReceiver>();
                }
                return ch;
            }

            /// <summary>A teleporter pad moving characters with one of the tags to a tile far away.</summary>
            public Teleporter Teleporter(int col, int row, GameplayTag tag, int toCol, int toRow, Vector3 cameraTo, params Character[] activate)
            {
                var destination = Place("TeleportDestination", toCol, toRow).Add<Grid3Object>();
                var cameraTarget = Obj("TeleportCameraTarget", Root);
                cameraTarget.transform.position = cameraTo;
                return Place("Teleporter", col, row).Add<Teleporter>("_LocalCoordinatesSize", Vector3Int.zero, "_GridBoxAlignment", Vector3Int.one,
                    "TeleportDestination", destination, "GameCameraTarget", cameraTarget.transform, "TeleportCharactersWithTag", new[] { tag },
                    "ActivateCharacters", activate);
            }

            /// <summary>The knights' teleport sparkle: a blank effect prefab.</summary>
            public void TeleportEffect(Character ch)
            {
                var fx = EngineHost.CreatePrefab("TeleportSparkle");
                Set(ch, "TeleportEffectPrefab", fx.Add<PlayableEffect>());
            }

            /// <summary>
            /// A goal whose win plays the level's celebration timeline (made once, shared by the goals):
            /// fireworks with a cheer, lit as it plays and left on.
            /// </summary>
            public Goal CelebratedGoal(int col, int row)
            {
                var goal = Goal(col, row);
                var director = Root.Find("Celebration")?.GetComponent<PlayableDirector>();
                if (director == null)
                {
                    var fireworks = Obj("Fireworks", Root, ui: true, active: false);
                    fireworks.Add<Canvas>();
                    Text("Cheer", fireworks.transform, "Hooray! Both goals held!");
                    var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                    var track = timeline.CreateTrack<ActivationTrack>("Fireworks");
                    track.postPlaybackState = ActivationTrack.PostPlaybackState.Active;
                    track.AddClip(new TimelineClip { asset = ScriptableObject.CreateInstance<ActivationPlayableAsset>(), start = 0, duration = 1.5 });
                    director = Obj("Celebration", Root).Add<PlayableDirector>();
                    director.playableAsset = timeline;
                    director.SetGenericBinding(track, fireworks);
                    CelebrationTracks(timeline, director);
                }
                Set(goal, "CelebrationDirector", director);
                return goal;
            }

            /// <summary>An AI behaviour asset following a list of moves (type, turns it lasts).</summary>
            public static FollowMoveListBehaviour MoveList(bool loop, params (Move type, int duration)[] moves)
            {
                var list = new List<FollowMoveListBehaviour.AIMove>();
                foreach (var (type, duration) in moves)
                {
                    var m = new FollowMoveListBehaviour.AIMove();
                    Set(m, "_Type", type);
                    Set(m, "_Duration", duration);
                    list.Add(m);
                }
                return Asset<FollowMoveListBehaviour>("WalkerMoves", "Moves", list, "Loop", loop);
            }

            public Character AI(Character ch, AIBehaviour behaviour, bool goalTag = true)
            {
                Set(ch, "_AIBehaviour", behaviour);
                if (!goalTag) Set(ch, "_GameplayTags", new GameplayTag[0]);
                return ch;
            }

            /// <summary>Decor shown only in the given season (and time of day, when given).</summary>
            public void Seasonal(string name, int col, int row, SeasonID season, TimeOfDayID time = null)
            {
                Place(name, col, row).Add<SeasonalObject>("ActiveInSeason", new[] { season }, "ActiveInTimeOfDay", time == null ? new TimeOfDayID[0] : new[] { time });
            }

            /// <summary>A world-space panel of level buttons (the scene's own switches).</summary>
            public void LevelButton(string name, float y, UnityEngine.Events.UnityAction onClick, string label)
            {
                var canvas = Root.Find("LevelButtons")?.gameObject;
                if (canvas == null)
                {
                    canvas = Obj("LevelButtons", Root, ui: true);
                    canvas.Add<Canvas>();
                }
                Button(name, canvas.transform, y, onClick, label, 400);
            }

            public Transform RootTransform => Root;
        }

        /// <summary>
        /// "Far away": two knights, a far island reached by teleporter where a third one waits for
        /// orders, two goals (one on the island) and a celebration; the scenery follows the season.
        /// </summary>
        static void FarAway(Builder b)
        {
            var squireTag = Asset<GameplayTag>("Squire");
            b.Knight("Knight", 0, 0, 'N', music: true);
            var squire = b.Knight("Squire", 2, 0, 'N', material: 1);
            Set(squire, "_GameplayTags", new[] { Scenes.Assets.Knight, squireTag });
            b.TeleportEffect(squire);
            var hermit = b.Knight("Hermit", 4, 3, 'S', material: 1);
            Set(hermit, "_PlayerControlEnabled", false);
            b.Teleporter(2, 2, squireTag, 4, 0, b.Pos(4, 1.5f), hermit);
            b.CelebratedGoal(0, 3);
            b.CelebratedGoal(4, 1);

            var winter = Asset<SeasonID>("Winter");
            var spring = Asset<SeasonID>("Spring");
            var night = Asset<TimeOfDayID>("Night");
            var day = Asset<TimeOfDayID>("Day");
            b.Seasonal("Snowman", 1, 1, winter);
            b.Seasonal("Lantern", 1, 2, winter, night);
            b.Seasonal("Parasol", 1, 3, winter, day);
            b.Seasonal("Blossoms", 1, 0, spring);
            Obj("Seasons", b.RootTransform).Add<SeasonalObjectEnabler>("EnabledSeason", winter, "EnabledTimeOfDay", night);
            FarAwayViewParts(b);
        }

        /// <summary>
        /// "Clockwork": nobody takes orders; four knights walk by their own rules, one of them to the
        /// goal. Its end screen is its own.
        /// </summary>
        static void Clockwork(Builder b)
        {
            var walker = b.AI(b.Knight("Walker", 0, 0, 'N', music: true), Builder.MoveList(false, (Move.Up, 1), (Move.Wait, 2), (Move.GlanceAtCamera, 1),
                (Move.SetTrigger, 1), (Move.Forward, 1), (Move.TurnRight, 1), (Move.Forward, 1), (Move.TurnLeft, 1)));
            // The walker's trigger move rings the bell: a sign fades in.
            var signs = Obj("Signs", b.RootTransform, ui: true);
            signs.Add<Canvas>();
            var bell = Text("BellSign", signs.transform, "Ding! The bell rings.");
            bell.gameObject.SetActive(false);
            signs.Add<SetActiveOnCharacterTrigger>("Target", bell.gameObject, "TriggeringCharacter", walker, "FadeInGraphic", true);
            b.AI(b.Knight("Marcher", 4, 0, 'N', material: 1), Asset<MoveTowardsFacingBehaviour>("MoveForward"), goalTag: false);
            b.AI(b.Knight("Pacer", 6, 0, 'N', material: 1), Asset<PaceBackAndForthBehaviour>("PaceBackAndForth"), goalTag: false);
            b.AI(b.Knight("Turner", 8, 0, 'N', material: 1), Asset<TurnWhenHitObstacle>("TurnWhenHitObstacle", "SwitchPreferredDirectionOnUTurn", true), goalTag: false);
            b.Goal(2, 3);

            // The level's own end screen: no button, so it plays the level-end sound and leaves by itself.
            var end = Obj("ClockworkEnd", b.RootTransform, ui: true, active: false);
            end.Add<Canvas>();
            Text("ClockworkEndText", end.transform, "The clockwork winds down.");
            Window(end, null);
            var rect = end.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, -1);
            rect.anchorMax = new Vector2(1, 0);
            Set(b.RootTransform.GetComponent<Level>(), "_OverrideLevelEndUI", Eased(end, dirY: -1));
        }

        /// <summary>
        /// "Dead end": a one-way door into a walled nook (where the undo hint appears), a knight
        /// mirroring every step, and a sentry whose pacing the level's switches start and stop.
        /// </summary>
        static void DeadEnd(Builder b)
        {
            b.Knight("Knight", 0, 0, 'N', music: true);
            b.Door(1, 0, 'E');
            b.Wall(1, 1);
            b.Wall(2, 0);
            b.Goal(0, 2);
            b.AI(b.Knight("Echo", 2, 2, 'S', material: 1), Asset<MirrorPlayerMovement>("MirrorPlayer"), goalTag: false);
            var sentry = b.Knight("Sentry", 3, 0, 'N', material: 1);
            Set(sentry, "_PlayerControlEnabled", false);
            Set(sentry, "_GameplayTags", new GameplayTag[0]);
            var setup = new ToggleableAI.AISetup();
            Set(setup, "_Character", sentry);
            Set(setup, "_Behaviour", Asset<PaceBackAndForthBehaviour>("PaceBackAndForth"));
            var toggle = Obj("SentrySwitch", b.RootTransform).Add<ToggleableAI>("Level", b.RootTransform.GetComponent<Level>(),
                "CharacterAISetups", new List<ToggleableAI.AISetup> { setup });
            b.LevelButton("RunAI", 0, toggle.RunAI, "Wake the sentry");
            b.LevelButton("StopAI", -50, toggle.StopAI, "Stop the sentry");
        }
    }
}
