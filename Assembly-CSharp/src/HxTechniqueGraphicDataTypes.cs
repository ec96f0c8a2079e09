using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The graphic data of the terrain types, anomaly types, resource markers and region names (nested in
/// HxTechniqueGraphicData). The decoration of the terrain types (by terrain mapping id), of the anomaly types (by
/// name), of the resource markers (fids) and of the region names are set on the technique's object like its other
/// fields; what is not set draws nothing.
/// </summary>
public partial class HxTechniqueGraphicData
{
	public OneTerrainTypeGraphicData[] TerrainTypeGraphicDatas;

	public OneAnomalyTypeGraphicData[] AnomalyTypeGraphicDatas;

	public AllResourceFidsGraphicData AllResourceFidsGraphicDatas = new AllResourceFidsGraphicData();

	public RegionNameGraphicData RegionNameGraphicDatas = new RegionNameGraphicData();

	private Dictionary<string, GameObject> prefabCopies = new Dictionary<string, GameObject>();

	/// <summary>
	/// The decoration of the terrain whose id the world's geometry holds (through the terrain mapping table);
	/// null when the terrain has none.
	/// </summary>
	public OneTerrainTypeGraphicData GetOneTerrainTypeGraphicDataFromGeometryIndex(int geometryIndex)
	{
		if (this.TerrainTypeGraphicDatas == null || this.TerrainIdInGeometryToTerrainMappingId == null || geometryIndex < 0 || geometryIndex >= this.TerrainIdInGeometryToTerrainMappingId.Length)
		{
			return null;
		}

		int mappingId = this.TerrainIdInGeometryToTerrainMappingId[geometryIndex];
		return (mappingId < this.TerrainTypeGraphicDatas.Length) ? this.TerrainTypeGraphicDatas[mappingId] : null;
	}

	/// <summary>
	/// The decoration of the anomaly type of that name; null when it has none.
	/// </summary>
	public OneAnomalyTypeGraphicData GetAnomalyTypeGraphicData(string anomalyTypeName)
	{
		if (this.AnomalyTypeGraphicDatas != null)
		{
			for (int index = 0; index < this.AnomalyTypeGraphicDatas.Length; index++)
			{
				if (this.AnomalyTypeGraphicDatas[index] != null && this.AnomalyTypeGraphicDatas[index].AnomalyTypeName == anomalyTypeName)
				{
					return this.AnomalyTypeGraphicDatas[index];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// An inactive copy of the prefab at that resource path, made once and kept under the technique's object,
	/// that the renderers instantiate and activate; null when the prefab does not load (logged when verbose).
	/// </summary>
	public GameObject GetOrCreatePrefabCopy(string prefabName, bool verbose)
	{
		GameObject prefabCopy;
		if (this.prefabCopies.TryGetValue(prefabName, out prefabCopy) && prefabCopy != null)
		{
			return prefabCopy;
		}

		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
		{
			if (verbose)
			{
				UnityEngine.Debug.LogWarning(string.Format("The prefab '{0}' could not be loaded.", prefabName));
			}

			return null;
		}

		prefabCopy = UnityEngine.Object.Instantiate(prefab) as GameObject;
		prefabCopy.transform.parent = base.transform;
		prefabCopy.SetActive(false);
		this.prefabCopies[prefabName] = prefabCopy;
		return prefabCopy;
	}

	/// <summary>
	/// No scene ships the technique's decorations (missing art is blank): each terrain id of the world's geometry gets
	/// one blank piece (a quad with a blank material) as its vegetation (on the ground) and its cliff pieces, so does
	/// each anomaly type (by its mapping) and each resource's marker (the resources the world position evaluator names),
	/// and the region names are written in a blank font, each on its land region's barycenter; the waterfalls' effects
	/// (top and bottom, that the cliff renderer places at the water points) are blank copies of the piece when their
	/// prefab does not load. What is set is kept.
	/// </summary>
	public void SetBlankDecorationsIFN(Region[] regions, Cyrotor.StaticString[] resourceNames)
	{
		UnityEngine.Mesh quad = new UnityEngine.Mesh();
		quad.name = "BlankDecoration";
		quad.vertices = new Vector3[] { new Vector3(-0.5f, 0f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(-0.5f, 1f, 0f), new Vector3(0.5f, 1f, 0f) };
		quad.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
		GameObject piece = new GameObject(quad.name);
		piece.SetActive(false);
		piece.transform.parent = base.transform;
		piece.AddComponent<MeshFilter>().mesh = quad;
		piece.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		DecorationPrefabData.GetOrCreateInstanciedMeshIndexDelegate getOrCreate = (mesh, pixelsPerInstance, subMeshIndex, matrix, material, additional) =>
		{
			int index = this.InstanciedMeshHolders.RetrieveMeshIndex(mesh.name, pixelsPerInstance, matrix, material, additional);
			return (index != -1) ? index : this.InstanciedMeshHolders.AddSmallMesh(new InstanciedMeshHolders.MeshAndIndex(mesh, subMeshIndex), pixelsPerInstance, matrix, material, this.InstanciedMeshHolders.MaxPerBigLineInstance(pixelsPerInstance) + additional);
		};
		DecorationPrefabData[] blank = new DecorationPrefabData[] { new DecorationPrefabData(1, piece, Matrix4x4.identity, Matrix4x4.identity, getOrCreate, this.InstanciedMeshHolders.RetrieveMeshIndex, base.gameObject, false) };
		foreach (string waterFall in new string[] { "Prefabs/Effects/Terrain/Fx_WaterFall_01", "Prefabs/Effects/Terrain/Fx_WaterFall_02" })
		{
			if (this.GetOrCreatePrefabCopy(waterFall, false) == null)
			{
				this.prefabCopies[waterFall] = UnityEngine.Object.Instantiate(piece) as GameObject;
				this.prefabCopies[waterFall].name = waterFall.Substring(waterFall.LastIndexOf('/') + 1);
				this.prefabCopies[waterFall].transform.parent = base.transform;
			}
		}

		if (this.TerrainTypeGraphicDatas == null)
		{
			this.TerrainTypeGraphicDatas = new OneTerrainTypeGraphicData[byte.MaxValue + 1];
			for (int index = 0; index < this.TerrainTypeGraphicDatas.Length; index++)
			{
				this.TerrainTypeGraphicDatas[index] = new OneTerrainTypeGraphicData { PickMask = -1, IncludePickMask = Mivetro.Geometry.WorldMeshes.EncodingValues.PickMaskGround, VegetationPrefabDatas = blank, CliffPrefabDatas = blank, SmallCliffPrefabDatas = blank, Cliff2DPrefabDatas = blank, SmallCliff2DPrefabDatas = blank };
			}
		}

		if (this.AnomalyTypeGraphicDatas == null)
		{
			this.AnomalyTypeGraphicDatas = System.Array.ConvertAll(Cyrotor.Unity.Framework.Databases.GetDatabase<AnomalyTypeMapping>(true).GetValues(), mapping => new OneAnomalyTypeGraphicData { AnomalyTypeName = (string)mapping.Name, PrefabDatas = blank });
		}

		if (this.AllResourceFidsGraphicDatas.ResourceFidsGraphicData.Length == 0)
		{
			this.AllResourceFidsGraphicDatas.CityExploitationHexaData = blank[0];
			this.AllResourceFidsGraphicDatas.ResourceFidsGraphicData = System.Array.ConvertAll(resourceNames, name => new OneResourceFidsGraphicData { PrefabDatas = blank });
		}

		if (this.RegionNameGraphicDatas.AgeFont == null)
		{
			this.RegionNameGraphicDatas.AgeFont = new AgeFont { Material = new Material(Shader.Find("Diffuse")) };
			this.RegionNameGraphicDatas.RegionDatas = System.Array.ConvertAll(regions, region => new RegionNameGraphicData.RegionData { Center = region.Barycenter, ShowName = !region.IsOcean });
		}
	}

	/// <summary>
	/// Picks one of the prefab variants from a random value (the same value, the same variant); no variant gives an
	/// empty prefab data, whose GameObject is null.
	/// </summary>
	private static DecorationPrefabData PickPrefabData(DecorationPrefabData[] prefabDatas, int randomValue)
	{
		if (prefabDatas == null || prefabDatas.Length == 0)
		{
			return default(DecorationPrefabData);
		}

		return prefabDatas[(randomValue % prefabDatas.Length + prefabDatas.Length) % prefabDatas.Length];
	}

	/// <summary>
	/// The decoration of one terrain type: vegetation, edges of the world and cliff pieces (large or small, 3D or
	/// 2D), each with its variants, and the pick masks of the vegetation.
	/// </summary>
	[System.Serializable]
	public class OneTerrainTypeGraphicData
	{
		public int PickMask;

		public int IncludePickMask;

		public DecorationPrefabData[] VegetationPrefabDatas;

		public DecorationPrefabData[] EdgesOfTheWorldPrefabDatas;

		public DecorationPrefabData[] CliffPrefabDatas;

		public DecorationPrefabData[] SmallCliffPrefabDatas;

		public DecorationPrefabData[] Cliff2DPrefabDatas;

		public DecorationPrefabData[] SmallCliff2DPrefabDatas;

		public DecorationPrefabData GetVegetationPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.VegetationPrefabDatas, randomValue);
		}

		public DecorationPrefabData GetEdgesOfTheWorldPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.EdgesOfTheWorldPrefabDatas, randomValue);
		}

		public DecorationPrefabData GetCliffPrefabData(int randomValue, bool smallCliffSize, bool cliff2D)
		{
			if (cliff2D)
			{
				return HxTechniqueGraphicData.PickPrefabData(smallCliffSize ? this.SmallCliff2DPrefabDatas : this.Cliff2DPrefabDatas, randomValue);
			}

			return HxTechniqueGraphicData.PickPrefabData(smallCliffSize ? this.SmallCliffPrefabDatas : this.CliffPrefabDatas, randomValue);
		}
	}

	/// <summary>
	/// The decoration of one anomaly type: its prefab variants.
	/// </summary>
	[System.Serializable]
	public class OneAnomalyTypeGraphicData
	{
		public string AnomalyTypeName;

		public DecorationPrefabData[] PrefabDatas;

		public DecorationPrefabData GetPrefabData(int randomValue)
		{
			return HxTechniqueGraphicData.PickPrefabData(this.PrefabDatas, randomValue);
		}
	}

	/// <summary>
	/// The resource markers (fids) drawn on the tiles: one entry a resource, in the order of the values that the
	/// world position evaluator gives (food, industry, dust, science, city point), and the marker of the tiles that a
	/// city of the active empire exploits.
	/// </summary>
	[System.Serializable]
	public class AllResourceFidsGraphicData
	{
		public DecorationPrefabData CityExploitationHexaData;

		public OneResourceFidsGraphicData[] ResourceFidsGraphicData = new OneResourceFidsGraphicData[0];
	}

	/// <summary>
	/// The markers of one resource: the prefab that shows a yield of 1, 2, 3... (a larger yield shows the last).
	/// </summary>
	[System.Serializable]
	public class OneResourceFidsGraphicData
	{
		public DecorationPrefabData[] PrefabDatas;

		public DecorationPrefabData GetPrefabData(int valueIndex)
		{
			if (this.PrefabDatas == null || this.PrefabDatas.Length == 0 || valueIndex <= 0)
			{
				return default(DecorationPrefabData);
			}

			return this.PrefabDatas[System.Math.Min(valueIndex, this.PrefabDatas.Length) - 1];
		}
	}

	/// <summary>
	/// How the region names are written on the map: the font, its material and texture size, the text size, and per
	/// region the tile the name is centred on and whether it is shown.
	/// </summary>
	[System.Serializable]
	public class RegionNameGraphicData
	{
		public AgeFont AgeFont;

		public float TextSize = 1f;

		public RegionData[] RegionDatas;

		public Material Material
		{
			get
			{
				return this.AgeFont != null ? this.AgeFont.Material : null;
			}
		}

		public float FontTextureWidth = 1f;

		public float FontTextureHeight = 1f;

		/// <summary>
		/// The name data of a region; a region that has none shows no name.
		/// </summary>
		public RegionData GetRegionData(short regionIndex)
		{
			if (this.RegionDatas == null || regionIndex < 0 || regionIndex >= this.RegionDatas.Length)
			{
				return default(RegionData);
			}

			return this.RegionDatas[regionIndex];
		}

		/// <summary>
		/// The name of one region: the tile it is centred on and whether it is shown.
		/// </summary>
		[System.Serializable]
		public struct RegionData
		{
			public WorldPosition Center;

			public bool ShowName;
		}
	}
}
