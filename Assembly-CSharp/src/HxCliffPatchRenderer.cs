/*
 * Builds the cliff and waterfall visuals of one world patch from its surface data. OnRegenerate
 * walks each cliff polyline segment and picks the mix of small and big pieces whose unscaled
 * length best fits the segment. It lays those pieces along the segment, spawning each one twice,
 * once in the Cliff layer and once in the Cliff2D layer. SpawnCliff places a piece in one of three
 * ways chosen by graphics preferences: GPU-instanced mesh blocks, meshes collected for combining
 * by material, or separately instantiated prefabs. Instanced mesh blocks are created lazily during
 * the segment loop and are closed and registered only after every segment is done. Water POI
 * entries then become waterfall effect prefabs parented to the patch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mivetro.Geometry;
using static Mivetro.Geometry.WorldData;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

public class HxCliffPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    public HxCliffPatchRenderer() : base(2097248u) { }

    /// <summary>
    /// Unscaled length of a big piece along the segment; both the fitting search and the placement
    /// loop advance by it.
    /// </summary>
    const float DefaultCliffSizeX = 0.8f;
    const float SmallCliffSizeX   = 0.25f;

    /// <summary>
    /// Unscaled piece height; cliffs lower than this are sunk by the difference instead of being
    /// shrunk.
    /// </summary>
    const float DefaultCliffSizeY = 1;
    const float CliffHeightMargin = 0;

    /// <summary>
    /// Set in Initialize from the patch coordinates; every segment restarts its piece-variation
    /// sequence from this value.
    /// </summary>
    int seed;

    /// <summary>
    /// Resolved through GetOrCreatePrefabCopy in SpawnWaterPOI, one path per waterfall POI type.
    /// </summary>
    static string waterFallTopName    = "Prefabs/Effects/Terrain/Fx_WaterFall_01";
    static string waterFallBottomName = "Prefabs/Effects/Terrain/Fx_WaterFall_02";
    
    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        // Limits this renderer to the two layers that SpawnCliff fills, the 3D pieces and their 2D
        // copies.
        this.primitiveLayerMask = PrimitiveLayerMask.Cliff | PrimitiveLayerMask.Cliff2D;

        // Depends only on the patch position, e.g. column 2 and row 3 give 23*2 + 17*3 = 97, so
        // the same patch always gets the same values.
        seed = 23 * parent.ColumnIndex + 17 * parent.RowIndex;
    }

    protected override IEnumerator OnRegenerate()
    {
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        DefaultWorldViewTechnique.PatchData patchData = defaultWorldViewTechnique.GetSurfacePatchData(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);

        if (patchData.CliffDatas != null)
        {
            // Stays null until the first SpawnCliff call on the instancing path creates it through
            // the ref parameter; it is then shared by all segments, so at most one block per layer
            // is registered below.
            InstanciedMeshBlock meshBlock = null;
            InstanciedMeshBlock meshBlock2D = null;

            for (int cliffDataIndex = 0; cliffDataIndex < patchData.CliffDatas.Count; ++cliffDataIndex)
            {
                CliffData currentCliffData = patchData.CliffDatas[cliffDataIndex];
                for (int cliffCountIndex = 0; cliffCountIndex < currentCliffData.CliffCount; ++cliffCountIndex)
                {
                    // A CliffData with CliffCount n reads n+1 consecutive CliffVectors from
                    // CliffVectorIndex; start takes the later point and end the earlier, and
                    // pieces are laid from start toward end.
                    Mivetro.Geometry.Vector3 hxCliffStart = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData.CliffVectorIndex + cliffCountIndex + 1];
                    Mivetro.Geometry.Vector3 hxCliffEnd   = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData.CliffVectorIndex + cliffCountIndex];

                    Vector3 cliffStart = new Vector3(hxCliffStart.X, hxCliffStart.Y, hxCliffStart.Z);
                    Vector3 cliffEnd   = new Vector3(hxCliffEnd.X, hxCliffEnd.Y, hxCliffEnd.Z);

                    // Not normalised; SpawnCliff only uses it as a rotation target, turning the
                    // local +X axis onto its negation.
                    Vector3 cliffDirection = cliffEnd - cliffStart;

                    float shapeSegmentLength = Vector3.Distance(cliffStart, cliffEnd);

                    //optimize a bit
                    int bestSmallCliffCount = 0;
                    int bestBigCliffCount   = 0;

                    // Tries 0–1 small with 0–2 big pieces, five non-empty mixes, and keeps the one
                    // whose scale is nearest 1; e.g. a 1.0 segment gives errors 0.25 (one big),
                    // 0.375 (two big), 3 (one small), 0.048 (one small plus one big) and 0.46 (one
                    // small plus two big), so one small plus one big wins. If every error stays
                    // above 1000, which happens for segments longer than about 1852, both counts
                    // stay zero and the segment gets no pieces.
                    float bestScaleError = 1000;
                    int smallCliffCount = 0;
                    while (smallCliffCount < 2)
                    {
                        int bigCliffCount = 0;
                        while (bigCliffCount < 3)
                        {
                            // Skips the empty mix, whose zero length would be a divisor below.
                            if (smallCliffCount + bigCliffCount > 0)
                            {
                                float noScaleLength = (smallCliffCount * SmallCliffSizeX) + (bigCliffCount * DefaultCliffSizeX);

                                float scaleToApply = shapeSegmentLength / noScaleLength;

                                float scaleError = Math.Abs(scaleToApply - 1);
                                
                                // Strict comparison, so on a tie the mix tried first is kept.
                                if (scaleError < bestScaleError)
                                {
                                    bestScaleError = scaleError;
                                    bestSmallCliffCount = smallCliffCount;
                                    bestBigCliffCount = bigCliffCount;
                                }
                            }
                            bigCliffCount++;
                        }
                        smallCliffCount++;
                    }
                    // Restarts per segment, so the first piece of every segment in the patch gets
                    // the same value.
                    int randomValue = seed;
                    {
                        float noScaleLength = (bestSmallCliffCount * SmallCliffSizeX) + (bestBigCliffCount * DefaultCliffSizeX);

                        {

                            // One uniform factor for every piece of the segment, so the scaled
                            // piece lengths add up exactly to the segment length.
                            float scaleToApply = shapeSegmentLength / noScaleLength;

                            int cliffToAdd = bestSmallCliffCount + bestBigCliffCount;
                            
                            float currentNoScaleLength = 0;

                            int smallCliffLeft = bestSmallCliffCount;
                            int   bigCliffLeft = bestBigCliffCount;

                            for (int cliffToAddIndex = 0; cliffToAddIndex < cliffToAdd; ++cliffToAddIndex)
                            {
                                // With at most one small piece, it is chosen only once no big
                                // pieces remain, so it always comes last on the segment.
                                bool addSmallCliffIFP = smallCliffLeft > bigCliffLeft;

                                Vector3 offsetAltitude = Vector3.zero;

                                float cliffHeightWithMargin = currentCliffData.Height;

                                // Heights below the unit height lower the piece instead of
                                // flattening it; e.g. height 0.6 gives an offset of -0.4 and y
                                // scale 1, while height 2.5 gives offset 0 and y scale 2.5.
                                offsetAltitude.y = Math.Min(cliffHeightWithMargin - DefaultCliffSizeY, 0);
                                Vector3 scale = new Vector3(scaleToApply, Math.Max(DefaultCliffSizeY, cliffHeightWithMargin / DefaultCliffSizeY), scaleToApply);  // some cliff too small, can cause sink into terrain

                                if (addSmallCliffIFP)
                                {
                                    // Placed at the fraction of unscaled length already used; e.g.
                                    // with one big then one small piece (1.05 in total), the big
                                    // piece sits at t=0 and the small one at t≈0.762. The 2D copy
                                    // gets the same position, scale and randomValue, so both calls
                                    // pass the same selection input.
                                    SpawnCliff(defaultWorldViewTechnique, ref meshBlock, PrimitiveLayerMask.Cliff, false,
                                        currentCliffData.TerrainTypeId,
                                        Vector3.Lerp(cliffStart, cliffEnd, currentNoScaleLength / noScaleLength) + offsetAltitude, cliffDirection, scale,
                                        true, randomValue);
                                    SpawnCliff(defaultWorldViewTechnique, ref meshBlock2D, PrimitiveLayerMask.Cliff2D, true,
                                        currentCliffData.TerrainTypeId,
                                        Vector3.Lerp(cliffStart, cliffEnd, currentNoScaleLength / noScaleLength) + offsetAltitude, cliffDirection, scale,
                                        true, randomValue);

                                    // Advances by the unscaled size, matching the unscaled total
                                    // used as the Lerp divisor.
                                    currentNoScaleLength += SmallCliffSizeX;
                                    smallCliffLeft--;
                                }
                                else
                                {
                                    SpawnCliff(defaultWorldViewTechnique, ref meshBlock, PrimitiveLayerMask.Cliff, false,
                                        currentCliffData.TerrainTypeId,
                                        Vector3.Lerp(cliffStart, cliffEnd, currentNoScaleLength / noScaleLength) + offsetAltitude, cliffDirection, scale,
                                        false, randomValue);
                                    SpawnCliff(defaultWorldViewTechnique, ref meshBlock2D, PrimitiveLayerMask.Cliff2D, true,
                                        currentCliffData.TerrainTypeId,
                                        Vector3.Lerp(cliffStart, cliffEnd, currentNoScaleLength / noScaleLength) + offsetAltitude, cliffDirection, scale,
                                        false, randomValue);

                                    currentNoScaleLength += DefaultCliffSizeX;
                                    bigCliffLeft--;
                                }
                                // Gives each piece on the segment a different selection value;
                                // e.g. from seed 97, the second piece gets 97*23+1 = 2232 and the
                                // third gets 2232*23+2 = 51338.
                                randomValue = randomValue * 23 + cliffToAddIndex + 1;
                            }
                        }
                    }
                }
            }
            // Done after all segments so the block holds every instance before sorting; it stays
            // null when instancing is disabled or no piece reached that path.
            if (meshBlock != null)
            {
                meshBlock.CloseAndSort();
                AddInstanciedMeshBlock(meshBlock, true);
            }

            if (meshBlock2D != null)
            {
                meshBlock2D.CloseAndSort();
                AddInstanciedMeshBlock(meshBlock2D, true);
            }
        }

        if (patchData.WaterPOIDatas != null)
        {
            for (int i = 0; i < patchData.WaterPOIDatas.Count; ++i)
            {
                WaterPOIData waterPOIData = patchData.WaterPOIDatas[i];

                Vector3 position  = new Vector3(waterPOIData.Position.X,  waterPOIData.Position.Y,  waterPOIData.Position.Z);
                Vector3 direction = new Vector3(waterPOIData.Direction.X, waterPOIData.Direction.Y, waterPOIData.Direction.Z);
                // The x scale is Size.X divided by 0.1, e.g. a size of 0.5 gives 5, while y and z
                // stay 1.
                Vector3 scale = new Vector3(waterPOIData.Size.X / 0.1f, 1, 1);

                SpawnWaterPOI(defaultWorldViewTechnique, waterPOIData.Row, waterPOIData.Column, position, direction, scale, waterPOIData.WaterPOIType);
            }
        }
        // Runs the base regeneration only after all cliff and water content has been queued.
        yield return base.OnRegenerate();
    }

    /// <summary>
    /// Only the two waterfall types produce an object; any other type, or a prefab that can't be
    /// found, leaves the patch unchanged.
    /// </summary>
    private void SpawnWaterPOI(DefaultWorldViewTechnique defaultWorldViewTechnique, int row, int column, Vector3 position, Vector3 direction, Vector3 size, int waterPOIType)
    {
        Vector3 positionReadjusted = new Vector3();
        // World x and z are shifted by the patch offsets because the value becomes a localPosition
        // under the patch root; y is kept.
        positionReadjusted.x = position.x - OffsetX;
        positionReadjusted.y = position.y;
        positionReadjusted.z = position.z - OffsetZ;

        string prefabName = string.Empty;

        if (waterPOIType == WaterPOIData.WaterPOIWaterFallTop)
        {
            prefabName = waterFallTopName;
        }
        else if (waterPOIType == WaterPOIData.WaterPOIWaterFallBottom)
        {
            prefabName = waterFallBottomName;
        }
        else
        {
            return;
        }

        GameObject prefab = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOrCreatePrefabCopy(prefabName, false);
        if (prefab == null)
        {
            return;
        }

        GameObject waterPOI = UnityEngine.Object.Instantiate(prefab) as GameObject;

        waterPOI.transform.parent           = this.WorldPatch.RootedTransform;
        waterPOI.transform.position         = Vector3.zero;
        waterPOI.transform.localPosition    = positionReadjusted;
        waterPOI.transform.localScale       = size;
        waterPOI.transform.forward = direction;

        waterPOI.SetActive(true);

        // Registered with its own row and column under the water effect layer, unlike cliffs,
        // which use -1, -1.
        AddGameObject(row, column, waterPOI, true, PrimitiveLayerMask.WaterPOIFx);
    }

    /// <summary>
    /// Places one piece; the ref block lets the first instancing call create a block that later
    /// calls reuse. Instancing wins when enabled, combining runs only when instancing is disabled,
    /// and a plain instantiate is the last resort.
    /// </summary>
    private void SpawnCliff(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, PrimitiveLayerMask layerMask, bool cliff2D, int terrainTypeId, Vector3 positionCliff, Vector3 cliffDirection, Vector3 cliffLocalScale, bool smallCliffSize, int randomValue)
    {
        // A terrain type without graphic data spawns nothing on any path.
        HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(terrainTypeId);
        if (oneTerrainTypeGraphicData == null)
        {
            return;
        }

        Vector3 positionReadjusted = new Vector3();
        positionReadjusted.x = positionCliff.x - OffsetX;
        positionReadjusted.y = positionCliff.y;
        positionReadjusted.z = positionCliff.z - OffsetZ;

        // Selected by the running randomValue, the small or big size and the 2D flag.
        DecorationPrefabData cliffPrefabData = oneTerrainTypeGraphicData.GetCliffPrefabData(randomValue, smallCliffSize, cliff2D);

        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            if (meshBlock == null)
            {
                meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            }

            if (cliffPrefabData.InstancingMeshInfos != null)
            {
                Vector3 X = Vector3.zero;
                X.x = 1.0f;
                Vector3 Y = Vector3.zero;
                Y.y = 1.0f;
                // The instancing path builds its matrix from the unadjusted positionCliff, while
                // the other two paths use positionReadjusted.
                Matrix4x4 cliffMatrix = Matrix4x4.TRS(positionCliff, Quaternion.FromToRotation(X, -cliffDirection), cliffLocalScale);

                for (int i = 0; i < cliffPrefabData.InstancingMeshInfos.Length; ++i)
                {
                    DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = cliffPrefabData.InstancingMeshInfos[i];

                    // Every mesh of the prefab shares the piece origin; only the direction and
                    // scale vary per mesh info.
                    Vector3 positionMeshInstance = cliffMatrix.MultiplyPoint(Vector3.zero);
                    Vector3 direction = cliffMatrix.MultiplyVector(instancingMeshInfo.Direction2D);
                    Vector3 scaleMeshInstance = cliffMatrix.MultiplyVector(new Vector3(1.0f, instancingMeshInfo.Scale, 1.0f));

                    // Only the x and z of the transformed Direction2D, and the y of the
                    // transformed (1, Scale, 1), are stored per instance.
                    InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, positionMeshInstance, new Vector2(direction.x, direction.z), scaleMeshInstance.y, instancingMeshInfo.MeshIndex);
                }
            }
        }
        else if (!GameManager.Preferences.GameGraphicSettings.DisableCombineMesh)
        {
            MeshFilter[] meshFilters           = cliffPrefabData.MeshFilters;
            if (meshFilters == null)
                return;

            for (int i = 0; i < meshFilters.Length; ++i)
            {
                Transform    meshFilterTransform = meshFilters[i].transform;
                MeshRenderer meshRenderer        = meshFilterTransform.GetComponent<MeshRenderer>();

                if (meshFilters[i].sharedMesh == null)
                    continue;

                // Sub-meshes are collected one by one because each one draws with the material at
                // the same index of its renderer.
                for (int j = 0; j < meshFilters[i].sharedMesh.subMeshCount; j++)
                {
                   CombineInstance combineInstanceAuCul;

                   combineInstanceAuCul          = new CombineInstance();
                   combineInstanceAuCul.mesh     = meshFilters[i].sharedMesh;
                   combineInstanceAuCul.subMeshIndex = j;

                   Vector3 X = Vector3.zero;
                   X.x = 1.0f;

                   Matrix4x4 cliffMatrix = Matrix4x4.TRS(positionReadjusted, Quaternion.FromToRotation(X, -cliffDirection), cliffLocalScale);
                   // The piece matrix is applied after the child's own localToWorldMatrix, so the
                   // child's placement inside the prefab is kept.
                   combineInstanceAuCul.transform = cliffMatrix * meshFilters[i].transform.localToWorldMatrix;

                   // Instances are grouped into one list per shared material.
                   List<CombineInstance> combineInstanceList = GetOrCreateListOfCombineInstance(meshRenderer.sharedMaterials[j]);

                   combineInstanceList.Add(combineInstanceAuCul);
                }
            }  
        }
        else
        {
            // A prefab without a GameObject yields no piece on this path.
            GameObject cliff = cliffPrefabData.GameObject;
            if (cliff == null)
            {
                return;
            }

            Vector3 X = Vector3.zero;
            X.x = 1.0f;

            GameObject decorationCliff = UnityEngine.Object.Instantiate(cliff) as GameObject;

            decorationCliff.transform.parent = this.WorldPatch.RootedTransform;
            decorationCliff.transform.position = Vector3.zero;
            decorationCliff.transform.localPosition = positionReadjusted;
            decorationCliff.transform.localScale = cliffLocalScale;

            decorationCliff.transform.localRotation = Quaternion.FromToRotation(X, -cliffDirection);
           
            // Added without a row or column, under the layer mask the caller gave.
            AddGameObject(-1, -1, decorationCliff, true, layerMask);
        }
    }

    /// <summary>
    /// Pairs each segment of each CliffData with each segment of every later CliffData in the
    /// patch, reading the same CliffVectors endpoints as OnRegenerate, and returns true.
    /// </summary>
    private bool CheckCliffData(DefaultWorldViewTechnique.PatchData patchData, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        if (patchData.CliffDatas != null)
        {
            for (int cliffDataIndex = 0; cliffDataIndex < patchData.CliffDatas.Count; ++cliffDataIndex)
            {
                CliffData currentCliffData = patchData.CliffDatas[cliffDataIndex];
                for (int cliffCountIndex = 0; cliffCountIndex < currentCliffData.CliffCount; ++cliffCountIndex)
                {
                    Mivetro.Geometry.Vector3 hxCliffStart = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData.CliffVectorIndex + cliffCountIndex + 1];
                    Mivetro.Geometry.Vector3 hxCliffEnd = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData.CliffVectorIndex + cliffCountIndex];

                    for (int cliffDataIndex2 = cliffDataIndex + 1; cliffDataIndex2 < patchData.CliffDatas.Count; ++cliffDataIndex2)
                    {
                        CliffData currentCliffData2 = patchData.CliffDatas[cliffDataIndex2];
                        
                        for (int cliffCountIndex2 = 0; cliffCountIndex2 < currentCliffData2.CliffCount; ++cliffCountIndex2)
                        {
                            Mivetro.Geometry.Vector3 hxCliffStart2 = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData2.CliffVectorIndex + cliffCountIndex2 + 1];
                            Mivetro.Geometry.Vector3 hxCliffEnd2 = defaultWorldViewTechnique.WorldData.CliffVectors[currentCliffData2.CliffVectorIndex + cliffCountIndex2];
                        }
                    }
                }
            }
        }
        return true;
    }
}
