/*
 * Builds a level's look into the scene under Root, then reads that look back as text. `Look` turns
 * the ground table into tile prefabs, adds water, scaffold visuals, environment and
 * render-settings helpers and decorations, and sets up a disabled top-down silhouette camera. It
 * feeds the silhouette camera's matrix to the water and the ground, then dresses every knight. It
 * needs Root to already hold the GroundTiles child, the level objects and the characters.
 * Materials are cached by name, so every request for one name shares one instance.
 * `LookReport.Report` collects keyed lines from the last initialized level and writes only those
 * whose value changed since its previous call.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalmeTec;
using UnityEngine;
using UnityEngine.Rendering;
using static Example.Kit;

namespace Example
{
    public static partial class Levels
    {
        public sealed partial class Builder
        {
            /// <summary>
            /// The level's look, as the scene and its prefabs hold it: the ground tile sets, water,
            /// environment and render settings, decorations, the silhouette camera, and each
            /// knight's body, feather and cape cloth.
            /// </summary>
            public void Look()
            {
                // One shader object serves the ground tiles, the pebble tile and the ground's
                // matrix user; `Tile` passes its name to `Material`.
                var tileShader = Shader.Find("CalmeTec/AutoTileGround");
                // If Root has no GroundTiles child, `Find` returns null and this line throws
                // before anything else is built.
                var ground = Root.Find("GroundTiles").gameObject;
                Set(GroundConfig, "_GenerateRotationsForAll", true);
                // Each key of `GroundTiles` becomes one tile prefab, in the dictionary's
                // enumeration order.
                Set(GroundConfig, "_Tiles", GroundTiles.Select(t => Tile(t.Key, tileShader)).ToList());
                // The pebble tile is not in `GroundTiles`, so `Tile` names its material after the
                // text following the dash, "MudPebbles".
                var pebbles = Asset<AutoTilePlanePrefabConfig>("PebbleTiles", "_Tiles", new[] { Tile("M_M_M_M-MudPebbles", tileShader) });

                // The plane is centred over the grid and sits just below y 0. For example, with 8
                // columns and 6 rows it is at x 3.5, z 2.5.
                var water = Obj("WaterPlane", Root).At((Cols - 1) / 2f, -0.1f, (Rows - 1) / 2f);
                water.Add<MeshFilter>();
                // The cached "Water" material is shared, so calling `Look` again overwrites the
                // same instance's values.
                var waterMaterial = Material("Water", "CalmeTec/Water");
                waterMaterial.SetColor("_WaterColor", new Color(0.1f, 0.3f, 0.5f, 0.8f));
                waterMaterial.SetVector("_WaveAmplitude", new Vector4(0.05f, 0.03f, 0.02f, 0.01f));
                waterMaterial.SetFloat("_WaveSpeed", 1f);
                water.Add<MeshRenderer>().sharedMaterial = waterMaterial;
                water.Add<WaterMesh>();
                // This matrix user is handed to the silhouette renderer further down, which is how
                // the water receives the silhouette view-projection.
                var waterUser = water.Add<CameraMatrixUser>();

                var structures = Obj("Structures", Root);
                // This search covers only active objects and matches on exact GameObject names. A
                // Platform gets a top piece one unit above its base, an EdgeWall gets a fence, and
                // every other object is ignored.
                foreach (var obj in Root.GetComponentsInChildren<LevelObject>())
                {
                    if (obj.name == "Platform")
                    {
                        Visual("ScaffoldTop", structures.transform, obj.transform.position + Vector3.up, "ScaffoldTopUV");
                        Visual("ScaffoldBottom", structures.transform, obj.transform.position, "ScaffoldBottom");
                    }
                    else if (obj.name == "EdgeWall")
                    {
                        Visual("ScaffoldFence", structures.transform, obj.transform.position, "ScaffoldFence");
                    }
                }
                // The textures are blank and carry only a name. The pebble tile set goes in as the
                // only extra tile set.
                Obj("Environment", Root).Add<EnvironmentMaterials>("WaterColor", new Color(0.2f, 0.45f, 0.6f, 1f),
                    "MudTexture", new Texture2D { name = "MudDark" }, "FloorTexture", new Texture2D { name = "StoneMossy" },
                    "BlendStoneTexture", new Texture2D { name = "BlendStoneMossy" }, "LevelEdgeMaterial", Material("LevelEdgeGrass", "CalmeTec/AutoTileGround"),
                    "ScaffoldTopMaterial", Material("ScaffoldTopDark", "Standard"), "ScaffoldFenceMaterial", Material("ScaffoldFenceDark", "Standard"),
                    "ExtraTileSets", new[] { pebbles });
                // Every value is passed as a name/value pair. The skybox material is cached under
                // "SkyboxDawn" like every other material.
                Obj("RenderSettings", Root).Add<SceneRenderSettingsHelper>("ApplyOnStart", true, "Skybox", Material("SkyboxDawn", "Skybox/Cubemap"),
                    "AmbientMode", AmbientMode.Trilight, "SkyColor", new Color(0.6f, 0.7f, 0.9f, 1f), "EquatorColor", new Color(0.5f, 0.5f, 0.45f, 1f),
                    "GroundColor", new Color(0.2f, 0.18f, 0.15f, 1f), "AmbientIntensity", 1.2f, "ReflectionIntensity", 0.8f, "ReflectionResolution", 64);

                // This creates the Sun and the Decorations objects before the silhouette camera
                // exists.
                Decorations();

                // The silhouette camera bakes the scene from above; the water and the ground tiles read its view-projection.
                var silhouetteCam = Obj("SilhouetteCamera", Root).At((Cols - 1) / 2f, 10, (Rows - 1) / 2f);
                // Turning 90° about x points the camera straight down from a height of 10 over the
                // grid centre.
                silhouetteCam.transform.rotation = Quaternion.Euler(90, 0, 0);
                // A disabled camera is not rendered by Unity's normal camera loop.
                silhouetteCam.Add<Camera>().enabled = false;
                // The target is 512×512 ARGB32 with no depth buffer.
                var silhouette = silhouetteCam.Add<BlurredSilhouetteRenderer>("TargetTexture", new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32) { name = "SilhouetteMap" },
                    "_CameraMatrixUsers", new[] { waterUser });
                silhouetteCam.Add<AutoRenderBaker>();
                // The ground gets its matrix by pointing at the silhouette renderer, while the
                // water gets it through the renderer's user list.
                ground.Add<AutoTilePlaneCameraMatrixUser>("Shader", tileShader, "MatrixProvider", silhouette);

                // Passing `true` includes inactive characters, so they are dressed too.
                foreach (var ch in Root.GetComponentsInChildren<Character>(true)) Dress(ch);
            }

            /// <summary>Ground tiles by their clockwise corner ids (F floor, M mud, W water) and the material each shows.</summary>
            static readonly Dictionary<string, string> GroundTiles = new Dictionary<string, string>
            {
                ["F_F_F_F-GroundStone"] = "GroundStone", ["F_F_F_F-GroundStoneCracked"] = "GroundStoneCracked", ["M_M_M_M-Mud"] = "Mud",
                ["F_F_M_M-BlendStoneEdge"] = "BlendStone", ["F_M_M_M-BlendStoneCorner"] = "BlendStone", ["M_F_F_F-BlendStoneInner"] = "BlendStone",
                ["F_M_F_M-BlendStoneCross"] = "BlendStone", ["F_F_W_W-LevelEdge"] = "LevelEdge", ["F_W_W_W-LevelEdgeCorner"] = "LevelEdge",
                ["W_F_F_F-LevelEdgeInner"] = "LevelEdge", ["M_M_W_W-MudEdge"] = "MudEdge", ["M_W_W_W-MudEdgeCorner"] = "MudEdge", ["W_M_M_M-MudEdgeInner"] = "MudEdge",
            };

            /// <summary>
            /// Holds the materials made by `Material`, keyed by material name alone.
            /// </summary>
            readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();

            /// <summary>
            /// The first call for a name creates the material; later calls with that name return it
            /// whatever shader they ask for. `Shader.Find` is only reached on that first call.
            /// </summary>
            Material Material(string name, string shader)
            {
                if (!Materials.TryGetValue(name, out var m)) Materials[name] = m = new Material(Shader.Find(shader)) { name = name };
                return m;
            }

            /// <summary>A blank tile prefab named by its corner ids, showing its material.</summary>
            PlaneTileConfig Tile(string name, Shader shader)
            {
                // The prefab keeps the full key, corner ids included, as its name.
                var prefab = EngineHost.CreatePrefab(name);
                prefab.Add<MeshFilter>().sharedMesh = new Mesh { name = "GroundTile" };
                // This takes the text after the first dash. For "F_M_M_M-BlendStoneCorner" that is
                // "BlendStoneCorner", but the table lookup on the next line wins and gives
                // "BlendStone". With no dash, `IndexOf` returns -1 and the whole name is kept.
                var kind = name.Substring(name.IndexOf('-') + 1);
                prefab.Add<MeshRenderer>().sharedMaterial = Material(GroundTiles.TryGetValue(name, out var m) ? m : kind, shader.name);
                var tile = new PlaneTileConfig();
                return Set(tile, "_Prefab", prefab);
            }

            /// <summary>
            /// Each visual gets its own empty mesh named after it. Its material comes from the
            /// shared cache, with "Standard" as the default shader.
            /// </summary>
            GameObject Visual(string name, Transform parent, Vector3 position, string material, string shader = "Standard")
            {
                var go = Obj(name, parent);
                go.transform.position = position;
                go.Add<MeshFilter>().sharedMesh = new Mesh { name = name };
                go.Add<MeshRenderer>().sharedMaterial = Material(material, shader);
                return go;
            }

            /// <summary>
            /// The decorations the generator placed around the ground (corner rocks and tufts, a
            /// scattered banner), each jittered by its random offset, lit by the sun's direction.
            /// </summary>
            void Decorations()
            {
                // One jitter config is shared by all three decoration prefabs: x and z offsets
                // scaled by 0.15 and a y rotation scaled by 180.
                var jitter = Asset<RandomRotationAndOffsetConfig>("DecorationJitter", "_XOffsetMult", 0.15f, "_ZOffsetMult", 0.15f, "_YRotationMult", 180f);
                // Each prefab gets a Decoration-shader material named after itself, so the rock,
                // tuft and banner materials are separate cache entries.
                GameObject Prefab(string name)
                {
                    var p = EngineHost.CreatePrefab(name);
                    p.Add<MeshFilter>().sharedMesh = new Mesh { name = name };
                    p.Add<MeshRenderer>().sharedMaterial = Material(name, "CalmeTec/Decoration");
                    p.Add<RandomRotationAndOffset>("Config", jitter);
                    return p;
                }
                var rock = Prefab("Rock");
                var tuft = Prefab("Tuft");
                var banner = Prefab("Banner");
                // The trigger has to exist on the animator before the loop component is told to
                // fire "Wave", here every 2 units of its interval.
                var animator = banner.Add<Animator>();
                animator.AddParameter("Wave", AnimatorControllerParameterType.Trigger);
                banner.Add<LoopAnimationTrigger>("Animator", animator, "Trigger", "Wave", "Interval", 2f);

                var sun = Obj("Sun", Root);
                // The sun is pitched 50° down and turned -30° about y. Its transform is what
                // `SetSunDirectionOnMaterials` reads.
                sun.transform.rotation = Quaternion.Euler(50, -30, 0);
                sun.Add<Light>();
                var decorations = Obj("Decorations", Root);
                // Rocks may appear on outer corners with probability 0.5 and tufts on inner
                // corners with 0.3. Exactly one banner is scattered, since its minimum and maximum
                // count are both 1.
                decorations.Add<DecorationGenerator>("OuterCornerDecorationConfigs", new[] { Asset<CornerDecorationConfig>("RockCorner", "_Prefab", rock, "_Probability", 0.5f) },
                    "InnerCornerDecorationConfigs", new[] { Asset<CornerDecorationConfig>("TuftCorner", "_Prefab", tuft, "_Probability", 0.3f) },
                    "ScatterDecorationConfigs", new[] { Asset<DecorationConfig>("Banners", "_Prefab", banner, "_MinCount", 1, "_MaxCount", 1) });
                decorations.Add<SetSunDirectionOnMaterials>("Sun", sun.transform);
                // These instances are placed directly and renamed so "(Clone)" does not appear.
                // With 8 columns and 6 rows, the rocks land at (-0.5, -0.5) and (7.5, 5.5), the
                // tuft at (7.5, -0.5) and the banner at (-1, 3).
                Object.Instantiate(rock, new Vector3(-0.5f, 0, -0.5f), Quaternion.identity, decorations.transform).name = "Rock";
                Object.Instantiate(rock, new Vector3(Cols - 0.5f, 0, Rows - 0.5f), Quaternion.identity, decorations.transform).name = "Rock";
                Object.Instantiate(tuft, new Vector3(Cols - 0.5f, 0, -0.5f), Quaternion.identity, decorations.transform).name = "Tuft";
                Object.Instantiate(banner, new Vector3(-1f, 0, Rows / 2f), Quaternion.identity, decorations.transform).name = "Banner";
            }

            /// <summary>
            /// A knight as its prefab dresses it: body and feather renderers with the placeholder
            /// materials its CharacterMaterials swap, a feather root following the head, and waving
            /// cape cloth.
            /// </summary>
            void Dress(Character ch)
            {
                // An existing Body child is reused; otherwise one is created.
                var body = ch.transform.Find("Body") ?? Obj("Body", ch.transform).transform;
                var mesh = Obj("Knight_Body", body);
                mesh.Add<MeshFilter>().sharedMesh = new Mesh { name = "Knight" };
                // Slot order matters: `LookReport` reads slot 0 as the cape colour and slot 1 as
                // the helmet colour.
                mesh.Add<MeshRenderer>().sharedMaterials = new[] { GameAssets.Mat("KnightCape"), GameAssets.Mat("KnightMetal") };
                // FeatherRoot hangs from the character itself, not from the head. Following the
                // head is left to `FeatherController`.
                var feather = Obj("FeatherRoot", ch.transform);
                var featherMesh = Obj("Knight_Feather", feather.transform);
                featherMesh.Add<MeshFilter>().sharedMesh = new Mesh { name = "Feather" };
                featherMesh.Add<MeshRenderer>().sharedMaterial = GameAssets.Mat("Feather");

                var head = ch.GetComponent<HeadTurner>();
                var headTransform = body.Find("Head");
                // Without a HeadTurner, or without a Head under Body, the feather root stays where
                // it was made and gets no controller.
                if (head != null && headTransform != null)
                {
                    // The anchor sits 0.25 above the head and becomes the point the head turner
                    // positions its physics root from.
                    var anchor = Obj("FeatherAnchor", headTransform).At(0, 0.25f, 0);
                    Set(head, "PhysicsRootPositioning", anchor.transform);
                    Set(head, "PhysicsRootRelativeTo", ch.transform);
                    ch.gameObject.Add<FeatherController>("CharacterRoot", ch.transform, "HeadTurner", head, "PhysicsRoot", feather.transform);
                }

                // This applies only to a cloth cape prefab that has no `VeilAnimationController`
                // yet. The component goes on the shared prefab, so knights sharing that prefab add
                // it once.
                if (ch.GetComponent<Caped>() is Caped caped && Get(caped, "CapePrefab") is GameObject cape
                    && cape.GetComponent<ClothCapeTile>() != null && cape.GetComponent<VeilAnimationController>() == null)
                {
                    cape.Add<VeilAnimationController>();
                }
            }
        }
    }

    /// <summary>
    /// The host's view of the level's look: `[look]` lines for what the project's look code
    /// computed, each printed when it changes (all of them again when a level loads).
    /// </summary>
    public sealed class LookReport
    {
        /// <summary>
        /// Holds the value last printed for each key. Keys whose value went back to neutral are
        /// removed.
        /// </summary>
        readonly Dictionary<string, string> Last = new Dictionary<string, string>();
        /// <summary>
        /// Used to detect a new level, which clears `Last` so every line prints again.
        /// </summary>
        Level LastLevel;

        /// <summary>
        /// Uses the invariant culture, so 0.5 always prints as "0.50" whatever the machine's
        /// locale.
        /// </summary>
        static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
        static string C(Color c) => $"({F(c.r)}, {F(c.g)}, {F(c.b)}, {F(c.a)})";
        /// <summary>
        /// Gives the ground-plane position only, as x and z.
        /// </summary>
        static string At(Vector3 v) => $"({F(v.x)}, {F(v.z)})";
        /// <summary>
        /// Gives the heading in degrees from +z towards +x, in the range 0 to 360. Facing +x gives
        /// 90; facing -x gives atan2 = -90, +360, which yields 270.
        /// </summary>
        static float Yaw(Transform t) { var f = t.rotation * Vector3.forward; return (Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg + 360) % 360; }

        public void Report(TextWriter output)
        {
            var level = Level.LastInitializedLevel;
            // A switch to null also clears, so the next level's lines all print once.
            if (level != LastLevel) { Last.Clear(); LastLevel = level; }
            if (level == null || level.AllCharacters == null) return;
            // Each entry holds a key, a value and an optional neutral value. A neutral value is
            // not printed for a key not yet seen, and once printed it erases the key.
            var now = new List<(string key, string value, string neutral)>();
            void Line(string key, string value, string neutral = null) => now.Add((key, value, neutral));
            var root = level.transform;

            var ground = root.Find("GroundTiles");
            if (ground != null)
            {
                // Tiles are grouped by name without "(Clone)" and sorted, giving output such as
                // "F_F_F_F-GroundStone x12".
                var kinds = ground.Cast<Transform>().GroupBy(t => t.name.Replace("(Clone)", "")).OrderBy(g => g.Key);
                Line("ground tiles", string.Join(", ", kinds.Select(g => $"{g.Key} x{g.Count()}")));
                // Renderers group by material name plus the host block's base-map texture when
                // there is one.
                var looks = ground.GetComponentsInChildren<Renderer>().GroupBy(r => r.sharedMaterial.name.Replace(" (Instance)", "")
                    + (r.HostBlockValue("_BaseMap") is Texture t ? " with " + t.name : "")).OrderBy(g => g.Key);
                Line("ground materials", string.Join(", ", looks.Select(g => $"{g.Key} x{g.Count()}")));
            }

            var water = root.Find("WaterPlane");
            if (water != null)
            {
                var mesh = water.GetComponent<MeshFilter>().sharedMesh;
                var m = water.GetComponent<Renderer>().sharedMaterial;
                Line("water", $"{mesh.vertices.Length} vertices, {F(mesh.bounds.size.x)} x {F(mesh.bounds.size.z)} around {At(water.position)}, "
                    + $"colour {C(m.GetColor("_WaterColor"))}, wave speed {F(m.HostValue("_WaveSpeed") as float? ?? 0)}");
            }
            var structures = root.Find("Structures");
            // An empty Structures object adds no line, so the key is dropped from `Last`.
            if (structures != null && structures.childCount > 0)
            {
                Line("structures", string.Join(", ", structures.GetComponentsInChildren<Renderer>().GroupBy(r => r.sharedMaterial.name).Select(g => $"{g.Key} x{g.Count()}")));
            }
            // This line is always added. A missing skybox or custom reflection prints as an empty
            // name.
            Line("render settings", $"skybox {RenderSettings.skybox?.name}, ambient {RenderSettings.ambientMode} sky {C(RenderSettings.ambientSkyColor)} x{F(RenderSettings.ambientIntensity)}, "
                + $"reflection {RenderSettings.defaultReflectionMode} {RenderSettings.customReflection?.name} {RenderSettings.customReflection?.width}px x{F(RenderSettings.reflectionIntensity)}");

            var decorations = root.Find("Decorations");
            if (decorations != null)
            {
                Line("decorations", string.Join(", ", decorations.Cast<Transform>().Select(t => $"{t.name} at {At(t.position)} turned {Yaw(t):0}°")));
                // `OfType` skips materials with no vector `_SunDirection`. `Distinct` collapses
                // identical directions into one entry.
                var sun = decorations.GetComponentsInChildren<Renderer>().Select(r => r.sharedMaterial.HostValue("_SunDirection")).OfType<Vector4>().Select(v => V(new Vector3(v.x, v.y, v.z))).Distinct();
                Line("sun direction on decorations", string.Join(", ", sun));
                foreach (var loop in decorations.GetComponentsInChildren<LoopAnimationTrigger>())
                {
                    var triggers = loop.GetComponent<Animator>().HostTriggers;
                    // Only the first recorded trigger is shown.
                    if (triggers.Count > 0) Line(loop.name + " animation", "loops " + triggers[0]);
                }
            }

            var silhouette = root.GetComponentInChildren<BlurredSilhouetteRenderer>();
            if (silhouette != null)
            {
                // This counts renderers whose `_CameraVP` equals the silhouette's current matrix
                // exactly. A stale matrix is not counted.
                var users = root.GetComponentsInChildren<MeshRenderer>().Count(r => r.sharedMaterial?.HostValue("_CameraVP") is Matrix4x4 vp && vp.Equals(silhouette.CameraVP));
                Line("silhouette", $"baked {silhouette.GetComponent<Camera>().HostRenderCount}x, {users} renderers use its view-projection");
            }

            foreach (var ch in level.AllCharacters)
            {
                // The path matches what `Dress` builds.
                var body = ch.transform.Find("Body/Knight_Body")?.GetComponent<Renderer>();
                var feather = ch.transform.Find("FeatherRoot");
                var plume = feather?.GetComponentInChildren<Renderer>(true);
                if (body != null && plume != null)
                {
                    var mats = body.sharedMaterials;
                    Line(ch.name + " colours", $"cape {C(mats[0].GetColor("_BaseColor"))}, helmet {C(mats[1].GetColor("_BaseColor"))}, "
                        + $"feather {C(plume.sharedMaterial.GetColor("_BaseColor"))}");
                }
                var head = ch.GetComponent<HeadTurner>();
                var headTransform = ch.transform.Find("Body/Head");
                if (head != null && headTransform != null)
                {
                    // The angle is rounded to the nearest 5°, so 37° gives 7.4, rounded to 7,
                    // times 5 = 35. The neutral value "straight" is silent until a first glance
                    // has been printed.
                    Line(ch.name + " head", head.CurrentGlanceState == HeadTurner.GlanceState.None ? "straight"
                        : $"glance {head.CurrentGlanceState}, turned {Mathf.Round(Quaternion.Angle(headTransform.rotation, ch.transform.rotation) / 5) * 5:0}°", "straight");
                }
                if (feather != null) Line(ch.name + " feather", "at " + ch.transform.InverseTransformPoint(feather.position).ToString("0.0") + " from the knight");
                if (ch.CharacterAnimator != null && ch.CharacterAnimator.HostTriggers.Contains("RandomIdleTrigger"))
                {
                    Line(ch.name + " idle", "variant " + ch.CharacterAnimator.HostValue("Idle"));
                }

                var pieces = new List<string>();
                // Walks the cape's linked pieces, stopping after 20 collected entries. Rigid
                // pieces and empty meshes are skipped.
                for (var tile = ch.Cape?.NextCapePiece; tile != null && pieces.Count < 20; tile = tile.NextCapePiece)
                {
                    if (!(tile is ClothCapeTile)) continue;
                    var cloth = tile.transform.Find("Transformed cape");
                    var verts = cloth.GetComponent<MeshFilter>().sharedMesh.vertices;
                    if (verts.Length == 0) continue;
                    var mat = cloth.GetComponent<Renderer>().sharedMaterial;
                    // Shows the world x and z of the first and last vertices plus the two wave
                    // amplitudes.
                    pieces.Add($"{verts.Length} vertices {At(cloth.TransformPoint(verts[0]))}..{At(cloth.TransformPoint(verts[verts.Length - 1]))} "
                        + $"waves {F(mat.HostValue("_WaveAmplitude0") as float? ?? 0)}/{F(mat.HostValue("_WaveAmplitude1") as float? ?? 0)}");
                }
                if (pieces.Count > 0) Line(ch.name + " cape cloth", string.Join("; ", pieces));
            }

            var seen = new HashSet<string>();
            foreach (var (key, value, neutral) in now)
            {
                seen.Add(key);
                Last.TryGetValue(key, out var before);
                // A line is skipped if it equals the last printed value, or if the key is new and
                // the value is neutral. For example: "straight" on the first call is skipped, then
                // "glance Left, turned 35°" prints and is stored, then "straight" prints once and
                // the key is forgotten.
                if (before == value || (before == null && value == neutral)) continue;
                output.WriteLine($"[look] {key}: {value}");
                if (value == neutral) Last.Remove(key);
                else Last[key] = value;
            }
            // Keys not produced this call are dropped, so a line that disappears and comes back
            // prints again.
            foreach (var gone in Last.Keys.Where(k => !seen.Contains(k)).ToList()) Last.Remove(gone);
        }
    }
}
