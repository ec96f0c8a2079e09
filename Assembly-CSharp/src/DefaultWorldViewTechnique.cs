using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Mivetro.Geometry;

/// <summary>
/// The "Default" world view technique: it holds the world's geometry (the meshes and the terrain data
/// that the world generator writes beside the world, read with their own LoadFromFile) and hands each
/// patch its slice, by the patch coordinates that every mesh, cliff and water record carries.
/// </summary>
public class DefaultWorldViewTechnique : WorldViewTechnique
{
	public const string WorldMeshesEntryName = "World/Geometry/WorldMeshes.bin";

	public const string WorldDataEntryName = "World/Geometry/WorldData.bin";

	public HxTechniqueGraphicData HxTechniqueGraphicData;

	private PatchData[,] patchDatas;

	public WorldMeshes WorldMeshes { get; private set; }

	public WorldData WorldData { get; private set; }

	/// <summary>
	/// The slice of the world's geometry that lies on the patch (row, column): empty out of the world.
	/// </summary>
	public PatchData GetSurfacePatchData(int row, int column)
	{
		if (this.patchDatas == null || row < 0 || column < 0 || row >= this.patchDatas.GetLength(0) || column >= this.patchDatas.GetLength(1))
		{
			return new PatchData();
		}

		return this.patchDatas[row, column];
	}

	/// <summary>
	/// Reads the geometry of the world that the controller holds from the archive it was loaded from.
	/// </summary>
	public void LoadGeometry(World world)
	{
		using (Archive archive = Archive.Open(world.ArchivePath, ArchiveMode.Open))
		{
			MemoryStream meshesStream;
			MemoryStream dataStream;
			if (archive == null || !archive.TryGet(DefaultWorldViewTechnique.WorldMeshesEntryName, out meshesStream) || !archive.TryGet(DefaultWorldViewTechnique.WorldDataEntryName, out dataStream))
			{
				throw new InvalidDataException("The world archive " + world.ArchivePath + " holds no world geometry.");
			}

			using (BinaryReader reader = new BinaryReader(meshesStream))
			{
				this.WorldMeshes = WorldMeshes.LoadFromFile(reader);
			}

			using (BinaryReader reader = new BinaryReader(dataStream))
			{
				this.WorldData = WorldData.LoadFromFile(reader);
			}
		}

		int patchRows = Math.Max(1, this.WorldMeshes.PatchCountY);
		int patchColumns = Math.Max(1, this.WorldMeshes.PatchCountX);
		this.patchDatas = new PatchData[patchRows, patchColumns];
		for (int row = 0; row < patchRows; row++)
		{
			for (int column = 0; column < patchColumns; column++)
			{
				this.patchDatas[row, column] = new PatchData();
			}
		}

		foreach (Mesh mesh in this.WorldMeshes.MeshList)
		{
			PatchData patchData = this.GetPatchData(mesh.PatchY, mesh.PatchX);
			if (patchData != null)
			{
				patchData.MeshList.Add(mesh);
			}
		}

		if (this.WorldData.Cliffs != null)
		{
			foreach (WorldData.CliffData cliffData in this.WorldData.Cliffs)
			{
				PatchData patchData = this.GetPatchData(cliffData.PatchY, cliffData.PatchX);
				if (patchData != null)
				{
					patchData.CliffDatas.Add(cliffData);
				}
			}
		}

		if (this.WorldData.WaterPOIs != null)
		{
			foreach (WorldData.WaterPOIData waterPOIData in this.WorldData.WaterPOIs)
			{
				PatchData patchData = this.GetPatchData(waterPOIData.PatchY, waterPOIData.PatchX);
				if (patchData != null)
				{
					patchData.WaterPOIDatas.Add(waterPOIData);
				}
			}
		}
	}

	protected override IEnumerator OnIgnite()
	{
		yield return base.OnIgnite();
		this.LoadGeometry(this.WorldController.World);
		if (this.HxTechniqueGraphicData == null)
		{
			this.HxTechniqueGraphicData = base.gameObject.GetComponent<HxTechniqueGraphicData>() ?? base.gameObject.AddComponent<HxTechniqueGraphicData>();
		}

		IWorldPositionSimulationEvaluatorService evaluator = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>().Game.Services.GetService<IWorldPositionSimulationEvaluatorService>();
		this.HxTechniqueGraphicData.SetBlankDecorationsIFN(this.WorldController.World.Regions, evaluator.GetWorldPositionResourceNames());
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		if (this.HxTechniqueGraphicData != null && this.HxTechniqueGraphicData.InstanciedMeshHolders != null)
		{
			this.HxTechniqueGraphicData.InstanciedMeshHolders.Clear(true);
		}

		this.patchDatas = null;
		this.WorldMeshes = null;
		this.WorldData = null;
	}

	private PatchData GetPatchData(int row, int column)
	{
		if (row < 0 || column < 0 || row >= this.patchDatas.GetLength(0) || column >= this.patchDatas.GetLength(1))
		{
			return null;
		}

		return this.patchDatas[row, column];
	}

	/// <summary>
	/// The geometry of one patch.
	/// </summary>
	public class PatchData
	{
		public PatchData()
		{
			this.MeshList = new List<Mesh>();
			this.CliffDatas = new List<WorldData.CliffData>();
			this.WaterPOIDatas = new List<WorldData.WaterPOIData>();
		}

		public List<Mesh> MeshList { get; private set; }

		public List<WorldData.CliffData> CliffDatas { get; private set; }

		public List<WorldData.WaterPOIData> WaterPOIDatas { get; private set; }
	}
}
