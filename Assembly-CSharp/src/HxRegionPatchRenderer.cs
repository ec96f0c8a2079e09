/*
 * Builds the display of one world patch's region, level and river line meshes, plus text labels
 * for the regions centred in that patch. Initialize looks up the patch's surface mesh data, so it
 * must run before OnRegenerate, which reads that data. OnRegenerate turns each matching line mesh
 * into a Primitive and then rebuilds the region labels. Each label is laid out glyph by glyph as
 * instanced letter quads. The renderer subscribes to name changes of the regions it labels so it
 * can redo the labels, and Clear unsubscribes, releases the instanced blocks and drops the patch
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Utilities.Maps;

public class HxRegionPatchRenderer : PatchRenderer
{
    /// <summary>
    /// Covers the three line layers and the region text layer; OnRegenerate assigns each primitive
    /// one of the line layers, and the label blocks use RegionText.
    /// </summary>
    public HxRegionPatchRenderer()
        : base((uint)(PrimitiveLayerMask.RegionLine | PrimitiveLayerMask.LevelLine | PrimitiveLayerMask.RiverLine | PrimitiveLayerMask.RegionText), true)
    {
    }

    /// <summary>
    /// These materials are reloaded through Resources.Load on every regeneration; if a load fails,
    /// its table slot is null and meshes that use it are skipped.
    /// </summary>
    private static string regionLineMatPath = "Materials/Environment/Terrain/Hx/RegionLineMat";
    private static string levelLineMatPath = "Materials/Environment/Terrain/Hx/LevelLineMat";
    private static string riverLineMatPath = "Materials/Environment/Terrain/Hx/RiverLineMat";
    /// <summary>
    /// Act as constructor.
    /// </summary>
    /// <param name="parent">Parent ugvl world patch.</param>
    /// <param name="technique">Ugvl world view technique used.</param>
    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        // The technique must be a DefaultWorldViewTechnique, or this cast yields null and the call
        // throws.
        this.surfacePatchData = defaultWorldViewTechnique.GetSurfacePatchData(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
    }

    /// <summary>
    /// Regenerate in charge of creating the primitives associated to this object.
    /// </summary>
    protected override IEnumerator OnRegenerate()
    {
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

        Material regionLineMat = Resources.Load(regionLineMatPath, typeof(Material)) as Material;
        Material levelLineMat = Resources.Load(levelLineMatPath, typeof(Material)) as Material;
        Material riverLineMat = Resources.Load(riverLineMatPath, typeof(Material)) as Material;

        // Indexed by submesh MaterialType: slots 0 to 7 are null, so only types 8, 9 and 10
        // (region, level, river line) resolve to a material.
        Material[] materialTypeToMaterial = new Material[]
                                            {
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                null,
                                                regionLineMat,
                                                levelLineMat,
                                                riverLineMat,
                                            };

        foreach (Mivetro.Geometry.Mesh mesh in this.surfacePatchData.MeshList)
        {
            // Any other mesh type in the patch data is ignored here.
            if (mesh.MeshType != Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeRegionLine &&
                mesh.MeshType != Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeLevelLine &&
                mesh.MeshType != Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeRiverLine)
            {
                continue;
            }

            bool doNotDraw = false;
            // A single unusable submesh disqualifies the whole mesh; for example, submesh types
            // {8, 3} hit null slot 3, so nothing of that mesh is drawn.
            for (int i = 0; i < mesh.SubMeshes.Length; i++)
            {
                if (mesh.SubMeshes[i].MaterialType >= materialTypeToMaterial.Length ||
                    materialTypeToMaterial[mesh.SubMeshes[i].MaterialType] == null)
                {
                    doNotDraw = true;
                }
            }

            if (doNotDraw == true)
            {
                continue;
            }

            // Defaults to RegionLine and is overwritten only for level or river meshes, so each
            // primitive sits on exactly one line layer.
            PrimitiveLayerMask layerMask = PrimitiveLayerMask.RegionLine;
            if (mesh.MeshType == Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeLevelLine)
            {
                layerMask = PrimitiveLayerMask.LevelLine;
            }
            if (mesh.MeshType == Mivetro.Geometry.WorldMeshes.EncodingValues.MeshTypeRiverLine)
            {
                layerMask = PrimitiveLayerMask.RiverLine;
            }

            Primitive primitive = new Primitive(layerMask, null, false);
            // Fills the primitive's Unity mesh from the geometry mesh, shifted by this patch's
            // OffsetX and OffsetZ.
            Mivetro.Geometry.HxUnityHelper.ApplyHxGeometryMeshDataToUnityMesh(primitive.PrimitiveMesh, mesh, OffsetX, OffsetZ, defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId);

            Material[] primitiveMaterials = new Material[mesh.SubMeshes.Length];
            primitive.CastShadows = false;
            primitive.ReceiveShadows = false;

            // Materials follow submesh order, so material i renders submesh i; the check above
            // guarantees every lookup is in range and non-null.
            for (int i = 0; i < mesh.SubMeshes.Length; i++)
            {
                primitiveMaterials[i] = materialTypeToMaterial[mesh.SubMeshes[i].MaterialType];
            }

            primitive.PrimitiveMaterials = primitiveMaterials;

            AddPrimitive(primitive);
        }

        // Labels are rebuilt after the lines on every regeneration.
        AddRegionNamesIFN(defaultWorldViewTechnique);

        // All work is done synchronously before this single yield.
        yield return null;
    }

    /// <summary>
    /// Clear current ugvl world patch renderer.
    /// </summary>
    public override void Clear()
    {
        // Blocks are released while the technique is still reachable, before the list reference is
        // dropped.
        ClearRegionNameInstancingMeshBlocks(this.WorldViewTechnique as DefaultWorldViewTechnique);

        this.regionNameInstanciedMeshBlocks = null;

        if (this.regionCovered != null)
        {
            for (int i = 0; i < this.regionCovered.Count; i++)
            {
                // Unsubscribing stops regions from calling back into a cleared renderer.
                this.regionCovered[i].UserDefinedNameChange -= OnRegionNameChange;
            }

            this.regionCovered.Clear();
            this.regionCovered = null;
        }

        this.surfacePatchData = null;
        // Resetting the flag lets the next label build subscribe again to the regions it covers.
        this.eventRegionNameChangeRegistered = false;

        base.Clear();
    }

    /// <summary>
    /// Creates a four-vertex quad whose positions are all at the origin, with upward normals and
    /// matching UV sets; each instance supplies the actual letter placement.
    /// </summary>
    static UnityEngine.Mesh CreateMesh()
    {
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        Vector2[] uvs2 = new Vector2[4];
        Vector3[] normals = new Vector3[4];
        int[] triangles = new int[] { 0, 2, 1, 1, 2, 3 };

        for (int i = 0; i < vertices.Length; i++)
        {
            // Integer division gives i = 0..3 the UVs (0,0), (1,0), (0,1), (1,1), and the index
            // list 0,2,1 / 1,2,3 splits the quad into two triangles.
            float x = i % 2;
            float y = i / 2;

            vertices[i] = new Vector3(0.0f, 0.0f, 0.0f);
            uvs[i] = new Vector2(x, y);
            uvs2[i] = new Vector2(x, y);
            normals[i] = new Vector3(0.0f, 1.0f, 0.0f);
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.uv2 = uvs2;
        mesh.SetIndices(triangles, MeshTopology.Triangles, 0);

        return mesh;
    }

    /// <summary>
    /// Returns the holder's mesh index for the letter mesh named after the material, creating and
    /// registering a fresh quad when RetrieveMeshIndex reports -1.
    /// </summary>
    static int GetOrCreateMeshIndex(UnityEngine.Material material, InstanciedMeshHolders instanciedMeshHolders)
    {
        string meshName = string.Format("Letter_{0}", material.name);
        int index = instanciedMeshHolders.RetrieveMeshIndex(meshName, InstanciedMeshHelpers.LetterPixelsPerInstance, Matrix4x4.identity, material, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.LetterPixelsPerInstance));
        if (index == -1)
        {
            Mesh mesh = CreateMesh();
            mesh.name = meshName;
            index = instanciedMeshHolders.AddSmallMesh(new InstanciedMeshHolders.MeshAndIndex(mesh, 0), InstanciedMeshHelpers.LetterPixelsPerInstance, Matrix4x4.identity, material, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.LetterPixelsPerInstance));
        }

        return index;
    }

    /// <summary>
    /// Each block is removed from this renderer and then handed back to the shared holders; the
    /// list is emptied but kept.
    /// </summary>
    void ClearRegionNameInstancingMeshBlocks(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        if (this.regionNameInstanciedMeshBlocks != null)
        {
            for (int i = 0; i < this.regionNameInstanciedMeshBlocks.Count; i++)
            {
                RemoveInstanciedMeshBlock(this.regionNameInstanciedMeshBlocks[i], false);
                defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(this.regionNameInstanciedMeshBlocks[i]);
            }

            this.regionNameInstanciedMeshBlocks.Clear();
        }
    }

    /// <summary>
    /// Clearing first means repeated calls, including those from the name-change event, replace
    /// labels instead of duplicating them.
    /// </summary>
    void AddRegionNamesIFN(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        ClearRegionNameInstancingMeshBlocks(defaultWorldViewTechnique);

        GridMap<short> regions = defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;

        // Converts patch indices to absolute hex coordinates; for example, with 10 hexes along X,
        // patch column 2 scans columns 20 to 29.
        int columnMin = this.WorldPatch.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX;
        int rowMin = this.WorldPatch.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY;

        HxTechniqueGraphicData.RegionNameGraphicData regionNameGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.RegionNameGraphicDatas;

        for (int row = 0; row < WorldView.NumberOfHexagonsPerPatchAlongY; row++)
        {
            int absoluteRow = row + rowMin;

            for (int column = 0; column < WorldView.NumberOfHexagonsPerPatchAlongX; column++)
            {
                int absoluteColumn = column + columnMin;

                WorldPosition pos = new WorldPosition(absoluteRow, absoluteColumn);

                short regionId = regions.GetValue(pos);

                HxTechniqueGraphicData.RegionNameGraphicData.RegionData ngd = regionNameGraphicData.GetRegionData(regionId);

                // A label is added only at the hex that is its region's Center and only when
                // ShowName is set, so a region's name is drawn by the patch containing its centre.
                if (ngd.ShowName && ngd.Center == pos)
                {
                    Map<Region> regionMap = defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Regions) as Map<Region>;
                    // Region records are indexed directly by the region id read from the grid.
                    Region region = regionMap.Data[regionId];

                    // Regions are subscribed only on the first build; later rebuilds, such as
                    // those triggered by the event, skip this because of the flag set at the end.
                    if (this.eventRegionNameChangeRegistered == false)
                    {
                        if (this.regionCovered == null)
                        {
                            this.regionCovered = new List<Region>();
                        }

                        this.regionCovered.Add(region);
                        region.UserDefinedNameChange += OnRegionNameChange;
                    }

                    AddRegionName(defaultWorldViewTechnique, ngd, region);
                }
            }
        }

        // Set even when no labelled region was found, so a later rebuild never subscribes.
        this.eventRegionNameChangeRegistered = true;
    }

    /// <summary>
    /// Any name change rebuilds every label in this patch.
    /// </summary>
    void OnRegionNameChange(object sender, EventArgs eventArg)
    {
        AddRegionNamesIFN(this.WorldViewTechnique as DefaultWorldViewTechnique);
    }

    /// <summary>
    /// Lays out one region name in two passes: first measuring its bounding box in font units, then
    /// adding one instanced quad per visible glyph, centred on the region's centre hex.
    /// </summary>
    void AddRegionName(DefaultWorldViewTechnique defaultWorldViewTechnique, HxTechniqueGraphicData.RegionNameGraphicData.RegionData regionData, Region region)
    {
        InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;

        // Label blocks are requested from the shared holders on the RegionText layer.
        InstanciedMeshBlock instanciedMeshBlock = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)PrimitiveLayerMask.RegionText, InstanciedMeshHelpers.LetterPixelsPerInstance);

        Vector3 regionCenter = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(regionData.Center.Row, regionData.Center.Column);
        // The label's height follows the terrain altitude sampled at the centre's x and z.
        regionCenter.y = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(regionCenter.x, 0.0f, regionCenter.z));

        HxTechniqueGraphicData.RegionNameGraphicData regionNameGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.RegionNameGraphicDatas;

        string regionName = region.LocalizedName;
        AgeFont font = regionNameGraphicData.AgeFont;
        Material fontMaterial = regionNameGraphicData.Material;
        int fontMeshIndex = GetOrCreateMeshIndex(fontMaterial, defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders);

        float textSize = regionNameGraphicData.TextSize;
        float offsetX = 0.0f;
        float offsetY = 0.0f;
        float localOffset = 0.0f;

        float minOffsetX = 0.0f;
        float maxOffsetX = 0.0f;
        float minOffsetY = 0.0f;
        float maxOffsetY = 0.0f;

        {
            Vector2 charScale = default(Vector2);
            Vector2 charOffset = default(Vector2);
            Rect charUVRectangle = default(Rect);
            float charAdvance = default(float);

            // The box bounds start at zero, so the measured box always contains the pen origin;
            // the Y terms are negated because glyph offsets are measured downward.
            for (int i = 0; i != regionName.Length; ++i)
            {
                char c = regionName[i];

                font.GetCharInfo(c, out charScale, out charOffset, out charUVRectangle, out charAdvance);

                minOffsetX = Math.Min(localOffset + charOffset.x, minOffsetX);
                maxOffsetX = Math.Max(localOffset + charOffset.x + charScale.x, maxOffsetX);
                minOffsetY = Math.Min(minOffsetY, -charOffset.y - charScale.y);
                maxOffsetY = Math.Max(maxOffsetY, -charOffset.y);

                localOffset += charAdvance;
            }
        }

        // Centring subtracts the box midpoint; for example, a name spanning x from 0 to 4 gives
        // offsetX = -2, so it runs from -2 to 2 around the centre.
        offsetY = -(minOffsetY + maxOffsetY) * 0.5f;
        offsetX = -(minOffsetX + maxOffsetX) * 0.5f;

        float currentOffsetX = offsetX;

        Vector2 fScale = default(Vector2);
        Vector2 fOffset = default(Vector2);
        Rect fUVRectangle = default(Rect);
        float fSize = default(float);

        for (int i = 0; i != regionName.Length; ++i)
        {
            char c = regionName[i];

            font.GetCharInfo(c, out fScale, out fOffset, out fUVRectangle, out fSize);

            // Glyphs with no area, such as spaces, add no quad but still advance the pen below.
            if (fScale.x > 0.0f && fScale.y > 0.0f)
            {
                // Font Y maps to negative world Z, and subtracting the glyph height places the
                // quad's corner at its bottom edge.
                Vector3 positionOffset = new Vector3(currentOffsetX, 0.0f, offsetY) + new Vector3(fOffset.x, 0, -fOffset.y) - new Vector3(0, 0.0f, fScale.y);
                Vector2 offset = new Vector2(fUVRectangle.xMin, fUVRectangle.yMin);
                Vector2 scale = new Vector2(fUVRectangle.width, fUVRectangle.height);

                // The UV rectangle size is converted to texels by multiplying by the font texture
                // dimensions.
                scale.x *= regionNameGraphicData.FontTextureWidth;
                scale.y *= regionNameGraphicData.FontTextureHeight;

                // Offsets and glyph size are multiplied by textSize before being added to the
                // world-space centre.
                InstanciedMeshHelpers.AddLetterInstance(instanciedMeshHolders, instanciedMeshBlock, regionCenter + textSize * positionOffset, offset, scale, fScale * textSize, fontMeshIndex);
            }

            currentOffsetX += fSize;
        }

        // The block is closed and sorted before it is stored and attached, so Clear can later
        // release it.
        instanciedMeshBlock.CloseAndSort();

        if (this.regionNameInstanciedMeshBlocks == null)
        {
            this.regionNameInstanciedMeshBlocks = new List<InstanciedMeshBlock>();
        }

        this.regionNameInstanciedMeshBlocks.Add(instanciedMeshBlock);

        AddInstanciedMeshBlock(instanciedMeshBlock, false);
    }

    private bool eventRegionNameChangeRegistered;
    private DefaultWorldViewTechnique.PatchData surfacePatchData;
    private List<InstanciedMeshBlock> regionNameInstanciedMeshBlocks;
    private List<Region> regionCovered;
}
