/*
 * Describes one drawable item: a mesh with its submesh index, one material or a material array, a
 * transform matrix, a layer mask and shadow flags. The nested DrawLog struct records one draw as a
 * semicolon-separated text row. Callers write the header with LogDrawedFirstLine once, before the
 * rows from LogDrawed.
 */
using System.IO;
using UnityEngine;

public class Primitive
{
	public Primitive(PrimitiveLayerMask layerMask = PrimitiveLayerMask.Default, Mesh mesh = null, bool sharedMesh = false)
	{
		// A null mesh is replaced by a new empty Mesh, so PrimitiveMesh is not null right after
		// construction.
		this.PrimitiveMesh = mesh == null ? new Mesh() : mesh;
		this.SubMeshIndex = 0;
		this.PrimitiveLayerMask = layerMask;
		this.PrimitiveMatrix = Matrix4x4.identity;
		this.NotClearable = false;
		this.CastShadows = true;
		this.ReceiveShadows = true;
		this.SharedMesh = sharedMesh;
		// PrimitiveMaterials starts null, and PrimitiveMaterial keeps its default null, until a
		// caller assigns them.
		this.primitiveMaterials = null;
	}

	public PrimitiveLayerMask PrimitiveLayerMask { get; private set; }
	public Mesh PrimitiveMesh { get; set; }
	private int subMeshIndex;
	public int SubMeshIndex { get { return this.subMeshIndex; } set { this.subMeshIndex = value; } }
	public Material PrimitiveMaterial { get; set; }
	private Material[] primitiveMaterials;
	public Material[] PrimitiveMaterials { get { return this.primitiveMaterials; } set { this.primitiveMaterials = value; } }
	public Matrix4x4 PrimitiveMatrix { get; set; }
	public bool NotClearable { get; set; }
	public bool CastShadows { get; set; }
	public bool ReceiveShadows { get; set; }
	/// <summary>
	/// SharedMesh, like PrimitiveLayerMask, can only be set through the constructor.
	/// </summary>
	public bool SharedMesh { get; private set; }

	public struct DrawLog
	{
		public PrimitiveLayerMask LayerMask;
		public int TriangleCount;
		public Material Material;
		public int Row;
		public int Column;
		public int SubMeshIndex;
		public bool CastShadows;
		public bool SharedMesh;

		public DrawLog(PrimitiveLayerMask layerMask, int triangleCount, Material material, int subMeshIndex, int row, int column, bool castShadows, bool sharedMesh)
		{
			this.LayerMask = layerMask;
			this.TriangleCount = triangleCount;
			this.Material = material;
			this.SubMeshIndex = subMeshIndex;
			this.Row = row;
			this.Column = column;
			this.CastShadows = castShadows;
			this.SharedMesh = sharedMesh;
		}

		public static void LogDrawedFirstLine(TextWriter textWriter)
		{
			textWriter.WriteLine("LayerMask; TriangleCount; Material; Row; Column;CastShadows; SharedMesh");
		}

		public void LogDrawed(TextWriter textWriter)
		{
			// Writes seven fields in the same order as the header. Material must not be null,
			// because its name is read here.
			textWriter.WriteLine(string.Format("{0};{1};{2};{3};{4};{5};{6}", this.LayerMask.ToString(), this.TriangleCount, this.Material.name, this.Row, this.Column, this.CastShadows, this.SharedMesh));
		}
	}
}
