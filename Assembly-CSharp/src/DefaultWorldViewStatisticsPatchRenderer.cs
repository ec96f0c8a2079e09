/*
 * Counts, for one world patch, how many hexes of each tracked terrain type and each biome the
 * reference empire has explored, and how many of those lie in the patch's left half. The counts
 * are fed each frame to a controller shared per WorldViewTechnique. Initialize acquires the
 * controller, reads registry settings, fills static id-to-name tables from the atlas, and
 * subscribes to visibility and reference-empire events that mark the patch dirty. Unload undoes
 * those subscriptions and releases the controller. OnRegenerate recounts tiles into
 * renderStatistics. EachFrameUpdate passes the counts to the controller's Draw when the patch is
 * close enough to the camera, together with a factor for the patch's horizontal screen position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System.Diagnostics.CodeAnalysis;
using Cyrotor.Unity.View;
using Cyrotor.Utilities.Maps;

public class DefaultWorldViewStatisticsPatchRenderer : PatchRenderer
{
	/// <summary>
	/// Terrain names to count separately from biomes. They are parsed once from a comma-separated
	/// registry value and shared by every instance.
	/// </summary>
	private static StaticString[] terrainTypesToTrack;

	/// <summary>
	/// Patch extent in world units along x and z, used to find the patch center and its left and
	/// right edges.
	/// </summary>
	private readonly float patchSizeX;

	private readonly float patchSizeY;

	/// <summary>
	/// Per-name tile counts for this patch, keyed by terrain or biome name and rebuilt by
	/// OnRegenerate.
	/// </summary>
	private readonly Dictionary<StaticString, DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics> renderStatistics = new Dictionary<StaticString, DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics>();

	private DefaultWorldViewStatisticsPatchRendererController controller;

	private IWorldViewStatisticsService worldViewStatisticsService;

	private IVisibilityService visibilityService;

	private IWorldPositionningService worldPositioningService;

	/// <summary>
	/// Stored squared so EachFrameUpdate can compare squared distances without a square root.
	/// </summary>
	private float elevationFactor;

	/// <summary>
	/// Width is hexes along X times twice the apothem, one full hex width each; depth is hexes
	/// along Y times the hex side. For example, 10 hexes along X with an apothem of 1 gives a width
	/// of 20.
	/// </summary>
	public DefaultWorldViewStatisticsPatchRenderer() : base(uint.MaxValue, true)
	{
		this.patchSizeX = (float)global::WorldView.NumberOfHexagonsPerPatchAlongX * Hexagon.One.Apothem * 2f;
		this.patchSizeY = (float)global::WorldView.NumberOfHexagonsPerPatchAlongY * Hexagon.One.Side;
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "MethodCanBeMadeStaticRule", Justification = "Method is a delegate.")]
	private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
	{
		this.IsDirty = true;
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "MethodCanBeMadeStaticRule", Justification = "Method is a delegate.")]
	private void WorldViewStatisticsService_ReferenceEmpireChanged(object sender, EventArgs e)
	{
		this.IsDirty = true;
	}

	/// <summary>
	/// Static lookups from atlas byte ids to names, filled first-come by whichever instance
	/// initializes first.
	/// </summary>
	private static Dictionary<int, StaticString> biomeNamesById = new Dictionary<int, StaticString>();

	private static Dictionary<int, StaticString> terrainTypeNamesById = new Dictionary<int, StaticString>();

	/// <summary>
	/// Union of every terrain and biome name registered by any instance; OnRegenerate resets an
	/// entry for each one.
	/// </summary>
	private static List<StaticString> statisticNames = new List<StaticString>();

	private static char[] separators = new char[]
	{
		','
	};

	/// <summary>
	/// Skips drawing when the squared distance from the camera to the patch center exceeds
	/// elevationFactor times the squared camera height. With a factor of 3, stored as 9, and a
	/// camera y of 10, patches farther than 30 units are skipped. The panoramic value is half the
	/// screen width minus the patch center's screen x, divided by the patch's on-screen width. It
	/// is 0 for a centered patch and positive when the patch lies left of center. For example, (960
	/// - 760) / 400 gives 0.5. Draw adds into the controller's totals on each qualifying frame.
	/// </summary>
	public override bool EachFrameUpdate(Camera camera, uint layerMask, bool isInVisibleZone, bool patchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, List<Primitive.DrawLog> optionalDrawLog)
	{
		bool dirty = base.EachFrameUpdate(camera, layerMask, isInVisibleZone, patchExplored, patchExplorationChanged, patchVisibilityChanged, optionalDrawLog);
		Vector3 worldPatchPosition = base.WorldPatch.transform.position + new Vector3(this.patchSizeX / 2f, 0f, this.patchSizeY / 2f);
		Vector3 cameraPosition = camera.transform.position;
		// Uses the camera's raw world y as its height above the ground.
		float cameraDistanceFromGround = cameraPosition.y * cameraPosition.y;
		float patchDistanceFromCamera = (cameraPosition - worldPatchPosition).sqrMagnitude;
		if (patchDistanceFromCamera > this.elevationFactor * cameraDistanceFromGround)
		{
			return dirty;
		}
		Vector3 worldPatchPositionOnScreen = camera.WorldToScreenPoint(worldPatchPosition);
		Vector3 leftPatchScreenPosition = camera.WorldToScreenPoint(base.WorldPatch.transform.position + new Vector3(0f, 0f, this.patchSizeY / 2f));
		Vector3 rightPatchScreenPosition = camera.WorldToScreenPoint(base.WorldPatch.transform.position + new Vector3(this.patchSizeX, 0f, this.patchSizeY / 2f));
		float patchWidthOnScreen = Mathf.Abs(rightPatchScreenPosition.x - leftPatchScreenPosition.x);
		float patchPanoramic = (Screen.width / 2f - worldPatchPositionOnScreen.x) / patchWidthOnScreen;
		this.controller.Draw(this.renderStatistics.Values, base.WorldPatch, patchPanoramic);
		return dirty;
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "ReviewRedundantIfStatementRule", Justification = "required by script")]
	public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
	{
		// The base class must be set up first, because WorldViewTechnique and WorldPatch are read
		// below.
		base.Initialize(parent, technique);
		this.controller = DefaultWorldViewStatisticsPatchRendererController.Acquire(technique);
		this.controller.InitializeData(technique);
		// Cleared first so that initializing again does not hit duplicate keys in the Add calls
		// below.
		this.renderStatistics.Clear();
		// The current field value is the default when the registry has no entry; it is squared
		// right after.
		this.elevationFactor = Runtime.Registry.GetValue<float>("Settings/Views/WorldView/DefaultRenderStatisticsPatchRenderer/ElevationFactor", this.elevationFactor);
		this.elevationFactor = Mathf.Pow(this.elevationFactor, 2f);
		if (DefaultWorldViewStatisticsPatchRenderer.terrainTypesToTrack == null)
		{
			// If the registry value is missing, Split of the empty string yields one empty name,
			// so the array is never null after this.
			string[] values = Runtime.Registry.GetValue<string>("Settings/Views/WorldView/DefaultRenderStatisticsPatchRenderer/TerrainTypesToTrack", string.Empty).Split(DefaultWorldViewStatisticsPatchRenderer.separators);
			DefaultWorldViewStatisticsPatchRenderer.terrainTypesToTrack = new StaticString[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				DefaultWorldViewStatisticsPatchRenderer.terrainTypesToTrack[i] = values[i];
			}
		}
		this.worldViewStatisticsService = technique.GetService<IWorldViewStatisticsService>();
		this.worldViewStatisticsService.ReferenceEmpireChanged += this.WorldViewStatisticsService_ReferenceEmpireChanged;
		IGameService gameService = Services.GetService<IGameService>();
		this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
		this.worldPositioningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.visibilityService.VisibilityRefreshed += this.VisibilityService_VisibilityRefreshed;
		Map<TerrainTypeName> terrainNames = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Terrains) as Map<TerrainTypeName>;
		if (DefaultWorldViewStatisticsPatchRenderer.terrainTypesToTrack != null)
		{
			// A tracked terrain gets its own entry and id mapping. Dictionary.Add throws on a
			// repeated name, so names must be distinct across the tracked terrains and the biomes.
			for (int j = 0; j < terrainNames.Data.Length; j++)
			{
				TerrainTypeName terrainTypeName = terrainNames.Data[j];
				if (Array.Exists<StaticString>(DefaultWorldViewStatisticsPatchRenderer.terrainTypesToTrack, (StaticString terrain) => terrain == terrainTypeName.Value))
				{
					this.renderStatistics.Add(terrainTypeName.Value, new DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics(terrainTypeName.Value, 0, 0));
					if (!DefaultWorldViewStatisticsPatchRenderer.terrainTypeNamesById.ContainsKey((int)terrainTypeName.TypeValue))
					{
						DefaultWorldViewStatisticsPatchRenderer.terrainTypeNamesById.Add((int)terrainTypeName.TypeValue, terrainTypeName.Value);
					}
					if (!DefaultWorldViewStatisticsPatchRenderer.statisticNames.Contains(terrainTypeName.Value))
					{
						DefaultWorldViewStatisticsPatchRenderer.statisticNames.Add(terrainTypeName.Value);
					}
				}
			}
		}
		Map<BiomeTypeName> biomeTypeNames = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Biomes) as Map<BiomeTypeName>;
		// Every biome gets an entry. OnRegenerate relies on this table to name any tile that is
		// not a tracked terrain.
		for (int k = 0; k < biomeTypeNames.Data.Length; k++)
		{
			BiomeTypeName biomeTypeName = biomeTypeNames.Data[k];
			this.renderStatistics.Add(biomeTypeName.Value, new DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics(biomeTypeName.Value, 0, 0));
			if (!DefaultWorldViewStatisticsPatchRenderer.biomeNamesById.ContainsKey(biomeTypeName.TypeValue))
			{
				DefaultWorldViewStatisticsPatchRenderer.biomeNamesById.Add(biomeTypeName.TypeValue, biomeTypeName.Value);
			}
			if (!DefaultWorldViewStatisticsPatchRenderer.statisticNames.Contains(biomeTypeName.Value))
			{
				DefaultWorldViewStatisticsPatchRenderer.statisticNames.Add(biomeTypeName.Value);
			}
		}
	}

	[SuppressMessage("Gendarme.Rules.Correctness", "ReviewRedundantIfStatementRule", Justification = "required by script")]
	public override void Unload()
	{
		if (this.controller != null)
		{
			this.controller.Release();
			this.controller = null;
		}
		if (this.worldViewStatisticsService != null)
		{
			this.worldViewStatisticsService.ReferenceEmpireChanged -= this.WorldViewStatisticsService_ReferenceEmpireChanged;
			this.worldViewStatisticsService = null;
		}
		if (this.visibilityService != null)
		{
			this.visibilityService.VisibilityRefreshed -= this.VisibilityService_VisibilityRefreshed;
			this.visibilityService = null;
		}
		this.worldPositioningService = null;
		this.renderStatistics.Clear();
		this.controller = null;
		this.visibilityService = null;
		base.Unload();
	}

	/// <summary>
	/// Runs its work in one step and yields nothing. Every name in statisticNames is reset first,
	/// including names added by other instances, and the indexer inserts any that are missing.
	/// </summary>
	protected override IEnumerator OnRegenerate()
	{
		Empire referenceEmpire = this.worldViewStatisticsService.ReferenceEmpire;
		foreach (StaticString statisticName in DefaultWorldViewStatisticsPatchRenderer.statisticNames)
		{
			this.renderStatistics[statisticName] = new DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics(statisticName, 0, 0);
		}
		WorldAtlas atlas = this.WorldViewTechnique.WorldController.WorldAtlas;
		GridMap<byte> biomesMap = atlas.GetMap(WorldAtlas.Maps.Biomes) as GridMap<byte>;
		GridMap<byte> terrainsMap = atlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
		// The patch covers rows rowIndex*hexesAlongY up to the next patch, and columns likewise
		// along X.
		int rowOffset = base.WorldPatch.RowIndex * global::WorldView.NumberOfHexagonsPerPatchAlongY;
		int columnOffset = base.WorldPatch.ColumnIndex * global::WorldView.NumberOfHexagonsPerPatchAlongX;
		int patchColumnOffsetMiddle = columnOffset + global::WorldView.NumberOfHexagonsPerPatchAlongX / 2;
		for (int row = rowOffset; row < rowOffset + global::WorldView.NumberOfHexagonsPerPatchAlongY; row++)
		{
			for (int column = columnOffset; column < columnOffset + global::WorldView.NumberOfHexagonsPerPatchAlongX; column++)
			{
				WorldPosition worldPosition = new WorldPosition(row, column);
				// A column left of the middle counts 1 toward the left side. With 8 columns
				// starting at 16 the middle is 20, so columns 16 to 19 count as left.
				int indexLeftRight = (column < patchColumnOffsetMiddle) ? 1 : 0;
				// With fog of war on, a hex is counted only when every one of the reference
				// empire's bits is set in its exploration bits.
				if (referenceEmpire != null && GameManager.Preferences.GameplayGraphicOptions.EnableFogOfWar)
				{
					int explorationBits = this.worldPositioningService.GetExplorationBits(worldPosition);
					if ((referenceEmpire.Bits & explorationBits) != referenceEmpire.Bits)
					{
						continue;
					}
				}
				byte terrainId = terrainsMap.GetValue(worldPosition);
				// A tracked terrain takes precedence over the hex's biome, so each hex is counted
				// under exactly one name.
				if (DefaultWorldViewStatisticsPatchRenderer.terrainTypeNamesById.ContainsKey((int)terrainId))
				{
					StaticString terrainName = DefaultWorldViewStatisticsPatchRenderer.terrainTypeNamesById[(int)terrainId];
					DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics terrainStatistics = this.renderStatistics[terrainName];
					// The struct's counts are readonly, so each increment stores a newly built
					// value.
					this.renderStatistics[terrainName] = new DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics(terrainStatistics.StatisticName, terrainStatistics.NumberOfTiles + 1, terrainStatistics.NumberOfTilesOnTheLeftSide + indexLeftRight);
				}
				else
				{
					byte biomeId = biomesMap.GetValue(worldPosition);
					// Biome ids in the map must all appear in the biome table, or this lookup
					// throws.
					StaticString biomeName = DefaultWorldViewStatisticsPatchRenderer.biomeNamesById[(int)biomeId];
					DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics biomeStatistics = this.renderStatistics[biomeName];
					this.renderStatistics[biomeName] = new DefaultWorldViewStatisticsPatchRendererController.WorldViewStatistics(biomeStatistics.StatisticName, biomeStatistics.NumberOfTiles + 1, biomeStatistics.NumberOfTilesOnTheLeftSide + indexLeftRight);
				}
			}
		}
		// Cleared only after a full recount; the event handlers set it again when visibility or
		// the reference empire changes.
		this.IsDirty = false;
		yield break;
	}
}
