using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The technique's pool of instanced meshes: the registered mesh types (a name, its meshes, the pixels
/// each instance takes in the instance texture, its material), the blocks of instances that the patch
/// renderers fill, chained by matrix index and pixels per instance while they are shown, and the two
/// world matrices (the world and its nearest copy across the wrap). Each frame Close counts the
/// instances of the shown blocks whose layers are visible, per matrix and mesh type, and Draw makes one
/// draw call per batch of at most the type's maximum (the engine stand-in draws nothing).
/// </summary>
public class InstanciedMeshHolders
{
	/// <summary>
	/// The width, in pixels, of a line of the instance texture.
	/// </summary>
	public const int BigLinePixelCount = 4096;

	private readonly List<MeshType> meshTypes = new List<MeshType>();

	private readonly Dictionary<long, InstanciedMeshBlock> chains = new Dictionary<long, InstanciedMeshBlock>();

	private readonly List<InstanciedMeshBlock> pool = new List<InstanciedMeshBlock>();

	private readonly Matrix4x4[] matrices = new Matrix4x4[] { Matrix4x4.identity, Matrix4x4.identity };

	private readonly Dictionary<long, int> frameInstanceCounts = new Dictionary<long, int>();

	public int DrawCall { get; private set; }

	public int MeshTypeCount
	{
		get
		{
			return this.meshTypes.Count;
		}
	}

	public Matrix4x4 GetMatrix(int matrixIndex)
	{
		return this.matrices[matrixIndex];
	}

	public int MaxPerBigLineInstance(int pixelsPerInstance)
	{
		return InstanciedMeshHolders.BigLinePixelCount / Math.Max(1, pixelsPerInstance);
	}

	/// <summary>
	/// The index of the mesh type of that name, pixels per instance and material, or -1.
	/// </summary>
	public int RetrieveMeshIndex(string name, int pixelsPerInstance, Matrix4x4 matrix, Material material, int maxPerBatch)
	{
		return this.meshTypes.FindIndex(type => type.Name == name && type.PixelsPerInstance == pixelsPerInstance && type.Material == material);
	}

	public int AddSmallMesh(MeshAndIndex mesh, int pixelsPerInstance, Matrix4x4 matrix, Material material, int maxPerBatch)
	{
		return this.AddSmallMeshes(mesh.Mesh.name, new List<MeshAndIndex> { mesh }, pixelsPerInstance, matrix, new List<Matrix4x4> { Matrix4x4.identity }, material, maxPerBatch);
	}

	/// <summary>
	/// Registers a mesh type made of several meshes, each placed by its matrix in the instance's frame.
	/// </summary>
	public int AddSmallMeshes(string name, List<MeshAndIndex> meshes, int pixelsPerInstance, Matrix4x4 matrix, List<Matrix4x4> meshMatrices, Material material, int maxPerBatch)
	{
		MeshType meshType = new MeshType();
		meshType.Name = name;
		meshType.Meshes = new List<MeshAndIndex>(meshes);
		meshType.PixelsPerInstance = pixelsPerInstance;
		meshType.Matrix = matrix;
		meshType.MeshMatrices = new List<Matrix4x4>(meshMatrices);
		meshType.Material = material;
		meshType.MaxPerBatch = Math.Max(1, Math.Min(maxPerBatch, this.MaxPerBigLineInstance(pixelsPerInstance)));
		this.meshTypes.Add(meshType);
		return this.meshTypes.Count - 1;
	}

	public int GetObjectInfosMeshCount(int meshIndex)
	{
		return this.meshTypes[meshIndex].Meshes.Count;
	}

	public void GetMeshInverseTransformation(int meshIndex, out Matrix4x4 inverseTransformation, out List<Matrix4x4> segmentsInverseTransformation)
	{
		MeshType meshType = this.meshTypes[meshIndex];
		inverseTransformation = meshType.Matrix.inverse;
		segmentsInverseTransformation = meshType.MeshMatrices.ConvertAll(segment => segment.inverse);
	}

	/// <summary>
	/// A block from the pool (or a new one) for instances of pixelsPerInstance pixels on the layers of
	/// layerMask, placed by the world matrix matrixIndex.
	/// </summary>
	public InstanciedMeshBlock GetOrCreateInstanciedMeshBlock(int matrixIndex, ulong layerMask, int pixelsPerInstance)
	{
		InstanciedMeshBlock block;
		if (this.pool.Count > 0)
		{
			block = this.pool[this.pool.Count - 1];
			this.pool.RemoveAt(this.pool.Count - 1);
			block.PullBackFromPool(pixelsPerInstance);
		}
		else
		{
			block = new InstanciedMeshBlock(pixelsPerInstance);
		}

		block.SetLayerMask(layerMask);
		block.SetMatrixIndex(matrixIndex, this);
		return block;
	}

	public void AddInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (block.Inserted)
		{
			return;
		}

		long key = InstanciedMeshHolders.ChainKey(block.MatrixIndex, block.PixelsPerInstance);
		InstanciedMeshBlock head;
		this.chains.TryGetValue(key, out head);
		block.InsertIn(head);
		this.chains[key] = block;
	}

	public void RemoveInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (!block.Inserted)
		{
			return;
		}

		long key = InstanciedMeshHolders.ChainKey(block.MatrixIndex, block.PixelsPerInstance);
		InstanciedMeshBlock head;
		if (this.chains.TryGetValue(key, out head) && head == block)
		{
			if (block.Next != null)
			{
				this.chains[key] = block.Next;
			}
			else
			{
				this.chains.Remove(key);
			}
		}

		block.Remove();
	}

	/// <summary>
	/// Takes the block out of its chain and puts it back in the pool.
	/// </summary>
	public void ReleaseInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (block == null)
		{
			return;
		}

		this.RemoveInstanciedMeshBlock(block);
		block.PutBackInPool();
		if (!this.pool.Contains(block))
		{
			this.pool.Add(block);
		}
	}

	/// <summary>
	/// Matrix 0 places the world, matrix 1 its copy one offset away.
	/// </summary>
	public void SetMatrixAndOffset(Matrix4x4 matrix, Vector3 offset)
	{
		this.matrices[0] = matrix;
		this.matrices[1] = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one) * matrix;
	}

	public void ApplyParametersToMaterial(Material material)
	{
		material.SetFloat("_InstancingBigLinePixelCount", (float)InstanciedMeshHolders.BigLinePixelCount);
		Vector3 offset = this.matrices[1].MultiplyPoint(Vector3.zero) - this.matrices[0].MultiplyPoint(Vector3.zero);
		material.SetVector("_InstancingWorldOffset", new Vector4(offset.x, offset.y, offset.z, 0f));
	}

	/// <summary>
	/// Forgets the last frame's counts; with forceCleanAll the pool and the mesh types go too.
	/// </summary>
	public void Clear(bool forceCleanAll)
	{
		this.frameInstanceCounts.Clear();
		this.DrawCall = 0;
		if (forceCleanAll)
		{
			this.pool.Clear();
			this.chains.Clear();
			this.meshTypes.Clear();
		}
	}

	/// <summary>
	/// Counts the instances of every chained block that has a layer in visibleLayerMask, per matrix
	/// and mesh type.
	/// </summary>
	public void Close(ulong visibleLayerMask)
	{
		this.frameInstanceCounts.Clear();
		foreach (InstanciedMeshBlock head in this.chains.Values)
		{
			for (InstanciedMeshBlock block = head; block != null; block = block.Next)
			{
				if ((block.LayerMask & visibleLayerMask) == 0)
				{
					continue;
				}

				foreach (int meshIndex in block.MeshIndices)
				{
					long key = InstanciedMeshHolders.ChainKey(block.MatrixIndex, meshIndex);
					int count;
					this.frameInstanceCounts.TryGetValue(key, out count);
					this.frameInstanceCounts[key] = count + 1;
				}
			}
		}
	}

	/// <summary>
	/// One draw call per batch of instances of a mesh type (per mesh of the type); sortPerMaterial
	/// keeps the types of one material together (it changes the order, not the count).
	/// </summary>
	public void Draw(Camera camera, bool sortPerMaterial)
	{
		int drawCall = 0;
		foreach (KeyValuePair<long, int> pair in this.frameInstanceCounts)
		{
			int meshIndex = (int)(pair.Key & 0xFFFFFFFF);
			if (meshIndex < 0 || meshIndex >= this.meshTypes.Count)
			{
				continue;
			}

			MeshType meshType = this.meshTypes[meshIndex];
			drawCall += ((pair.Value + meshType.MaxPerBatch - 1) / meshType.MaxPerBatch) * meshType.Meshes.Count;
		}

		this.DrawCall = drawCall;
	}

	public int GetPixelsPerInstance(int meshIndex)
	{
		return (meshIndex >= 0 && meshIndex < this.meshTypes.Count) ? this.meshTypes[meshIndex].PixelsPerInstance : -1;
	}

	private static long ChainKey(int high, int low)
	{
		return ((long)high << 32) | (uint)low;
	}

	/// <summary>
	/// A mesh and the index of the submesh that an instance draws.
	/// </summary>
	public class MeshAndIndex
	{
		public MeshAndIndex(Mesh mesh, int subMeshIndex)
		{
			this.Mesh = mesh;
			this.SubMeshIndex = subMeshIndex;
		}

		public Mesh Mesh { get; private set; }

		public int SubMeshIndex { get; private set; }
	}

	private class MeshType
	{
		public string Name;

		public List<MeshAndIndex> Meshes;

		public int PixelsPerInstance;

		public Matrix4x4 Matrix;

		public List<Matrix4x4> MeshMatrices;

		public Material Material;

		public int MaxPerBatch;
	}
}
