/// <summary>
/// Places anomaly decoration meshes on one world patch. OnRegenerate walks every hexagon of the
/// patch and reads the cell's anomaly type from the world atlas anomaly grid. It resolves that
/// type's name through the anomaly definition table and asks the technique's graphic data for a
/// prefab under that name. Each prefab found is added as a combine instance from its mesh filters
/// and also through AddGameObjectWithoutMeshIFN on the AnomalyFx layer, both at a position relative
/// to the patch origin. The base regeneration is yielded last, after every cell of the pass has
/// been queued.
/// </summary>
public class DefaultAnomalyPatchRenderer : DefaultBatchedPrimitivePatchRenderer {
    public DefaultAnomalyPatchRenderer() : base(24576u) {
        LayerName = (Cyrotor.StaticString)"Anomalies";
        LayerType = (Cyrotor.StaticString)"Geometry";
        primitiveLayerMask = PrimitiveLayerMask.Anomaly;
    }
    protected Cyrotor.StaticString LayerName { get; set; }
    protected Cyrotor.StaticString LayerType { get; private set; }
    /// <summary>
    /// Nothing is added when the anomaly type mapping database is empty or the anomaly definition
    /// table is missing or empty; both checks come before the cell loop, so no partial work is
    /// queued.
    /// </summary>
    protected override System.Collections.IEnumerator OnRegenerate() {
        Cyrotor.Unity.Framework.IDatabase<AnomalyTypeMapping> anomalyTypeMappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<AnomalyTypeMapping>(true);
        if (anomalyTypeMappingDatabase.GetValues().Length == 0) {
            yield break;
        }
        // Global grid coordinates of the patch's first cell: with, say, 8 hexagons per patch along
        // X, patch column 3 starts at global column 24, and local column 5 below then becomes
        // global column 29.
        int worldPatchCol = this.WorldPatch.ColumnIndex * global::WorldView.NumberOfHexagonsPerPatchAlongX;
        int worldPatchRow = this.WorldPatch.RowIndex * global::WorldView.NumberOfHexagonsPerPatchAlongY;
        Cyrotor.Utilities.Maps.GridMap<short> regionsMap = (object)this.WorldViewTechnique.WorldController.WorldAtlas.GetMap((string)WorldAtlas.Maps.Regions) as Cyrotor.Utilities.Maps.GridMap<short>;
        Cyrotor.Utilities.Maps.Map<Region> regionsTable = (object)this.WorldViewTechnique.WorldController.WorldAtlas.GetMap((string)WorldAtlas.Tables.Regions) as Cyrotor.Utilities.Maps.Map<Region>;
        Cyrotor.Utilities.Maps.GridMap<byte> anomaliesTypeMap = (object)this.WorldViewTechnique.WorldController.WorldAtlas.GetMap((string)WorldAtlas.Maps.Anomalies) as Cyrotor.Utilities.Maps.GridMap<byte>;
        Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition> anomaliesTypeDefinitions = (object)this.WorldViewTechnique.WorldController.WorldAtlas.GetMap((string)WorldAtlas.Tables.Anomalies) as Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition>;
        if ((object)anomaliesTypeDefinitions == null || anomaliesTypeDefinitions.Data == null || anomaliesTypeDefinitions.Data.Length == 0) {
            yield break;
        }
        DefaultWorldViewTechnique defaultWorldViewTechnique = (object)this.WorldViewTechnique as DefaultWorldViewTechnique;
        UnityEngine.Vector3 patchAbsoluteWorldPosition2D = this.WorldPatch.AbsoluteWorldPosition2D;
        int row = 0;
        while (row < global::WorldView.NumberOfHexagonsPerPatchAlongY) {
            int globalRow = row + worldPatchRow;
            int col = 0;
            for (; col < global::WorldView.NumberOfHexagonsPerPatchAlongX; col++) {
                int globalCol = col + worldPatchCol;
                int anomalyType = anomaliesTypeMap.GetValue(globalRow, globalCol);
                Cyrotor.StaticString anomalyTypeName = (Cyrotor.StaticString)(string.Empty);
                // A cell whose grid value has no entry in the definition table is skipped before
                // any position, region or graphic lookup.
                if (!AnomalyTypeDefinitionExtension.TryGetValue(anomaliesTypeDefinitions.Data, anomalyType, ref anomalyTypeName)) {
                    continue;
                }
                UnityEngine.Vector3 globalPosition2D = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(globalRow, globalCol);
                // The 2D offset is taken from the patch's absolute position, then its Y is
                // replaced by the terrain altitude at the cell, so instances sit on the ground in
                // patch-local space.
                UnityEngine.Vector3 offsetFromPatch2D = globalPosition2D - patchAbsoluteWorldPosition2D;
                float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition2D);
                UnityEngine.Vector3 offsetFromPatch3D = new UnityEngine.Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);
                if ((object)regionsMap != null && (object)regionsTable != null) {
                    short regionIndex = regionsMap.GetValue(globalRow, globalCol);
                    // Index 0 and negative values are excluded, and so is any index at or past the
                    // table length; with a 5-entry table only indices 1 to 4 are read.
                    if (regionIndex > 0 && regionIndex < regionsTable.Data.Length) {
                        Region region = regionsTable.Data[(int)regionIndex];
                        if ((object)region.City != null && (object)region.City.Districts != null) {
                            int index = 0;
                            while (index < region.City.Districts.Count) {
                                if (region.City.Districts[index].WorldPosition.Row == globalRow) {
                                    if (region.City.Districts[index].WorldPosition.Column == globalCol) {
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }
                HxTechniqueGraphicData.OneAnomalyTypeGraphicData anomalyTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetAnomalyTypeGraphicData((string)anomalyTypeName);
                if (anomalyTypeGraphicData != null) {
                    // The selector depends only on the patch-local row and column: row 2, column 3
                    // gives 23*2 + 17*3 = 97, while row 3, column 2 gives 103, so swapped
                    // coordinates pass different values.
                    DecorationPrefabData prefabData = anomalyTypeGraphicData.GetPrefabData(23 * row + 17 * col);
                    // Converting the Unity object to bool yields false for a null or destroyed
                    // GameObject, so prefab entries without a live object are skipped.
                    if ((bool)(UnityEngine.Object)prefabData.GameObject) {
                        AddCombineInstanceFromMeshFilters(DefaultBatchedPrimitivePatchRenderer.GetRandomValueFromWorldPos(globalCol, globalRow), prefabData, offsetFromPatch3D, null, false, 0, 0);
                        AddGameObjectWithoutMeshIFN(globalRow, globalCol, prefabData, offsetFromPatch3D, PrimitiveLayerMask.AnomalyFx);
                    }
                }
            }
            row++;
        }
        yield return base.OnRegenerate();
    }
}
