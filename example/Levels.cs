using System;
using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// The levels. A level is a ground map (one character per tile, the top line farthest north)
    /// and the objects standing on it. A tile is two grid units wide; a knight is two units tall.
    /// Ground: '.' floor, 'm' mud, '~' water (no ground). Objects are placed by tile column/row,
    /// row 0 being the bottom line.
    /// </summary>
    public static partial class Levels
    {
        public sealed class Def
        {
            public string Name;
            public int World, Number;
            public string Title;
            public string[] Map;
            public Action<Builder> Objects;
            public string AfterFinished;
            public Func<GameAssets, UnlockCondition[]> UnlockOnGoal;
            public bool AIControlled;
            public string Path => PathOf(Name);
        }

        public static string PathOf(string scene) => "Assets/Scenes/Levels/" + scene + ".unity";

        public static readonly List<Def> All = new List<Def>
        {
            new Def
            {
                Name = "Tutorial", World = 1, Number = 0, Title = "How to walk",
                Map = new[] { ".", ".", "." },
                Objects = b => { b.Knight("Knight", 0, 0, 'N', music: true); b.Goal(0, 2); },
                AfterFinished = Scenes.LevelSelect, UnlockOnGoal = a => new[] { a.TutorialDone },
            },
            new Def
            {
                Name = "Level1-1", World = 1, Number = 1, Title = "First steps",
                Map = new[] { "...", "...", ".~.", "..." },
                Objects = b => { b.Knight("Knight", 0, 0, 'N', music: true); b.Wall(1, 2); b.Goal(2, 3); },
            },
            new Def
            {
                Name = "Level1-2", World = 1, Number = 2, Title = "Up and through",
                Map = new[] { "...", "~~.", "~~.", "..." },
                Objects = b =>
                {
                    b.Knight("Knight", 0, 0, 'E', music: true);
                    b.Ramp(1, 0, 'E'); b.Platform(2, 0); b.Platform(2, 1); b.Ramp(2, 2, 'S');
                    b.Door(0, 3, 'W');
                    b.Goal(0, 3);
                },
            },
            new Def
            {
                Name = "Level1-3", World = 1, Number = 3, Title = "Clean boots",
                Map = new[] { "...", "..m", ".m." },
                Objects = b => { b.Knight("Knight", 0, 0, 'N', music: true, refusesMud: true); b.Puddle(1, 1); b.Goal(2, 2); },
            },
            new Def
            {
                Name = "Level2-1", World = 2, Number = 1, Title = "Drawbridges",
                // A caped knight climbs onto the squire's head and on; the squire (too heavy for
                // bridges) then walks away from under the cape. Bridges open north, south, north.
                Map = new[] { "......", "~~~~~~", "......", "......", "......" },
                Objects = b =>
                {
                    b.Cape(b.Knight("Knight", 1, 0, 'E', music: true), 1);
                    b.Ramp(2, 0, 'E'); b.Platform(3, 0); b.Platform(5, 0); b.Ramp(5, 1, 'S');
                    b.Traits(b.Knight("Squire", 4, 0, 'N', material: 1), extraTags: Scenes.Assets.NoBridge);
                    b.Bridge(0, 3, 'N'); b.Bridge(1, 3, 'S'); b.Bridge(5, 3, 'N', Scenes.Assets.NoBridge);
                    b.EdgeWall(2, 0, 'E', height: 2); b.EdgeWall(2, 2, 'E'); b.Door(4, 1, 'N');
                    b.Goal(5, 4);
                },
            },
            new Def
            {
                Name = "Level2-2", World = 2, Number = 2, Title = "Capes",
                // Cloth capes (the squire's, the iron knight's that won't tear) and the lord's rigid
                // train; the knight keeps off mud unless a cape covers it, off the flower bed, and pins capes it stands on.
                Map = new[] { "m.....", "m.....", "......", "......", "......" },
                Objects = b =>
                {
                    var flowers = Asset<GameplayTag>("Flowers");
                    b.KeepsOff(b.Traits(b.Knight("Knight", 1, 3, 'W', music: true, refusesMud: true), stopsCapes: true), flowers);
                    b.TaggedTile("FlowerBed", 2, 3, flowers);
                    b.Cape(b.Knight("Squire", 0, 2, 'N', material: 1), 2);
                    b.Cape(b.Knight("Iron", 3, 2, 'N', material: 2), 1);
                    b.Cape(b.Traits(b.Knight("Lord", 4, 1, 'W'), tearsCapes: true), 1, rigid: true);
                    b.Puddle(1, 2);
                    b.Goal(5, 4);
                },
            },
            new Def
            {
                Name = "Level2-3", World = 2, Number = 3, Title = "Far away",
                Map = new[] { "...~.", "...~.", "...~.", "...~." },
                Objects = FarAway,
            },
            new Def
            {
                Name = "Level2-4", World = 2, Number = 4, Title = "Clockwork", AIControlled = true,
                Map = new[] { "...~.~.~.", "...~.~.~.", "...~.~.~.", "...~.~.~." },
                Objects = Clockwork,
            },
            new Def
            {
                Name = "Level2-5", World = 2, Number = 5, Title = "Dead end",
                Map = new[] { "....", "....", "...." },
                Objects = DeadEnd,
            },
        };

        public static void Build(Def def)
        {
            var a = Scenes.Assets;
            var root = Obj("Level");
            root.Add<Grid3>("_TileSize", new Vector3(0.5f, 0.5f, 0.5f));
            var level = root.Add<Level>("_Metadata", a.Meta(def.Name, def.World, def.Number, def.Title),
                "_TransitionToSceneAfterFinished", def.AfterFinished ?? "", "_AIControlled", def.AIControlled,
                "_UnlockOnAnyGoalReached", def.UnlockOnGoal?.Invoke(a) ?? new UnlockCondition[0]);

            int rows = def.Map.Length, cols = def.Map.Max(r => r.Length);
            var b = new Builder(root.transform, a, rows, cols);

            // The camera looks north and down on the middle of the level.
            var rig = Obj("CameraRig", root.transform).At(cols - 1, 0, rows - 1);
            var cam = Obj("Main Camera", rig.transform).At(0, 6, -5);
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(50, 0, 0);
            cam.Add<Camera>();
            Obj("GameCameraMover", root.transform).Add<GameCameraMover>("GameCamera", rig.transform);

            b.Ground(def.Map);
            def.Objects(b);
            DeveloperParts(root.transform);
            b.Look();
            CameraParts(root.transform);
        }

        public sealed partial class Builder
        {
            readonly Transform Root;
            readonly GameAssets A;
            readonly int Rows, Cols;
            readonly AutoTilePlanePrefabConfig GroundConfig;

            public Builder(Transform root, GameAssets a, int rows, int cols)
            {
                Root = root; A = a; Rows = rows; Cols = cols;
                GroundConfig = Asset<AutoTilePlanePrefabConfig>("GroundTiles");
            }

            /// <summary>World position of a tile's centre at a grid height.</summary>
            public Vector3 Pos(float col, float row, float gridY = 0) => new Vector3(col, gridY * 0.5f, row);

            static Quaternion Facing(char dir) => Quaternion.LookRotation(dir switch
            {
                'N' => Vector3.forward, 'S' => Vector3.back, 'E' => Vector3.right, _ => Vector3.left,
            });

            GameObject Place(string name, float col, float row, float gridY = 0, char facing = 'N')
            {
                var go = Obj(name, Root);
                go.transform.position = Pos(col, row, gridY);
                go.transform.rotation = Facing(facing);
                return go;
            }

            /// <summary>The ground: one auto-tiled plane whose corner ids say floor, mud or water.</summary>
            public void Ground(string[] map)
            {
                var rows = new List<Row>();
                for (int z = 0; z <= Rows * 2; z++)
                {
                    var row = new Row();
                    for (int x = 0; x <= Cols * 2; x++)
                    {
                        int col = Math.Min(x / 2, Cols - 1), r = Math.Min(z / 2, Rows - 1);
                        var line = map[Rows - 1 - r];
                        char c = col < line.Length ? line[col] : '~';
                        row.Add(c == 'm' ? "M" : c == '~' ? "W" : "F");
                    }
                    rows.Add(row);
                }
                var go = Place("GroundTiles", -0.5f, -0.5f);
                go.Add<Ground>();
                go.Add<AutoTileGrid3Plane>("_Config", GroundConfig, "_LocalCoordinatesSize", new Vector3Int(Cols * 2, 0, Rows * 2),
                    "_GridBoxAlignment", Vector3Int.one, "TileCornerIdRows", rows);
            }

            public Character Knight(string name, int col, int row, char facing, bool music = false, bool refusesMud = false, int material = 0)
            {
                var go = Place(name, col, row, 0, facing);
                var audio = go.Add<AudioSourcePlayer>();
                var animator = go.Add<Animator>();
                // The knight's animator controller: the move config's triggers and the idle variants.
                foreach (var trigger in new[] { "Hop", "Refuse", "RefuseDirty", "LoseBalanceForward", "LoseBalanceSideways", "RandomIdleTrigger" })
                {
                    animator.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                }
                animator.AddParameter("Idle", AnimatorControllerParameterType.Int);
                var ch = go.Add<Character>("_MoveConfig", A.MoveConfig, "_PlayerControlEnabled", true, "_CharacterId", name,
                    "_CharacterMaterials", material == 0 ? A.RedKnight : material == 1 ? A.BlueKnight : A.MetalKnight,
                    "AudioPlayer", audio, "Sounds", A.KnightSounds, "IdleAnimationParams", A.KnightIdle, "CharacterAnimator", animator,
                    "_GameplayTags", new[] { A.Knight }, "_HasVerticalLayer", true, "_SupportsTileAbove", true, "_IsObstacle", true,
                    "_LocalCoordinatesSize", new Vector3Int(0, 2, 0), "_GridBoxAlignment", Vector3Int.one);
                go.Add<DontMoveToUnsupportedTile>();
                go.Add<DontMoveIfSupportsObject>();
                if (refusesMud) go.Add<DontStepOnMud>();
                if (music) go.Add<PlayMusicWhenGoalReached>("_OnReachedGoalMusic", A.GoalMusic);
                // As the knight prefabs: the metal knight wears its untearable cape, every knight the selection marker.
                if (material == 2) Cape(ch, 1);
                return Selectable(ch);
            }

            public Goal Goal(int col, int row)
            {
                var go = Place("Goal", col, row);
                return go.Add<Goal>("CharacterTags", new[] { A.Knight }, "_LocalCoordinatesSize", Vector3Int.zero, "_GridBoxAlignment", Vector3Int.one);
            }

            /// <summary>A wall filling a tile, taller than a knight.</summary>
            public Wall Wall(int col, int row, int height = 4)
            {
                var go = Place("Wall", col, row);
                return go.Add<Wall>("_LocalCoordinatesSize", new Vector3Int(2, height, 2), "_GridBoxAlignment", new Vector3Int(0, 1, 0));
            }

            /// <summary>A raised block a knight can stand on (top at one knight's height).</summary>
            public LevelObject Platform(int col, int row)
            {
                var go = Place("Platform", col, row);
                return go.Add<LevelObject>("_LocalCoordinatesSize", new Vector3Int(2, 2, 2), "_GridBoxAlignment", new Vector3Int(0, 1, 0),
                    "_SupportsTileAbove", true, "_IsObstacle", true);
            }

            /// <summary>A ramp rising one grid unit towards its up direction.</summary>
            public Ramp Ramp(int col, int row, char up)
            {
                // Unrotated, a ramp rises towards the south; the rotation turns that to 'up'.
                var go = Place("Ramp", col, row);
                go.transform.rotation = Quaternion.LookRotation(up switch
                {
                    'S' => Vector3.forward, 'N' => Vector3.back, 'E' => Vector3.left, _ => Vector3.right,
                });
                return go.Add<Ramp>("_LocalCoordinatesSize", new Vector3Int(2, 2, 2), "_GridBoxAlignment", new Vector3Int(0, 1, 0));
            }

            /// <summary>
            /// A one-way door on the edge a move towards 'open' enters the given tile by; moves
            /// through it go only towards 'open'.
            /// </summary>
            public OneWayDoor Door(int col, int row, char open)
            {
                var offset = open switch { 'N' => new Vector2(0, 0.5f), 'S' => new Vector2(0, -0.5f), 'E' => new Vector2(0.5f, 0), _ => new Vector2(-0.5f, 0) };
                // Unrotated, a door opens towards the south.
                var go = Place("OneWayDoor", col - offset.x, row - offset.y);
                go.transform.rotation = Quaternion.LookRotation(open switch
                {
                    'S' => Vector3.forward, 'N' => Vector3.back, 'E' => Vector3.left, _ => Vector3.right,
                });
                return go.Add<OneWayDoor>("_LocalCoordinatesSize", new Vector3Int(2, 4, 2), "_GridBoxAlignment", new Vector3Int(0, 1, 0));
            }

            public Puddle Puddle(int col, int row)
            {
                var go = Place("Puddle", col, row);
                return go.Add<Puddle>("_LocalCoordinatesSize", Vector3Int.zero, "_GridBoxAlignment", Vector3Int.one);
            }
        }
    }
}
