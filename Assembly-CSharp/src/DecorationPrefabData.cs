/*
 * Precomputes how a decoration prefab will be drawn: the mesh filters to batch, per-submesh
 * instancing records, icon instancing records, the StartWithTransformation components to replay,
 * and a selection weight. The constructor sorts child mesh filters into icons, batchable filters
 * and special ones. It builds the instancing arrays through the supplied delegates, then checks
 * with a component count whether those pieces describe the whole prefab. When the prefab has an
 * Animator or is not fully described, an inactive clone stripped of the batched renderers is kept
 * in GameObjectWithoutMesh under the given parent. GetPrefabDataIndex later picks one entry from
 * an array by weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Object = UnityEngine.Object;

	public struct DecorationPrefabData
	{
		/// <summary>
		/// One record per submesh of each batched filter; all submeshes of one filter share the
		/// same position, direction and scale.
		/// </summary>
		public struct InstancingMeshInfo
		{
			public int MeshIndex;
			public Vector3 Position;
			public Vector3 Direction2D;
			public float Scale;

			public InstancingMeshInfo(int meshIndex, Vector3 position, Vector3 direction2D, float scale)
			{
				MeshIndex = meshIndex;
				Position = position;
				Direction2D = direction2D;
				Scale = scale;
			}
		}

		/// <summary>
		/// One record per icon filter; TexCoord holds the icon's Offset and TextureScale holds the
		/// x of its Tiling.
		/// </summary>
		public struct InstancingIconInfo
		{
			public int MeshIndex;
			public Vector3 Position;
			public Vector2 TexCoord;
			public float WorldScale;
			public float TextureScale;

			public InstancingIconInfo(int meshIndex, Vector3 position, Vector2 texCoord, float worldScale, float textureScale)
			{
				MeshIndex = meshIndex;
				Position = position;
				TexCoord = texCoord;
				WorldScale = worldScale;
				TextureScale = textureScale;
			}
		}

		/// <summary>
		/// Prefab whose filters feed batching; for an animated prefab the constructor swaps in a
		/// new empty inactive object, so no filters are found on it.
		/// </summary>
		public readonly GameObject GameObject;
		/// <summary>
		/// Inactive clone kept for the parts that batching cannot reproduce; null when the prefab
		/// is fully described by its filters.
		/// </summary>
		public readonly GameObject GameObjectWithoutMesh;

		/// <summary>
		/// Batchable filters only, with icon and special filters taken out; empty for animated
		/// prefabs and null when the source object is null.
		/// </summary>
		public readonly MeshFilter[] MeshFilters;
		public readonly InstancingMeshInfo[] InstancingMeshInfos;
		public readonly InstancingIconInfo[] InstancingIconInfos;
		public readonly StartWithTransformation[] StartWithTransformations;
		/// <summary>
		/// Relative share used by GetPrefabDataIndex; the sum passed there should equal the total
		/// of all weights so the cumulative ranges line up.
		/// </summary>
		public int Weight;

		/// <summary>
		/// True when the prefab's components are all accounted for as Transforms, batched filters
		/// with renderers, icon parts or StartWithTransformations; see the count in the
		/// constructor.
		/// </summary>
		public bool FullyDescribedByFoundComponent;

		public delegate int GetOrCreateInstanciedMeshIndexDelegate(Mesh mesh, int pixelsPerInstance, int subMeshIndex, Matrix4x4 matrix, Material material, int additionalMaxPerBatchSmallMeshInstance);
		/// <summary>
		/// Used for icons, which are first looked up by name; a negative result means nothing is
		/// registered under that name yet, and BuildInstancingIconInfosIFN then creates a mesh.
		/// </summary>
		public delegate int RetrieveInstanciedMeshIndexDelegate(string name, int pixelsPerInstance, Matrix4x4 matrix, Material material, int additionalMaxPerBatchSmallMeshInstance);

		/// <summary>
		/// fatherOfInstanciedGameObject must be non-null whenever a clone is made, which happens
		/// for animated or not fully described prefabs. With a null gameObject every array stays
		/// null and the data stays flagged as fully described.
		/// </summary>
		public DecorationPrefabData(int weight, GameObject gameObject, Matrix4x4 instanciedMeshBaseTransformationMatrix, Matrix4x4 inverseInstanciedMeshBaseTransformationMatrix, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, RetrieveInstanciedMeshIndexDelegate retrieveInstanciedMeshIndexDelegate, GameObject fatherOfInstanciedGameObject, bool verbose, int additionalMaxPerBatchSmallMeshInstance = 0)
		{
			this.Weight = weight;

			this.GameObject = gameObject;
			this.GameObjectWithoutMesh = null;
			this.MeshFilters = null;
			this.InstancingMeshInfos = null;
			this.InstancingIconInfos = null;
			this.StartWithTransformations = null;
			this.FullyDescribedByFoundComponent = true;

			// Animator
			bool hasAnimator = false;
			if (gameObject != null)
			{
				// The search includes inactive children, so a disabled Animator anywhere in the
				// hierarchy still counts.
				Animator[] animatorComponents = gameObject.GetComponentsInChildren<Animator>(true);
				hasAnimator = animatorComponents != null && animatorComponents.Length > 0;

				if (hasAnimator)
				{
					// Animated prefabs are not batched at all: the whole prefab becomes the
					// mesh-less clone, and StartWithTransformations and both instancing arrays
					// stay null.
					this.GameObjectWithoutMesh = UnityEngine.Object.Instantiate(this.GameObject) as GameObject;
					this.GameObjectWithoutMesh.transform.parent = fatherOfInstanciedGameObject.transform;
					this.GameObjectWithoutMesh.SetActive(false);

					this.GameObject = new GameObject();
					this.GameObject.transform.parent = fatherOfInstanciedGameObject.transform;
					this.GameObject.SetActive(false);

					this.MeshFilters = new MeshFilter[0];
					this.FullyDescribedByFoundComponent = false;
				}
			}

			if (gameObject != null && hasAnimator == false)
			{
				// Counted before any filter is taken out of the array; the fully-described check
				// below compares against this total.
				int componentsCount = this.GameObject.GetComponentsInChildren<Component>(true).Length;
				Transform[] transformComponents = this.GameObject.GetComponentsInChildren<Transform>(true);

				this.StartWithTransformations = this.GameObject.GetComponentsInChildren<StartWithTransformation>(true);

				List<MeshFilter> listOfMeshFilterForInstanciedIcons = null;

				this.MeshFilters = this.GameObject.GetComponentsInChildren<MeshFilter>(true);

				// Handling instanciating of icons - remove the meshfilter if it is an icon icon we will add the offset afterwards
				int countMeshFilterToRemove = 0;
				// IsAnIconMeshFilter requires a missing sharedMesh, so without a getOrCreate
				// delegate an icon fails the icon test, counts as special and is dropped.
				for (int index = 0; index < this.MeshFilters.Length; index++)
				{
					if (IsAnIconMeshFilter(this.MeshFilters[index]) && getOrCreateInstanciedMeshIndexDelegate != null)
					{
						if (listOfMeshFilterForInstanciedIcons == null)
						{
							listOfMeshFilterForInstanciedIcons = new List<MeshFilter>();
						}

						listOfMeshFilterForInstanciedIcons.Add(this.MeshFilters[index]);
						// Entries are nulled rather than removed so the loop index stays valid;
						// the cleaning pass below compacts the array.
						this.MeshFilters[index] = null;
						countMeshFilterToRemove++;
					}
					else if (IsASpecialMeshFilter(this.MeshFilters[index]))
					{
						// Remove bt set to null and reduce count
						this.MeshFilters[index] = null;
						countMeshFilterToRemove++;
					}
				}

				// Cleaning
				if (countMeshFilterToRemove > 0)
				{
					// Example: five filters with two nulled give a three-slot array holding the
					// other three in their original order.
					MeshFilter[] meshFilterArray = new MeshFilter[this.MeshFilters.Length - countMeshFilterToRemove];
					int offsetIndex = 0;
					for (int index = 0; index < this.MeshFilters.Length; index++)
					{
						if (this.MeshFilters[index] != null)
						{
							meshFilterArray[offsetIndex] = this.MeshFilters[index];
							offsetIndex++;
						}
					}
					this.MeshFilters = meshFilterArray;
				}

				// Both instancing arrays need the getOrCreate delegate; without it they stay null
				// and only MeshFilters describes the meshes.
				if (getOrCreateInstanciedMeshIndexDelegate != null)
				{
					this.InstancingMeshInfos = BuildInstancingMeshInfosIFN(this.MeshFilters, instanciedMeshBaseTransformationMatrix, inverseInstanciedMeshBaseTransformationMatrix, getOrCreateInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance);
				}

				if (getOrCreateInstanciedMeshIndexDelegate != null)
				{
					this.InstancingIconInfos = BuildInstancingIconInfosIFN(listOfMeshFilterForInstanciedIcons, getOrCreateInstanciedMeshIndexDelegate, retrieveInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance);
				}

				// Checking hints :
				int countOfInstanciedIcons = (this.InstancingIconInfos == null) ? 0 : this.InstancingIconInfos.Length;
				// Each batched filter accounts for two components (MeshFilter and MeshRenderer),
				// each icon for three (adding WorldPatch2DViewIcon), plus one per
				// StartWithTransformation and one Transform per object. Example: a root with two
				// plain mesh children has 3 Transforms and 4 filter components, 7 in all, so it
				// matches. A special filter or any other script leaves components uncounted and
				// the check fails.
				this.FullyDescribedByFoundComponent = (componentsCount == ((2 * this.MeshFilters.Length) + (3 * countOfInstanciedIcons) + this.StartWithTransformations.Length + transformComponents.Length));
				if (!this.FullyDescribedByFoundComponent)
				{
					// The clone is taken from the prefab objects, which the array filtering above
					// left unchanged, so it still holds every filter; the loop below strips what
					// batching already draws.
					this.GameObjectWithoutMesh = UnityEngine.Object.Instantiate(this.GameObject) as GameObject;
					this.GameObjectWithoutMesh.transform.parent = fatherOfInstanciedGameObject.transform;
					this.GameObjectWithoutMesh.SetActive(false);

					foreach (MeshFilter meshFilter in this.GameObjectWithoutMesh.GetComponentsInChildren<MeshFilter>(true))
					{
						// Recomputed on the clone, since its components are distinct objects from
						// the ones tested earlier.
						bool isAnIcon = (IsAnIconMeshFilter(meshFilter) && getOrCreateInstanciedMeshIndexDelegate != null);
						bool shouldRemove = IsASpecialMeshFilter(meshFilter);

						// Batched filters and icons lose their renderer and filter, and icons also
						// lose their WorldPatch2DViewIcon; special filters stay intact so the
						// clone keeps drawing them.
						if (!shouldRemove || isAnIcon)
						{
							MeshRenderer renderer = meshFilter.transform.GetComponent<MeshRenderer>();
							Object.DestroyImmediate(renderer);

							if (isAnIcon)
							{
								Object.DestroyImmediate(meshFilter.transform.GetComponent<WorldPatch2DViewIcon>());
							}

							Object.DestroyImmediate(meshFilter);
						}
					}

					// Handling components that does not extends transform and not Transoform
					bool needRetryCleaning = true;
					// Removing a leaf can turn its parent into a leaf holding only a Transform, so
					// passes repeat until one deletes nothing. The root is never removed.
					while (needRetryCleaning)
					{
						needRetryCleaning = false;
						foreach (Transform transform in this.GameObjectWithoutMesh.GetComponentsInChildren<Transform>(true))
						{
							if (transform.gameObject == this.GameObjectWithoutMesh)
								continue;

							if (transform.childCount > 0)
								continue;

							int listOfcomponentsInChildCount = transform.GetComponents<Component>().Length;
							// A count of one means the object holds nothing but its Transform.
							if (listOfcomponentsInChildCount == 1)
							{
								Object.DestroyImmediate(transform.gameObject);
								needRetryCleaning = true;
							}
						}
					}

				}

			}
		}


		/// <summary>
		/// Picks an index by weight: the scrambled value falls into cumulative ranges. Example with
		/// weights 2, 3, 5 and sum 10: randomValue 1 gives 467 % 10 = 7, which is past 2 and 5 but
		/// below 10, so the result is index 2; randomValue 3 gives 1401 % 10 = 1, so index 0. A sum
		/// of zero throws DivideByZeroException, and a negative product gives a negative remainder
		/// that lands on index 0 when the first weight is positive.
		/// </summary>
		public static int GetPrefabDataIndex(int randomValue, DecorationPrefabData[] prefabData, int prefabDataWeightSum)
		{
			int currentValue = ((randomValue * 467) % prefabDataWeightSum);
			int minValue = 0;
			for (int index = 0; index < prefabData.Length; index++)
			{
				minValue += prefabData[index].Weight;
				if (currentValue < minValue)
				{
					return index;
				}
			}

			// Should never get reached
			return prefabData.Length - 1;
		}

		/// <summary>
		/// Return a value indicating whether or not the specified <paramref name="meshFilter"/> represent an icon.
		/// Icon is a MeshFilter without sharedMesh and a MeshRenderer with a WorldPatch2DViewIcon specialized script
		/// </summary>
		/// <param name="meshFilter"></param>
		/// <returns></returns>
		private static bool IsAnIconMeshFilter(MeshFilter meshFilter)
		{
			if (meshFilter == null)
				return false;

			if (meshFilter.sharedMesh != null)
				return false;

			Transform transformOfMashFilterTransform = meshFilter.transform;
			MeshRenderer renderer = transformOfMashFilterTransform.GetComponent<MeshRenderer>();
			if (renderer == null)
				return false;

			// Exactly one WorldPatch2DViewIcon is required; an object carrying two or more is not
			// treated as an icon.
			var children = meshFilter.transform.GetComponents<WorldPatch2DViewIcon>();
			if (children.Length == 1)
				return true;

			return false;
		}

		/// <summary>
		/// True for filters that cannot be batched: null, mesh-less, lacking a MeshRenderer, or
		/// sharing their object with extra components.
		/// </summary>
		private static bool IsASpecialMeshFilter(MeshFilter meshFilter)
		{
			// Si mesh filter ou mesh qui est null
			if (meshFilter == null)
				return true;

			if (meshFilter.sharedMesh == null)
				return true;

			Transform transformOfMashFilterTransform = meshFilter.transform;
			MeshRenderer renderer = transformOfMashFilterTransform.GetComponent<MeshRenderer>();
			if (renderer == null)
				return true;

			int listOfcomponentsInChildCount = meshFilter.transform.GetComponents<Component>().Length;
			// GetComponents also returns the Transform, so Transform, MeshFilter and MeshRenderer
			// make exactly 3 and pass, while any added component makes 4 and marks the filter
			// special.
			int authoriedComponentOnTransform = 3; // MeshRenderer, MeshFilter, LODGroup
			if (listOfcomponentsInChildCount > authoriedComponentOnTransform)
				return true;

			return false;
		}


		/// <summary>
		/// Runs two passes: the first sizes the array as the total submesh count, the second fills
		/// it in the same order. Returns null when there are no filters or no submeshes at all.
		/// </summary>
		private InstancingMeshInfo[] BuildInstancingMeshInfosIFN(MeshFilter[] meshFilters, Matrix4x4 instanciedMeshBaseTransformationMatrix, Matrix4x4 inverseInstanciedMeshBaseTransformationMatrix, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, int additionalMaxPerBatchSmallMeshInstance)
		{
			if (meshFilters == null || meshFilters.Length == 0)
			{
				return null;
			}

			
			//
			// Building
			//
			int instancingMeshInfoCount = 0;
			for (int index = 0; index < meshFilters.Length; index++)
			{
				MeshFilter meshFilter = meshFilters[index];

				// Si mesh filter ou mesh qui est null
				//
				if (meshFilter == null)
					continue;
				
				if (meshFilter.sharedMesh == null)
					continue;

				Mesh mesh = meshFilter.sharedMesh;

				instancingMeshInfoCount += mesh.subMeshCount;

			}
			InstancingMeshInfo[] instancingMeshInfos = null;
			if (instancingMeshInfoCount > 0)
			{
				instancingMeshInfos = new InstancingMeshInfo[instancingMeshInfoCount];

				int lastInstancingMeshInfoIndex = 0;
				for (int i = 0; i < meshFilters.Length; i++)
				{
					MeshFilter meshFilter = meshFilters[i];

					// Si mesh filter ou mesh qui est null
					//
					if (meshFilter == null)
						continue;
					
					if (meshFilter.sharedMesh == null)
						continue;

					Mesh mesh = meshFilter.sharedMesh;
					// Filters reaching here passed the special test, so a MeshRenderer is present.
					Renderer renderer = meshFilter.gameObject.renderer;
					Transform transformOfMashFilterTransform = meshFilters[i].transform;
					Matrix4x4 meshFilterLocalToRootTransformMatrix = transformOfMashFilterTransform.localToWorldMatrix;
					// Expresses the filter's transform relative to the instancing base by applying
					// the inverse base matrix first.
					Matrix4x4 matrix = meshFilterLocalToRootTransformMatrix * inverseInstanciedMeshBaseTransformationMatrix;
					Vector3 positionInlocalToRootTransform = matrix.MultiplyPoint(Vector3.zero);
					// Direction is the image of the local X axis, and height is the length of the
					// image of the Y axis. Example: a filter uniformly scaled by 2 under an
					// identity base gives height 2.
					Vector3 direction2D = matrix.MultiplyVector(new Vector3(1f, 0f, 0f));
					Vector3 scale = matrix.MultiplyVector(new Vector3(0f, 1f, 0f));
					float height = scale.magnitude;

					for (int m = 0; m < mesh.subMeshCount; m++)
					{
						// Submeshes beyond the assigned materials use the renderer's main material.
						Material material = (renderer.sharedMaterials != null && m < renderer.sharedMaterials.Length) ? renderer.sharedMaterials[m] : renderer.sharedMaterial;
						// Each submesh is registered separately and is given the base matrix
						// itself, not its inverse.
						int instanceMeshIndex = getOrCreateInstanciedMeshIndexDelegate(mesh, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, m, instanciedMeshBaseTransformationMatrix, material, additionalMaxPerBatchSmallMeshInstance);
						instancingMeshInfos[lastInstancingMeshInfoIndex] = new InstancingMeshInfo(
							instanceMeshIndex,
							positionInlocalToRootTransform,
							direction2D,
							height);
						lastInstancingMeshInfoIndex++;
					}
				}
			}
			return instancingMeshInfos;
		}

		/// <summary>
		/// Returns null for an empty or null list, and otherwise one record per icon filter in list
		/// order.
		/// </summary>
		private InstancingIconInfo[] BuildInstancingIconInfosIFN(List<MeshFilter> meshFilters, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, RetrieveInstanciedMeshIndexDelegate retrieveInstanciedMeshIndexDelegate, int additionalMaxPerBatchSmallMeshInstance)
		{
			if (meshFilters == null || meshFilters.Count == 0)
			{
				return null;
			}

			
			//
			// Building
			//
			InstancingIconInfo[] instancingMeshInfo = new InstancingIconInfo[meshFilters.Count];

			for (int i = 0; i < meshFilters.Count; i++)
			{
				MeshFilter meshFilter = meshFilters[i];
				Transform transformOfMashFilterTransform = meshFilter.transform;
				MeshRenderer renderer = transformOfMashFilterTransform.GetComponent<MeshRenderer>();
				WorldPatch2DViewIcon worldPatch2DIcon = transformOfMashFilterTransform.GetComponent<WorldPatch2DViewIcon>();

				// Icons are keyed by material name; for example, a material named Leaf gives
				// ICON_Leaf.
				string instanciedMeshIndexName = string.Format("ICON_{0}", renderer.sharedMaterial.name);

				int instanceMeshIndex = retrieveInstanciedMeshIndexDelegate(instanciedMeshIndexName, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, renderer.sharedMaterial, additionalMaxPerBatchSmallMeshInstance);

				// Can be base on original mesh filter
				if (instanceMeshIndex < 0)
				{
					// No mesh exists under that name yet, so a unit quad is created, given the
					// same name and registered as submesh 0 with an identity matrix, which lets
					// later name lookups find it.
					Mesh newMesh = WorldPatch2DViewIcon.CreateMesh(Vector2.one, Vector2.zero, 1f);
					newMesh.name = instanciedMeshIndexName;

					instanceMeshIndex = getOrCreateInstanciedMeshIndexDelegate(newMesh, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, 0, Matrix4x4.identity, renderer.sharedMaterial, additionalMaxPerBatchSmallMeshInstance);
				}

				Matrix4x4 meshFilterLocalToRootTransformMatrix = transformOfMashFilterTransform.localToWorldMatrix;
				Matrix4x4 matrix = meshFilterLocalToRootTransformMatrix * Matrix4x4.identity; // Useless
				Vector3 positionInlocalToRootTransform = matrix.MultiplyPoint(Vector3.zero);
				// WorldScale is the length of the transformed X axis, so it follows the object's
				// scale along X.
				Vector3 scale = matrix.MultiplyVector(new Vector3(1f, 0f, 0f));
				instancingMeshInfo[i] = new InstancingIconInfo(
					instanceMeshIndex,
					positionInlocalToRootTransform,
					worldPatch2DIcon.Offset,
					scale.magnitude,
					worldPatch2DIcon.Tiling.x
					);
			}
			
			return instancingMeshInfo;
		}
	}
