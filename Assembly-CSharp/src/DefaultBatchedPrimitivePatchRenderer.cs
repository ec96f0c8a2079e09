/*
 * Collects mesh pieces for a terrain patch into per-material lists of CombineInstance and turns
 * them into Primitives. Subclasses feed the lists either from precomputed DecorationPrefabData,
 * optionally snapped to terrain, or from live objects through AttachGameObjectAt, which strips the
 * combinable parts and parents the rest under the patch. OnRegenerate then merges each material's
 * list in batches kept under 65535 vertices, yielding a frame between batches, and empties the
 * lists. AddaptCombineInstanceToTerrain can rewrite heights before that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using UnityEngine;
using Cyrotor.Xml;
using Cyrotor.Unity.Framework;


	public abstract class DefaultBatchedPrimitivePatchRenderer : PatchRenderer
	{
		/// <summary>
		/// Maps each material to its pending pieces; the dictionary is created on first use, and
		/// its keys are kept across regenerations while the lists are emptied.
		/// </summary>
		private Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial;

		/// <summary>
		/// Layer mask given to every Primitive built by CombineMeshes.
		/// </summary>
		protected PrimitiveLayerMask primitiveLayerMask = PrimitiveLayerMask.Default;

		/// <summary>
		/// Receives the placement matrix and the filter's position within the prefab; returning
		/// false drops that filter.
		/// </summary>
		protected delegate bool AcceptObjectDelegate(Matrix4x4 containerLocalToWorldMatrix, Vector3 position);

		public DefaultBatchedPrimitivePatchRenderer(uint dependentLayerMask)
			: base(dependentLayerMask, true)
		{

		}


		/// <summary>
		/// Gives a deterministic seed per cell: row 2 and column 3 give 46 + 51 = 97, so the same
		/// cell always gets the same StartWithTransformation result.
		/// </summary>
		protected static int GetRandomValueFromWorldPos(int column, int row)
		{
			return (23 * row + 17 * column);
		}

		/// <summary>
		/// The material is a Dictionary key, so it must be non-null; pieces sharing a material end
		/// up in the same list.
		/// </summary>
		protected List<CombineInstance> GetOrCreateListOfCombineInstance(Material material)
		{
			if (this.listOfCombineInstancesPerMaterial == null)
			{
				this.listOfCombineInstancesPerMaterial = new Dictionary<Material, List<CombineInstance>>();
			}
			List<CombineInstance> combineInstanceList;
			if (!this.listOfCombineInstancesPerMaterial.TryGetValue(material, out combineInstanceList))
			{
				combineInstanceList = new List<CombineInstance>();
				this.listOfCombineInstancesPerMaterial.Add(material, combineInstanceList);
			}

			return combineInstanceList;
		}

		/// <summary>
		/// StartWithTransformation is applied only from the root object (GetComponents, not
		/// children), seeded by the cell position.
		/// </summary>
		protected virtual void AttachGameObjectAt(int row, int column, GameObject gameObject, Vector3 offsetFromPatch3D, PrimitiveLayerMask layerMask, bool tryToCombineMesh)
		{
			StartWithTransformation[] startWithTransformations = gameObject.GetComponents<StartWithTransformation>();
			for (int index = 0; index < startWithTransformations.Length; index++)
				startWithTransformations[index].ApplyTransformation(GetRandomValueFromWorldPos(column, row));

			if (tryToCombineMesh) 
			{
				Matrix4x4 matrixOfTheGameObject = Matrix4x4.TRS(offsetFromPatch3D, Quaternion.identity, Vector3.one);

				gameObject.SetActive(false);
				MeshFilter[] meshFilterComponents = gameObject.GetComponentsInChildren<MeshFilter>(true);
				for (int i = 0; i < meshFilterComponents.Length; i++)
				{
					MeshFilter meshFilter = meshFilterComponents[i];

					// Si mesh filter ou mesh qui est null
					if (meshFilter == null)
						continue;
					
					if (meshFilter.sharedMesh == null)
						continue;
					
					Transform transformOfMashFilterTransform = meshFilterComponents[i].transform;
					MeshRenderer renderer = transformOfMashFilterTransform.GetComponent<MeshRenderer>();
					if (renderer == null)
						continue;

					// If you have another components which extend a transform you will translate
					int  listOfcomponentsInChildCount = meshFilterComponents[i].transform.GetComponents<Component>().Length;
					// GetComponents counts the Transform too, so only objects holding exactly a
					// Transform, MeshFilter and MeshRenderer are combined.
					int authoriedComponentOnTransform = 3;
					if (listOfcomponentsInChildCount > authoriedComponentOnTransform)
						continue;

					// Each submesh's transform adds the cell offset to the filter's own matrix,
					// and the piece goes to the list for its material, falling back to
					// sharedMaterial past the end of the array.
					for (int subMeshIndex = 0; subMeshIndex < meshFilterComponents[i].sharedMesh.subMeshCount; subMeshIndex++) 
					{
						CombineInstance combineInstance = new CombineInstance()
						{
							mesh = meshFilterComponents[i].sharedMesh,
							subMeshIndex = subMeshIndex,
							transform = matrixOfTheGameObject * transformOfMashFilterTransform.localToWorldMatrix
						};
						List<CombineInstance> listOfCombineInstances = this.GetOrCreateListOfCombineInstance((subMeshIndex < renderer.sharedMaterials.Length) ? renderer.sharedMaterials[subMeshIndex] : renderer.sharedMaterial);
						listOfCombineInstances.Add(combineInstance);
					}

					if (meshFilterComponents [i].transform.childCount != 0) {
						// Children move up to the parent before the object is destroyed so that
						// other parts under it survive; counting down keeps the indices valid as
						// each child leaves.
						for (int j = meshFilterComponents [i].transform.childCount - 1; j >= 0; j--) {
							Transform t = meshFilterComponents [i].transform.GetChild(j);
							t.parent = meshFilterComponents [i].transform.parent;
						}
					}
					UnityEngine.Object.DestroyImmediate(meshFilterComponents[i].gameObject);
				}

				// Unity's overloaded != reports a destroyed object as null, which covers a root
				// whose own filter was combined and destroyed above.
				if (gameObject!=null) {
					// A root with nothing left under it is dropped; otherwise it carries the
					// uncombined parts and is registered at the cell.
					if (gameObject.transform.childCount == 0) 
					{
						UnityEngine.Object.DestroyImmediate(gameObject);
						gameObject = null;
					}
					else
					{
						gameObject.transform.parent = this.WorldPatch.RootedTransform;
						gameObject.transform.localPosition = offsetFromPatch3D;
						AddGameObject (row, column, gameObject, true, layerMask);
					}
				}
			} 
			else 
			{
				// Without combining, the object is attached whole at the offset.
				gameObject.transform.parent = this.WorldPatch.RootedTransform;
				gameObject.transform.localPosition = offsetFromPatch3D;
				AddGameObject (row, column, gameObject, true, layerMask);
			}
		}


		/// <summary>
		/// prefabData.GameObject and MeshFilters must be non-null, which excludes data built from a
		/// null object.
		/// </summary>
		protected void AddCombineInstanceFromMeshFilters(int randomData, DecorationPrefabData prefabData, Vector3 offsetFromPatch, AcceptObjectDelegate acceptObjectDelegate, bool adaptObjectToTerrain, int pickMask, int includePickMask)
		{
			Vector3 scale = new Vector3(1f, 1f, 1f);
			GameObject gameObject = prefabData.GameObject;
			MeshFilter[] meshFilterComponents = prefabData.MeshFilters;
			Matrix4x4 gameObjectLocalToRootTransformMatrix = gameObject.transform.localToWorldMatrix;

			// Computing the real gameObjectLocalToRootTransform (before it is only a snapshot)
			var startWithTransformations = prefabData.StartWithTransformations;
			if (startWithTransformations != null && startWithTransformations.Length > 0) {
				// Transformations are chained in array order, each one fed the previous matrix and
				// the same randomData.
				for (int i = 0; i < startWithTransformations.Length; i++)
					gameObjectLocalToRootTransformMatrix = startWithTransformations[i].ApplyTransformationToMatrix (randomData, gameObjectLocalToRootTransformMatrix);
			}


			Matrix4x4 offsetFromPatchMatrix = Matrix4x4.TRS(offsetFromPatch, Quaternion.identity, scale);
			// The patch offset is applied last, as a pure translation.
			gameObjectLocalToRootTransformMatrix = offsetFromPatchMatrix * gameObjectLocalToRootTransformMatrix;

			Vector3 absoluteWorldPosition2D = this.WorldPatch.AbsoluteWorldPosition2D;
			for (int i = 0; i < meshFilterComponents.Length; i++)
			{
				// Si mesh filter ou mesh qui est null
				if (meshFilterComponents[i] == null)
					continue;

				if (meshFilterComponents[i].sharedMesh == null)
					continue;

				Transform transformOfMashFilterTransform = meshFilterComponents[i].transform;
				MeshRenderer renderer = transformOfMashFilterTransform.GetComponent<MeshRenderer>();
				Matrix4x4 meshFilterLocalToRootTransform = transformOfMashFilterTransform.localToWorldMatrix;
				Vector3 positionInlocalToRootTransform = meshFilterLocalToRootTransform.MultiplyPoint(Vector3.zero);

				Matrix4x4 meshFilterLocalToWorldTransform = gameObjectLocalToRootTransformMatrix * meshFilterLocalToRootTransform;
				// The delegate sees the placement matrix and the filter position within the
				// prefab, before the two are combined.
				if (acceptObjectDelegate != null && !acceptObjectDelegate.Invoke(gameObjectLocalToRootTransformMatrix, positionInlocalToRootTransform))
					continue;


				if (adaptObjectToTerrain)
				{
					// Only the translation column changes, so orientation and scale are left as
					// they were.
					Vector4 positionInMeshFilterLocalToWorldTransform = meshFilterLocalToWorldTransform.GetColumn(3);

					// The query uses only x and z, shifted into absolute coordinates by the patch
					// position.
					Vector3 worldPosition = new Vector3(positionInMeshFilterLocalToWorldTransform.x, 0f, positionInMeshFilterLocalToWorldTransform.z) + absoluteWorldPosition2D;

					float height = 0f;
					int HeightInfo = 0;
					bool terrainHitGot = GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(worldPosition, pickMask, false, ref height, ref HeightInfo);
					if (!terrainHitGot)
						continue;

					// The filter is skipped when the hit's info flags share no bit with
					// includePickMask; for example, an includePickMask of 0 rejects every hit.
					if ((HeightInfo & includePickMask) == 0)
						continue;

					// The height is added, so any vertical offset within the prefab stays above
					// the terrain.
					positionInMeshFilterLocalToWorldTransform.y += height;
					meshFilterLocalToWorldTransform.SetColumn(3, positionInMeshFilterLocalToWorldTransform);
				}


				for (int subMeshIndex = 0; subMeshIndex < meshFilterComponents[i].sharedMesh.subMeshCount; subMeshIndex++) 
				{
					CombineInstance combineInstance = new CombineInstance()
					{
						mesh = meshFilterComponents[i].sharedMesh,
						subMeshIndex = subMeshIndex,
						transform = meshFilterLocalToWorldTransform
					};
					List<CombineInstance> listOfCombineInstances = this.GetOrCreateListOfCombineInstance((subMeshIndex < renderer.sharedMaterials.Length) ? renderer.sharedMaterials[subMeshIndex] : renderer.sharedMaterial);
					listOfCombineInstances.Add(combineInstance);
				}
			}

		}

		/// <summary>
		/// Only prefabs that keep a mesh-less copy (animated, or not fully described) get an object
		/// here, on the layerMask passed.
		/// </summary>
		protected void AddGameObjectWithoutMeshIFN(int globalRow, int globalCol, DecorationPrefabData prefabData, Vector3 offsetFromPatch, PrimitiveLayerMask layerMask)
		{
			// Unity's implicit bool is false for null, so only prefabs with a clone take this
			// path; tryToCombineMesh is false, so the clone is attached whole.
			if (prefabData.GameObjectWithoutMesh)
			{
				GameObject instantiatedGameObject = UnityEngine.Object.Instantiate(prefabData.GameObjectWithoutMesh) as GameObject;
				this.AttachGameObjectAt(globalRow, globalCol, instantiatedGameObject, offsetFromPatch, layerMask, false);
			}
			return;
		}

		/// <summary>
		/// Each material's pieces fill a temporary dictionary that holds one material at a time.
		/// When the next piece would bring the total to ushort.MaxValue (65535) vertices or more,
		/// the batch is combined, a frame is yielded and a new batch starts. The shared dictionary
		/// must not gain keys while this coroutine is suspended, or its enumerator throws.
		/// </summary>
		protected override IEnumerator OnRegenerate()
		{
			if (this.listOfCombineInstancesPerMaterial != null && this.listOfCombineInstancesPerMaterial.Count > 0)
			{
				Dictionary<Material, List<CombineInstance>> localListOfCombineInstancesPerMaterial = new Dictionary<Material, List<CombineInstance>>();
				
				// For each material key, let's see how many combine instance we have
				foreach (KeyValuePair<Material, List<CombineInstance>> kvp in this.listOfCombineInstancesPerMaterial)
				{
					int numberOfIndices = 0;
					int numberOfVertices = 0;
					
					// No combine instance found, let's skip
					if (kvp.Value.Count == 0)
					{
						continue;
					}
					
					// Let's group the combine instances, flushing before the vertex limit is reached
					foreach (CombineInstance combineInstance in kvp.Value)
					{
						int numberOfIndicesInSubmesh = combineInstance.mesh.GetIndices(combineInstance.subMeshIndex).Length;
						// vertexCount is for the whole mesh, so each submesh of a mesh counts all
						// of its vertices. Example: 30000, 30000, then 10000 reaches 70000 on the
						// third piece, so the first two are combined and the third starts a new
						// batch.
						int numberOfVerticesInSubmesh = combineInstance.mesh.vertexCount;

						if ( (numberOfVertices + numberOfVerticesInSubmesh) >= ushort.MaxValue )
						{
							// A piece that alone reaches the limit first flushes an empty
							// dictionary, which combines nothing, and then goes alone into its own
							// batch.
							this.CombineMeshes(localListOfCombineInstancesPerMaterial);
							yield return null;

							localListOfCombineInstancesPerMaterial.Clear();
							numberOfIndices = 0;
							numberOfVertices = 0;
						}
						
						List<CombineInstance> localListOfCombineInstances;
						if (!localListOfCombineInstancesPerMaterial.TryGetValue(kvp.Key, out localListOfCombineInstances))
						{
							localListOfCombineInstances = new List<CombineInstance>();
							localListOfCombineInstancesPerMaterial.Add(kvp.Key, localListOfCombineInstances);
						}
						localListOfCombineInstances.Add(combineInstance);
						
						numberOfIndices += numberOfIndicesInSubmesh;
						numberOfVertices += numberOfVerticesInSubmesh;
					}
					
					
					// Lastly, let's combine everything
					if (localListOfCombineInstancesPerMaterial.Count > 0)
					{
						this.CombineMeshes(localListOfCombineInstancesPerMaterial);
						localListOfCombineInstancesPerMaterial.Clear();
					}
					
					// Clean
					kvp.Value.Clear();
				}
			}

			yield break;
		}

		protected void AddaptCombineInstanceToTerrain(AbstractTerrainPatchRenderer terrainPatchRenderer)
		{
			AddaptCombineInstanceToTerrain (terrainPatchRenderer.AbsoluteWorldPosition ());
		}

		/// <summary>
		/// Replaces, rather than adds to, each piece's y with the altitude at its x and z plus
		/// basePosition.
		/// </summary>
		protected void AddaptCombineInstanceToTerrain(Vector3 basePosition)
		{
			if (this.listOfCombineInstancesPerMaterial != null && this.listOfCombineInstancesPerMaterial.Count > 0)
			{ 
				foreach (KeyValuePair<Material, List<CombineInstance>> kvp in this.listOfCombineInstancesPerMaterial)
				{				
					List<CombineInstance> combineInstances = kvp.Value;
					for (int i = 0; i < combineInstances.Count; i++) {
						CombineInstance ci = combineInstances [i];
						Vector4 positionInMeshFilterLocalToWorldTransform = ci.transform.GetColumn (3);
						positionInMeshFilterLocalToWorldTransform.y = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition (new Vector3 (positionInMeshFilterLocalToWorldTransform.x, 0f, positionInMeshFilterLocalToWorldTransform.z) + basePosition);

						Matrix4x4 meshFilterLocalToWorldTransform = ci.transform;
						meshFilterLocalToWorldTransform.SetColumn (3, positionInMeshFilterLocalToWorldTransform);
						ci.transform = meshFilterLocalToWorldTransform;
						// CombineInstance is a struct, so the changed copy has to be written back
						// into the list.
						combineInstances [i] = ci;
					}
				}
			}
		}

		/// <summary>
		/// Each material gives one Primitive. A lone piece whose mesh has a single submesh is used
		/// as is, with its transform carried by the Primitive matrix and bypass set. Otherwise a
		/// new mesh merges all pieces with their matrices baked into the vertices, leaving an
		/// identity matrix.
		/// </summary>
		private void CombineMeshes(Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial)
		{
			// Pour chaque materiau on regarde les combineInstance associé
			foreach (KeyValuePair<Material, List<CombineInstance>> kvp in listOfCombineInstancesPerMaterial)
			{
				Mesh combinedMesh = null;

				Matrix4x4 mtx = Matrix4x4.identity;
				bool bypass = false;
				// Si il n'y a qu'un seul de ces combineInstance on ne réitère pas l'oppération de combine meshes
				if (kvp.Value.Count == 1 && kvp.Value[0].mesh.subMeshCount == 1)
				{
					combinedMesh = kvp.Value[0].mesh;
					mtx = kvp.Value[0].transform;
					bypass = true;
				}
				else
				{
					combinedMesh = new Mesh();
					// Merging submeshes and applying each piece's matrix yields one single-submesh
					// mesh in patch space.
					combinedMesh.CombineMeshes (kvp.Value.ToArray (), true, true);
				}
				Primitive combinedPrimitive = new Primitive(primitiveLayerMask, combinedMesh, bypass);
				combinedPrimitive.PrimitiveMaterial = kvp.Key;
				combinedPrimitive.PrimitiveMatrix = mtx;


					this.AddPrimitive(combinedPrimitive);
			}
		}
	}
