/*
 * Draws, for every hexagon of one map patch, the markers whose model is picked by the rounded
 * values the simulation evaluator returns for that hexagon, then adds a city exploitation marker
 * on each district of the active player's cities that lies in the patch. OnRegenerate is a
 * coroutine that records the evaluator's update times, draws one hexagon row per frame, and then
 * hands the filled mesh blocks to the base renderer. OverrideDirtyFlag compares those recorded
 * times with the evaluator's current ones to ask for a redraw. All renderers share three static
 * scratch buffers, which Initialize creates once.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class FidsPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    
    /// <summary>
    /// Shared by every renderer: filled with distinct region indices while one patch scans its
    /// hexagons, then cleared, so the next patch always starts from an empty list.
    /// </summary>
    static List<short> cacheForCoveredRegionIndex;
    /// <summary>
    /// Only element 0 is ever used, because each evaluation asks for a single position.
    /// </summary>
    static WorldPosition[] cacheForEvaluationPosition;
    /// <summary>
    /// Receives one value per resource graphic data entry, so ResourceFidsGraphicData.Length must
    /// not exceed the 500 elements allocated here.
    /// </summary>
    static float[] cacheForEvaluationValues;

    IWorldPositionSimulationEvaluatorService worldPositionSimulationEvaluatorService;
    /// <summary>
    /// Distinct region indices touched by this patch, in first-seen order; null until the first
    /// OnRegenerate and again after Unload.
    /// </summary>
    short[] coveredRegionIndex;
    /// <summary>
    /// Parallel to coveredRegionIndex: element i holds the last update time recorded for region
    /// coveredRegionIndex[i].
    /// </summary>
    EvaluationTime[] coveredRegionEvaluationTime;
    EvaluationTime lastEmpireEvaluationTime;
    EvaluationTime lastOverallEvaluationTime;

    public FidsPatchRenderer() : base(67108864u)
    {
        // The same mask is passed to AddGameObject for every spawned object, so those objects fall
        // under this renderer's layer.
        this.primitiveLayerMask = PrimitiveLayerMask.Fids;
    }

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        IGameService gameService = Services.GetService<IGameService>();
        this.worldPositionSimulationEvaluatorService = gameService.Game.Services.GetService<IWorldPositionSimulationEvaluatorService>();

        // Only the first renderer to initialize allocates the shared buffers; later ones reuse
        // them.
        if (cacheForCoveredRegionIndex == null)
        {
            cacheForCoveredRegionIndex = new List<short>();
            cacheForEvaluationPosition = new WorldPosition[100];
            cacheForEvaluationValues = new float[500];
        }
    }

    public override void Unload()
    {
        // Clearing coveredRegionIndex makes the next OnRegenerate rebuild the region list, and
        // makes OverrideDirtyFlag skip the evaluator until then.
        this.worldPositionSimulationEvaluatorService = null;
        this.coveredRegionIndex = null;
        this.coveredRegionEvaluationTime = null;

        base.Unload();
    }

    /// <summary>
    /// Check if fids have changed on this patch
    /// 
    /// </summary>
    public override bool OverrideDirtyFlag(bool parPatchExplored)
    {
        // The null check on coveredRegionIndex comes before the evaluator call, so a patch that
        // was never regenerated, or was unloaded, never touches the service. The cheap
        // overall-time comparison gates the per-region and empire checks.
        if (parPatchExplored && coveredRegionIndex != null && !lastOverallEvaluationTime.Equals(worldPositionSimulationEvaluatorService.GetOverallUpdateTime()))
        {
            bool changedRegions = worldPositionSimulationEvaluatorService.GetIfSomethingChangedOnRegion(coveredRegionIndex, coveredRegionEvaluationTime);
            bool changedForEmpire = !lastEmpireEvaluationTime.Equals(worldPositionSimulationEvaluatorService.GetLastEmpireUpdateTime());
            if (changedRegions || changedForEmpire)
            {
                // Update needed
                return true;
            }
        }

        // If none of these times moved, the decision is left to the base renderer.
        return base.OverrideDirtyFlag(parPatchExplored);
    }

    protected override System.Collections.IEnumerator OnRegenerate()
    {
        if (this.coveredRegionIndex == null)
        {
            ExtractCoveredRegionIndex();
        }
        // Update times are captured before any hexagon is evaluated, and they are the reference
        // that OverrideDirtyFlag later compares against.
        worldPositionSimulationEvaluatorService.GetLastRegionUpdateTime(coveredRegionIndex, coveredRegionEvaluationTime);
        lastEmpireEvaluationTime = worldPositionSimulationEvaluatorService.GetLastEmpireUpdateTime();
        lastOverallEvaluationTime = worldPositionSimulationEvaluatorService.GetOverallUpdateTime();

        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

        // Index of the first hexagon of this patch in world coordinates; for example, patch column
        // 3 with 8 hexagons per patch along X starts at world column 24.
        int worldPatchWorldHexaCol = this.WorldPatch.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX;
        int worldPatchWorldHexaRow = this.WorldPatch.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY;
        Vector3 patchAbsoluteWorldPosition = this.WorldPatch.AbsoluteWorldPosition2D;

        InstanciedMeshBlock meshBlock = null;
        InstanciedMeshBlock iconMeshBlock = null;
        // With instancing enabled, both blocks are used. With only mesh combining, the icon block
        // is used alone, because meshes go through combine instances. With both disabled, neither
        // block exists and SpawnOnePrefab instantiates whole objects. SpawnOnePrefab tests the
        // same preferences, so it never writes to a block that was not created here.
        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 67108864ul, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 67108864ul, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
        }
        else if (!GameManager.Preferences.GameGraphicSettings.DisableCombineMesh)
        {
            iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 67108864ul, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
        }

        for (int row = 0; row < WorldView.NumberOfHexagonsPerPatchAlongY; row++)
        {
            int globalRow = row + worldPatchWorldHexaRow;
            for (int col = 0; col < WorldView.NumberOfHexagonsPerPatchAlongX; col++)
            {
                int globalCol = col + worldPatchWorldHexaCol;
                // Positions are made relative to the patch origin, because spawned objects are
                // parented to the patch's rooted transform.
                Vector3 offsetFromPatch2D = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(globalRow, globalCol) - patchAbsoluteWorldPosition;
                
                SpawnDecorationFromTerrainFids(offsetFromPatch2D, globalRow, globalCol, meshBlock, iconMeshBlock, defaultWorldViewTechnique);
            }
            // Yielding after every row spreads the evaluation of one patch over as many frames as
            // it has rows.
            yield return null;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        IPlayerControllerRepositoryService playerControllerRepository = game.Services.GetService<IPlayerControllerRepositoryService>();
        // Stays null when there is no active player controller.
        Empire empireToDisplay = null;
        if (playerControllerRepository.ActivePlayerController != null)
        {
            empireToDisplay = playerControllerRepository.ActivePlayerController.Empire as Empire;
        }
        
        Map<Region> regionsTable = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Regions) as Map<Region>;
        for (int i=0; i < coveredRegionIndex.Length; i++)
        {
            int regionIndex = coveredRegionIndex[i];
            Region region = regionsTable.Data[regionIndex];
            // Only cities of the displayed empire get district markers.
            if (region.City != null && region.City.Empire == empireToDisplay && region.City.Districts != null)
            {
                for (int iDistrict=0; iDistrict < region.City.Districts.Count;iDistrict++)
                {
                    WorldPosition cityDistrictPosition = region.City.Districts[iDistrict].WorldPosition;
                    // Half-open range test: with a patch starting at row 16 and 8 rows per patch,
                    // rows 16 to 23 pass and row 24 belongs to the next patch. This applies to
                    // columns too. Districts of a covered region can lie in a neighbouring patch.
                    if (cityDistrictPosition.Row >= worldPatchWorldHexaRow && cityDistrictPosition.Row < worldPatchWorldHexaRow + WorldView.NumberOfHexagonsPerPatchAlongY
                        && cityDistrictPosition.Column >= worldPatchWorldHexaCol && cityDistrictPosition.Column < worldPatchWorldHexaCol + WorldView.NumberOfHexagonsPerPatchAlongX)
                    {
                        Vector3 offsetFromPatch2D = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(cityDistrictPosition.Row, cityDistrictPosition.Column) - patchAbsoluteWorldPosition;
                        SpawnOnePrefab(defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.CityExploitationHexaData, offsetFromPatch2D, cityDistrictPosition.Row, cityDistrictPosition.Column, meshBlock, iconMeshBlock, defaultWorldViewTechnique);
                    }
                }
            }
        }
        // An empty block is returned to the shared holder rather than kept. A non-empty one is
        // closed and sorted before the base renderer takes it.
        if (meshBlock != null)
        {
            if (meshBlock.Empty)
            {
                defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(meshBlock);
            }
            else
            {
                meshBlock.CloseAndSort();
                AddInstanciedMeshBlock(meshBlock, true);
            }
        }

        if (iconMeshBlock != null)
        {
            if (iconMeshBlock.Empty)
            {
                defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(iconMeshBlock);
            }
            else
            {
                iconMeshBlock.CloseAndSort();
                AddInstanciedMeshBlock(iconMeshBlock, true);
            }
        }


        // The base regeneration runs last, after all of this patch's content has been added.
        yield return base.OnRegenerate();
    }

    protected void SpawnDecorationFromTerrainFids(Vector3 offset, int worldRow, int worldColumn, InstanciedMeshBlock meshBlock, InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        // One position at a time: the shared buffers are overwritten on every call, so their
        // contents are only valid until the next evaluation.
        cacheForEvaluationPosition[0] = new WorldPosition(worldRow, worldColumn);
        worldPositionSimulationEvaluatorService.EvaluateWorldPositions(cacheForEvaluationPosition, 1, cacheForEvaluationValues);

        for (int i = 0; i < defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.ResourceFidsGraphicData.Length; i++)
        {
            // The value for resource i is rounded to a prefab index. Math.Round rounds halves to
            // even, so 2.6 gives 3, 2.5 gives 2 and 0.4 gives 0, and any result of 0 or less draws
            // nothing.
            int valueIndex = (int)Math.Round(cacheForEvaluationValues[i]);
            if (valueIndex > 0)
            {
                DecorationPrefabData prefabData = defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.ResourceFidsGraphicData[i].GetPrefabData(valueIndex);
                SpawnOnePrefab(prefabData, offset, worldRow, worldColumn, meshBlock, iconMeshBlock, defaultWorldViewTechnique);
            }
        }
    }

    protected void SpawnOnePrefab(DecorationPrefabData prefabData, Vector3 offset, int worldRow, int worldColumn, InstanciedMeshBlock meshBlock, InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        // Prefab data without a GameObject draws nothing, even if it has icons.
        if (prefabData.GameObject == null)
        {
            return;
        }

        Matrix4x4 globalTransform = prefabData.GameObject.transform.localToWorldMatrix;
        Vector3 globalOffset = new Vector3(OffsetX, 0f, OffsetZ);
        // Translation by the hexagon offset plus the renderer-wide OffsetX and OffsetZ.
        // Multiplying on the left applies the prefab's own transform first and then moves the
        // result onto the hexagon.
        Matrix4x4 offsetMatrix = Matrix4x4.TRS(offset + globalOffset, Quaternion.identity, Vector3.one);
        globalTransform = offsetMatrix * globalTransform;

        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            AddMeshFromMeshFilterInInstanciedMeshBlock(meshBlock, prefabData, globalTransform);
            AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, globalTransform);

            if (prefabData.GameObjectWithoutMesh != null)
            {
                // Parts without a mesh cannot go into an instanced block, so they are instantiated
                // as real objects under the patch, placed at the hexagon offset and turned to face
                // +X. Registering them by row and column lets the base renderer track them with
                // the patch.
                GameObject go = Object.Instantiate(prefabData.GameObjectWithoutMesh) as GameObject;
                go.transform.parent = this.WorldPatch.RootedTransform;
                go.transform.position = Vector3.zero;
                go.transform.localPosition = offset;
                go.transform.localScale = Vector3.one;
                go.transform.forward = new Vector3(1f, 0f, 0f);
                AddGameObject(worldRow, worldColumn, go, true, PrimitiveLayerMask.Fids);
            }
        }
        else if (!GameManager.Preferences.GameGraphicSettings.DisableCombineMesh)
        {
            if (prefabData.MeshFilters != null)
            {
                // Meshes are handed to the base renderer as combine instances placed by the raw
                // hexagon offset. Icons still go through the instanced icon block.
                AddCombineInstanceFromMeshFilters(0, prefabData, offset, null, true, int.MaxValue, int.MaxValue);
            }

            AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, globalTransform);

            if (prefabData.GameObjectWithoutMesh != null)
            {
                GameObject go = Object.Instantiate(prefabData.GameObjectWithoutMesh) as GameObject;
                go.transform.parent = this.WorldPatch.RootedTransform;
                go.transform.position = Vector3.zero;
                go.transform.localPosition = offset;
                go.transform.localScale = Vector3.one;
                go.transform.forward = new Vector3(1f, 0f, 0f);
                AddGameObject(worldRow, worldColumn, go, true, PrimitiveLayerMask.Fids);
            }
        }
        else
        {
            if (prefabData.GameObject != null)
            {
                // Fallback when both instancing and combining are disabled: the terrain altitude
                // is sampled at the absolute XZ position of the hexagon, and the whole prefab is
                // instantiated.
                Vector3 absPosition = this.WorldPatch.RootedTransform.localToWorldMatrix.MultiplyPoint(offset);
                float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(absPosition.x, 0f, absPosition.z));
                absPosition.y += altitude;

                GameObject go = Object.Instantiate(prefabData.GameObject) as GameObject;
                go.transform.parent = this.WorldPatch.RootedTransform;
                go.transform.position = Vector3.zero;
                go.transform.position = new Vector3(absPosition.x, altitude, absPosition.z);
                go.transform.localScale = Vector3.one;
                go.transform.forward = new Vector3(1f, 0f, 0f);
                AddGameObject(worldRow, worldColumn, go, true, PrimitiveLayerMask.Fids);
            }
        }

    }

    /// <summary>
    /// Adds one instance per InstancingMeshInfo of the prefab. Prefabs without mesh infos add
    /// nothing.
    /// </summary>
    protected void AddMeshFromMeshFilterInInstanciedMeshBlock(InstanciedMeshBlock meshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
        {
            for (int i = 0; i < prefabData.InstancingMeshInfos.Length; i++)
            {
                DecorationPrefabData.InstancingMeshInfo meshInfo = prefabData.InstancingMeshInfos[i];
                // The local position goes through the full transform, and the terrain height at
                // that XZ point, sampled at y 0, is added so the mesh sits on the ground.
                Vector3 abosuletPosition = (globalTransform).MultiplyPoint(meshInfo.Position);
                float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(abosuletPosition.x, 0f, abosuletPosition.z));
                abosuletPosition.y += altitude;

                // MultiplyVector ignores translation. The direction is reduced to its XZ part, and
                // the scale is read from the y component of the transformed (1, Scale, 1): with an
                // identity rotation and scale, a Scale of 0.5 stays 0.5.
                Vector3 abosuletDirection = (globalTransform).MultiplyVector(meshInfo.Direction2D);
                Vector3 absoluteScale = (globalTransform).MultiplyVector(new Vector3(1f, meshInfo.Scale, 1f));
                InstanciedMeshHelpers.AddInstance(
                    defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, 
                    meshBlock, 
                    abosuletPosition, 
                    new Vector2(abosuletDirection.x, abosuletDirection.z), 
                    absoluteScale.y, 
                    meshInfo.MeshIndex);
            }
        }
    }

    /// <summary>
    /// Works like the mesh version, but only the position is transformed and lifted onto the
    /// terrain. Texture coordinates, world scale and texture scale from the icon info are passed as
    /// they are.
    /// </summary>
    protected void AddIconInInstanciedMeshBlock(InstanciedMeshBlock iconMeshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
        {
            for (int i = 0; i < prefabData.InstancingIconInfos.Length; i++)
            {
                DecorationPrefabData.InstancingIconInfo iconInfo = prefabData.InstancingIconInfos[i];
                Vector3 abosuletPosition = (globalTransform).MultiplyPoint(iconInfo.Position);
                float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(abosuletPosition.x, 0f, abosuletPosition.z));
                abosuletPosition.y += altitude;

                InstanciedMeshHelpers.AddInstance(
                    defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders,
                    iconMeshBlock,
                    abosuletPosition,
                    iconInfo.TexCoord,
                    iconInfo.WorldScale,
                    iconInfo.TextureScale,
                    iconInfo.MeshIndex);
            }
        }
    }


    /// <summary>
    /// Scans every hexagon of the patch in the region grid map and keeps each region index once, in
    /// the order first seen. For example, a patch whose hexagons belong to regions 7, 4, 7 gives
    /// [7, 4].
    /// </summary>
    void ExtractCoveredRegionIndex()
    {
        GridMap<short> regionMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;

        int worldPatchWorldHexaCol = this.WorldPatch.ColumnIndex * WorldView.NumberOfHexagonsPerPatchAlongX;
        int worldPatchWorldHexaRow = this.WorldPatch.RowIndex * WorldView.NumberOfHexagonsPerPatchAlongY;

        for (int row = 0; row < WorldView.NumberOfHexagonsPerPatchAlongY; row++)
        {
            int globalRow = row + worldPatchWorldHexaRow;
            for (int col = 0; col < WorldView.NumberOfHexagonsPerPatchAlongX; col++)
            {
                int globalCol = col + worldPatchWorldHexaCol;
                short regionIndex = regionMap.GetValue(globalRow, globalCol);
                // List.Contains is a linear search, which stays cheap because a patch touches few
                // regions.
                if (!cacheForCoveredRegionIndex.Contains(regionIndex))
                {
                    cacheForCoveredRegionIndex.Add(regionIndex);
                }
            }
        }

        coveredRegionIndex = cacheForCoveredRegionIndex.ToArray();
        // Starts each region with a default EvaluationTime until OnRegenerate fills in the real
        // update times.
        coveredRegionEvaluationTime = new EvaluationTime[coveredRegionIndex.Length];
        for (int i = 0; i < coveredRegionEvaluationTime.Length; i++)
        {
            coveredRegionEvaluationTime[i] = new EvaluationTime();
        }
        // The shared list must be empty again before another patch scans, since its contents have
        // already been copied into this patch's array.
        cacheForCoveredRegionIndex.Clear();
    }
}
