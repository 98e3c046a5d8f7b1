/*
 * Bends a cloth cape piece along its path by rebuilding a mesh, and swaps the piece's shape when
 * the cape tears. Awake turns each prefab mesh into a copy whose vertex z runs from 0 to 1 along
 * the piece and is sorted by z. These copies are cached for all tiles by source mesh id. Path
 * changes, tears and move animation frames only set MeshGeometryNeedsUpdate; LateUpdate then
 * rebuilds the mesh once and sends dirt and disappearance values to the material. Moves check for
 * a tearing object at the pivot level and tear the tile instead of moving it.
 */
using System.Collections.Generic;
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;
using Grid = CalmeTec.Grid3;

public class ClothCapeTile : CapeTile
{
    [SerializeField]
    private PlayableEffect TearFrontEffect;

    [SerializeField]
    private CapePiecePrefabConfig PiecePrefabs;

    /// <summary>
    /// Source meshes loaded in Awake from the prefab config; each stays null when its prefab is
    /// missing or there is no config.
    /// </summary>
    private Mesh PieceStraight = null;
    private Mesh PieceEnd = null;
    private Mesh PieceStraight_TornBack = null;
    private Mesh PieceStraight_TornFront = null;
    private Mesh PieceEnd_TornFront = null;
    private Mesh PieceStraight_TornFront_TornBack = null;

    private VeilAnimationController VeilAnimationController;

    /// <summary>
    /// Child filter holding the bent mesh; it exists only when PiecePrefabs was set in Awake.
    /// </summary>
    private MeshFilter CurrentTransformedPiece;
    private MeshRenderer CurrentTransformedRenderer;

    /// <summary>
    /// Scales each vertex's sideways (x) offset in UpdateMesh; set in OnSpawned.
    /// </summary>
    private float ClothWidthMultiplier = 1f;
    /// <summary>
    /// Several changes in one frame set this flag, so LateUpdate rebuilds the mesh only once.
    /// </summary>
    private bool MeshGeometryNeedsUpdate = false;

    /// <summary>
    /// World height sent to the shader each frame (plus 0.05); stays at -10 until
    /// SetDirtyWorldCoordinatesFrom finds mud.
    /// </summary>
    private float DirtyWorldCoordinates = -10f;

    private float Disappearance = 0f;

    /// <summary>
    /// Static, so every tile shares one processed copy per source mesh instance id; entries are
    /// never removed.
    /// </summary>
    private static Dictionary<int, Mesh> SortedMeshCache = null;

    public bool TornFromFront { get; set; }
    public bool TornFromBack { get; set; }

    public override Vector3Int GroundLevelGridCoordinates
    {
        get
        {
            return GridPivot + Vector3Int.down * ClothCapeVerticalOffset;
        }
    }

    public override bool VisibleFrontPositionControlsAnimation
    {
        get
        {
            return true;  
        }
    }

    protected override void OnCapeMaterialChanged()
    {
        if (CurrentTransformedPiece != null)
        {
            if (CapeMaterial != null)
            {
                CurrentTransformedPiece.GetComponent<MeshRenderer>().material = CapeMaterial;
            }

            // A black CapeColor is skipped, so black works as "no tint" and leaves the material's
            // colour unchanged.
            if (CapeColor != Color.black)
            {
                CurrentTransformedPiece.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", CapeColor);
            }
        }       
    }

    /// <summary>
    /// Expects a MeshFilter on the prefab root; a null prefab returns null and leaves the cache
    /// untouched.
    /// </summary>
    private Mesh GetMeshFromPrefab(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        if (SortedMeshCache == null)
        {
            SortedMeshCache = new Dictionary<int, Mesh>();
        }

        Mesh originalMesh = prefab.GetComponent<MeshFilter>().sharedMesh;

        if (SortedMeshCache.ContainsKey(originalMesh.GetInstanceID()))
        {
            return SortedMeshCache[originalMesh.GetInstanceID()];
        }

        Mesh instantiatedMesh = Instantiate(originalMesh);

        // Moves z by 0.5 and clamps it to 0..1 so it can be used directly as a lerp factor along
        // the path (z = -0.5 becomes 0, z = 0.5 becomes 1). Snapping to 0.002 lets vertices of one
        // cross-section share an exact z.
        instantiatedMesh.RepositionVertices(
            (Vector3 vec) => new Vector3(vec.x, vec.y, Mathf.Clamp01((vec.z + 0.5f).RoundToPrecision(0.002f)))
        );

        // Sorting puts equal z values next to each other, so UpdateMesh computes the path frame
        // again only when the section changes.
        instantiatedMesh.SortVertices(vec => vec.z);

        SortedMeshCache[originalMesh.GetInstanceID()] = instantiatedMesh;
        return instantiatedMesh;
    }

    protected override void Awake()
    {
        base.Awake();

        VeilAnimationController = GetComponent<VeilAnimationController>();

        if (PiecePrefabs != null)
        {
            PieceStraight = GetMeshFromPrefab(PiecePrefabs.PieceStraight);
            PieceEnd = GetMeshFromPrefab(PiecePrefabs.PieceEnd);
            PieceStraight_TornBack = GetMeshFromPrefab(PiecePrefabs.PieceStraight_TornBack);
            PieceStraight_TornFront = GetMeshFromPrefab(PiecePrefabs.PieceStraight_TornFront);
            PieceEnd_TornFront = GetMeshFromPrefab(PiecePrefabs.PieceEnd_TornFront);
            PieceStraight_TornFront_TornBack = GetMeshFromPrefab(PiecePrefabs.PieceStraight_TornFront_TornBack);

            var prefInstance = new GameObject("Transformed cape");
            prefInstance.layer = LayerMask.NameToLayer("NoFoamMap");
            prefInstance.transform.SetParent(this.transform, false);
            CurrentTransformedPiece = prefInstance.AddComponent<MeshFilter>();
            // The mesh is rebuilt during moves, so it is marked dynamic; reading .mesh here also
            // gives the new filter its own mesh.
            CurrentTransformedPiece.mesh.MarkDynamic();
            CurrentTransformedRenderer = prefInstance.AddComponent<MeshRenderer>();
            // The material comes from the PieceStraight prefab, so the config needs that prefab
            // even if other variants are used.
            CurrentTransformedRenderer.material = PiecePrefabs.PieceStraight.GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }       
    }

    public override LevelObjectState InitStateFromTransform()
    {
        Vector3Int pathFront;
        Vector3Int pathBack;

        InitPathBackAndFront(out pathFront, out pathBack);

        Vector3Int gridCoordinates = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);

        Vector2Int direction = pathFront.ToClampedTopDownDirection();
        // The first coordinate argument is raised by ClothCapeVerticalOffset, and the unraised
        // coordinates are passed again further on.
        return new CapeTileState(this, gridCoordinates + Vector3Int.up * this.ClothCapeVerticalOffset, direction, 0.5f, 0, gridCoordinates, NextCapePiece, Puller, pathFront, pathBack, false, false);
    }

    protected override void UpdateVisiblePathFromState(CapeTileState state, LevelState levelState)
    {
        base.UpdateVisiblePathFromState(state, levelState);
        // The rebuild waits for LateUpdate, after the base class has updated the path.
        MeshGeometryNeedsUpdate = true;
    }

    public override void OnSpawned(Caped caped, CapePuller capePuller, int indexInCape, CharacterMaterials materials, int verticalLayerReserveOrder, float clothWidthMultiplier)
    {
        base.OnSpawned(caped, capePuller, indexInCape, materials, verticalLayerReserveOrder, clothWidthMultiplier);
        this.ClothWidthMultiplier = clothWidthMultiplier;
        if (VeilAnimationController != null)
        {
            VeilAnimationController.WaveWeightFront = 1f;
            // The back edge waves only when the next piece is also cloth; a rigid or missing next
            // piece keeps that edge still.
            VeilAnimationController.WaveWeightBack = NextCapePiece != null && NextCapePiece is ClothCapeTile ? 1f : 0f;
            // Matches the uv2.y that UpdateMesh writes (2 - z + IndexInCape). For index 0, uv2.y
            // spans 1..2 and this offset is 1. For index 1, it spans 2..3 and the offset is 2.
            VeilAnimationController.UV2YStartOffset = (this.IndexInCape + 1);
            VeilAnimationController.Renderer = CurrentTransformedRenderer;
        }
        if (TearFrontEffect != null)
        {
            // Only particle systems named "CapeParticles" take the tear colour; the others keep
            // their own.
            var ParticleSystems = TearFrontEffect.GetComponentsInChildren<ParticleSystem>();
            foreach (var PartSys in ParticleSystems)
            {
                if (PartSys.name == "CapeParticles")
                {
                    var main = PartSys.main;
                    main.startColor = materials.CapeTearParticleColor;
                }
            }
            // After reparenting to the level, the effect no longer follows this tile's transform.
            TearFrontEffect.transform.parent = Level.transform;
        }
    }

    /// <summary>
    /// End meshes are used only when there is no next piece and the back is not torn; a torn back
    /// always uses a straight variant. Example: no next piece, torn front only gives
    /// PieceEnd_TornFront. Only the torn-front straight case falls back to PieceStraight when its
    /// mesh is missing.
    /// </summary>
    private Mesh PickSourceMesh()
    {
        if (PiecePrefabs == null)
        {
            return null;
        }

        if (NextCapePiece == null && !TornFromBack)
        {
            if (TornFromFront)
            {
                return PieceEnd_TornFront;
            }
            return PieceEnd;
        }
        if (!TornFromBack && !TornFromFront)
        {
            return PieceStraight;
        }
        if (TornFromBack && !TornFromFront)
        {
            return PieceStraight_TornBack;
        }
        if (TornFromFront && !TornFromBack)
        {
            if (PieceStraight_TornFront != null)
            {
                return PieceStraight_TornFront;
            }
            Debug.LogError("Did not find TornFront mesh");
            return PieceStraight;
        }
        return PieceStraight_TornFront_TornBack;
    }

    /// <summary>
    /// A path with several child segments is cut down to this tile's back..front span and then
    /// covers 0..1; otherwise the whole path is used with the tile's own T range.
    /// </summary>
    private Path3 GetPathForMesh(out float pathBackTToUse, out float pathFrontTToUse)
    {
        var pathToUse = this.Path;
        pathBackTToUse = this.PathBackT;
        pathFrontTToUse = this.PathFrontT;
        if (pathToUse.ChildSegmentsCount > 1)
        {
            pathToUse = pathToUse.SplitSubSection(pathBackTToUse, pathFrontTToUse, CapeTile.IgnoreTopSegmentLength);
            pathBackTToUse = 0f;
            pathFrontTToUse = 1f;
        }
        return pathToUse;
    }

    /// <summary>
    /// Each source vertex's z picks a point on the path, y moves it along the section's down axis,
    /// and x moves it sideways. Example: back T 0.2, front T 0.6 and z 0.25 give t = 0.3.
    /// </summary>
    private void UpdateMesh()
    {
        if (PiecePrefabs == null)
        {
            return;
        }

        if (Path.ChildSegmentsCount == 0)
        {
            return;
        }

        Mesh sourceMesh = PickSourceMesh();

        float pathBackTToUse, pathFrontTToUse; 
        var pathToUse = GetPathForMesh(out pathBackTToUse, out pathFrontTToUse);
       
        // Clearing first lets the new vertex array be smaller than the old triangle indices when
        // switching between variants.
        CurrentTransformedPiece.mesh.Clear();
        Vector3[] verts = sourceMesh.vertices;
        Vector3[] normals = sourceMesh.normals;

        Vector2[] newUv2s = new Vector2[sourceMesh.uv.Length];

        // Source z is always in 0..1, so this start value makes the first vertex compute the
        // frame.
        float lastZ = -1000f;

        Vector3 pos = Vector3.zero;
        Vector3 tangent = Vector3.zero;
        Vector3 sectionNormal = Vector3.zero;
        Vector3 sectionDown = Vector3.zero;
        Vector3 usedDown = Vector3.zero;
        
        for (int i = 0; i < verts.Length; i++) {
            float x = verts[i].x;
            float y = verts[i].y;
            float z = verts[i].z;
            if (z != lastZ)
            {
                lastZ = z;
                float t = Mathf.Lerp(pathBackTToUse, pathFrontTToUse, z);
                pos = pathToUse.GetPosition(t);
                tangent = pathToUse.GetTangent(t);
                // Sideways axis from the tangent and world up, then down from the tangent and that
                // sideways axis.
                sectionNormal = Path3.GetNormal(tangent, Vector3.up);
                sectionDown = -Path3.GetNormal(tangent, sectionNormal);
                usedDown = sectionDown;
                // End sections (z exactly 0 or 1, which the clamp in GetMeshFromPrefab can
                // produce) use world up for y instead of the tilted section axis.
                if (z == 1f || z == 0f)
                {
                    usedDown = Vector3.up;
                }
            }
            // Turns source normals into the same section frame as the positions; the width
            // multiplier is not applied to them.
            normals[i] = normals[i].x * sectionNormal + normals[i].y * sectionDown + normals[i].z * tangent; 
            verts [i] = pos + usedDown * y + x * sectionNormal * ClothWidthMultiplier;

            // Mirrors x and runs y backwards along the piece, shifted by the tile's cape index.
            // For index 2, z 0 gives 4 and z 1 gives 3.
            newUv2s[i] = new Vector2(-x, 2f - z + this.IndexInCape);
        }

        CurrentTransformedPiece.mesh.vertices = verts;
        CurrentTransformedPiece.mesh.normals = normals;
        CurrentTransformedPiece.mesh.uv = sourceMesh.uv;
        CurrentTransformedPiece.mesh.uv2 = newUv2s;
        // Triangles are set last so their indices are checked against the new vertex array.
        CurrentTransformedPiece.mesh.triangles = sourceMesh.triangles;
    }

    private bool WillTearCape(Grid3IntBox obj)
    {
        if (!LevelObject.WillTearCapeIfOnTop(obj))
        {
            return false;
        }

        // An object that can tear counts only if its bottom row is at this tile's pivot height;
        // one cell higher does not tear.
        if (obj.GridBounds.yMin == AppliedGridPivot.y)
        {
            return true;
        }

        return false;
    }

    protected override bool WillThisTileTearIfMoved()
    {
        return Level.AnyObjectIncludingCoordsMatches(AppliedGridPivot, WillTearCape);
    }

    public override void TearNextCapePiece()
    {
        base.TearNextCapePiece();
        // The next LateUpdate picks a torn-back variant.
        this.TornFromBack = true;
        MeshGeometryNeedsUpdate = true;
    }

    public override void UpdateCapeTileTransformAndMesh(LevelState levelState)
    {
        base.UpdateCapeTileTransformAndMesh(levelState);

        // Vertices are placed directly from path positions, so rotating the tile would turn the
        // bent mesh away from its path.
        transform.rotation = Quaternion.identity;
    }

    public override void ComputeCapeMoveEndState(LevelState startState, LevelState endState, LevelObjectState pullerStartState, LevelObjectState pullerEndState, Vector3Int endPullerBackCoordinates)
    {
        if (WillThisTileTearIfMoved())
        {
            // A tearing object at the pivot replaces the normal move with the tear-front end
            // state.
            this.ComputeTearFront(pullerEndState, endState);
        }
        else
        {
            base.ComputeCapeMoveEndState(startState, endState, pullerStartState, pullerEndState, endPullerBackCoordinates);
        }
    }

    public override void PlayTearFrontEffect(CapeTileState startState)
    {
        base.PlayTearFrontEffect(startState);
        TornFromFront = true;
        if (this.TearFrontEffect != null)
        {
            // The front position is refreshed from the start state before the effect is placed, so
            // it appears where the front was before the move.
            UpdateVisibleFrontWorldPosition(startState);
            this.TearFrontEffect.transform.position = VisibleFrontWorldPosition + Vector3.up * 0.025f;
            this.TearFrontEffect.transform.rotation = Quaternion.LookRotation(startState.PathFront);
            this.TearFrontEffect.Play();
        }
    }

    public override void OnCapeStartMove(LevelState levelStartState, LevelState levelEndState, LevelObjectState pullerEndState)
    {
        var startState = (levelStartState.GetStateForObject(this) as CapeTileState);
        var endState = (levelEndState.GetStateForObject(this) as CapeTileState);
        // A torn end state plays the effect and snaps the visible path to the end state. It skips
        // the base move start and the mud check.
        if (endState.TornFromFront)
        {
            PlayTearFrontEffect(startState);
            UpdateVisiblePathFromState(endState, levelEndState);
            return;
        }

        base.OnCapeStartMove(levelStartState, levelEndState, pullerEndState);
        // Dirt height is taken from the destination cell as the move begins.
        SetDirtyWorldCoordinatesFrom(endState.GridPivot);
    }

    public override void PerformCapeMoveAnimation(LevelState levelStartState, LevelState levelEndState, float horizontalProgress)
    {
        base.PerformCapeMoveAnimation(levelStartState, levelEndState, horizontalProgress);

        // Every animation step marks the mesh for a rebuild that follows the moving path.
        MeshGeometryNeedsUpdate = true;
    }

    internal override void AnimateDisappearance(float disappearance)
    {
        base.AnimateDisappearance(disappearance);
        // Kept until LateUpdate sends it to the material.
        this.Disappearance = disappearance;
    }

    public override void OnCapeFinishMoveAnimation(LevelState levelEndState)
    {
        base.OnCapeFinishMoveAnimation(levelEndState);
    }

    public void SetDirtyWorldCoordinatesFrom(Vector3Int coords)
    {
        // Without mud the old value stays, so a tile that leaves mud keeps its last dirt height.
        if (this.Level.TileHasMud(coords))
        {
            DirtyWorldCoordinates = Grid.GetWorldPositionFromGridCoordinates(coords).y + LevelObject.GetYOffsetFromVerticalLayer(-1f);
        }
    }

    private void LateUpdate()
    {
        if (MeshGeometryNeedsUpdate)
        {
            // The flag is cleared after the rebuild, so a frame with no changes skips UpdateMesh.
            UpdateMesh();
            MeshGeometryNeedsUpdate = false;
        }

        // Without a prefab config no renderer was made, so there is nothing to set.
        if (CurrentTransformedRenderer == null)
        {
            return;
        }

        const float dirtOffset = 0.05f;
        // Reading .material gives this renderer its own copy, so these values do not reach other
        // tiles that share the prefab material.
        CurrentTransformedRenderer.material.SetFloat("_DirtyWorldCoordinates", DirtyWorldCoordinates + dirtOffset);
        CurrentTransformedRenderer.material.SetFloat("_Disappearance", Disappearance);
    }
}
