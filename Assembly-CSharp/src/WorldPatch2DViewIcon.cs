/*
 * Shows a flat icon quad for an object placed under a world patch. Start locates the owning patch
 * and owner matrix from the parent, destroys the component if there is none, and launches Create.
 * Create adds either a standalone Primitive, when instancing is disabled, or a single instance in
 * an instanced block that shares one icon mesh per material name. ReleaseContent removes whichever
 * was added from the patch's terrain renderer and is called from both ClearContentASAP and
 * OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldPatch2DViewIcon : WorldPatchDependantBehaviour
{
	/// <summary>
	/// Set only on the non-instanced path of Create; cleared by ReleaseContent once it is removed
	/// from the terrain renderer.
	/// </summary>
	private Primitive primitive;

	/// <summary>
	/// Set only on the instanced path of Create; cleared the same way.
	/// </summary>
	private InstanciedMeshBlock instanciedMeshBlock;

	/// <summary>
	/// Transform of the owner relative to its patch, filled by FindWorldPatch.
	/// </summary>
	private Matrix4x4 ownerMatrix;

	/// <summary>
	/// UV tiling for the primitive quad; on the instanced path only x is used, as the texture
	/// scale.
	/// </summary>
	public Vector2 Tiling = Vector2.one;

	/// <summary>
	/// UV offset for the primitive quad; on the instanced path it is passed as the instance's
	/// texture coordinate.
	/// </summary>
	public Vector2 Offset = Vector2.zero;

	private WorldPatch worldPatch;

	private Bounds bounds;

	private WorldPatch WorldPatch
	{
		get
		{
			return worldPatch;
		}
	}

	/// <summary>
	/// All four vertices sit at the origin, so the quad's extent lives only in uv2 as corner
	/// offsets of ±0.5 times scale. Vertex 3 (column 1, row 1) gets uv (tiling.x, tiling.y) +
	/// offset and uv2 (0.5·scale, 0.5·scale). The indices form triangles 0-2-1 and 1-2-3.
	/// </summary>
	public static Mesh CreateMesh(Vector2 tiling, Vector2 offset, float scale)
	{
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[4];
		Vector2[] uvs = new Vector2[4];
		Vector2[] uvs2 = new Vector2[4];
		Vector3[] normals = new Vector3[4];
		int[] indices = new int[6] { 0, 2, 1, 1, 2, 3 };
		for (int i = 0; i < vertices.Length; i++)
		{
			float column = i % 2;
			// Integer division happens before the float conversion, giving rows 0, 0, 1, 1.
			float row = i / 2;
			vertices[i] = new Vector3(0f, 0f, 0f);
			uvs[i] = new Vector2(column * tiling.x, row * tiling.y) + offset;
			uvs2[i] = new Vector2((column - 0.5f) * scale, (row - 0.5f) * scale);
			normals[i] = new Vector3(0f, 1f, 0f);
		}
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.uv2 = uvs2;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		return mesh;
	}

	/// <summary>
	/// Icon meshes are keyed by "ICON_" plus the material name, so icons whose materials share a
	/// name reuse one mesh index. A result of -1 means the mesh is not registered yet, so a unit
	/// quad is built and added as a small mesh.
	/// </summary>
	public static int GetOrCreateMeshIndex(Renderer meshRenderer, InstanciedMeshHolders instanciedMeshHolders)
	{
		string name = string.Format("ICON_{0}", meshRenderer.sharedMaterial.name);
		int meshIndex = instanciedMeshHolders.RetrieveMeshIndex(name, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance));
		if (meshIndex == -1)
		{
			Mesh mesh = CreateMesh(Vector2.one, Vector2.zero, 1f);
			mesh.name = name;
			meshIndex = instanciedMeshHolders.AddSmallMesh(new InstanciedMeshHolders.MeshAndIndex(mesh, 0), InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance));
		}
		return meshIndex;
	}

	public override void ClearContentASAP()
	{
		base.ClearContentASAP();
		ReleaseContent();
	}

	protected override System.Collections.IEnumerator Start()
	{
		// Both the patch and the owner matrix come from walking up from the parent transform.
		WorldEntityHelper.FindWorldPatch(base.transform.parent, out this.worldPatch, out this.ownerMatrix);
		if (this.WorldPatch == null)
		{
			UnityEngine.Object.Destroy(this);
			yield break;
		}
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.Create(), null);
		yield break;
	}

	protected virtual void OnDestroy()
	{
		this.ReleaseContent();
		this.worldPatch = null;
	}

	/// <summary>
	/// When the patch has no terrain renderer it returns early, leaving the fields set and
	/// destroying only an unshared primitive mesh.
	/// </summary>
	private void ReleaseContent()
	{
		if (this.primitive != null)
		{
			AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
			if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer))
			{
				if (!this.primitive.SharedMesh)
				{
					UnityEngine.Object.DestroyImmediate(this.primitive.PrimitiveMesh);
				}
				return;
			}
			abstractTerrainPatchRenderer.RemovePrimitive(this.primitive);
			this.primitive = null;
		}
		if (this.instanciedMeshBlock != null)
		{
			AbstractTerrainPatchRenderer abstractTerrainPatchRenderer2 = null;
			if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer2))
			{
				if (this.primitive != null && !this.primitive.SharedMesh)
				{
					UnityEngine.Object.DestroyImmediate(this.primitive.PrimitiveMesh);
				}
				return;
			}
			abstractTerrainPatchRenderer2.RemoveInstanciedMeshBlock(this.instanciedMeshBlock, false);
			this.instanciedMeshBlock = null;
		}
	}

	/// <summary>
	/// Does nothing unless the patch has a terrain renderer and this object has a MeshFilter with a
	/// renderer.
	/// </summary>
	private System.Collections.IEnumerator Create()
	{
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer))
		{
			yield break;
		}
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.renderer != null)
		{
			Renderer renderer = meshFilter.renderer;
			if (GameManager.Preferences.GameGraphicSettings.DisableInstancing)
			{
				Matrix4x4 parentMatrix = Matrix4x4.identity;
				if (patchRenderer.WorldPatch != null)
				{
					parentMatrix = patchRenderer.WorldPatch.transform.worldToLocalMatrix;
				}
				// The primitive matrix expresses the icon's transform relative to the patch. The
				// length of its transformed x axis becomes the uniform quad size baked into uv2;
				// an x scale of 2 gives corners at ±1.
				Matrix4x4 primitiveMatrix = parentMatrix * meshFilter.transform.localToWorldMatrix;
				float magnitude = primitiveMatrix.MultiplyVector(new Vector3(1f, 0f, 0f)).magnitude;
				Mesh primitiveMesh = WorldPatch2DViewIcon.CreateMesh(this.Tiling, this.Offset, magnitude);
				this.primitive = new Primitive(PrimitiveLayerMask.Icons, primitiveMesh, false);
				this.primitive.PrimitiveMaterial = renderer.sharedMaterial;
				this.primitive.PrimitiveMaterials = renderer.sharedMaterials;
				this.primitive.CastShadows = false;
				this.primitive.NotClearable = true;
				this.primitive.PrimitiveMatrix = primitiveMatrix;
				patchRenderer.AddPrimitive(this.primitive);
			}
			else
			{
				WorldViewTechnique worldViewTechnique = patchRenderer.WorldViewTechnique;
				IInstancingRendererService service = worldViewTechnique.GetService<IInstancingRendererService>();
				InstanciedMeshHolders instanciedMeshHolders = service.GetInstanciedMeshHolders();
				int meshIndex = WorldPatch2DViewIcon.GetOrCreateMeshIndex(renderer, instanciedMeshHolders);
				// The block uses the same per-instance format as the icon mesh index.
				this.instanciedMeshBlock = service.GetInstanciedMeshHolders().GetOrCreateInstanciedMeshBlock(0, 33554432uL, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
				Vector3 patchPosition = this.worldPatch.AbsoluteWorldPosition2D;
				// Composes the patch's absolute 2D position with the owner matrix. The transformed
				// origin is the instance position, and the transformed x axis length is its world
				// scale.
				Matrix4x4 globalOwnerMatrix = Matrix4x4.TRS(patchPosition, Quaternion.identity, Vector3.one) * this.ownerMatrix;
				Vector3 position = globalOwnerMatrix.MultiplyPoint(Vector3.zero);
				Vector3 forward = globalOwnerMatrix.MultiplyVector(new Vector3(1f, 0f, 0f));
				InstanciedMeshHelpers.AddInstance(instanciedMeshHolders, this.instanciedMeshBlock, position, this.Offset, forward.magnitude, this.Tiling.x, meshIndex);
				// The block is closed with per-type indices before it is added to the renderer.
				this.instanciedMeshBlock.CloseAndBuildPerTypeIndice();
				patchRenderer.AddInstanciedMeshBlock(this.instanciedMeshBlock, false);
			}
		}
		yield break;
	}
}
