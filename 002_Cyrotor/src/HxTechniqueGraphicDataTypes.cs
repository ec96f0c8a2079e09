using UnityEngine;

/// <summary>
/// The graphic data of the terrain types, anomaly types and region names (nested in HxTechniqueGraphicData).
/// </summary>
public partial class HxTechniqueGraphicData
{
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
