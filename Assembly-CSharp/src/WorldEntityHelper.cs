/*
 * Turns a spawned entity's hierarchy into terrain-renderer content, either merging its meshes per
 * material into primitives or adding them, and any 2D view icons, as instances in instanced mesh
 * blocks. The public entry points find the owning WorldPatch and its renderer, do the mesh or icon
 * work, strip or destroy the source objects, then register the leftover children and close the
 * instanced blocks through CloseContentHolder. Everything handed to the renderer is also recorded
 * in a WorldEntityHelperContent. That object can later hide, show or clear the entity as a unit.
 * The content's patchRenderer is overwritten by each Add call, so all recorded content is assumed
 * to live on one renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class WorldEntityHelper
{
	/// <summary>
	/// Records everything one entity registered with a patch renderer, so that Show, Hide and Clear
	/// can add or remove it all together; visible starts true, so content added before any Hide
	/// goes to the renderer at once.
	/// </summary>
	public class WorldEntityHelperContent
	{
		/// <summary>
		/// Set by every Add call and by CloseInstanciedMeshBlockIFN; Show, Hide and Clear use
		/// whichever renderer was passed last.
		/// </summary>
		private AbstractTerrainPatchRenderer patchRenderer;

		private List<Primitive> createdPrimitives;

		/// <summary>
		/// Block for pixelsPerInstance 3; instanciedMeshBlock4 takes every other value, as chosen
		/// in GetOrCreateInstanciedMeshBlock.
		/// </summary>
		private InstanciedMeshBlock instanciedMeshBlock3;

		private InstanciedMeshBlock instanciedMeshBlock4;

		private List<WEHCGameObjectHolder> addedObjects;

		private AbstractTerrainPatchRenderer.Protection protection;

		private WorldPosition winterProtection;

		/// <summary>
		/// Guards Show and Hide so that repeated calls do not add or remove content twice.
		/// </summary>
		private bool visible;

		/// <summary>
		/// True only when nothing at all is recorded: no primitives, no game objects, neither
		/// instanced block, no protection and an invalid winter position; visibility and
		/// patchRenderer are not considered.
		/// </summary>
		public bool Empty
		{
			get
			{
				if ((createdPrimitives == null || createdPrimitives.Count == 0) && instanciedMeshBlock3 == null && instanciedMeshBlock4 == null && (addedObjects == null || addedObjects.Count == 0) && protection == null)
				{
					return !winterProtection.IsValid;
				}
				return false;
			}
		}

		public WorldEntityHelperContent()
		{
			patchRenderer = null;
			visible = true;
			winterProtection = WorldPosition.Invalid;
		}

		/// <summary>
		/// Hide runs first, while patchRenderer is still set, so the renderer drops everything
		/// before the references are released. Because Hide leaves visible false, content added
		/// after Clear is only recorded until Show is called.
		/// </summary>
		public void Clear()
		{
			Hide();
			if (createdPrimitives != null)
			{
				createdPrimitives.Clear();
			}
			if (addedObjects != null)
			{
				for (int i = 0; i < addedObjects.Count; i++)
				{
					addedObjects[i].Clear();
				}
				addedObjects.Clear();
			}
			if (protection != null)
			{
				protection = null;
			}
			if (instanciedMeshBlock3 != null)
			{
				// Releases the block back through the renderer instead of only removing it, so it
				// is not reused by a later GetOrCreateInstanciedMeshBlock call.
				patchRenderer.ReleaseInstanciedMeshBlock(instanciedMeshBlock3, false);
				instanciedMeshBlock3 = null;
			}
			if (instanciedMeshBlock4 != null)
			{
				patchRenderer.ReleaseInstanciedMeshBlock(instanciedMeshBlock4, false);
				instanciedMeshBlock4 = null;
			}
			winterProtection = WorldPosition.Invalid;
			patchRenderer = null;
		}

		public void SetVisible(bool visible)
		{
			if (visible)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		/// <summary>
		/// Re-adds every recorded item to patchRenderer in the same categories Hide removes; it
		/// does nothing if already visible.
		/// </summary>
		public void Show()
		{
			if (visible)
			{
				return;
			}
			if (createdPrimitives != null)
			{
				for (int i = 0; i < createdPrimitives.Count; i++)
				{
					patchRenderer.AddPrimitive(createdPrimitives[i]);
				}
			}
			if (addedObjects != null)
			{
				for (int j = 0; j < addedObjects.Count; j++)
				{
					WEHCGameObjectHolder holder = addedObjects[j];
					// Holders whose weak target is gone are skipped but stay in the list.
					if (holder.GameObject.IsAlive)
					{
						GameObject gameObject = holder.GameObject.Target as GameObject;
						// Reactivates an object deactivated by Hide before it is re-added.
						gameObject.SetActive(true);
						patchRenderer.AddGameObject(holder.Row, holder.Column, gameObject, false, holder.LayerMask);
					}
				}
			}
			if (protection != null)
			{
				patchRenderer.AddProtection(protection);
			}
			if (instanciedMeshBlock3 != null)
			{
				patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock3, false);
			}
			if (instanciedMeshBlock4 != null)
			{
				patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock4, false);
			}
			if (winterProtection.IsValid)
			{
				patchRenderer.VisibilityRendererService.AddWinterProtection(winterProtection);
			}
			visible = true;
		}

		/// <summary>
		/// Mirror of Show: removes every recorded item from patchRenderer and deactivates live game
		/// objects after removing them from the renderer.
		/// </summary>
		public void Hide()
		{
			if (!visible)
			{
				return;
			}
			if (createdPrimitives != null)
			{
				for (int i = 0; i < createdPrimitives.Count; i++)
				{
					patchRenderer.RemovePrimitive(createdPrimitives[i]);
				}
			}
			if (addedObjects != null)
			{
				for (int j = 0; j < addedObjects.Count; j++)
				{
					WEHCGameObjectHolder holder = addedObjects[j];
					if (holder.GameObject.IsAlive)
					{
						GameObject gameObject = holder.GameObject.Target as GameObject;
						patchRenderer.RemoveGameObject(gameObject, false);
						gameObject.SetActive(false);
					}
				}
			}
			if (protection != null)
			{
				patchRenderer.RemoveProtection(protection);
			}
			if (instanciedMeshBlock3 != null)
			{
				patchRenderer.RemoveInstanciedMeshBlock(instanciedMeshBlock3, false);
			}
			if (instanciedMeshBlock4 != null)
			{
				patchRenderer.RemoveInstanciedMeshBlock(instanciedMeshBlock4, false);
			}
			if (winterProtection.IsValid)
			{
				patchRenderer.VisibilityRendererService.RemoveWinterProtection(winterProtection);
			}
			visible = false;
		}

		/// <summary>
		/// The list is created lazily. The primitive reaches the renderer immediately only while
		/// visible; otherwise Show adds it later.
		/// </summary>
		public void AddPrimitive(Primitive primitive, AbstractTerrainPatchRenderer patchRenderer)
		{
			if (createdPrimitives == null)
			{
				createdPrimitives = new List<Primitive>();
			}
			this.patchRenderer = patchRenderer;
			createdPrimitives.Add(primitive);
			if (visible)
			{
				this.patchRenderer.AddPrimitive(primitive);
			}
		}

		/// <summary>
		/// The object's active state is set to match visibility before it is recorded, so a hidden
		/// content never leaves a newly added child active in the scene.
		/// </summary>
		public void AddGameObject(int row, int column, GameObject gameObject, PrimitiveLayerMask layerMask, AbstractTerrainPatchRenderer patchRenderer)
		{
			this.patchRenderer = patchRenderer;
			if (visible)
			{
				gameObject.SetActive(true);
				this.patchRenderer.AddGameObject(row, column, gameObject, false, layerMask);
			}
			else
			{
				gameObject.SetActive(false);
			}
			if (addedObjects == null)
			{
				addedObjects = new List<WEHCGameObjectHolder>();
			}
			addedObjects.Add(new WEHCGameObjectHolder(row, column, gameObject, layerMask));
		}

		/// <summary>
		/// Only one protection is held; a second call replaces the stored reference.
		/// </summary>
		public void AddProtection(AbstractTerrainPatchRenderer.Protection protection, AbstractTerrainPatchRenderer patchRenderer)
		{
			this.patchRenderer = patchRenderer;
			this.protection = protection;
			if (visible)
			{
				patchRenderer.AddProtection(this.protection);
			}
		}

		/// <summary>
		/// Stores the cell as a WorldPosition, so that Empty, Show and Hide test it through
		/// IsValid.
		/// </summary>
		public void AddWinterProtection(int row, int column, AbstractTerrainPatchRenderer patchRenderer)
		{
			this.patchRenderer = patchRenderer;
			winterProtection = new WorldPosition(row, column);
			if (visible)
			{
				this.patchRenderer.VisibilityRendererService.AddWinterProtection(winterProtection);
			}
		}

		/// <summary>
		/// Returns the block for this pixel layout, creating it on the first request: 3 selects
		/// instanciedMeshBlock3, any other value instanciedMeshBlock4. Later requests reuse the
		/// existing block whatever layerMask they pass. The block is not given to the renderer
		/// here; CloseInstanciedMeshBlockIFN does that after it is filled.
		/// </summary>
		public InstanciedMeshBlock GetOrCreateInstanciedMeshBlock(InstanciedMeshHolders instanciedMeshHolders, PrimitiveLayerMask layerMask, int pixelsPerInstance)
		{
			InstanciedMeshBlock instanciedMeshBlock = null;
			if (pixelsPerInstance == 3)
			{
				if (instanciedMeshBlock3 == null)
				{
					instanciedMeshBlock3 = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, pixelsPerInstance);
				}
				instanciedMeshBlock = instanciedMeshBlock3;
			}
			else
			{
				if (instanciedMeshBlock4 == null)
				{
					instanciedMeshBlock4 = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, pixelsPerInstance);
				}
				instanciedMeshBlock = instanciedMeshBlock4;
			}
			return instanciedMeshBlock;
		}

		/// <summary>
		/// Called once instances have been added: each existing block is closed and its per-type
		/// indices built, then it is added to the renderer if the content is visible.
		/// </summary>
		public void CloseInstanciedMeshBlockIFN(AbstractTerrainPatchRenderer patchRenderer)
		{
			this.patchRenderer = patchRenderer;
			if (instanciedMeshBlock3 != null)
			{
				instanciedMeshBlock3.CloseAndBuildPerTypeIndice();
				if (visible)
				{
					patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock3, false);
				}
			}
			if (instanciedMeshBlock4 != null)
			{
				instanciedMeshBlock4.CloseAndBuildPerTypeIndice();
				if (visible)
				{
					patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock4, false);
				}
			}
		}

		/// <summary>
		/// Keeps the cell, layer mask and a WeakReference to the object, so Show and Hide must
		/// check IsAlive before using it.
		/// </summary>
		private struct WEHCGameObjectHolder
		{
			public int Row;

			public int Column;

			public WeakReference GameObject;

			public PrimitiveLayerMask LayerMask;

			public WEHCGameObjectHolder(int row, int column, GameObject gameObject, PrimitiveLayerMask layerMask)
			{
				Row = row;
				Column = column;
				GameObject = new WeakReference(gameObject);
				LayerMask = layerMask;
			}

			/// <summary>
			/// Drops the weak target so the holder no longer refers to the object.
			/// </summary>
			public void Clear()
			{
				if (GameObject != null)
				{
					GameObject.Target = null;
				}
			}
		}
	}

	/// <summary>
	/// Passes maxInstancingCount 0, so meshes are always merged into primitives and icons are not
	/// looked at.
	/// </summary>
	public static void CombinesMeshIFP(Component component, WorldPosition worldPosition, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		InternalCombinesMeshOrInstanciateIFP(component.name, component, null, worldPosition, 0, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(component, null, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	public static void CombinesMeshIFP(GameObject gameObject, WorldPosition worldPosition, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		InternalCombinesMeshOrInstanciateIFP(gameObject.name, null, gameObject, worldPosition, 0, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(null, gameObject, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	/// <summary>
	/// With instancing enabled, icons are handled first; their childless objects are destroyed
	/// before the mesh pass collects MeshFilters. maxInstancingCount above 0 then selects
	/// instancing for the meshes as well.
	/// </summary>
	public static void CombinesMeshOrInstanciateIFP(string idName, Component component, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			InternalInstanciateIconsIFP(idName, component, null, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		}
		InternalCombinesMeshOrInstanciateIFP(idName, component, null, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(component, null, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	public static void CombinesMeshOrInstanciateIFP(string idName, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			InternalInstanciateIconsIFP(idName, null, gameObject, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		}
		InternalCombinesMeshOrInstanciateIFP(idName, null, gameObject, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(null, gameObject, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	public static void AddCircularProtection(GameObject gameObject, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		InternalAddCircularProtection(null, gameObject, worldPosition, radius, contentHolder);
	}

	public static void AddCircularProtection(Component component, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		InternalAddCircularProtection(component, null, worldPosition, radius, contentHolder);
	}

	public static void AddWinterProtection(GameObject gameObject, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		InternalAddWinterProtection(null, gameObject, worldPosition, contentHolder);
	}

	public static void AddWinterProtection(Component component, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		InternalAddWinterProtection(component, null, worldPosition, contentHolder);
	}

	/// <summary>
	/// Gathers every MeshFilter under the root, inactive ones included, and groups their submeshes
	/// by material. It then either instances or merges them, destroys objects left with nothing but
	/// mesh components, and strips the mesh components from the rest.
	/// </summary>
	private static void InternalCombinesMeshOrInstanciateIFP(string idName, Component component, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		MeshFilter[] meshFilters = ((component != null) ? component.GetComponentsInChildren<MeshFilter>(true) : gameObject.GetComponentsInChildren<MeshFilter>(true));
		Transform transform = ((component != null) ? component.transform : gameObject.transform);
		string meshIdName = idName;
		int discardedCount = 0;
		int i = 0;
		// First pass: a slot is nulled and counted as discarded when its mesh is missing or its
		// object carries a WorldPatchDecal, so decal objects are neither merged nor destroyed
		// below.
		for (int count = meshFilters.Length; i < count; i++)
		{
			MeshFilter meshFilter = meshFilters[i];
			if (meshFilter == null)
			{
				discardedCount++;
				continue;
			}
			if (meshFilter.sharedMesh == null)
			{
				meshFilters[i] = null;
				discardedCount++;
				continue;
			}
			WorldPatchDecal[] decals = meshFilter.transform.GetComponents<WorldPatchDecal>();
			int decalCount = decals.Length;
			if (decalCount <= 0)
			{
				continue;
			}
			meshFilters[i] = null;
			discardedCount++;
		}
		// Example: 3 filters, one with no mesh and two decals, leaves 0 usable filters, so the
		// hierarchy is left untouched.
		if (meshFilters.Length - discardedCount <= 0)
		{
			return;
		}
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		Dictionary<Material, List<CombineInstance>> combineInstancesPerMaterial = new Dictionary<Material, List<CombineInstance>>();
		for (int j = 0; j < meshFilters.Length; j++)
		{
			MeshFilter sourceMeshFilter = meshFilters[j];
			if (!(sourceMeshFilter == null))
			{
				Transform meshTransform = sourceMeshFilter.transform;
				MeshRenderer meshRenderer = meshTransform.GetComponent<MeshRenderer>();
				// Filters without a MeshRenderer stay in the array; they are not merged but can
				// still be destroyed or stripped below.
				if (meshRenderer == null)
				{
					continue;
				}
				int subMeshCount = sourceMeshFilter.sharedMesh.subMeshCount;
				// Submeshes without a material, or materials without a submesh, are dropped: a
				// mesh with 3 submeshes and 2 materials yields 2 combine instances.
				if (meshRenderer.sharedMaterials.Length != subMeshCount)
				{
					subMeshCount = Math.Min(subMeshCount, meshRenderer.sharedMaterials.Length);
				}
				for (int l = 0; l < subMeshCount; l++)
				{
					CombineInstance combineInstance = default(CombineInstance);
					combineInstance.mesh = sourceMeshFilter.sharedMesh;
					combineInstance.subMeshIndex = l;
					// Expresses each mesh in the root's local space, so the combined result can be
					// placed later through ownerMatrix.
					combineInstance.transform = worldToLocalMatrix * meshTransform.localToWorldMatrix;
					if (!combineInstancesPerMaterial.TryGetValue(meshRenderer.sharedMaterials[l], out var value))
					{
						value = new List<CombineInstance>();
						combineInstancesPerMaterial.Add(meshRenderer.sharedMaterials[l], value);
					}
					value.Add(combineInstance);
				}
			}
		}
		WorldPatch worldPatch = null;
		Matrix4x4 ownerMatrix = Matrix4x4.identity;
		FindWorldPatch(transform, out worldPatch, out ownerMatrix);
		// The preference is checked again here, because the mesh step is reached even when the
		// icon step was skipped.
		if (maxInstancingCount > 0 && !GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			AddMeshInInstanciedMeshBlock(meshIdName, worldPatch, ownerMatrix, transform, worldPosition, combineInstancesPerMaterial, maxInstancingCount, batchedPartLayerMask, contentHolder);
		}
		else
		{
			CombineMeshes(worldPatch, ownerMatrix, transform, combineInstancesPerMaterial, batchedPartLayerMask, contentHolder);
		}
		// Destroys non-root objects whose only components are Transform, MeshFilter and optionally
		// MeshRenderer and which have no children. DestroyImmediate lowers the parent's childCount
		// at once, so the loop repeats until a pass destroys nothing, which lets chains of
		// mesh-only parents collapse.
		int destroyedCount;
		do
		{
			destroyedCount = 0;
			for (int m = 0; m < meshFilters.Length; m++)
			{
				MeshFilter remainingMeshFilter = meshFilters[m];
				if (!(meshFilters[m] == null))
				{
					int componentCount = remainingMeshFilter.transform.GetComponents<Component>().Length;
					MeshRenderer remainingRenderer = remainingMeshFilter.transform.GetComponent<MeshRenderer>();
					// Example: Transform + MeshFilter + MeshRenderer is 3 components and is
					// destroyed; adding a Collider makes 4, and the object survives with only its
					// mesh components removed below.
					int maxComponentCount = ((remainingRenderer == null) ? 2 : 3);
					int childCount = remainingMeshFilter.transform.childCount;
					if (componentCount <= maxComponentCount && childCount == 0 && remainingMeshFilter.transform != transform)
					{
						meshFilters[m] = null;
						UnityEngine.Object.DestroyImmediate(remainingMeshFilter.gameObject);
						destroyedCount++;
					}
				}
			}
			discardedCount += destroyedCount;
		}
		while (destroyedCount > 0);
		// The count includes the decal and meshless slots from the first pass, so it reaches the
		// array length only when no slot is left.
		if (discardedCount >= meshFilters.Length)
		{
			return;
		}
		// Survivors keep their GameObject, other components and children; only the mesh components
		// are removed, with the deferred Destroy.
		for (int n = 0; n < meshFilters.Length; n++)
		{
			MeshFilter leftMeshFilter = meshFilters[n];
			if (meshFilters[n] != null)
			{
				MeshRenderer leftRenderer = leftMeshFilter.transform.GetComponent<MeshRenderer>();
				if (leftRenderer != null)
				{
					UnityEngine.Object.Destroy(leftRenderer);
				}
				UnityEngine.Object.Destroy(leftMeshFilter);
			}
		}
	}

	/// <summary>
	/// Adds every WorldPatch2DViewIcon under the root, inactive ones included, as an instance, then
	/// removes the icon objects the same way the mesh pass removes mesh objects.
	/// </summary>
	private static void InternalInstanciateIconsIFP(string idName, Component component, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		WorldPatch2DViewIcon[] icons = ((component != null) ? component.GetComponentsInChildren<WorldPatch2DViewIcon>(true) : gameObject.GetComponentsInChildren<WorldPatch2DViewIcon>(true));
		if (icons == null || icons.Length == 0)
		{
			return;
		}
		Transform transform = ((component != null) ? component.transform : gameObject.transform);
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		WorldPatch worldPatch = null;
		Matrix4x4 ownerMatrix = Matrix4x4.identity;
		FindWorldPatch(transform, out worldPatch, out ownerMatrix);
		// The root's worldToLocalMatrix is passed so that each icon's matrix can be made relative
		// to the root.
		AddIconInInstanciedMeshBlock(worldPatch, ownerMatrix, worldToLocalMatrix, transform, worldPosition, icons, batchedPartLayerMask, contentHolder);
		int discardedCount = 0;
		int destroyedCount;
		do
		{
			destroyedCount = 0;
			for (int i = 0; i < icons.Length; i++)
			{
				WorldPatch2DViewIcon worldPatch2DViewIcon = icons[i];
				if (!(icons[i] == null))
				{
					int childCount = worldPatch2DViewIcon.transform.childCount;
					// The root itself is never destroyed, even when it carries an icon and has no
					// children. The check compares against the root transform, for both callers.
					if (childCount == 0 && worldPatch2DViewIcon.transform != transform)
					{
						icons[i] = null;
						UnityEngine.Object.DestroyImmediate(worldPatch2DViewIcon.gameObject);
						destroyedCount++;
					}
				}
			}
			discardedCount += destroyedCount;
		}
		while (destroyedCount > 0);
		if (discardedCount >= icons.Length)
		{
			return;
		}
		// Icons that still have children, or sit on the root, lose their renderer, filter and icon
		// component but keep their GameObject.
		for (int j = 0; j < icons.Length; j++)
		{
			WorldPatch2DViewIcon remainingIcon = icons[j];
			if (remainingIcon != null)
			{
				MeshRenderer meshRenderer = remainingIcon.transform.GetComponent<MeshRenderer>();
				if (meshRenderer != null)
				{
					UnityEngine.Object.Destroy(meshRenderer);
				}
				MeshFilter meshFilter = remainingIcon.transform.GetComponent<MeshFilter>();
				if (meshFilter != null)
				{
					UnityEngine.Object.Destroy(meshFilter);
				}
				UnityEngine.Object.Destroy(remainingIcon);
			}
		}
	}

	/// <summary>
	/// Runs last in every entry point. Direct children that survived the mesh and icon passes are
	/// registered as plain game objects with the not-batched mask, then the instanced blocks are
	/// closed. patchRenderer stays null when no WorldPatch ancestor exists.
	/// </summary>
	private static void CloseContentHolder(Component component, GameObject gameObject, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((component != null) ? component.transform : gameObject.transform);
		WorldPatch worldPatch = null;
		Matrix4x4 ownerMatrix = Matrix4x4.identity;
		FindWorldPatch(transform, out worldPatch, out ownerMatrix);
		AddRemainingObjectToPathRendererAndContentHolder(worldPosition, transform, worldPatch, notBatchedPartLayerMask, contentHolder);
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		contentHolder.CloseInstanciedMeshBlockIFN(patchRenderer);
	}

	private static void AddRemainingObjectToPathRendererAndContentHolder(WorldPosition worldPosition, Transform componentOrGameObjectTransform, WorldPatch worldPatch, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		// Only direct children are registered; deeper objects reach the renderer through them.
		int childCount = componentOrGameObjectTransform.childCount;
		if (childCount <= 0)
		{
			return;
		}
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		for (int i = 0; i < childCount; i++)
		{
			Transform child = componentOrGameObjectTransform.GetChild(i);
			if (child.gameObject != null)
			{
				// Every child is registered at the entity's own cell, not at a cell derived from
				// the child's position.
				contentHolder.AddGameObject(worldPosition.Row, worldPosition.Column, child.gameObject, notBatchedPartLayerMask, patchRenderer);
			}
		}
	}

	/// <summary>
	/// Produces one Primitive per material: a single combine instance reuses its source mesh, while
	/// several are merged into a new mesh.
	/// </summary>
	private static void CombineMeshes(WorldPatch worldPatch, Matrix4x4 ownerMatrix, Transform parentTransform, Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		foreach (KeyValuePair<Material, List<CombineInstance>> item in listOfCombineInstancesPerMaterial)
		{
			Mesh mesh = null;
			Matrix4x4 meshMatrix = Matrix4x4.identity;
			bool doNotDispose = false;
			int subMeshIndex = 0;
			// Example: material A used by one submesh gives a primitive on the source mesh with
			// that submesh index and transform, marked doNotDispose; material B used by three
			// gives one new merged mesh.
			if (item.Value.Count == 1)
			{
				meshMatrix = item.Value[0].transform;
				mesh = item.Value[0].mesh;
				doNotDispose = true;
				subMeshIndex = item.Value[0].subMeshIndex;
			}
			else
			{
				mesh = new Mesh();
				// mergeSubMeshes folds everything into submesh 0, and useMatrices bakes each
				// root-relative transform into the vertices, so meshMatrix stays identity.
				mesh.CombineMeshes(item.Value.ToArray(), mergeSubMeshes: true, useMatrices: true);
			}
			Primitive primitive = new Primitive(layerMask, mesh, doNotDispose);
			primitive.SubMeshIndex = subMeshIndex;
			primitive.PrimitiveMaterial = item.Key;
			primitive.CastShadows = true;
			primitive.NotClearable = true;
			// ownerMatrix maps root-local space to patch-local space, as built by FindWorldPatch.
			primitive.PrimitiveMatrix = ownerMatrix * meshMatrix;
			// Without a content holder the primitive goes straight to the renderer and cannot be
			// hidden or cleared through this helper.
			if (contentHolder != null)
			{
				contentHolder.AddPrimitive(primitive, patchRenderer);
			}
			else
			{
				patchRenderer.AddPrimitive(primitive);
			}
		}
	}

	/// <summary>
	/// Registers each material group as one shared instanced mesh and adds one instance per combine
	/// instance to the content's block. A WorldPatch ancestor with an AbstractTerrainPatchRenderer
	/// whose technique is a DefaultWorldViewTechnique is required, because worldPatch,
	/// patchRenderer and the cast result are used without checks.
	/// </summary>
	private static void AddMeshInInstanciedMeshBlock(string idName, WorldPatch worldPatch, Matrix4x4 ownerMatrix, Transform parentTransform, WorldPosition worldPosition, Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial, int maxInstanciedMeshCount, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		DefaultWorldViewTechnique defaultWorldViewTechnique = patchRenderer.WorldViewTechnique as DefaultWorldViewTechnique;
		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		InstanciedMeshBlock instanciedMeshBlock = contentHolder.GetOrCreateInstanciedMeshBlock(instanciedMeshHolders, layerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		Vector3 absoluteWorldPosition2D = worldPatch.AbsoluteWorldPosition2D;
		// Prefixes ownerMatrix with a translation to the patch's absolute 2D world position,
		// giving world placement of root-local coordinates.
		Matrix4x4 patchMatrix = Matrix4x4.TRS(absoluteWorldPosition2D, Quaternion.identity, Vector3.one) * ownerMatrix;
		Vector3 right = new Vector3(1f, 0f, 0f);
		Vector3 up = new Vector3(0f, 1f, 0f);
		foreach (KeyValuePair<Material, List<CombineInstance>> item in listOfCombineInstancesPerMaterial)
		{
			// The key combines the id with the group size, e.g. "Tree" with 4 instances under one
			// material becomes "Tree-4"; entities sharing that key reuse one registered mesh.
			string meshName = $"{idName}-{item.Value.Count}";
			int meshIndex = instanciedMeshHolders.RetrieveMeshIndex(meshName, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, item.Key, maxInstanciedMeshCount);
			// A result of -1 leads to registering the group's meshes with their root-relative
			// matrices under that name.
			if (meshIndex == -1)
			{
				List<InstanciedMeshHolders.MeshAndIndex> meshes = new List<InstanciedMeshHolders.MeshAndIndex>();
				List<Matrix4x4> matrices = new List<Matrix4x4>();
				for (int i = 0; i < item.Value.Count; i++)
				{
					meshes.Add(new InstanciedMeshHolders.MeshAndIndex(item.Value[i].mesh, item.Value[i].subMeshIndex));
					Matrix4x4 transform = item.Value[i].transform;
					matrices.Add(transform);
				}
				meshIndex = instanciedMeshHolders.AddSmallMeshes(meshName, meshes, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, matrices, item.Key, maxInstanciedMeshCount);
				_ = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
			}
			_ = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
			Matrix4x4 inverseTransformation = Matrix4x4.identity;
			List<Matrix4x4> segmentsInverseTransformation = null;
			instanciedMeshHolders.GetMeshInverseTransformation(meshIndex, out inverseTransformation, out segmentsInverseTransformation);
			for (int j = 0; j < item.Value.Count; j++)
			{
				Matrix4x4 meshTransform = item.Value[j].transform;
				// The segment inverses are indexed with j, one per combine instance in the order
				// the meshes were registered.
				Matrix4x4 segmentInverseTransformation = segmentsInverseTransformation[j];
				// Example: for segment j the instance matrix is patch placement times
				// root-relative transform times that segment's inverse; its translation becomes
				// the position.
				Matrix4x4 instanceMatrix = patchMatrix * meshTransform * segmentInverseTransformation;
				Vector3 position = instanceMatrix.MultiplyPoint(Vector3.zero);
				Vector3 forward = instanceMatrix.MultiplyVector(right);
				Vector3 scaledUp = instanceMatrix.MultiplyVector(up);
				// Only the x and z of the transformed x axis are kept as the horizontal forward,
				// and the y of the transformed y axis as a vertical scale, matching the
				// position-forward-scale layout.
				InstanciedMeshHelpers.AddInstance(instanciedMeshHolders, instanciedMeshBlock, position, new Vector2(forward.x, forward.z), scaledUp.y, meshIndex);
			}
		}
	}

	/// <summary>
	/// Adds each icon as an instance in the content's texture-coordinate layout block; it has the
	/// same WorldPatch, renderer and technique requirements as AddMeshInInstanciedMeshBlock.
	/// </summary>
	private static void AddIconInInstanciedMeshBlock(WorldPatch worldPatch, Matrix4x4 ownerMatrix, Matrix4x4 inverseOwnerMatrix, Transform parentTransform, WorldPosition worldPosition, WorldPatch2DViewIcon[] worldPatch2DViewIcons, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		DefaultWorldViewTechnique defaultWorldViewTechnique = patchRenderer.WorldViewTechnique as DefaultWorldViewTechnique;
		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		InstanciedMeshBlock instanciedMeshBlock = contentHolder.GetOrCreateInstanciedMeshBlock(instanciedMeshHolders, layerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		Vector3 absoluteWorldPosition2D = worldPatch.AbsoluteWorldPosition2D;
		Matrix4x4 patchMatrix = Matrix4x4.TRS(absoluteWorldPosition2D, Quaternion.identity, Vector3.one) * ownerMatrix;
		Vector3 right = new Vector3(1f, 0f, 0f);
		for (int i = 0; i < worldPatch2DViewIcons.Length; i++)
		{
			WorldPatch2DViewIcon worldPatch2DViewIcon = worldPatch2DViewIcons[i];
			MeshRenderer meshRenderer = worldPatch2DViewIcon.GetComponent<MeshRenderer>();
			int meshIndex = WorldPatch2DViewIcon.GetOrCreateMeshIndex(meshRenderer, instanciedMeshHolders);
			// The root's world-to-local matrix times the icon's world matrix gives the icon
			// relative to the root, so patchMatrix can place it in the world.
			Matrix4x4 localMatrix = inverseOwnerMatrix * worldPatch2DViewIcon.transform.localToWorldMatrix;
			Matrix4x4 instanceMatrix = patchMatrix * localMatrix;
			Vector3 position = instanceMatrix.MultiplyPoint(Vector3.zero);
			Vector3 scaledRight = instanceMatrix.MultiplyVector(right);
			// The length of the transformed x axis gives a uniform scale: an icon scaled 2 under
			// an unscaled chain passes 2. Offset and Tiling.x come from the icon component.
			InstanciedMeshHelpers.AddInstance(instanciedMeshHolders, instanciedMeshBlock, position, worldPatch2DViewIcon.Offset, scaledRight.magnitude, worldPatch2DViewIcon.Tiling.x, meshIndex);
		}
	}

	/// <summary>
	/// Builds a radius protection centred on the entity's cell and stores it in the content; the
	/// hierarchy walk only serves to find the renderer.
	/// </summary>
	private static void InternalAddCircularProtection(Component component, GameObject gameObject, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((component != null) ? component.transform : gameObject.transform);
		WorldPatch worldPatch = null;
		Matrix4x4 ownerMatrix = Matrix4x4.identity;
		FindWorldPatch(transform, out worldPatch, out ownerMatrix);
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		AbstractTerrainPatchRenderer.Protection protection = new AbstractTerrainPatchRenderer.Protection(worldPosition, AbstractTerrainPatchRenderer.Protection.ProtectionTypes.Radius, radius);
		contentHolder.AddProtection(protection, patchRenderer);
	}

	/// <summary>
	/// Records the entity's cell as a winter protection on the renderer of the enclosing patch.
	/// </summary>
	private static void InternalAddWinterProtection(Component component, GameObject gameObject, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((component != null) ? component.transform : gameObject.transform);
		WorldPatch worldPatch = null;
		Matrix4x4 ownerMatrix = Matrix4x4.identity;
		FindWorldPatch(transform, out worldPatch, out ownerMatrix);
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
		}
		contentHolder.AddWinterProtection(worldPosition.Row, worldPosition.Column, patchRenderer);
	}

	/// <summary>
	/// Walks up from parentTransform until a transform with a WorldPatch is found. Each transform
	/// passed on the way prefixes its local TRS, so ownerMatrix maps parentTransform's local space
	/// into the patch's space. If parentTransform itself holds the WorldPatch, the result is
	/// identity. If no ancestor has one, worldPatch ends null and ownerMatrix spans the whole
	/// chain.
	/// </summary>
	public static void FindWorldPatch(Transform parentTransform, out WorldPatch worldPatch, out Matrix4x4 ownerMatrix)
	{
		worldPatch = null;
		ownerMatrix = Matrix4x4.identity;
		Transform transform = parentTransform;
		while (transform != null)
		{
			worldPatch = transform.GetComponent<WorldPatch>();
			if (worldPatch != null)
			{
				break;
			}
			Matrix4x4 localMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
			// Example: root under A under the patch gives A.local * root.local, applied
			// root-first.
			ownerMatrix = localMatrix * ownerMatrix;
			transform = transform.parent;
		}
	}
}
