using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    public static partial class Levels
    {
        /// <summary>Drawbridges, capes, stacking platforms and knight variants.</summary>
        public sealed partial class Builder
        {
            /// <summary>Gives a knight tags and the flags a stander has on someone's cape (tears it or pins it).</summary>
            public Character Traits(Character ch, bool tearsCapes = false, bool stopsCapes = false, params GameplayTag[] extraTags)
            {
                Set(ch, "_GameplayTags", new[] { A.Knight }.Concat(extraTags).ToList());
                Set(ch, "_TearCapeIfOnTop", tearsCapes);
                return Set(ch, "_StopCapeIfOnTop", stopsCapes);
            }

            /// <summary>A flat tile marked with a tag (e.g. a flower bed), and a knight that won't step on such tiles.</summary>
            public LevelObject TaggedTile(string name, int col, int row, GameplayTag tag)
            {
                return Place(name, col, row).Add<LevelObject>("_GameplayTags", new List<GameplayTag> { tag }, "_LocalCoordinatesSize", Vector3Int.zero, "_GridBoxAlignment", Vector3Int.one);
            }

            public Character KeepsOff(Character ch, params GameplayTag[] tags)
            {
                ch.gameObject.Add<DontMoveOnTileWithGameplayTag>("_ForbiddenTags", tags.ToList());
                return ch;
            }

            /// <summary>
            /// A drawbridge over the tile (a flat plank at ground height). Raised, it lets moves onto it
            /// only towards 'open' and never for the refused tags.
            /// </summary>
            public Drawbridge Bridge(int col, int row, char open, params GameplayTag[] refuse)
            {
                // Unrotated, a bridge is entered going north.
                var go = Place("Drawbridge", col, row, 0, open);
                var rotator = Obj("Rotator", go.transform);
                return go.Add<Drawbridge>("_LocalCoordinatesSize", new Vector3Int(2, 0, 2), "_GridBoxAlignment", new Vector3Int(0, 1, 0),
                    "_HasVerticalLayer", true, "Rotator", rotator.transform, "DontAllowTagsToOpen", refuse.ToList(),
                    "AudioPlayer", go.Add<AudioSourcePlayer>(), "BridgeDownSound", A.BridgeDownSound, "BridgeUpSound", A.BridgeUpSound);
            }

            /// <summary>
            /// A cape behind the knight, 'tiles' long: cloth pieces (covering puddles) or rigid ones
            /// (a page carrying the train, as tall as a knight and in the way like one).
            /// </summary>
            public Caped Cape(Character ch, int tiles, bool rigid = false)
            {
                var piece = EngineHost.CreatePrefab(rigid ? "RigidCape" : "ClothCape");
                if (rigid)
                {
                    piece.Add<RigidCapeTile>("_LocalCoordinatesSize", new Vector3Int(0, 2, 0), "_GridBoxAlignment", Vector3Int.one,
                        "_HasVerticalLayer", true, "_IsObstacle", true, "_SupportsTileAbove", true,
                        "CharacterAnimator", piece.Add<Animator>(), "AudioPlayer", piece.Add<AudioSourcePlayer>(), "Sounds", A.KnightSounds,
                        "HopAnimationTrigger", "Hop", "CantMoveAnimationTrigger", "CantMove");
                    piece.Add<DontMoveToUnsupportedTile>();
                }
                else
                {
                    piece.Add<ClothCapeTile>("_LocalCoordinatesSize", Vector3Int.zero, "_GridBoxAlignment", Vector3Int.one,
                        "_HasVerticalLayer", true, "PiecePrefabs", ClothPieces());
                    piece.Add<CoversPuddles>();
                }
                // The metal knight's cape comes with the knight; a level may set its length.
                var caped = ch.GetComponent<Caped>();
                if (caped == null) caped = ch.gameObject.Add<Caped>();
                Set(caped, "CapePieceOffsets", Enumerable.Repeat(new Vector2Int(0, -1), tiles).ToList());
                return Set(caped, "CapePrefab", piece);
            }

            CapePiecePrefabConfig Pieces;

            /// <summary>The cloth meshes: one flat strip (z from -0.5 to 0.5) serves every piece shape.</summary>
            CapePiecePrefabConfig ClothPieces()
            {
                if (Pieces != null) return Pieces;
                var strip = new Mesh
                {
                    name = "CapeStrip",
                    vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f) },
                    normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up },
                    uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
                    triangles = new[] { 0, 2, 1, 1, 2, 3 },
                };
                var go = EngineHost.CreatePrefab("CapePiece");
                go.Add<MeshFilter>().sharedMesh = strip;
                go.Add<MeshRenderer>().sharedMaterial = GameAssets.Mat("KnightCape");
                Pieces = Asset<CapePiecePrefabConfig>("CapePieces", "PieceStraight", go, "PieceEnd", go, "PieceStraight_TornBack", go,
                    "PieceStraight_TornFront", go, "PieceEnd_TornFront", go, "PieceStraight_TornFront_TornBack", go);
                return Pieces;
            }

            /// <summary>A wall standing on one edge of a tile ('N', 'S', 'E' or 'W'), between two tiles.</summary>
            public Wall EdgeWall(int col, int row, char side, int height = 4)
            {
                var offset = side switch { 'N' => new Vector2(0, 0.5f), 'S' => new Vector2(0, -0.5f), 'E' => new Vector2(0.5f, 0), _ => new Vector2(-0.5f, 0) };
                var go = Place("EdgeWall", col + offset.x, row + offset.y);
                var size = side == 'N' || side == 'S' ? new Vector3Int(2, height, 0) : new Vector3Int(0, height, 2);
                return go.Add<Wall>("_LocalCoordinatesSize", size, "_GridBoxAlignment", new Vector3Int(0, 1, 0));
            }
        }
    }
}
