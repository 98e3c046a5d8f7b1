/*
 * Restyles a level at startup by swapping textures and materials on scene objects found by name.
 * Start recolors the water plane, passes the ground tiles object to UpdateGroundTiles, then
 * replaces scaffold materials under the structures object. Renderers are picked by the name prefix
 * of their shared material, so any serialized slot left null leaves those renderers as they are.
 * Ground textures go through MaterialPropertyBlocks, which override values per renderer without
 * editing the shared material, while the level edge and scaffold slots assign a whole material.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using CalmeTec;

public class EnvironmentMaterials : MonoBehaviour
{
    [SerializeField]
    private bool OverrideWaterColor = true;
    [SerializeField]
    private bool OverrideWaterAlpha;
    [SerializeField]
    private Color WaterColor;
    [SerializeField]
    private Texture MudTexture;
    [SerializeField]
    private Texture MudNormalMap;
    [SerializeField]
    private Texture FloorTexture;
    [SerializeField]
    private Texture FloorNormalMap;
    [SerializeField]
    private Texture BlendStoneTexture;
    [FormerlySerializedAs("WoodMaterial")]
    [SerializeField]
    private Material ScaffoldTopMaterial;
    [SerializeField]
    private Material ScaffoldBottomMaterial;
    [SerializeField]
    private Material ScaffoldFenceMaterial;
    [SerializeField]
    private Material LevelEdgeMaterial;
    [SerializeField, ReorderableList]
    private List<CalmeTec.AutoTilePlanePrefabConfig> ExtraTileSets;

    private void UpdateGroundTiles(GameObject groundTiles)
    {
        if (ExtraTileSets != null && ExtraTileSets.Count > 0)
        {
            var tilePlane = groundTiles.GetComponent<CalmeTec.AutoTileGrid3Plane>();
            if (tilePlane != null)
            {
                // Records whether any config was new, so tiles are regenerated at most once, and
                // not at all when every entry is already present.
                bool configAdded = false;
                foreach (var config in ExtraTileSets)
                {
                    if (!tilePlane.HasConfig(config))
                    {
                        configAdded |= true;
                        tilePlane.AddConfig(config);
                    }
                }
                if (configAdded)
                {
                    tilePlane.RegenerateTiles();
                }
            }
        }

        // One renderer list serves the four passes below. The prefixes Mud, GroundStone and
        // BlendStone never overlap, so each renderer gets at most one property block.
        var renderers = groundTiles.GetComponentsInChildren<Renderer>();
        // A block is built only when at least one texture of the pair is set. A missing texture is
        // not written, so that property keeps the material's own value.
        if (MudTexture != null || MudNormalMap != null)
        {
            MaterialPropertyBlock mudMaterial = new MaterialPropertyBlock();
            if (MudTexture != null)
            {
                mudMaterial.SetTexture("_BaseMap", MudTexture);
            }
            if (MudNormalMap != null)
            {
                mudMaterial.SetTexture("_NormalMap", MudNormalMap);
            }
            foreach (var renderer in renderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("Mud"))
                {
                    renderer.SetPropertyBlock(mudMaterial);
                }
            }
        }
        if (FloorTexture != null || FloorNormalMap != null)
        {
            MaterialPropertyBlock floorMaterial = new MaterialPropertyBlock();
            if (FloorTexture != null)
            {
                floorMaterial.SetTexture("_BaseMap", FloorTexture);
            }
            if (FloorNormalMap != null)
            {
                floorMaterial.SetTexture("_NormalMap", FloorNormalMap);
            }

            foreach (var renderer in renderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("GroundStone"))
                {
                    renderer.SetPropertyBlock(floorMaterial);
                }
            }
        }
        if (BlendStoneTexture!=null)
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            materialPropertyBlock.SetTexture("_BaseMap", BlendStoneTexture);
            foreach (var renderer in renderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("BlendStone"))
                {
                    renderer.SetPropertyBlock(materialPropertyBlock);
                }
            }
        }
        // Unlike the texture passes above, this assigns a whole material to each matching
        // renderer, so every property is replaced, not just the textures.
        if (LevelEdgeMaterial != null)
        {
            foreach (var renderer in renderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("LevelEdge"))
                {
                    renderer.material = LevelEdgeMaterial;
                }
            }
        }
    }

    void Start()
    {
        // Only the water color changes. When OverrideWaterAlpha is false the old alpha is kept,
        // e.g. WaterColor (0.2, 0.5, 0.7, 1) on water with alpha 0.6 becomes (0.2, 0.5, 0.7, 0.6).
        if (OverrideWaterColor)
        {
            string parameterName = "_WaterColor";
            GameObject water = GameObject.Find("WaterPlane");
            Color oldCol = water.GetComponent<Renderer>().material.GetColor(parameterName);
            Color newCol = WaterColor;
            if (!OverrideWaterAlpha)
            {
                newCol.a = oldCol.a;
            }

            water.GetComponent<Renderer>().material.SetColor(parameterName, newCol);
        }
        // Ground tiles are optional: when no object has that name, the ground pass is skipped and
        // the scaffold pass still runs.
        GameObject groundTiles = GameObject.Find("GroundTiles");

        if (groundTiles != null)
        {
            UpdateGroundTiles(groundTiles);
        }
        // Fetched once and scanned separately for each scaffold slot. Only renderers whose shared
        // material name begins with the slot's prefix are changed.
        var structureRenderers = GameObject.Find("Structures").GetComponentsInChildren<Renderer>();

        if (ScaffoldTopMaterial != null)
        {
            foreach (var renderer in structureRenderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("ScaffoldTopUV"))
                {
                    renderer.material = ScaffoldTopMaterial;
                }
            }
        }
        if (ScaffoldFenceMaterial != null)
        {
            foreach (var renderer in structureRenderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("ScaffoldFence"))
                {
                    renderer.material = ScaffoldFenceMaterial;
                }
            }
        }
        if (ScaffoldBottomMaterial != null)
        {
            foreach (var renderer in structureRenderers)
            {
                if (renderer.sharedMaterial.name.StartsWith("ScaffoldBottom"))
                {
                    renderer.material = ScaffoldBottomMaterial;
                }
            }
        }
    }
}
