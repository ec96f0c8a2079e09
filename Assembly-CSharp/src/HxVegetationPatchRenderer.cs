/*
 * Scatters vegetation and edges-of-the-world decoration over one world patch. OnRegenerate walks
 * every hexagon of the patch one row per frame and reads the terrain and anomaly maps for it. It
 * builds a per-hex protection filter and hands the hex to SpawnDecorationFromTerrainType, which
 * picks prefab data and calls AddOptionDependantPrefabData. That method follows the graphics
 * preferences: instanced meshes and icons, combined meshes with instanced icons, or plain
 * instantiated GameObjects. The four instanced blocks are created lazily and shared across all
 * hexes through ref parameters, then released if empty or closed, sorted and added once every row
 * is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class HxVegetationPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
	public static Cyrotor.StaticString DefaultTerrainTypeName = new Cyrotor.StaticString("Undefined");

	protected Cyrotor.StaticString LayerName { get; set; }

	protected Cyrotor.StaticString LayerType { get; private set; }

	/// <summary>
	/// Marks the renderer as the Vegetation geometry layer; primitiveLayerMask is an inherited
	/// field.
	/// </summary>
	public HxVegetationPatchRenderer() : base(24u)
	{
		LayerName = new Cyrotor.StaticString("Vegetation");
		LayerType = new Cyrotor.StaticString("Geometry");
		primitiveLayerMask = PrimitiveLayerMask.Vegetation;
	}

	protected override System.Collections.IEnumerator OnRegenerate()
	{
		DefaultWorldViewTechnique worldViewTechnique = (this.WorldViewTechnique as DefaultWorldViewTechnique);
		Cyrotor.Unity.Framework.IDatabase<TerrainTypeMapping> database = Databases.GetDatabase<TerrainTypeMapping>(true);
		// With no terrain type mappings the coroutine ends here, so nothing is spawned and
		// base.OnRegenerate is never reached.
		if (database.GetValues().Length == 0)
		{
			yield break;
		}
		AbstractTerrainPatchRenderer terrainPatchRenderer = null;
		if (this.WorldPatch != null)
		{
			this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out terrainPatchRenderer);
		}
		System.Collections.Generic.List<AbstractTerrainPatchRenderer.Protection> protectionList = new System.Collections.Generic.List<AbstractTerrainPatchRenderer.Protection>();
		// Converts the patch index into the world hex coordinates of its first cell; with 10 hexes
		// per patch along X, column index 3 starts at world column 30.
		int patchColumnOffset = this.WorldPatch.ColumnIndex * global::WorldView.NumberOfHexagonsPerPatchAlongX;
		int patchRowOffset = this.WorldPatch.RowIndex * global::WorldView.NumberOfHexagonsPerPatchAlongY;
		WorldAtlas worldAtlas = this.WorldViewTechnique.WorldController.WorldAtlas;
		Cyrotor.Utilities.Maps.GridMap<byte> terrainTypeMap = worldAtlas.GetMap((string)WorldAtlas.Maps.Terrain) as Cyrotor.Utilities.Maps.GridMap<byte>;
		Cyrotor.Utilities.Maps.GridMap<byte> anomaliesTypeMap = worldAtlas.GetMap((string)WorldAtlas.Maps.Anomalies) as Cyrotor.Utilities.Maps.GridMap<byte>;
		Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition> anomalyDefinitions = worldAtlas.GetMap((string)WorldAtlas.Tables.Anomalies) as Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition>;
		// Missing anomaly definitions also end regeneration before anything is spawned.
		if (anomalyDefinitions == null || anomalyDefinitions.Data == null || anomalyDefinitions.Data.Length == 0)
		{
			yield break;
		}
		UnityEngine.Vector3 absoluteWorldPosition2D = this.WorldPatch.AbsoluteWorldPosition2D;
		InstanciedMeshBlock meshBlock = null;
		InstanciedMeshBlock edgesOfTheWorldMeshBlock = null;
		InstanciedMeshBlock iconMeshBlock = null;
		InstanciedMeshBlock edgesOfTheWorldIconMeshBlock = null;
		// One helper value is reused for every hex; its two fields are reset at the top of each
		// cell.
		HxVegetationPatchRenderer.InstancingProtectionInstanceHelper instancingProtectionInstanceHelper = default(HxVegetationPatchRenderer.InstancingProtectionInstanceHelper);
		int row = 0;
		while (row < global::WorldView.NumberOfHexagonsPerPatchAlongY)
		{
			for (int i = 0; i < global::WorldView.NumberOfHexagonsPerPatchAlongX; i++)
			{
				int column = i + patchColumnOffset;
				// Placement offsets are relative to the patch origin, so the hex's absolute 2D
				// position is reduced by the patch's own.
				UnityEngine.Vector3 offsetFromPatch2D = DefaultGlobalPositionning.GetAbsoluteWorldPosition2D(row + patchRowOffset, column) - absoluteWorldPosition2D;
				instancingProtectionInstanceHelper.ProtectionRadius = 0f;
				instancingProtectionInstanceHelper.RemoveFrontObject = false;
				int anomalyType = anomaliesTypeMap.GetValue(row + patchRowOffset, column);
				Cyrotor.StaticString anomalyTypeName = new Cyrotor.StaticString(string.Empty);
				// A hex whose anomaly type has a definition clears a 0.5 radius around each
				// prefab's origin and drops objects in front.
				if (AnomalyTypeDefinitionExtension.TryGetValue(anomalyDefinitions.Data, anomalyType, ref anomalyTypeName))
				{
					instancingProtectionInstanceHelper.ProtectionRadius = 0.5f;
					instancingProtectionInstanceHelper.RemoveFrontObject = true;
				}
				int terrainType = terrainTypeMap.GetValue(row + patchRowOffset, column);
				// A protection from the terrain renderer overrides the anomaly radius; only the
				// first entry is used, and the list is cleared so it can be reused for the next
				// hex.
				terrainPatchRenderer.FillProtection(new WorldPosition(row + patchRowOffset, column), protectionList);
				if (protectionList.Count > 0)
				{
					instancingProtectionInstanceHelper.ProtectionRadius = protectionList[0].Value;
					instancingProtectionInstanceHelper.RemoveFrontObject = true;
					protectionList.Clear();
				}
				// The delegate is bound to the helper struct, so it captures a copy of the radius
				// and flag as they stand for this hex.
				this.SpawnDecorationFromTerrainType(terrainType, offsetFromPatch2D, row + patchRowOffset, column, new DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate(instancingProtectionInstanceHelper.AcceptObject), ref meshBlock, ref edgesOfTheWorldMeshBlock, ref iconMeshBlock, ref edgesOfTheWorldIconMeshBlock, worldViewTechnique);
			}
			// Yielding after each row spreads regeneration across frames.
			yield return null;
			row++;
		}
		// An empty block is handed back to the mesh holders; a filled one is closed, sorted and
		// added to the renderer. The same steps repeat for the other three blocks.
		if (meshBlock != null)
		{
			if (meshBlock.Empty)
			{
				worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(meshBlock);
			}
			else
			{
				meshBlock.CloseAndSort();
				this.AddInstanciedMeshBlock(meshBlock, true);
			}
		}
		if (edgesOfTheWorldMeshBlock != null)
		{
			if (edgesOfTheWorldMeshBlock.Empty)
			{
				worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(edgesOfTheWorldMeshBlock);
			}
			else
			{
				edgesOfTheWorldMeshBlock.CloseAndSort();
				this.AddInstanciedMeshBlock(edgesOfTheWorldMeshBlock, true);
			}
		}
		if (iconMeshBlock != null)
		{
			if (iconMeshBlock.Empty)
			{
				worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(iconMeshBlock);
			}
			else
			{
				iconMeshBlock.CloseAndSort();
				this.AddInstanciedMeshBlock(iconMeshBlock, true);
			}
		}
		if (edgesOfTheWorldIconMeshBlock != null)
		{
			if (edgesOfTheWorldIconMeshBlock.Empty)
			{
				worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(edgesOfTheWorldIconMeshBlock);
			}
			else
			{
				edgesOfTheWorldIconMeshBlock.CloseAndSort();
				this.AddInstanciedMeshBlock(edgesOfTheWorldIconMeshBlock, true);
			}
		}
		// Base regeneration runs only after all four blocks have been finalized.
		yield return base.OnRegenerate();
		yield break;
	}

	/// <summary>
	/// Draws at most two prefabs per hex, one vegetation and one edges-of-the-world, and returns
	/// without spawning when the terrain type has no graphic data. Both variants are chosen from
	/// one value computed from the hex's world column and row. Vegetation uses the Vegetation and
	/// VegetationIcons masks. Edges of the world use the EdgesOfTheWorld mask for both its mesh
	/// block and its icon block.
	/// </summary>
	protected virtual void SpawnDecorationFromTerrainType(int terrainType, UnityEngine.Vector3 offset, int worldRow, int worldColumn, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, ref InstanciedMeshBlock vegetationMeshBlock, ref InstanciedMeshBlock edgesOfTheWorldMeshBlock, ref InstanciedMeshBlock iconMeshBlock, ref InstanciedMeshBlock edgesOfTheWorldIconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
	{
		HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicDataFromGeometryIndex = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(terrainType);
		if (oneTerrainTypeGraphicDataFromGeometryIndex == null)
		{
			return;
		}
		int randomValueFromWorldPos = DefaultBatchedPrimitivePatchRenderer.GetRandomValueFromWorldPos(worldColumn, worldRow);
		DecorationPrefabData vegetationPrefabData = oneTerrainTypeGraphicDataFromGeometryIndex.GetVegetationPrefabData(randomValueFromWorldPos);
		DecorationPrefabData edgesOfTheWorldPrefabData = oneTerrainTypeGraphicDataFromGeometryIndex.GetEdgesOfTheWorldPrefabData(randomValueFromWorldPos);
		if (vegetationPrefabData.GameObject != null)
		{
			this.AddOptionDependantPrefabData(offset, worldRow, worldColumn, randomValueFromWorldPos, vegetationPrefabData, acceptObjectDelegate, PrimitiveLayerMask.Vegetation, ref vegetationMeshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique, oneTerrainTypeGraphicDataFromGeometryIndex.PickMask, oneTerrainTypeGraphicDataFromGeometryIndex.IncludePickMask);
		}
		if (edgesOfTheWorldPrefabData.GameObject != null)
		{
			this.AddOptionDependantPrefabData(offset, worldRow, worldColumn, randomValueFromWorldPos, edgesOfTheWorldPrefabData, acceptObjectDelegate, PrimitiveLayerMask.EdgesOfTheWorld, ref edgesOfTheWorldMeshBlock, PrimitiveLayerMask.EdgesOfTheWorld, ref edgesOfTheWorldIconMeshBlock, defaultWorldViewTechnique, oneTerrainTypeGraphicDataFromGeometryIndex.PickMask, oneTerrainTypeGraphicDataFromGeometryIndex.IncludePickMask);
		}
	}

	/// <summary>
	/// Chooses the path by graphics preferences. With instancing, it creates the mesh and icon
	/// blocks on first use, each with its own per-instance format, and adds meshes, icons and any
	/// mesh-less parts. With combined meshes, meshes become combine instances but icons are still
	/// instanced. Otherwise the whole prefab is instantiated and lifted to the sampled ground
	/// height; this last path does not consult acceptObjectDelegate.
	/// </summary>
	protected void AddOptionDependantPrefabData(UnityEngine.Vector3 offset, int worldRow, int worldColumn, int randomData, DecorationPrefabData prefabData, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, PrimitiveLayerMask meshLayerMask, ref InstanciedMeshBlock meshBlock, PrimitiveLayerMask iconMeshBlockLayerMask, ref InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique, int pickMask, int includePickMask)
	{
		if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			if (meshBlock == null)
			{
				meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)meshLayerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
			}
			if (iconMeshBlock == null)
			{
				iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)iconMeshBlockLayerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
			}
			Matrix4x4 globalTransformMatrix = this.GetGlobalTransformMatrix(randomData, prefabData, offset);
			this.AddMeshFromMeshFilterInInstanciedMeshBlock(meshBlock, prefabData, globalTransformMatrix, acceptObjectDelegate, pickMask, includePickMask);
			// Icons get no protection delegate and int.MaxValue as the include mask, so any hit
			// with a non-sign bit set is accepted.
			this.AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, globalTransformMatrix, null, pickMask, 2147483647);
			this.AddGameObjectWithoutMeshIFN(worldRow, worldColumn, prefabData, offset, meshLayerMask);
			return;
		}
		if (!GameManager.Preferences.GameGraphicSettings.DisableCombineMesh)
		{
			if (prefabData.MeshFilters != null)
			{
				this.AddCombineInstanceFromMeshFilters(randomData, prefabData, offset, acceptObjectDelegate, true, pickMask, includePickMask);
			}
			if (iconMeshBlock == null)
			{
				iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)iconMeshBlockLayerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
			}
			Matrix4x4 globalTransformMatrix2 = this.GetGlobalTransformMatrix(randomData, prefabData, offset);
			this.AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, globalTransformMatrix2, null, pickMask, 2147483647);
			this.AddGameObjectWithoutMeshIFN(worldRow, worldColumn, prefabData, offset, meshLayerMask);
			return;
		}
		if (prefabData.GameObject != null)
		{
			float y = 0f;
			int hitMask = 0;
			// The ground query uses the world x and z of the patch-relative offset, with y forced
			// to 0.
			Vector3 worldPosition = base.WorldPatch.RootedTransform.localToWorldMatrix.MultiplyPoint(offset);
			bool worldInfoFromAbsoluteWorldPosition = GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(new Vector3(worldPosition.x, 0f, worldPosition.z), pickMask, false, ref y, ref hitMask);
			if (worldInfoFromAbsoluteWorldPosition && (hitMask & includePickMask) != 0)
			{
				GameObject instance = (UnityEngine.Object.Instantiate(prefabData.GameObject) as GameObject);
				// Ground height is absolute, so it is turned into a local lift: ground at 2.5 with
				// the patch point at 0.5 raises the instance by 2.0.
				this.AttachGameObjectAt(worldRow, worldColumn, instance, offset + new Vector3(0f, y - worldPosition.y, 0f), meshLayerMask, false);
			}
		}
	}

	/// <summary>
	/// Each InstancingMeshInfo is moved into world space, filtered by the delegate on its
	/// untransformed local position, and kept only if the ground query hits an included mask.
	/// Survivors are raised by the ground height. They get a facing from Direction2D projected to x
	/// and z, and a height scale from the transformed (1, Scale, 1); Scale 2 under a uniform 1.5
	/// matrix scale gives 3.
	/// </summary>
	protected void AddMeshFromMeshFilterInInstanciedMeshBlock(InstanciedMeshBlock meshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, int pickMask, int includePickMask)
	{
		DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
		if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
		{
			for (int i = 0; i < prefabData.InstancingMeshInfos.Length; i++)
			{
				DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = prefabData.InstancingMeshInfos[i];
				Vector3 translation = globalTransform.MultiplyPoint(instancingMeshInfo.Position);
				if (acceptObjectDelegate == null || acceptObjectDelegate(globalTransform, instancingMeshInfo.Position))
				{
					float y = 0f;
					int hitMask = 0;
					bool worldInfoFromAbsoluteWorldPosition = GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(new Vector3(translation.x, 0f, translation.z), pickMask, false, ref y, ref hitMask);
					if (worldInfoFromAbsoluteWorldPosition && (hitMask & includePickMask) != 0)
					{
						translation.y += y;
						Vector3 direction = globalTransform.MultiplyVector(instancingMeshInfo.Direction2D);
						Vector3 scale = globalTransform.MultiplyVector(new Vector3(1f, instancingMeshInfo.Scale, 1f));
						InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, translation, new Vector2(direction.x, direction.z), scale.y, instancingMeshInfo.MeshIndex);
					}
				}
			}
		}
	}

	/// <summary>
	/// Works like the mesh version, but the world position is computed only after the delegate
	/// accepts the entry. Each instance carries the icon's TexCoord, WorldScale and TextureScale.
	/// </summary>
	protected void AddIconInInstanciedMeshBlock(InstanciedMeshBlock iconMeshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, int pickMask, int includePickMask)
	{
		DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
		if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
		{
			for (int i = 0; i < prefabData.InstancingIconInfos.Length; i++)
			{
				DecorationPrefabData.InstancingIconInfo instancingIconInfo = prefabData.InstancingIconInfos[i];
				if (acceptObjectDelegate == null || acceptObjectDelegate(globalTransform, instancingIconInfo.Position))
				{
					float y = 0f;
					int hitMask = 0;
					Vector3 position = globalTransform.MultiplyPoint(instancingIconInfo.Position);
					bool worldInfoFromAbsoluteWorldPosition = GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(new Vector3(position.x, 0f, position.z), pickMask, false, ref y, ref hitMask);
					if (worldInfoFromAbsoluteWorldPosition && (hitMask & includePickMask) != 0)
					{
						position.y += y;
						InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, iconMeshBlock, position, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex);
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts from the prefab root's own matrix and applies each StartWithTransformation in array
	/// order, seeded with the per-hex random value. Placement is multiplied on the left, so it
	/// applies after all of these. It combines the patch offset with the inherited OffsetX and
	/// OffsetZ; an offset of (3,0,4) with OffsetX 0.1 and OffsetZ 0 translates by (3.1,0,4).
	/// </summary>
	private Matrix4x4 GetGlobalTransformMatrix(int randomData, DecorationPrefabData prefabData, Vector3 offsetFromPatch2D)
	{
		Matrix4x4 localMatrix = prefabData.GameObject.transform.localToWorldMatrix;
		StartWithTransformation[] startWithTransformations = prefabData.StartWithTransformations;
		if (startWithTransformations != null && startWithTransformations.Length > 0)
		{
			for (int i = 0; i < startWithTransformations.Length; i++)
			{
				localMatrix = startWithTransformations[i].ApplyTransformationToMatrix(randomData, localMatrix);
			}
		}
		Vector3 translation = new Vector3(OffsetX, 0f, OffsetZ);
		Matrix4x4 rhs = Matrix4x4.TRS(offsetFromPatch2D + translation, Quaternion.identity, Vector3.one);
		return rhs * localMatrix;
	}

	/// <summary>
	/// AcceptObject rejects local points closer to the container origin than ProtectionRadius,
	/// comparing squared lengths: with radius 0.5, (0.3,0,0.3) gives 0.18 &lt; 0.25 and is
	/// rejected. When RemoveFrontObject is set, it also rejects points whose rotated and scaled
	/// direction has z below -|x|, a 90-degree wedge toward negative z. MultiplyVector ignores
	/// translation.
	/// </summary>
	private struct InstancingProtectionInstanceHelper
	{
		public float ProtectionRadius;

		public bool RemoveFrontObject;

		public bool AcceptObject(Matrix4x4 containerLocalToWorldMatrix, Vector3 translation)
		{
			Vector4 worldTranslation = containerLocalToWorldMatrix.MultiplyVector(translation);
			return translation.sqrMagnitude >= this.ProtectionRadius * this.ProtectionRadius && (!this.RemoveFrontObject || (double)worldTranslation.z >= -(double)Math.Abs(worldTranslation.x));
		}
	}
}
